/*
 * Dialog that lists the devices of a ShowroomDeviceLinkViewModel in a recycler view, each row
 * showing a name and an icon. The view model arrives through the constructor and is kept only in a
 * field. The dialog dismisses itself whenever the host pauses.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using Talratix.Droid.Fragments.Dialog.Abstract;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Dialog
{
    internal class DeviceListDialogFragment : BaseDialogFragment
    {
        public const string TAG = nameof(DeviceListDialogFragment);

        private readonly ShowroomDeviceLinkViewModel _viewModel;

        public DeviceListDialogFragment(ShowroomDeviceLinkViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.device_list_dialog_fragment_layout, container, false);
            var list = view.FindViewById<RecyclerView>(Resource.Id.device_list);
            list.SetLayoutManager(new LinearLayoutManager(Context));
            // The adapter comes from the view model's Devices collection and binds each row with
            // DeviceBindViewHolder using the binding_list_device_item layout.
            list.SetAdapter(_viewModel.Devices.GetRecyclerAdapter<ShowroomDeviceLinkItemViewModel>(DeviceBindViewHolder, Resource.Layout.binding_list_device_item));
            return view;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Dismissing on pause means the dialog is closed rather than shown again when the
            // screen resumes.
            Dismiss();
        }

        private void DeviceBindViewHolder(CachingViewHolder holder, ShowroomDeviceLinkItemViewModel item, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.title).Text = item.Name;
            var iv = holder.FindCachedViewById<ImageView>(Resource.Id.icon);
            // Every row loads the view model's DeviceDefIconUrl, so all rows show the same icon
            // rather than one per item.
            BindingHelpers.ApplyIconUrl(Context, iv, _viewModel.DeviceDefIconUrl);
        }
    }
}
