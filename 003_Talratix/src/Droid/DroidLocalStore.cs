/*
 * Key-value and JSON persistence on Android SharedPreferences. Typed getters and setters work on
 * the "local_store" preferences file, and each write is committed at once. JSON documents are
 * serialized to a string kept under STORAGE_VALUE_KEY, one preferences file per filename, except
 * that the filename "local_store" uses that same main file. The async methods do their work
 * synchronously and return completed tasks.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Newtonsoft.Json.Linq;

namespace Talratix.Droid
{
    class DroidLocalStore : LocalStorage
    {
        private ISharedPreferences prefs;
        private Context context;
        /// <summary>
        /// Every JSON file stores its whole document as one string under this key.
        /// </summary>
        private const string STORAGE_VALUE_KEY = "storageValue";

        public DroidLocalStore(Context context) : base()
        {
            prefs = context.GetSharedPreferences("local_store", FileCreationMode.Private);
            this.context = context;
        }

        public override bool GetBoolean(string key, bool defaultValue = false)
        {
            return prefs.GetBoolean(key, defaultValue);
        }

        /// <summary>
        /// A missing key reads as 0, the same as a stored 0; GetInt and GetLong behave the same
        /// way.
        /// </summary>
        public override float GetFloat(string key)
        {
            return prefs.GetFloat(key, 0);
        }

        public override int GetInt(string key)
        {
            return prefs.GetInt(key, 0);
        }

        public override long GetLong(string key)
        {
            return prefs.GetLong(key, 0);
        }

        public override string GetString(string key)
        {
            return prefs.GetString(key, null);
        }

        /// <summary>
        /// Bytes are kept as UTF-8 text, e.g. bytes 0x68 0x69 are stored as "hi" by PutBytes and
        /// read back as the same two bytes here.
        /// </summary>
        public override byte[] GetBytes(string key)
        {
            string str = prefs.GetString(key, null);
            return str == null ? null : Encoding.UTF8.GetBytes(str);
        }

        public override void PutBoolean(string key, bool value)
        {
            var editor = prefs.Edit();
            editor.PutBoolean(key, value);
            // Commit writes synchronously, so the value is stored before the method returns.
            editor.Commit();
        }

        public override void PutFloat(string key, float value)
        {
            var editor = prefs.Edit();
            editor.PutFloat(key, value);
            editor.Commit();
        }

        public override void PutInt(string key, int value)
        {
            var editor = prefs.Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }

        public override void PutLong(string key, long value)
        {
            var editor = prefs.Edit();
            editor.PutLong(key, value);
            editor.Commit();
        }

        public override void PutString(string key, string value)
        {
            var editor = prefs.Edit();
            editor.PutString(key, value);
            editor.Commit();
        }

        public override void PutBytes(string key, byte[] value)
        {
            var editor = prefs.Edit();
            editor.PutString(key, Encoding.UTF8.GetString(value));
            editor.Commit();
        }

        public override void Remove(string key)
        {
            var editor = prefs.Edit();
            editor.Remove(key);
            editor.Commit();
        }

        public override void ClearAll()
        {
            var editor = prefs.Edit();
            editor.Clear();
            editor.Commit();
        }

        /// <summary>
        /// Returns null when the file has no stored document. Because "local_store" maps to the
        /// main file, that document sits beside the typed values, and ClearAll removes it too.
        /// </summary>
        public override Task<JObject> LoadJsonAsync(string filename)
        {
            var preferences = "local_store".Equals(filename)
                ? prefs
                : context.GetSharedPreferences(filename, FileCreationMode.Private);

            var str = preferences.GetString(STORAGE_VALUE_KEY, null);
            if (str == null)
                return Task.FromResult((JObject)null);

            return Task.FromResult(Util.DeserializeObject<JObject>(str));
        }

        public override Task<bool> SaveJsonAsync(string filename, object data)
        {
            var preferences = "local_store".Equals(filename)
                ? prefs
                : context.GetSharedPreferences(filename, FileCreationMode.Private);

            var str = Util.SerializeObject(data, true);

            var editor = preferences.Edit();
            editor.PutString(STORAGE_VALUE_KEY, str);
            editor.Commit();
            editor.Apply();

            return Task.FromResult(true);
        }

        /// <summary>
        /// Clears the whole preferences file; for "local_store" this also removes every value
        /// written by the Put methods.
        /// </summary>
        public override Task<bool> DeleteJsonAsync(string filename)
        {
            var preferences = "local_store".Equals(filename)
                ? prefs
                : context.GetSharedPreferences(filename, FileCreationMode.Private);

            var editor = preferences.Edit();
            editor.Clear();
            editor.Commit();

            return Task.FromResult(true);
        }
    }
}
