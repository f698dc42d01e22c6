using System.Collections.Generic;

namespace Talratix
{
    /// <summary>
    /// The variable types of the device-definition editor ("string", "integer enum", ...) and
    /// the fields each shows. An enum type is its schema type with " enum" appended.
    /// </summary>
    internal static class VariableConfig
    {
        const string EnumSuffix = " enum";

        public static readonly Dictionary<string, VariableTypeConfig> TypeConfig = new Dictionary<string, VariableTypeConfig>
        {
            ["string"] = new VariableTypeConfig { showAccess = true, showMinMaxLen = true },
            ["integer"] = new VariableTypeConfig { showAccess = true, showMinMax = true, showUnit = true },
            ["number"] = new VariableTypeConfig { showAccess = true, showMinMax = true, showUnit = true },
            ["object"] = new VariableTypeConfig { showAccess = true, showElements = true },
            ["string enum"] = new VariableTypeConfig { showAccess = true, showEnum = true },
            ["integer enum"] = new VariableTypeConfig { showAccess = true, showEnum = true, showUnit = true },
            ["number enum"] = new VariableTypeConfig { showAccess = true, showEnum = true, showUnit = true },
            ["object enum"] = new VariableTypeConfig { showAccess = true, showEnum = true },
            ["bytearray"] = new VariableTypeConfig { showAccess = true, showMinMaxLen = true },
            ["boolean"] = new VariableTypeConfig { showAccess = true },
        };

        /// <summary>
        /// The types a leaf may take: only pvars and command results may be objects.
        /// </summary>
        public static List<string> GetTypeValues(DdeContext context, NodeLeafTarget target)
        {
            var types = new List<string> { "string", "integer", "number", "string enum", "integer enum", "number enum", "bytearray" };
            if (target == NodeLeafTarget.PVar || target == NodeLeafTarget.CommandResult)
                types.Add("object");
            return types;
        }

        /// <summary>
        /// The JSON schema type of an editor type: "integer enum" is written as "integer".
        /// </summary>
        public static string ToSchemaType(string editorType)
        {
            return editorType != null && editorType.EndsWith(EnumSuffix)
                ? editorType.Substring(0, editorType.Length - EnumSuffix.Length)
                : editorType;
        }
    }
}
