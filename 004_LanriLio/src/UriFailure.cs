/// <summary>
/// A script error of the class ScriptHost maps to this name.
/// </summary>
class UriFailure : ScriptFailure
{
    public override string Name => ResourceStrings.Get(49002);

    public UriFailure(string message) : base(message) { }
}
