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
}
