using LanriLio;

/// <summary>
/// An error that belongs to the script: it keeps its name and message when it is handed back to
/// the script (ScriptHost.HandleScriptException) or to the cloud (ErrorResponseBuilder). The name
/// is that of the script's own error class; subclasses name the more specific ones.
/// </summary>
class ScriptFailure : LanriLioError
{
    public override string Name => ResourceStrings.Get(7648);

    public ScriptFailure(string message) : base(message, true) { }
}
