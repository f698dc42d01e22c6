/// <summary>
/// ProtocolError whose Name is a fixed looked-up string instead of the constructor's name argument;
/// Level is also looked up.
/// </summary>
internal class DefaultNamedDevice : ProtocolError
{
    public override string Name => displayName;

    private readonly string displayName = ResourceStrings.Lookup(35726);

    public DefaultNamedDevice(string name) :
        base(name, false)
    {
        Level = ResourceStrings.Lookup(7493);
    }
}
