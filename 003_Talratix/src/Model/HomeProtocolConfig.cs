/*
 * Wraps a protocol's config object. When it has a controllerId, that value's text becomes Value
 * and IsControllerId turns true; otherwise Value stays null and the flag stays false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp.Extensions;

namespace Talratix.Model
{
    internal class HomeProtocolConfig
    {
        public const string ControllerIdKey = "controllerId";

        public bool IsControllerId { get; }

        public string Value { get; private set; }

        public HomeProtocolConfig(JObject data)
        {
            if(data[ControllerIdKey] != null)
            {
                Value = data[ControllerIdKey].ToString();
                IsControllerId = true;
            }
        }
    }
}
