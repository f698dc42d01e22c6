/*
 * Value types for a parsed mapper message: DataValue pairs a value with its ValueDataType, and
 * ParsedMapperMessage holds the source names, update type and value. Both override Equals field by
 * field, so two separate parses of the same message compare equal.
 */
using System.Collections.Generic;

namespace Talratix.Model
{
    internal class DataValue
    {
        public MapperAction.ValueDataType ValueDataType { get; set; }
        public object Value { get; set; }

        public override bool Equals(object obj)
        {
            // Value is compared with EqualityComparer<object>.Default, which calls the stored
            // object's own Equals. Boxed numbers therefore match by value, but reference-type
            // values without an Equals override match only by identity.
            return obj is DataValue value &&
                   ValueDataType == value.ValueDataType &&
                   EqualityComparer<object>.Default.Equals(Value, value.Value);
        }

        public override int GetHashCode()
        {
            // The hash starts from a fixed seed, then for each field multiplies the running hash
            // by a constant and adds that field's hash; overflow wraps silently in the default
            // unchecked context.
            var hashCode = 2075760404;
            hashCode = hashCode * -1521134295 + ValueDataType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(Value);
            return hashCode;
        }
    }

    /**
     * Parses a message from a MapperDevice into something structured so it can be processed by the
     * mapper to set the related AppVars.
     */
    internal class ParsedMapperMessage
    {
        public List<string> SourceDeviceLinkNames { get; } = new List<string>();
        public ActionTarget.Type UpdateSourceType { get; set; }
        public string SourceAppVarName { get; set; }
        public string SourceDeviceServiceName { get; set; }
        public string SourceDevicePVarName { get; set; }
        public DataValue Value { get; set; }

        /// <summary>
        /// Compares without regard to order: the counts must be equal and every item of one must be
        /// found in two, so ["a","b"] matches ["b","a"]. Duplicates are not counted, so
        /// ["a","a","b"] also matches ["a","b","b"].
        /// </summary>
        private bool CompareListContents(List<string> one, List<string> two)
        {
            if (one.Count != two.Count)
            {
                return false;
            }

            foreach (string s in one)
            {
                if (!two.Contains(s))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            // A null or differently typed obj fails the pattern match and gives false; the link
            // names are compared through CompareListContents rather than by list reference.
            return obj is ParsedMapperMessage message &&
                   UpdateSourceType == message.UpdateSourceType &&
                   SourceAppVarName == message.SourceAppVarName &&
                   CompareListContents(SourceDeviceLinkNames, message.SourceDeviceLinkNames) &&
                   SourceDeviceServiceName == message.SourceDeviceServiceName &&
                   SourceDevicePVarName == message.SourceDevicePVarName &&
                   EqualityComparer<DataValue>.Default.Equals(Value, message.Value);
        }

        public override int GetHashCode()
        {
            var hashCode = 1341072854;
            hashCode = hashCode * -1521134295 + UpdateSourceType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceAppVarName);
            hashCode = hashCode * -1521134295 + EqualityComparer<List<string>>.Default.GetHashCode(SourceDeviceLinkNames);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceDeviceServiceName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceDevicePVarName);
            hashCode = hashCode * -1521134295 + EqualityComparer<DataValue>.Default.GetHashCode(Value);
            return hashCode;
        }
    }
}
