/*
 * Statistics source with observable per-app and per-device stats collections plus long counters
 * for adds, published apps and devices, fulfilled maker requests and apps published for devices.
 */
using System.Collections.ObjectModel;

namespace Talratix.ViewModel
{
	#pragma warning disable IDE1006

	internal interface IStatsProvider
	{
		ObservableCollection<StudioAppStatsViewModel> AppStats { get; }
		ObservableCollection<StudioDeviceStatsViewModel> DeviceStats { get; }
		long AppAddCount { get; }
		long DeviceAddCount { get; }
		long PublishedAppCount { get; }
		long PublishedDeviceCount { get; }
		long MakerWantedFulfilledCount { get; }
		long AppsPublishedForDevicesCount { get; }
	}

	#pragma warning restore IDE1006
}
