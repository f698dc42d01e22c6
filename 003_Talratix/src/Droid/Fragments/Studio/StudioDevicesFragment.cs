/*
 * Shows a list of studio device cards below a header row, as one page of the studio tabs. The view
 * model is created in OnCreate and loaded from OnResume. CreateView runs straight from
 * OnCreateView when the model is already loaded, or after loading when the view exists by then.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using static Talratix.Extensions;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using View = Android.Views.View;

namespace Talratix.Droid.Fragments.Studio
{
	internal partial class StudioDevicesFragment : BaseFragment, ITabFragment
	{
		private const int DeviceViewType = 1;
		private const int DeviceHeaderViewType = 2;

		private StudioDevicesViewModel _viewModel;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_viewModel = new StudioDevicesViewModel();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = WrapView(inflater, container, Resource.Layout.fragment_studio_devices);
			if (_viewModel.Initialized)
			{
				CreateView(v);
			}
			return v;
		}

		public override void OnResume()
		{
			base.OnResume();

			if (!IsViewModelInitialized(_viewModel))
			{
				BeginLoadingAsync().FireAndForget();
			}
		}

		/// <summary>
		/// Part of ITabFragment; StudioFragment calls it when this page becomes selected or is the
		/// starting tab.
		/// </summary>
		public void NotifyIsVisible()
		{
		}

		private async Task BeginLoadingAsync()
		{
			if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
			{
				CreateView(View);
			}
		}

		private void BindDeviceViewHolder(CachingViewHolder holder, BaseObservable vm, int position)
		{
			// Each card is set up with the host coordinator layout, its item view model and this
			// fragment.
			holder.FindCachedViewById<StudioDeviceCardView>(Resource.Id.cardView).Initialize(HostCoordinatorLayout, vm as StudioDeviceItemViewModel, this);
		}

		/// <summary>
		/// Inflates the card or header layout for the view type; any other type throws
		/// ArgumentOutOfRangeException, so a new view type needs a case here.
		/// </summary>
		protected CachingViewHolder CreateDeviceHolder(ViewGroup parent, int viewType)
		{
			LayoutInflater inflater = LayoutInflater.FromContext(Context);
			switch (viewType)
			{
				case DeviceViewType:
					return new CachingViewHolder(inflater.Inflate(Resource.Layout.li_studio_device_card, parent, false));
				case DeviceHeaderViewType:
					return new CachingViewHolder(inflater.Inflate(Resource.Layout.li_studio_device_header, parent, false));
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Only position 0 is the header, so positions 0, 1 and 2 give header, card, card.
		/// </summary>
		protected int GetDeviceViewType(int position, BaseObservable device)
		{
			if (position == 0)
			{
				return DeviceHeaderViewType;
			}
			return DeviceViewType;
		}

	}
}
