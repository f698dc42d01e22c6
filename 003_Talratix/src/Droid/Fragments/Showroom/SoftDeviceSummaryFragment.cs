/*
 * Shows a soft panel's variables and commands in two scrolling lists. NewInstance packs the
 * optional JSON and config-service strings into the fragment arguments, and OnCreate builds the
 * view model from them. The lists are filled in OnCreateView when the view model is already
 * initialized. Otherwise OnResume starts an asynchronous load and fills them once it succeeds.
 * Both lists merge the entries of every service into one list and share one row layout; they
 * differ only in how a row is bound.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using static Android.Widget.RadioGroup;

namespace Talratix.Droid.Fragments.Showroom
{
    [Preserve(AllMembers = true)]
    class SoftDeviceSummaryFragment : BaseShowroomChildFragment
    {
        public const string TAG = "SoftDeviceSummaryFragment";

        public const string JsonKey = "Json";
        public const string ConfigServiceKey = "ConfigService";

        SoftPanelSummaryViewModel _viewModel;

        public static SoftDeviceSummaryFragment NewInstance(string json, string configService)
        {
            var bundle = new Bundle();
            // A null value is simply not stored, so Arguments.GetString in OnCreate returns null
            // for that key.
            if(json != null)
            {
                bundle.PutString(JsonKey, json);
            }
            if(configService != null)
            {
                bundle.PutString(ConfigServiceKey, configService);
            }

            return new SoftDeviceSummaryFragment
            {
                Arguments = bundle
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Arguments must already be set, as NewInstance does, before this runs.
            _viewModel = new SoftPanelSummaryViewModel(
                Arguments.GetString(JsonKey),
                Arguments.GetString(ConfigServiceKey));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_sptr_summary);

            // When the data is already loaded, for example on returning to this page, the lists
            // are built at once. Otherwise the view stays empty until BeginLoadingAsync fills it.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Any error from an earlier attempt is cleared on every resume, before a possible new
            // load.
            _viewModel.ClearError();
            ActionBarTitle = I18N.String(I18N.ShwDeviceSoftPanelTitle);

            // A load starts only while the view model is uninitialized, so resuming after a
            // successful load does not fetch again.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        async Task BeginLoadingAsync()
        {
            // The load finishes after OnCreateView has returned, so the fragment's current View is
            // filled rather than a view passed in.
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// Lists the variables and the commands of every service of the soft panel.
        /// </summary>
        void CreateView(View view)
        {
            var pvarList = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.service_pvar_list_view);
            pvarList.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context));
            // The variables of all services are flattened in service order. For example, services
            // with 3 and 2 variables give one list of 5 rows. ToList copies them into a new list
            // for the adapter.
            pvarList.SetAdapter(new ObservableRecyclerAdapter<PvarDefViewModel, CachingViewHolder>(
                    _viewModel.SoftPanelServices.SelectMany(service => service.Pvars).ToList(), PvarBindViewHolder)
                .SetViewHolderFactory(CreateItemHolder));

            var commandList = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.service_command_list_view);
            commandList.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context));
            commandList.SetAdapter(new ObservableRecyclerAdapter<CommandDefViewModel, CachingViewHolder>(
                    _viewModel.SoftPanelServices.SelectMany(service => service.Commands).ToList(), CommandBindViewHolder)
                .SetViewHolderFactory(CreateItemHolder));
        }

        /// <summary>
        /// Both adapters use this factory. attachToRoot is false because the RecyclerView adds the
        /// row itself.
        /// </summary>
        CachingViewHolder CreateItemHolder(ViewGroup parent, int viewType)
        {
            return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.store_soft_panel_item_layout, parent, false));
        }

        void PvarBindViewHolder(CachingViewHolder holder, PvarDefViewModel pvar, int position)
        {
            var name = holder.FindCachedViewById<TextView>(Resource.Id.row_name) as TextView;
            var type = holder.FindCachedViewById<TextView>(Resource.Id.row_type) as TextView;
            var desc = holder.FindCachedViewById<ExpandableTextView>(Resource.Id.row_description) as ExpandableTextView;

            name.Text = pvar.Name;
            // The type column shows a fixed localized label, not a value taken from the variable.
            type.Text = I18N.String(I18N.ShwDeviceSoftPanelPvarType);
            desc.SetText(pvar.Desc);
        }

        public void CommandBindViewHolder(CachingViewHolder holder, CommandDefViewModel command, int position)
        {
            var name = holder.FindCachedViewById<TextView>(Resource.Id.row_name) as TextView;
            var type = holder.FindCachedViewById<TextView>(Resource.Id.row_type) as TextView;
            var desc = holder.FindCachedViewById<ExpandableTextView>(Resource.Id.row_description) as ExpandableTextView;

            name.Text = command.Name;
            // Commands get their own fixed label, which is the only thing that tells the two kinds
            // of row apart.
            type.Text = I18N.String(I18N.ShwDeviceSoftPanelCommandType);

            // The row is hidden when there is no description and made visible again otherwise,
            // which matters if the holder is reused for another command.
            if (!string.IsNullOrEmpty(command.Desc))
            {
                desc.Visibility = ViewStates.Visible;
                desc.SetText(command.Desc);
            }
            else
            {
                desc.Visibility = ViewStates.Gone;
            }
        }
    }
}
