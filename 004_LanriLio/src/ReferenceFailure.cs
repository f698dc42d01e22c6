/// <summary>
/// A script error of the class ScriptHost maps to this name.
/// </summary>
class ReferenceFailure : ScriptFailure
{
    public override string Name => ResourceStrings.Get(48961);

    public ReferenceFailure(string message) : base(message) { }
}
