using Newtonsoft.Json.Linq;
using Talratix.Model;
using Talratix.ViewModel;
using Xunit;

namespace Talratix.Tests.ViewModel
{
    public class ViewModelRuleTests
    {
        /// <summary>
        /// The layout editor saves a widget's labels inside its user strings and reads them back from there.
        /// </summary>
        [Fact]
        public void WidgetLabelsSurviveSaveAndLoadThroughUserStrings()
        {
            var props = (IndicatorLightElementProperties)ElementProperties.GetDefault(InterfaceElement.WidgetKind.IndicatorLight);
            props.PrimaryLabel = "Running";
            props.SecondaryLabel = "Idle";

            var saved = JObject.FromObject(props);
            var loaded = (IndicatorLightElementProperties)ElementProperties.Build(InterfaceElement.WidgetKind.IndicatorLight, saved);

            Assert.Equal("Running", (string)saved[ElementProperties.UserStringsKey][ElementProperties.PrimaryLabelKey]);
            Assert.Equal(("Running", "Idle"), (loaded.PrimaryLabel, loaded.SecondaryLabel));
            Assert.Equal(props.PrimaryColor, loaded.PrimaryColor);
        }

        /// <summary>
        /// A studio screen reloads its public info when the cloud's hash changed elsewhere, not for its own save.
        /// </summary>
        [Fact]
        public void PublicInfoHashReloadsOnlyForChangesMadeElsewhere()
        {
            Assert.Equal((true, "h2"), ToPair(StudioUtil.UpdateHash("h1", "h2", true, false)));
            Assert.Equal((false, "h2"), ToPair(StudioUtil.UpdateHash("h1", "h2", true, true)));
            Assert.Equal((false, "h1"), ToPair(StudioUtil.UpdateHash("h1", "h1")));
            Assert.Equal((false, "h1"), ToPair(StudioUtil.UpdateHash("h1", null, true)));
        }

        static (bool, string) ToPair(System.Tuple<bool, string> t) => (t.Item1, t.Item2);
    }
}
