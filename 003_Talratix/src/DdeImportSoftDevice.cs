/*
 * Plain data for one row of the import list: name, icon link, localized source and status text,
 * version and protocol.
 */
using System;

namespace Talratix
{
    class DdeImportSoftDevice
    {
        public string Name { get; set; }
        public string IconUrl { get; set; }
        public string Source { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string ProtocolId { get; set; }
    }
}
