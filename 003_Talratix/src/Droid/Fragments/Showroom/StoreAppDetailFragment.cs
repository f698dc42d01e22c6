/*
 * Shows the detail page of one store app, which is identified by its name. NewInstance stores the
 * name, and OnCreate builds the view model from it and hands it to the base class as
 * ItemViewModel. The view is filled at once in OnCreateView, or after an asynchronous load started
 * from OnResume. CreateView fills the base layout first, then the app-specific parts, and hides
 * sections whose data is absent. It also wires click handlers that open the video, the source
 * image, the version history, the category listing or the add-app operation.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Views;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    [Preserve(AllMembers = true)]
    class StoreAppDetailFragment : BaseShowroomItemDetailsFragment
    {
        public const string TAG = "StoreAppDetailFragment";

        public const string NameKey = "Name";

        string _name;

        ShowroomAppDetailViewModel _viewModel;

        /// <summary>
        /// Each read builds a new flag fragment for the current view model.
        /// </summary>
        protected override ShowroomFlagItemFragment FlagFragment => ShowroomFlagItemFragment.NewInstance(_viewModel);

        public static StoreAppDetailFragment NewInstance(string name)
        {
            var bundle = new Bundle();

            bundle.PutString(NameKey, name);

            return new StoreAppDetailFragment
            {
                Arguments = bundle
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _name = Arguments.GetString(NameKey);

            _viewModel = new ShowroomAppDetailViewModel(_name);
            // The base class works through ItemViewModel, so it has to point at the same instance
            // this fragment loads.
            ItemViewModel = _viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_sra_detail);

            // Already loaded data, for example on returning to the page, is shown at once.
            // Otherwise the view waits for BeginLoadingAsync.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.ShwAppDetailPage);

            // A load starts only while the view model is uninitialized, so a later resume does not
            // fetch again.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // The load can finish after the view is gone, leaving View null. In that case only
                // the following step runs.
                if (View != null)
                {
                    CreateView(View);
                }

                // This call runs after every successful load, whether or not the view was filled.
                NumService.Handle(NewUserMessage.Key.DApps1);
            }
        }

        protected override void CreateView(View v)
        {
            base.CreateView(v);

            var playButton = v.FindViewById<ImageView>(Resource.Id.play_btn);
            // The handler is removed before it is conditionally added. A repeated CreateView on
            // the same view then keeps exactly one subscription when there is a video and none
            // when there is not.
            playButton.Click -= PlayButtonOnClick;
            if (_viewModel.HasVideo)
            {
                playButton.Show();
                playButton.Click += PlayButtonOnClick;
            }
            else
            {
                playButton.Hide();
            }

            var categoryText = v.FindViewById<TextView>(Resource.Id.category);
            categoryText.Text = _viewModel.Category;
            categoryText.Click += CategoryClicked;
            BindingHelpers.ApplyIconUrl(v.FindViewById<ImageView>(Resource.Id.category_icon), Context, _viewModel.CategoryIcon);

            var appCountText = v.FindViewById<TextView>(Resource.Id.num_apps);
            appCountText.Text = _viewModel.NumAppsDisplayValue;
            appCountText.SetTooltipText(I18N.String(I18N.ShwDappsAddedTooltipText));

            var shortDescriptionText = v.FindViewById<TextView>(Resource.Id.short_description);
            shortDescriptionText.Text = _viewModel.ShortDescription;

            var addButton = v.FindViewById<Button>(Resource.Id.add_btn);
            addButton.Click += AddAppClicked;

            var scriptButton = v.FindViewById<ImageButton>(Resource.Id.script_btn);
            scriptButton.Click += DeviceScriptClicked;
            scriptButton.SetTooltipText(I18N.String(I18N.ShwViewSourceTooltipText));

            var whatsNew = v.FindViewById<ExpandableTextView>(Resource.Id.expanded_description);
            // When there is no "what's new" text, null or empty, the whole container is hidden
            // rather than only the text.
            if (!string.IsNullOrEmpty(_viewModel.WhatsNew))
            {
                whatsNew.SetText(_viewModel.WhatsNew);
            }
            else
            {
                v.FindViewById<LinearLayout>(Resource.Id.whats_new_container).Visibility = ViewStates.Gone;
            }

            var versionHistoryButton = v.FindViewById<Button>(Resource.Id.version_history_btn);
            if (_viewModel.HasVersionHistory)
            {
                versionHistoryButton.Show();
                // The same remove-then-add order keeps a single version-history handler across
                // repeated CreateView calls.
                versionHistoryButton.Click -= VersionHistoryClicked;
                versionHistoryButton.Click += VersionHistoryClicked;
            }
            else
            {
                versionHistoryButton.Hide();
            }

            // Null and empty bindings are both treated as "nothing to show" and hide the section.
            if (_viewModel.Bindings == null || _viewModel.Bindings.Count == 0)
            {
                v.FindViewById<LinearLayout>(Resource.Id.bindings_container).Visibility = ViewStates.Gone;
            }
            else
            {
                var bindings = v.FindViewById<ShowroomBindingsView>(Resource.Id.bindings_view);
                bindings.SetBindings(_viewModel.Bindings);
            }

            var similarAppsGrid = v.FindViewById<StoreItemListView>(Resource.Id.similar_content);
            similarAppsGrid.SetStoreItemListAdapter(_viewModel.SimilarApps, this, false, 3);
        }

        void PlayButtonOnClick(object sender, EventArgs e)
        {
            FragmentController.LaunchFragment(VideoPlayerFragment.NewInstance(_viewModel.VideoUrl), VideoPlayerFragment.TAG);
        }

        void DeviceScriptClicked(object sender, EventArgs e)
        {
            // Without an image URL the source button does nothing.
            if(_viewModel.VisualCodeImageUrl != null)
            {
                new ImageDialogFragment(_viewModel.VisualCodeImageUrl).Show(FragmentManager, "DeviceScriptDialog");
            }
        }

        void VersionHistoryClicked(object sender, EventArgs e)
        {
            ShowroomAppVersionHistoryFragment frag = ShowroomAppVersionHistoryFragment.NewInstance(_viewModel.Title);
            FragmentController.LaunchFragment(frag, ShowroomAppVersionHistoryFragment.TAG);
        }

        void CategoryClicked(object sender, EventArgs e)
        {
            // Opens the showroom at the "Apps" listing, filtered to this app's category.
            ShowroomFragment frag = ShowroomFragment.NewInstance("Apps", _viewModel.Category);
            FragmentController.LaunchFragment(frag, true);
        }

        void AddAppClicked(object sender, EventArgs e)
        {
            // Logged-out users only see a dialog. Logged-in users start the add operation with
            // this fragment's cancellation token.
            if (AppContext.UserLoggedIn)
            {
                var operation = new AddAppOperation(_viewModel.Title, _viewModel.ApiVersion, true, FragmentController);

                operation.Execute(Context, CancellationToken);
            }
            else
            {
                ActionDisabledUntilLoginDialog.Show(Context);
            }
        }
    }
}
