using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talratix.Cloud;
using Talratix.Droid.Common;
using Talratix.SwaggerV2.Client;

namespace Talratix.Tests.Cloud
{
    /// <summary>
    /// Test host for the app core: the platform (records cloud errors), an
    /// InitManager without a bridge, and key-value storage in memory. Points the REST client at a
    /// CloudListener through ClientDefaults.InitialCentralUri.
    /// </summary>
    internal sealed class TestHost : IPlatformApp
    {
        /// <summary>
        /// Filled by HandleCloudError, one entry per error, in arrival order.
        /// </summary>
        public List<ApiException> CloudErrors { get; } = new List<ApiException>();
        public Init Manager { get; }

        public TestHost(string centralUri)
        {
            // ClientDefaults.InitialCentralUri is static. It is set before Init and AppContext are
            // built, and the most recent TestHost's URI applies to every later test.
            ClientDefaults.InitialCentralUri = centralUri;
            Manager = new Init(this);
            // This replaces the static AppContext for all tests in the process.
            AppContext.Initialize(this, Manager);
        }

        public string GetPlatform() => "Android";
        public string GetPlatformVersion() => "1";
        public string GetDeviceMakeAndModel() => "Test Phone";
        public string GetUserAgent() => "Talratix-test";
        public string GetUniqueSystemId() => "system-1";
        public string GetCountryCode() => "US";
        /// <summary>
        /// The function runs inline on the calling thread, not queued.
        /// </summary>
        public void Dispatch(DispatchedFunc func) => func();
        public IAppTimer CreateTimer() => null;
        public void HandleNum(NewUserMessage.Key messageKey, object data = null) { }
        /// <summary>
        /// Returns the key itself, so assertions compare resource ids rather than translated texts.
        /// </summary>
        public string String(object key) => key.ToString();
        /// <summary>
        /// Appends the parameters comma-joined, e.g. Format("x", 1, 2) gives "x1,2".
        /// </summary>
        public string Format(object key, params object[] paramList) => key + string.Join(",", paramList);
        public void HandleLoginSuccess() { }
        /// <summary>
        /// Always returns false, so the host never handles an error and the caller's own handler
        /// decides.
        /// </summary>
        public bool HandleCloudError(ApiException error) { CloudErrors.Add(error); return false; }
        public Task RestartUserAppOnlyAsync() => Task.CompletedTask;
        public Task RestartBridgeAndUserAppAsync() => Task.CompletedTask;

        internal sealed class Init : InitManager
        {
            /// <summary>
            /// Storage is set in the constructor, so nothing touches the device's files.
            /// </summary>
            public Init(IPlatformApp app) : base(app) { LocalStorage = new MemoryStorage(); }
            protected override Task<bool> PrepareBridgeStartAsync(CancellationToken ctoken) => Task.FromResult(true);
            protected override AsyncConnection CreateSessionProxyConnection(string url, string token) => null;
            protected override void AttachBridgeConnectionObservers() { }
            protected override void DetachBridgeConnectionObservers() { }
        }

        internal sealed class MemoryStorage : LocalStorage
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            readonly Dictionary<string, JObject> files = new Dictionary<string, JObject>();

            /// <summary>
            /// Casts the stored object, so a type mismatch throws. For example, after PutInt("k",
            /// 5), GetLong("k") throws InvalidCastException, because a boxed int cannot unbox as
            /// long.
            /// </summary>
            T Get<T>(string key, T fallback) => values.TryGetValue(key, out var v) ? (T)v : fallback;
            public override Task<JObject> LoadJsonAsync(string filename) => Task.FromResult(files.TryGetValue(filename, out var j) ? j : null);
            /// <summary>
            /// JObject.FromObject snapshots the data at save time. Load then returns that same
            /// JObject instance each time.
            /// </summary>
            public override Task<bool> SaveJsonAsync(string filename, object data) { files[filename] = JObject.FromObject(data); return Task.FromResult(true); }
            /// <summary>
            /// Returns false when no such file was saved.
            /// </summary>
            public override Task<bool> DeleteJsonAsync(string filename) => Task.FromResult(files.Remove(filename));
            public override bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
            public override float GetFloat(string key) => Get(key, 0f);
            public override int GetInt(string key) => Get(key, 0);
            public override long GetLong(string key) => Get(key, 0L);
            public override string GetString(string key) => Get<string>(key, null);
            public override byte[] GetBytes(string key) => Get<byte[]>(key, null);
            public override void PutBoolean(string key, bool value) => values[key] = value;
            public override void PutFloat(string key, float value) => values[key] = value;
            public override void PutInt(string key, int value) => values[key] = value;
            public override void PutLong(string key, long value) => values[key] = value;
            public override void PutString(string key, string value) => values[key] = value;
            public override void PutBytes(string key, byte[] value) => values[key] = value;
            public override void Remove(string key) => values.Remove(key);
            /// <summary>
            /// Empties both the key-value store and the JSON files.
            /// </summary>
            public override void ClearAll() { values.Clear(); files.Clear(); }
        }
    }
}
