using Android.Views;

using GalaSoft.MvvmLight.Helpers;

using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal abstract partial class SoftPanelControlFragment
    {
        /// <summary>
        /// Lists the soft panel's services in their sorted order, or the empty state when it has
        /// none. Runs again whenever the view model's PVars are replaced.
        /// </summary>
        void SetUpAdapter()
        {
            _softPanelRecyclerView.SetAdapter(new ObservableRecyclerAdapter<ServiceViewModel, CachingViewHolder>(SoftPanel.SortedServices, BindServiceViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
                    LayoutInflater.FromContext(Context).Inflate(Resource.Layout.soft_panel_service, parent, false))));

            if (_emptyStateView != null)
            {
                _emptyStateView.Visibility = BindingHelpers.ConvertBoolToViewState(!SoftPanel.HasServices);
            }
        }
    }
}
