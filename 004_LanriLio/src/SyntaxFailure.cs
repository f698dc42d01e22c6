/// <summary>
/// A script error of the class ScriptHost maps to this name.
/// </summary>
class SyntaxFailure : ScriptFailure
{
    public override string Name => ResourceStrings.Get(49008);

    public SyntaxFailure(string message) : base(message) { }
}
