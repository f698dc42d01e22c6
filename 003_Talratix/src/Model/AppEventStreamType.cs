/*
 * Kinds of entries in an app's event stream, covering rule, device, app, timer, log and display
 * events.
 */
namespace Talratix.Model
{
	internal enum AppEventStreamType
	{
		RuleStart,
		RuleEnd,
		DeviceTrigger,
		DeviceAction,
		DeviceState,
		DeviceNumInUse,
		AppInput,
		AppOutput,
		AppState,
		Debug,
		Info,
		UserNotify,
		TimerSet,
		TimerTrigger,
		LogTruncated,
		DisplaySuspended,
		DisplayResumed
	}
}
