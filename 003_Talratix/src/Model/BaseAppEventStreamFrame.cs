/*
 * Base for event stream frames; keeps the raw message in OriginalData.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    class BaseAppEventStreamFrame
    {
        public JObject OriginalData;
        public BaseAppEventStreamFrame(JObject msg){
            OriginalData = msg;
        }
    }
}
