using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The app started as the example starts it, against the cloud stand-in serving the sample data plus an app with
    /// a dashboard, a panel, device links and message mappings and a device with a soft panel; logged in on start.
    /// </summary>
    public abstract class DetailRun : PhoneRun
    {
        /// <summary>
        /// One owner JSON serves as owner, author and actor, so every detail names the same sample
        /// user.
        /// </summary>
        const string Owner = "{'username':'sample','fullName':'Sample User'}";
        /// <summary>
        /// The two links resolve to Lamp and to the Camera device cloned below. Mapping rules name
        /// them by linkName ("lamp", "cam"), not by device name.
        /// </summary>
        const string Links = "[{'linkName':'lamp','linkedDeviceName':'Lamp','linkedDeviceOwnerName':'sample','softDeviceName':'Lamp'},"
            + "{'linkName':'cam','linkedDeviceName':'Camera','linkedDeviceOwnerName':'sample','softDeviceName':'Camera'}]";
        /// <summary>
        /// TYPE, MODEL and NAME are placeholders filled in by ordinal, case-sensitive Replace. The
        /// lowercase "type" and "name" keys are therefore left alone, but none of the placeholder
        /// words may appear anywhere else in this template.
        /// </summary>
        const string Activity = "{'type':'TYPE','timestamp':1700000100000,'order':1,'model':{'type':'MODEL','name':'NAME','owner':" + Owner + "},'data':{'actor':" + Owner + "}}";

        /// <summary>
        /// props goes right after pageNumber, so it must be empty or start with a comma.
        /// </summary>
        static string Widget(string kind, int page, string iface, string props) =>
            "{'interfaceType':'" + iface + "','widgetType':'" + kind + "','elementProperties':{'width':100,'height':40,'pageNumber':" + page + props + "}}";

        /// <summary>
        /// element is the rule's trailing 'widget' or 'message' member, written as a complete JSON
        /// member.
        /// </summary>
        static string Rule(int id, string op, string target, string element, bool follow = false) =>
            "{'mappingId':" + id + ",'enabled':true,'follow':" + (follow ? "true" : "false") + ",'action':{'operation':'" + op + "','target':" + target
            + ",'valueSource':'Input','valueDescriptor':{'dataType':'String','constraintType':'None'}}," + element + "}";

        /// <summary>
        /// highestMappingId matches the last rule's id. Rules 1-3 are widgets on page 0 and the
        /// video widget is alone on page 1. Rules 5 and 6 are messages, not widgets.
        /// </summary>
        static readonly string Mapper = "{'schemaVersion':'1.0','highestMappingId':6,'mappings':["
            + Rule(1, "Set", "{'targetType':'AppVar','appVarName':'dusk'}", "'widget':" + Widget("ToggleSwitch", 0, "widgetIn", ",'primaryColor':'#2196F3'")) + ","
            + Rule(2, "ExecuteCommand", "{'targetType':'DeviceCommand','deviceLinkName':'lamp','serviceName':'light','commandName':'blink','commandArgs':[{'paramName':'times','dataType':'Integer','value':'2'}]}",
                "'widget':" + Widget("Button", 0, "widgetIn", ",'primaryColor':'#2196F3','textColor':'#FFFFFF','userStrings':{'primaryLabel':'Blink'}")) + ","
            + Rule(3, "Get", "{'targetType':'DevicePVar','deviceLinkName':'lamp','serviceName':'light','pVarName':'temp'}", "'widget':" + Widget("StringDisplay", 0, "widgetOut", ",'textColor':'#000000','textSize':14"), true) + ","
            + Rule(4, "Get", "{'targetType':'DevicePVar','deviceLinkName':'cam','serviceName':'camera','pVarName':'stream'}", "'widget':" + Widget("VideoDisplay", 1, "widgetOut", ""), true) + ","
            + Rule(5, "Get", "{'targetType':'AppVar','appVarName':'alert'}", "'message':{'interfaceType':'messageIn','messageType':'androidNotificationIn','messageProperties':{'appName':'Mail'}}", true) + ","
            + Rule(6, "Set", "{'targetType':'AppVar','appVarName':'mail'}", "'message':{'interfaceType':'messageOut','messageType':'emailOut','messageProperties':{'to':'','messageSubject':'Dusk','messageBody':'On'}}")
            + "],'presentation':{'controlPanel':{'pageDescriptors':[{'pageName':'Main','pageNumber':0,'pageHeight':400,'backgroundColor':'#FFFFFF'},"
            + "{'pageName':'Camera','pageNumber':1,'pageHeight':400,'backgroundColor':'#FFFFFF'}]}}}";

        /// <param name="bridge">Whether the home map keeps the sample's bridge (the video widget reaches its camera through it).</param>
        protected DetailRun(bool bridge = false)
        {
            var map = (JObject)Data["homeMap"];
            map["apps"][0]["deviceLinks"] = JArray.Parse(Links);
            // Deep-cloned so that renaming it leaves the Lamp device as it was.
            var camera = (JObject)map["devices"][0].DeepClone();
            camera["name"] = camera["addr"] = camera["softDeviceName"] = "Camera";
            ((JArray)map["devices"]).Add(camera);
            // Without the flag, the home map has no bridges at all.
            if (!bridge)
                map["bridges"] = new JArray();
            // availableVersion 1.1.0 differs from currentVersion 1.0.0.
            Data["Home/GetHomeAppDetail"] = JObject.Parse("{'name':'NightLight','owner':" + Owner + ",'releaseStatus':'production','apiVersion':3,'deviceLinks':" + Links
                + ",'appInterfaceDef':{'name':'directional-app-interface','mapping':{'⇧':'up'}},'mapperDef':" + Mapper
                + ",'shares':[],'currentVersion':{'version':'1.0.0'},'availableVersion':{'version':'1.1.0','changeLog':'Dimmer'},'notificationSettings':{'emailAlerts':true}}");
            // level is read-write, limited to 0..100 and shown with its unit: 40 becomes "40 %".
            // temp is read-only. power's volts element shows as "volts: 230 V". blink's times is
            // limited to 1..5. configService names the 'setup' service, whose room is the
            // configuration page's field.
            Data["Home/GetHomeDeviceDetail"] = JObject.Parse("{'name':'Lamp','owner':" + Owner + ",'configService':'setup','softPanel':{"
                + "'light':{'pVars':{'level':{'type':'integer','access':'rw','minimum':0,'maximum':100,'unit':'%'},'temp':{'type':'number','access':'r'},'power':{'type':'object','access':'r','elements':{'volts':{'type':'number','unit':'V'}}}},"
                + "'cmds':{'blink':{'params':{'times':{'type':'integer','minimum':1,'maximum':5}},'result':{'type':'string'}}}},"
                + "'setup':{'pVars':{'room':{'type':'string','access':'rw'}}}},"
                + "'currentVersion':{'version':'1.0.0','releaseStatus':'production','author':" + Owner + "},"
                + "'availableVersions':[{'version':'1.1.0','releaseStatus':'production','changeLog':'Faster','author':" + Owner + "}],"
                + "'notificationSettings':{'emailAlerts':false}}");
            // Each value is [service, pVar, value, timestamp in ms], pushed once the device is
            // opened.
            Data["ws:openDevice"] = JObject.Parse("{'events':[{'src':'Lamp','srcOwnerName':'sample','data':{'type':'softPanelPVarValuesEvent','connectionId':1,"
                + "'pVarValues':[['light','level',40,1700000000000],['light','temp',21.5,1700000000000],['light','power',{'volts':230},1700000000000],['setup','room','study',1700000000000]]}}]}");
            // These feed the Get rules: the camera stream for rule 4 and the lamp temp for rule 3.
            Data["ws:openApp"] = JObject.Parse("{'events':[{'src':'Camera','srcOwnerName':'sample','data':{'type':'softPanelPVarValuesEvent','connectionId':1,"
                + "'pVarValues':[['camera','stream','rtsp://camera.local/cam',1700000000000]]}},"
                + "{'src':'Lamp','srcOwnerName':'sample','data':{'type':'softPanelPVarValuesEvent','connectionId':1,'pVarValues':[['light','temp',21.5,1700000000000]]}}]}");
            Data["ws:execSoftPanelCmdCommand"] = JObject.Parse("{'result':'blinked'}");
            Data["Activities/FindAppActivityStream"] = JObject.Parse("{'activities':[" + Activity.Replace("TYPE", "appStarted").Replace("MODEL", "appProcess").Replace("NAME", "NightLight") + "]}");
            Data["Activities/FindDeviceActivityStream"] = JObject.Parse("{'activities':[" + Activity.Replace("TYPE", "deviceAdded").Replace("MODEL", "device").Replace("NAME", "Lamp") + "]}");
            Data["Circles/GetCircleUsers"] = JObject.Parse("{'circleUsers':[{'user':{'username':'friend','fullName':'Friend'},'email':'friend@example.org'}]}");
            // Both name checks share one answer with no codes, and the rename test goes through to
            // the server with it.
            Data["Home/CheckAppName"] = Data["Home/CheckDeviceName"] = JObject.Parse("{'codes':[]}");

            LogIn();
            // The app card's title showing means the home map has loaded, and the tests start from
            // there.
            Assert.Contains("#title_text \"NightLight\"", ShowUntil("#title_text \"NightLight\""));
        }
    }
}
