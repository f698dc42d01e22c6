/*
 * Navigation for the device detail screens: settings, three settings subpages, and configuration.
 */
namespace Talratix.Droid.Fragments.DeviceDetail
{
	internal interface IDeviceDetailManager
	{
		void ShowSettings();
		void ShowSettingsAddShareFragment();
		void ShowSettingsNotificationFragment();
		void ShowSettingsVersionFragment();
		void ShowConfiguration();
	}
}
