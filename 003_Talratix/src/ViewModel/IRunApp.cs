/*
 * Contract for running and stopping an app, exposing its name, owner, error summary, status and
 * health, separate reentrancy guards for run and stop, and a PropertyChanged event.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
	#pragma warning disable IDE1006
	internal interface IRunApp
	{
		string AppName { get; }
		string OwnerUsername { get; }
		string ErrorSummary { get; }

		AppStatus AppStatus { get; }
		AppHealth AppHealth { get; }

		ReentrancyGuard RunGuard { get; }
		ReentrancyGuard StopGuard { get; }

		event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The callback receives a DevicesLockedViewModel, and forceStart is nullable, so callers
		/// may pass null as well as true or false.
		/// </summary>
		Task<bool> StartAppAsync(Action<DevicesLockedViewModel> HandleDeviceLockedError, bool? forceStart, CancellationToken ctoken);
		Task<AsyncResult> StopAppAsync(CancellationToken ctoken);

		bool ShouldShowEmptyLinksDialog();
		bool ShouldShowConnectingDevicesDialog();
	}
	#pragma warning restore IDE1006
}
