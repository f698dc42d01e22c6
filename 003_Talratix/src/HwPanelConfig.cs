/*
 * Lists the property types that a protocol's hardware panel may use.
 */
namespace Talratix
{
    internal class HwPanelConfig
    {
        /// <summary>
        /// The constructor always overwrites this, even with null.
        /// </summary>
        public readonly string[] AllowedPvarTypes = new string[] { };
        public HwPanelConfig(string[] allowedPVarTypes)
        {
            AllowedPvarTypes = allowedPVarTypes;
        }
        /// <summary>
        /// One array object is shared by every caller that passes it.
        /// </summary>
        public static readonly string[] AllPvarTypes = new[] {"boolean", "integer", "integer enum", "number", "number enum", "object", "string", "string enum", "bytearray"};
    }
}
