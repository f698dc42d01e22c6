/// <summary>
/// Base of the parts of an adapter session that act for its EdgeClient (Client), each under its own
/// name.
/// </summary>
internal abstract class AdapterBase
{
    protected readonly EdgeClient Client;

    private readonly string name;

    protected AdapterBase(EdgeClient client, string name)
    {
        Client = client;
        this.name = name;
    }

    /// <summary>
    /// The part's panel definitions: the client's metadata under the part's name, walked by
    /// JsonPathValidator (panel, section, name) and updated with the values written.
    /// </summary>
    public Newtonsoft.Json.Linq.JObject GetPermissions()
    {
        return (Newtonsoft.Json.Linq.JObject)Client.Metadata[name];
    }
}
