using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Xml.Linq;

/// <summary>
/// One page (an entry of a device description document) found by LAN discovery; ResourceCache
/// keeps one per page id, with its parent page when it is nested.
/// </summary>
internal class CatalogClient
{
    private readonly HttpClient http;

    public string Id { get; }

    public Uri Location { get; set; }

    public RemoteDocument Document { get; set; }

    public XElement Element { get; private set; }

    public CatalogClient Parent { get; }

    public string LastUpdated { get; }

    /// <summary>
    /// The socket server that receives this page's event requests (set when the page is found).
    /// </summary>
    public SocketServer Server { get; set; }

    /// <summary>
    /// Raised with the text of each event request the socket server received for this page.
    /// </summary>
    public event EventHandler<string> Notified;

    public CatalogClient(HttpClient http, string id, Uri location, RemoteDocument document, XElement element, CatalogClient parent, string lastUpdated)
    {
        this.http = http;
        Id = id;
        Location = location;
        Document = document;
        Element = element;
        Parent = parent;
        LastUpdated = lastUpdated;
    }

    /// <summary>
    /// Takes this page's element again from the current Document (found by its id), so a page kept
    /// from an earlier scan reflects the newly fetched description.
    /// </summary>
    public void Reload()
    {
        Element = Document.Root.DescendantsAndSelf().FirstOrDefault(e => e.Element(Document.E + ResourceStrings.Lookup(17829))?.Value == Id) ?? Element;
    }

    /// <summary>
    /// Hands an event request received for this page to the page's listeners.
    /// </summary>
    public Task ParseAndNotifyAsync(string request)
    {
        Notified?.Invoke(this, request);
        return Task.CompletedTask;
    }
}
