using LanriLio;

/// <summary>
/// Acknowledgement format.
/// </summary>
internal class AckMessage : SessionMessage
{
    public const string TypeName = "ack";

    /// <summary>
    /// Only the type name is set; no extra data fields are added.
    /// </summary>
    public AckMessage() :
    base(TypeName)
    {

    }
}
