namespace LanriLio.Bridge.Protocols.Hue.Lib.Model
{
    /// <summary>
    /// Status values the bridge reports in a collection's "info" entry.
    /// </summary>
    static class Error
    {
        /// <summary>The "info" value while the bridge is still searching for new devices.</summary>
        public const string ERROR_QUERY_TYPE_INVALID = "active";
    }
}
