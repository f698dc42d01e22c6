// Replacement for the Zeroconf library (namespace Zeroconf): what one browse asks for.
using System;

namespace Zeroconf
{
    public enum ScanQueryType
    {
        Ptr,
    }

    public class ResolveOptions
    {
        public ResolveOptions(string protocol)
        {
            Protocol = protocol;
        }

        /// <summary>The service type browsed for, e.g. "_hue._tcp.local.".</summary>
        public string Protocol { get; }

        /// <summary>How long to listen; Timeout.InfiniteTimeSpan listens until cancelled.</summary>
        public TimeSpan ScanTime { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>True: the query is sent again each QueryInterval while listening.</summary>
        public bool AllowOverlappedQueries { get; set; }

        public ScanQueryType ScanQueryType { get; set; } = ScanQueryType.Ptr;
    }
}
