using Talratix.ViewModel;
using Newtonsoft.Json.Linq;

namespace Talratix
{
    static class BridgeUtil
    {
        public static JObject CreateMessage(JObject data)
        {
            // The message envelope is fixed: format 1 from "dalvadex" to "lanriLio", with the
            // caller's object as data.
            var ldm = AppContext.LocalDataModel;
            return new JObject
            {
                ["format"] = (long)1,
                ["src"] = "dalvadex",
                ["dst"] = "lanriLio",
                ["data"] = data,
            };
        }
    }
}
