/*
 * RemoteDocument downloads an XML document once over HTTP, decodes it as UTF-8, parses it and
 * keeps its root and root namespace for element lookups; its accessors stay null until FetchAsync
 * completes. ResourceCache keeps one CatalogClient per object name in a concurrent dictionary.
 * Each new client is built from a document, an element and an optional parent found by name in the
 * same dictionary, so a parent must be added before its children to be linked.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

class RemoteDocument
{
    private readonly Uri _uri;
    private string _rawXml;
    private XDocument _doc;
    private XElement _root;
    private XNamespace _e;

    public Uri Uri => _uri;

    public RemoteDocument(Uri uri)
    {
        _uri = uri;
    }

    public async Task FetchAsync(TimeSpan? timeout = null)
    {
        // Once the body is stored, later calls return without another request.
        if (_rawXml != null) return;

        using (var client = new HttpClient())
        {
            if (timeout != null) client.Timeout = timeout.Value;

            var byteArray = await client.GetByteArrayAsync(Uri);
            _rawXml = Encoding.UTF8.GetString(byteArray);
            _doc = XDocument.Parse(_rawXml);
            _root = _doc.Root;
            // Matchlist combines this root namespace with "matchList", so the lookup works when
            // the document uses a default namespace.
            _e = _root.Name.Namespace;
        }
    }

    public string RawXml => _rawXml; 
    public XNamespace E => _e;
    public XElement Root => _root;
    /// <summary>
    /// This needs FetchAsync to have completed first, because _doc is null before then.
    /// </summary>
    public XElement Matchlist => _doc.Root.Element(_e + "matchList");
}

class ResourceCache
{
    private readonly HttpClient _httpClient;

    /// <summary>
    /// This is a cache in the sense that the same object can be retrieved over and over
    /// again at no extra requests to HTTP. It doesn't cache in the traditional sense where
    /// the value "expires" or gets revalidated against a third party.
    /// </summary>
    private ConcurrentDictionary<string, CatalogClient> _matchDictionary = new ConcurrentDictionary<string, CatalogClient>();

    public ResourceCache(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public CatalogClient Find(string objectName)
    {
        // An unknown name gives null rather than an exception.
        if (!_matchDictionary.TryGetValue(objectName, out var match)) return null;
        return match;
    }


    public CatalogClient GetOrCreate(string objectName, Uri moduleUri, RemoteDocument document, XElement xmlElement, string parentName, string lastUpdated)
    {
        // If the name is already present, the stored client is returned and these arguments are
        // ignored. A new CatalogClient is built only for a missing name.
        return _matchDictionary.GetOrAdd(
            objectName,
            AddMatch(moduleUri, document, xmlElement, parentName, lastUpdated));
    }

    private Func<string, CatalogClient> AddMatch(Uri moduleUri, RemoteDocument document, XElement xmlElement, string parentName, string lastUpdated)
    {
        return value =>
        {
            CatalogClient givenMatch = null;

            // A null or not-yet-added parent name leaves the parent null.
            if (parentName != null)
            {
                _matchDictionary.TryGetValue(parentName, out givenMatch);
            }
            return new CatalogClient(_httpClient, value, moduleUri, document, xmlElement, givenMatch, lastUpdated);
        };
    }
    internal void Clear()
    {
        _matchDictionary.Clear();
    }
}
