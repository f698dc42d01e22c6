/// <summary>
/// A script error of the class ScriptHost maps to this name.
/// </summary>
class RangeFailure : ScriptFailure
{
    public override string Name => ResourceStrings.Get(48986);

    public RangeFailure(string message) : base(message) { }
}
