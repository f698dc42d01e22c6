/*
 * Describes one control panel page: its elements, size, background color and name, plus async
 * initialization and start and stop observation calls that each take a cancellation token and
 * report success as a bool.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
	#pragma warning disable IDE1006
	
	internal interface IPageProvider
	{
		List<IPageElement> InterfaceElements { get; }
		int PageWidth { get; }
		int PageHeight { get; }
		string BackgroundColor { get; }
		string PageName { get; }

		Task<bool> InitAsync( CancellationToken ctoken );
		Task<bool> StartObservingAsync(CancellationToken ctoken);
		Task<bool> StopObservingAsync(CancellationToken ctoken);
	}
	
	#pragma warning restore IDE1006
}
