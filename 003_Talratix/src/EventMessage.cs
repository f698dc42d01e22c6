/*
 * Plain data holder for a message: source and destination names with their owners, a topic path,
 * and two JSON payloads.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Talratix
{
    class EventMessage
    {
        public string src;
        public string srcOwnerName;
        public string dst;
        public string dstOwnerName;
        public List<string> topic;
        public JObject data;
        public JObject bindData;
    }
}
