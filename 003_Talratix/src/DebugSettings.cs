/*
 * Holds a single flag that turns logging on or off.
 */
namespace Talratix
{
    class DebugSettings
    {
        public bool EnableLogs { get; set; }
    }
}
