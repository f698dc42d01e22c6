/*
 * Declares a refresh event delegate and the contract for a control panel that exposes observable
 * pages, a settable current page index, previous and next page flags, and the selected page width.
 */
using System.Collections.ObjectModel;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
	#pragma warning disable IDE1006

	public delegate void ControlPanelRefreshEventHandler( object sender );

	internal interface IControlPanelProvider
	{
		ObservableCollection<IPageProvider> Pages { get; }
		int CurrentPageIndex { get; set; }
		bool NextPageEnabled { get; }
		bool PreviousPageEnabled { get; }
		int SelectedPageWidth { get; }
	}

	#pragma warning restore IDE1006
}
