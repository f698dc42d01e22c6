using Android.Support.V7.Widget;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using Talratix.ViewModel;

namespace Talratix.Droid.Views
{
	partial class HomeAppCardView
	{
		/// <summary>
		/// Fills the four device slots from the preview devices (empty slots are hidden) and lists
		/// the rest in the overflow list, which shows only while the card is expanded.
		/// </summary>
		void SetDeviceLinks()
		{
			var preview = _viewModel.PreviewDevices;
			SetDeviceLink(_link1Layout, _unlinked1Image, _linked1View, _link1Text, preview.Count > 0 ? preview[0] : null);
			SetDeviceLink(_link2Layout, _unlinked2Image, _linked2View, _link2Text, preview.Count > 1 ? preview[1] : null);
			SetDeviceLink(_link3Layout, _unlinked3Image, _linked3View, _link3Text, preview.Count > 2 ? preview[2] : null);
			SetDeviceLink(_link4Layout, _unlinked4Image, _linked4View, _link4Text, preview.Count > 3 ? preview[3] : null);

			// "+3" for three overflow devices; none gives null and hides the hint.
			_extraItemsCountText.Text = _viewModel.ExtraLinksHint;
			_extraItemsCountText.Visibility = _isExpanded ? ViewStates.Gone : BindingHelpers.EmptyStringVisibilityToggle(_viewModel.ExtraLinksHint);

			_extraItemsList.SetLayoutManager(new LinearLayoutManager(Context));
			_extraItemsList.SetAdapter(new ObservableRecyclerAdapter<DashboardDeviceLinkViewModel, CachingViewHolder>(_viewModel.RemainingDevices, BindRemainingItemsViewHolder)
				.SetViewHolderFactory(CreateRemainingItemHolder));
			_extraItemsList.Visibility = BindingHelpers.ConvertBoolToViewState(_isExpanded && _viewModel.RemainingDevices.Count > 0);

			_expandButtonView.Click -= ExpandClicked;
			_expandButtonView.Click += ExpandClicked;
		}

		CachingViewHolder CreateRemainingItemHolder(ViewGroup parent, int viewType)
		{
			return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.home_app_card_extra_item_layout, parent, false));
		}
	}
}
