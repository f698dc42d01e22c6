/*
 * Keeps a JSON object in a file under StoragePaths.FilesRoot and lets callers read and write it by
 * key or as a whole document. The first public call that runs opens the file, parses it, and keeps
 * the stream, reader and writers open. Each public operation runs under one AsyncLock, so loading
 * and rewriting never overlap. Every change truncates the file and writes the whole object again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LanriLio.Util;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class JsonFileStore : IDisposable
{
    private static readonly Logger logger = Logger.GetInstance("LanriLio", "SimpleStore");

    public string FileName { get; private set; }

    public JsonSerializer Serializer { get; }

    /// <summary>
    /// Set only after a successful load, so a failed load leaves it false and the next call tries
    /// again.
    /// </summary>
    private bool ready;
    private JsonTextWriter writer;
    private JObject json;

    private bool _disposed;
    private FileStream stream;
    private StreamReader reader;
    private StreamWriter sw;
    /// <summary>
    /// Serializes every public operation, which also keeps LoadAsync from running twice at once.
    /// </summary>
    private readonly AsyncLock _lock;

    public JsonFileStore(string ip)
    {
        Serializer = new JsonSerializer();
        _lock = new AsyncLock();
        FileName = ip;
        Serializer.Converters.Add(new AxJsonConverter());
    }

    // This method must be called prior to any others.
    private async Task LoadAsync()
    {
        if (ready)  // Idempotence
            return;

        string dir = StoragePaths.FilesRoot;
        string path = Path.Combine(dir, FileName);
        try
        {
            Directory.CreateDirectory(dir);
            // OpenOrCreate makes a missing file start empty, and FileShare.Read still lets others
            // open the file for reading while this handle writes.
            stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            reader = new StreamReader(stream);
            // The reader and writers share one stream, and AutoFlush passes serializer output on
            // to the stream at each write.
            sw = new StreamWriter(stream) { AutoFlush = true };
            writer = new JsonTextWriter(sw) { Formatting = Formatting.None };
            var content = await reader.ReadToEndAsync();
            try
            {
                json = JObject.Parse(content);
            }
            catch (JsonReaderException)
            {
                // Content that fails to parse becomes an empty object in memory, and the next
                // write replaces the file with it.
                json = new JObject();
            }
        }
        catch (Exception e)
        {
            // Releases whatever was opened before failing, then rethrows as
            // InvalidOperationException with the path and cause.
            sw?.Dispose();
            reader?.Dispose();
            stream?.Dispose();
            string msg = $"{path} file open or initialize error: " + e;
            logger.Error(msg);
            throw new InvalidOperationException(msg);
        }
        ready = true;
    }

    public async Task SetValueAsync(string key, object value)
    {
        if (_disposed)
            throw new ObjectDisposedException("SimpleStore");

        using (await _lock.LockAsync())
        {
            if (!ready)
                await LoadAsync();

            // Modify JSON object
            json[key] = JObject.FromObject(value, Serializer);

            // Write to file
            stream.SetLength(0);
            // The value was already converted with Serializer, so this plain serializer only
            // writes the tree over the truncated file.
            var n = new JsonSerializer();
            n.Serialize(writer, json);
            await stream.FlushAsync();
        }
    }

    public async Task<T> GetValueAsync<T>(string key)
    {
        if (_disposed)
            throw new ObjectDisposedException("SimpleStore");

        using (await _lock.LockAsync())
        {
            if (!ready)
                await LoadAsync();

            // A missing key gives null, which is reported as KeyNotFoundException.
            JObject o = (JObject) json[key];
            if (o == null) throw new KeyNotFoundException();
            return o.ToObject<T>(Serializer);
        }
    }

    /// <summary>
    /// Only a missing key yields default, for example null for a class or 0 for int. Other
    /// exceptions still propagate.
    /// </summary>
    public async Task<T> TryGetValueAsync<T>(string key)
    {
        try
        {
            return await GetValueAsync<T>(key);
        }
        catch (KeyNotFoundException)
        {
            return default;
        }
    }

    public async Task<JObject> GetDocumentAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException("SimpleStore");

        using (await _lock.LockAsync())
        {
            if (!ready)
                await LoadAsync();

            // Returns the stored object itself, so later SetValueAsync calls change what the
            // caller holds.
            return json;
        }
    }

    public async Task SetDocumentAsync(JObject document)
    {
        if (_disposed)
            throw new ObjectDisposedException("SimpleStore");

        using (await _lock.LockAsync())
        {
            if (!ready)
                await LoadAsync();

            // Replace JSON object
            json = document;

            // Write to file
            stream.SetLength(0);
            // The supplied document becomes the stored object, and the file is rewritten from it.
            var n = new JsonSerializer();
            n.Serialize(writer, json);
            await stream.FlushAsync();
        }
    }

    public async Task ClearAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException("SimpleStore");

        using (await _lock.LockAsync())
        {
            if (!ready)
                await LoadAsync();

            // Empty JSON object
            json = new JObject();

            // Write to file
            stream.SetLength(0);
            // The file is left at zero bytes, with nothing serialized into it.
            await stream.FlushAsync();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls do nothing. After the first call, every public async method throws
        // ObjectDisposedException.
        if (_disposed)
            return;

        if (disposing)
        {
            sw?.Dispose();
            reader?.Dispose();
            stream?.Dispose();
        }

        _disposed = true;
    }
}
