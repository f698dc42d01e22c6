/*
 * Base for panels that list a device's soft panel services, each one as a card holding its own
 * element list. Subclasses supply the view model and the layout, list and empty-state ids.
 * OnResume loads the view model the first time and refreshes it on later resumes. CreateView sets
 * up the list and subscribes to view model changes, and OnDestroyView removes that subscription.
 * When PVars is replaced, the adapter is rebuilt.
 */
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.DeviceDetail.Views;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal abstract partial class SoftPanelControlFragment : BaseFragment
    {
        const string AdvancedServiceBindingKey = "AdvancedServiceBinding";

        protected abstract BaseSoftPanelViewModel ViewModel { get; }

        /// <summary>
        /// Shortcut to the soft panel data held in the view model's PVars.
        /// </summary>
        public SoftPanelViewModel SoftPanel => ViewModel.PVars;

        RecyclerView _softPanelRecyclerView;
        EmptyStateView _emptyStateView;

        protected abstract int LayoutId { get; }

        protected abstract int SoftPanelContainerId { get; }

        protected abstract int EmptyStateId { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, LayoutId);
            if (IsViewModelInitialized(ViewModel))
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Only the first resume runs the full initialization. Later resumes just refresh the
            // data that is already loaded.
            if (!IsViewModelInitialized(ViewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
            else
            {
                ViewModel.RefreshAsync(CancellationToken).FireAndForget();
            }
        }

        public override void OnDestroyView()
        {
            // Unsubscribes here because CreateView subscribes for each view, so the handler only
            // lives as long as the view.
            ViewModel.PropertyChanged -= PvarPropertyChanged;
            base.OnDestroyView();
        }

        async Task BeginLoadingAsync()
        {
            // View may already be null when loading finishes. CreateView checks for that and then
            // does nothing.
            var success = await InitializeFragmentViewModelAsync(ViewModel, null, false);
            if (success)
            {
                CreateView(View);
            }
        }

        void CreateView(View view)
        {
            if (view != null)
            {
                _softPanelRecyclerView = view.FindViewById<RecyclerView>(SoftPanelContainerId);
                _softPanelRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
                _emptyStateView = view.FindViewById<EmptyStateView>(EmptyStateId);
                SetUpAdapter();
                // Subscribes only after the adapter exists, so a PVars change always has something
                // to rebuild.
                ViewModel.PropertyChanged += PvarPropertyChanged;
            }
        }

        void PvarPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Any other property change is ignored. Only a whole new PVars value rebuilds the
            // list.
            if (args.PropertyName == nameof(ViewModel.PVars))
            {
                SetUpAdapter();
            }
        }

        void BindServiceViewHolder(CachingViewHolder holder, ServiceViewModel service, int position)
        {
            // Holders are recycled, so the advanced-options binding from the service the holder
            // showed before is removed first. Otherwise it would keep showing and hiding this
            // holder for a different service.
            holder.DeleteBinding(AdvancedServiceBindingKey);
            if (!service.Def.VisibleInPanel)
            {
                holder.Hide();
            }
            else
            {
                holder.Show();
            }

            holder.FindCachedViewById<TextView>(Resource.Id.control_card_header).SetTextOrHide(service.Def.Name);
            holder.FindCachedViewById<TextView>(Resource.Id.control_card_description).SetTextOrHide(service.Def.Desc);
            var recyclerView = holder.FindCachedViewById<SoftPanelElementListView>(Resource.Id.control_card_list);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            // Each card gets its own list of elements, with the shared view model, this fragment
            // and the cancellation token passed along.
            recyclerView.SetAdapter(service.Elements, ViewModel, this, CancellationToken);

            // A service counts as advanced only if every element is advanced. Because All is true
            // for an empty sequence, a service with no elements also counts as advanced.
            var isAdvanced = service.Elements.All(element => element.Def.Advanced);
            if (isAdvanced)
            {
                // For advanced services, the card's visibility follows EnableAdvanceOptions. The
                // binding is saved on the holder so the next bind can delete it.
                var binding = new Binding<bool, ViewStates>(ViewModel, () => ViewModel.EnableAdvanceOptions)
                    .WhenSourceChanges(() =>
                    {
                        if (ViewModel.EnableAdvanceOptions)
                        {
                            holder.Show();
                        }
                        else
                        {
                            holder.Hide();
                        }
                    });
                holder.SaveBinding(AdvancedServiceBindingKey, binding);
            }
        }
    }
}
