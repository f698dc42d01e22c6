/*
 * Parses one event frame of an app event stream from a JSON message into read-only properties,
 * after the base frame has read its own fields. The eventType string is mapped onto
 * AppEventStreamType case by case. An unlisted type triggers DebugAlert.Fail and leaves EventType
 * at the enum's default value. Key joins the resource and the owner into one text value.
 */
namespace Talratix.Model {
  using Newtonsoft.Json.Linq;

  internal class AppEventStreamDataFrame : BaseAppEventStreamFrame {
    public string Key {
      // A null Resource gives an empty key. Otherwise string.Format writes the owner through its
      // string form, and a null Owner leaves nothing after the colon, so resource "lamp" with no
      // owner yields "lamp:".
      get { return Resource == null ? "" : string.Format("{0}:{1}", Resource, Owner); }
    }

    public string Resource { get; }
    public UserPublicInfo Owner { get; }

    public AppEventStreamType EventType { get; }

    public string EventSubType { get; }

    public string EventData { get; }

    public long Timestamp { get; }


    public AppEventStreamDataFrame(JObject msg) : base(msg) {
      Resource = (string)msg["resource"];
      if (msg["owner"] != null) {
        Owner = new UserPublicInfo((JObject)msg["owner"]);
      }
      EventData = (string)msg["eventData"];
      // A missing timestamp casts to a null long?, which is passed to Util.LongOrZero.
      Timestamp = Util.LongOrZero((long?)msg["timestamp"]);

      var typeStr = (string)msg["eventType"];
      // The sub type is kept as raw text and is not mapped to any enum.
      EventSubType = (string)msg["eventSubType"];

      switch (typeStr) {
        case "ruleStart": EventType = AppEventStreamType.RuleStart; break;
        case "ruleEnd": EventType = AppEventStreamType.RuleEnd; break;
        case "deviceTrigger": EventType = AppEventStreamType.DeviceTrigger; break;
        case "deviceAction": EventType = AppEventStreamType.DeviceAction; break;
        case "deviceState": EventType = AppEventStreamType.DeviceState; break;
        case "deviceNumInUse": EventType = AppEventStreamType.DeviceNumInUse; break;
        case "appInput": EventType = AppEventStreamType.AppInput; break;
        case "appOutput": EventType = AppEventStreamType.AppOutput; break;
        case "appState": EventType = AppEventStreamType.AppState; break;
        case "debug": EventType = AppEventStreamType.Debug; break;
        case "info": EventType = AppEventStreamType.Info; break;
        case "userNotify": EventType = AppEventStreamType.UserNotify; break;
        case "timerSet": EventType = AppEventStreamType.TimerSet; break;
        case "timerTrigger": EventType = AppEventStreamType.TimerTrigger; break;
        case "logTruncated": EventType = AppEventStreamType.LogTruncated; break;
        case "displaySuspended": EventType = AppEventStreamType.DisplaySuspended; break;
        case "displayResumed": EventType = AppEventStreamType.DisplayResumed; break;
        default: DebugAlert.Fail("Missing case " + typeStr); break;
      }
    }
  }
}
