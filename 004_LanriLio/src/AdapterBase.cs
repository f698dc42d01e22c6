/// <summary>
/// Base of the parts of an adapter session that act for its EdgeClient (f), each under its own
/// name.
/// </summary>
internal abstract class AdapterBase
{
    protected readonly EdgeClient f;

    private readonly string name;

    protected AdapterBase(EdgeClient policy, string name)
    {
        f = policy;
        this.name = name;
    }

    /// <summary>
    /// The part's panel definitions: the client's metadata under the part's name, walked by
    /// JsonPathValidator (panel, section, name) and updated with the values written.
    /// </summary>
    public Newtonsoft.Json.Linq.JObject GetPermissions()
    {
        return (Newtonsoft.Json.Linq.JObject)f.Metadata[name];
    }
}
