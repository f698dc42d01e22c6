using Newtonsoft.Json.Linq;

/// <summary>
/// A panel variable's current value (Undefined while none is set) and when it was set, in Unix
/// milliseconds.
/// </summary>
internal class PVarValue
{
    public JToken Value;

    public long Ts;
}
