/*
 * Abstract storage for key-value settings and named JSON files, whose primitives a platform
 * subclass supplies. The concrete helpers build on LoadJsonAsync and SaveJsonAsync: LoadDataAsync
 * turns a file into a typed object, used for the login debug file and the per-user recent-search
 * file. That file is named from AppContext.CurrentUserUsername and holds two string arrays under
 * separate keys, so each save reads the file, replaces one array and writes it back, leaving the
 * other list intact.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talratix
{
	abstract class LocalStorage
	{
		public abstract Task<JObject> LoadJsonAsync(string filename);
		public abstract Task<bool> SaveJsonAsync(string filename, object data);
		public abstract Task<bool> DeleteJsonAsync(string filename);

		public abstract bool GetBoolean(string key, bool defaultValue = false);
		public abstract float GetFloat(string key);
		public abstract int GetInt(string key);
		public abstract long GetLong(string key);
		public abstract string GetString(string key);
		public abstract byte[] GetBytes(string key);

		public abstract void PutBoolean(string key, bool value);
		public abstract void PutFloat(string key, float value);
		public abstract void PutInt(string key, int value);
		public abstract void PutLong(string key, long value);
		public abstract void PutString(string key, string value);
		public abstract void PutBytes(string key, byte[] value);

		public abstract void Remove(string key);
		public abstract void ClearAll();

		private async Task<T> LoadDataAsync<T>(string filename)
		{
			var json = await LoadJsonAsync(filename);
			// A missing file gives default(T), which is null for class types.
			if (json == null)
			{
				return default(T);
			}
			return json.ToObject<T>();
		}
		public async Task<LoginDebugData> LoadLoginDebugAsync()
		{
			return await LoadDataAsync<LoginDebugData>("login_debug.json");
		}
		public async Task<bool> SaveLoginDebugAsync(LoginDebugData data)
		{
			return await SaveJsonAsync("login_debug.json", data);
		}

		private async Task<List<string>> LoadRecentSearchesAsync(string key)
		{
			List<string> result = new List<string>();

			var jsonData = await LoadDataAsync<JObject>(AppContext.CurrentUserUsername + "_recent_searches.json");
			if (jsonData == null)
			{
				return result;
			}

			// A missing key or a non-array value yields an empty list; each element is cast to
			// string.
			var arr = jsonData.GetValue(key) as JArray;
			if (arr != null)
			{
				foreach(var item in arr)
				{
					result.Add((string)item);
				}
			}

			return result;
		}

		public async Task<List<string>> LoadRecentSearchesAsync()
		{
			return await LoadRecentSearchesAsync("RECENT_SEARCHES_JSON_KEY");
		}

		public async Task<List<string>> LoadRecentQASearchesAsync()
		{
			return await LoadRecentSearchesAsync("RECENT_QA_SEARCHES_JSON_KEY");
		}

		private async Task<bool> SaveRecentSearchesAsync(string key, List<string> data)
		{
			var jsonArray = new JArray(data);

			var jsonData = await LoadDataAsync<JObject>(AppContext.CurrentUserUsername + "_recent_searches.json");

			// With no file yet, a new object is started, so the first save creates the file.
			if (jsonData == null)
			{
				jsonData = new JObject();
			}
			jsonData.AddOrReplace<string, JToken>(key, jsonArray);

			return await SaveJsonAsync(AppContext.CurrentUserUsername + "_recent_searches.json", jsonData);
		}

		public async Task<bool> SaveRecentSearchesAsync(List<string> data)
		{
			return await SaveRecentSearchesAsync("RECENT_SEARCHES_JSON_KEY", data);
		}

		public async Task<bool> SaveRecentQASearchesAsync(List<string> data)
		{
			return await SaveRecentSearchesAsync("RECENT_QA_SEARCHES_JSON_KEY", data);
		}

		public async Task<bool> ClearStoredData()
		{
			// Deletes the whole file, clearing both recent-search lists at once.
			return await DeleteJsonAsync(AppContext.CurrentUserUsername + "_recent_searches.json");
		}
	}
}
