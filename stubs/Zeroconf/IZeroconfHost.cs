// Replacement for the Zeroconf library (namespace Zeroconf): a resolved host and its services.
using System.Collections.Generic;
using System.Text;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public interface IService
    {
        /// <summary>The service type, e.g. "_hue._tcp.local.".</summary>
        string Name { get; }
        /// <summary>The instance's own label, e.g. "Bridge 1".</summary>
        string InstanceName { get; }
        int Port { get; }
        /// <summary>TXT records: one dictionary per record, key to raw value.</summary>
        IReadOnlyList<IReadOnlyDictionary<string, TxtValue>> RawProperties { get; }
    }

    /// <summary>One TXT value; Value is null for a key given without "=".</summary>
    public class TxtValue
    {
        public TxtValue(byte[] value)
        {
            Value = value;
        }

        public byte[] Value { get; }

        public string GetString(Encoding encoding) => encoding.GetString(Value);
    }
}
