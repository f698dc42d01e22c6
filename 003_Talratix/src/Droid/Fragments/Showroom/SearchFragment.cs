/*
 * Shows showroom search results for one query, with pull-to-refresh, search and sort menu entries,
 * and buttons to create an app or device or to post a maker-wanted request. The query arrives
 * through the argument bundle. OnCreate first checks it against two fixed passcodes that trigger a
 * crash on demand, then builds a searching ShowroomViewModel for it. CreateView binds the result
 * lists, the header and the buttons once the view model is initialized, either directly in
 * OnCreateView or after the load that OnResume starts. OnRefresh reruns the search and stops the
 * refresh spinner.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using Serilog;

namespace Talratix.Droid.Fragments.Showroom
{
    internal class SearchFragment : BaseShowroomChildFragment, SwipeRefreshLayout.IOnRefreshListener
    {
        public const string TAG = @"SearchFragment";

        public const string SearchQueryArgsKey = "searchQuery";

        private ShowroomViewModel _viewModel;
        private TextView _searchHeader;
        private SwipeRefreshLayout _swipeRefreshView;

        protected override ImmutableList<IOperation> Operations
        {
            get
            {
                return _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
                           new SearchShowroomOperation(FragmentController),
                           new SortMenuOperation(_viewModel)));
            }
        }

        protected override bool ShyHeaderEnabled
        {
            get { return true; }
        }

        public static SearchFragment NewInstance(string query)
        {
            var fragment = new SearchFragment();

            var args = new Bundle();
            args.PutString(SearchQueryArgsKey, query);

            fragment.Arguments = args;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing query yields null through the explicit default.
            string query = Arguments.GetString(SearchQueryArgsKey, null);

            // Runs before the view model is built, so the first passcode throws out of OnCreate
            // before anything else is set up.
            HandleSecretPasscodes(query);

            _viewModel = new ShowroomViewModel(true, query);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.ShowroomSearchFragment);

            // The refresh listener and colour are set again on each created view, because the
            // SwipeRefreshLayout is looked up anew from that view.
            _swipeRefreshView = v.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshView);
            _swipeRefreshView.SetOnRefreshListener(this);
            _swipeRefreshView.SetColorSchemeResources(Resource.Color.colorAccent);

            if(IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            if(!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private void CreateView(View view)
        {
            var resultsView = view.FindViewById<StoreItemMultiListView>(Resource.Id.searchResultsView);
            // Each of the view model's result lists is handed to the multi-list view together with
            // this fragment.
            resultsView.SetListAdapter(_viewModel.SearchResultLists, this, mxWidth: 5);

            _searchHeader = view.FindViewById<TextView>(Resource.Id.searchHeader);
            _searchHeader.Text = I18N.Format(I18N.ShwSearchResultsFor, _viewModel.SearchQuery);

            var createAppBtn = view.FindViewById<Button>(Resource.Id.btnCreateApp);
            var createDeviceBtn = view.FindViewById<Button>(Resource.Id.btnCreateDevice);
            var searchMakerWanted = view.FindViewById<Button>(Resource.Id.search_maker_wanted);

            // Removing each handler before adding it leaves every button with exactly one handler,
            // even if CreateView runs more than once on the same view.
            createAppBtn.Click -= CreateAppOrDeviceClicked;
            createAppBtn.Click += CreateAppOrDeviceClicked;

            createDeviceBtn.Click -= CreateAppOrDeviceClicked;
            createDeviceBtn.Click += CreateAppOrDeviceClicked;

            searchMakerWanted.Click -= PostMakerWantedButtonOnClick;
            searchMakerWanted.Click += PostMakerWantedButtonOnClick;
        }

        private async Task BeginLoadingAsync()
        {
            await InitializeFragmentViewModelAsync(_viewModel);

            CreateView(View);
        }

        public async void OnRefresh()
        {
            // The method is async void because the listener method returns void. The spinner is
            // turned off only after SearchAsync has completed.
            await _viewModel.SearchAsync(CancellationToken);

            _swipeRefreshView.Refreshing = false;
        }

        void CreateAppOrDeviceClicked(object sender, EventArgs e)
        {
            // Logged-in users get the feature-unavailable dialog for Studio, and everyone else
            // gets the login-required dialog. Nothing is created in either case.
            if(AppContext.UserLoggedIn)
            {
                FeatureUnavailableDialogFragment.NewInstance(FeatureUnavailableDialogFragment.Feature.Studio)
                    .Show(FragmentManager, null);
            }
            else
            {
                Showroom.Dialogs.ActionDisabledUntilLoginDialog.Show(Context);
            }
        }

        private void PostMakerWantedButtonOnClick(object sender, EventArgs e)
        {
            if(AppContext.UserLoggedIn)
            {
                // The request screen is built with this fragment's TAG and launched under its own
                // TAG through the fragment controller.
                FragmentController.LaunchFragment(MakerWantedRequestCreateFragment.NewInstance(TAG),
                    MakerWantedRequestCreateFragment.TAG);
            }
            else
            {
                ActionDisabledUntilLoginDialog.Show(Context);
            }
        }

        private void HandleSecretPasscodes(string query)
        {
            // Compares the whole query text exactly, and any other query, null included, falls
            // through and does nothing. The first case logs and throws CrashOnDemandException. The
            // second logs, starts the local bridge's crash request without awaiting it, and lets
            // the search go on.
            switch(query)
            {
                case "sudo: So long and thanks for all the fish":
                    Log.Error("You used the secret passcode to make the app crash!");
                    throw new CrashOnDemandException();
                case "sudo: So sad that it should come to this":
                    Log.Error("You used the secret passcode to make the bridge crash!");
                    Application.InitManager.LocalBridge.CrashOnDemandAsync().FireAndForget();
                    break;
            }
        }
    }
}
