using Android.Support.Design.Widget;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Fragments.Home;

namespace Talratix.Droid.Views
{
	partial class HomeConnectivityBridgeCardView
	{
		/// <summary>
		/// Binds the card to one bridge: its name, status, update hint and visible protocols.
		/// </summary>
		public void Initialize(CoordinatorLayout coordinatorLayout, BridgeVM vm, HomeConnectivityFragment hostFragment)
		{
			Initialize(hostFragment);
			_coordinatorLayout = coordinatorLayout;
			_viewModel = vm;
			_hostFragment = hostFragment;

			Bindings.Add(this.SetBinding(() => _viewModel.DisplayName, () => _titleTextView.Text));
			Bindings.Add(this.SetBinding(() => _viewModel.NeedsUpdate, () => _updateSection.Visibility)
				.ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));
			Bindings.Add(this.SetBinding(() => _viewModel.Status).WhenSourceChanges(UpdateConnectionStatus));
			// The bridge replaces the whole list when its protocols change, so the adapter follows
			// the property rather than one collection.
			Bindings.Add(this.SetBinding(() => _viewModel.VisibleProtocols).WhenSourceChanges(() =>
				_protocolsList.SetAdapter(new ObservableRecyclerAdapter<BridgeProtocolVM, CachingViewHolder>(_viewModel.VisibleProtocols, BindViewHolder)
					.SetViewHolderFactory(CreateProtocolHolder))));
		}

		CachingViewHolder CreateProtocolHolder(ViewGroup parent, int viewType)
		{
			return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.bridge_protocol_item, parent, false));
		}
	}
}
