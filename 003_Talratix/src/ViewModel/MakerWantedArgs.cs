/*
 * Plain property bag that groups descriptive strings and a protocol identifier with a hardware
 * identifier held as an unparsed JSON object.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
    class MakerWantedArgs
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ModelNumber { get; set; }
        public string Desc { get; set; }
        public string ProtocolId { get; set; }
        public JObject HwId { get; set; }
    }
}
