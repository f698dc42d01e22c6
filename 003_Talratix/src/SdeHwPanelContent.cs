/*
 * Wraps a hardware panel JSON object. HasHwPanel is false for null or for an object with no
 * properties.
 */
using Newtonsoft.Json.Linq;

namespace Talratix
{
    class SdeHwPanelContent
    {
        public JObject HwPanel { get; }
        public bool HasHwPanel => HwPanel != null && HwPanel.Count > 0;

        public SdeHwPanelContent(JObject hwPanel)
        {
            HwPanel = hwPanel;
        }
    }
}
