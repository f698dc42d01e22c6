/// <summary>
/// A script error of the class ScriptHost maps to this name.
/// </summary>
class TypeFailure : ScriptFailure
{
    public override string Name => ResourceStrings.Get(49020);

    public TypeFailure(string message) : base(message) { }
}
