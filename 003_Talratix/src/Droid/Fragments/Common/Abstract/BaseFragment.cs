/*
 * Base for app fragments. It wraps each content layout in a shared state layout with content,
 * loading and error sections, and switches between these sections while connected view models
 * load. InitializeFragmentViewModelAsync runs InitAsync and then StartObservingAsync on each view
 * model, and it registers the view models on its first call; after that, OnResume restarts
 * observing and OnPause stops it. WrapView must run before any state switch, because ShowLoading,
 * ShowContent and SetError use the sections it finds. The cancellation token source belongs to the
 * current view: OnDestroyView cancels it and replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Common;
using Talratix.Droid.Interfaces;

using GalaSoft.MvvmLight.Helpers;

using AlertDialog = Android.App.AlertDialog;
using Debug = System.Diagnostics.Debug;
using Fragment = Android.Support.V4.App.Fragment;

using Talratix.ViewModel;

using Serilog;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseFragment : Fragment
    {
        protected BaseFragment()
        {
        }

        /// <summary>
        /// Default line limit for snackbar text in BuildSnackbar.
        /// </summary>
        public const int SnackBarMaxLines = 5;

        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public IFragmentController FragmentController { get; private set; }
        public List<Binding> Bindings { get; } = new List<Binding>();
        protected CoordinatorLayout HostCoordinatorLayout { get; private set; }
        protected FrameLayout ContentSection { get; private set; }
        protected ProgressBar LoadingSection { get; private set; }
        protected EmptyStateView EmptyStateSection { get; private set; }

        /// <summary>
        /// Reads the current source on each access. A token fetched before OnDestroyView is the
        /// cancelled one, and later reads get the replacement.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        /// <summary>
        /// View models registered by the first InitializeFragmentViewModelAsync call; they are
        /// observed on resume and stopped on pause.
        /// </summary>
        private readonly List<ConnectedViewModel> _viewModels = new List<ConnectedViewModel>();

        private BoundViewManager _boundViewManager = new BoundViewManager();

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // Explicit cast: attaching to an activity that does not implement IFragmentController
            // throws InvalidCastException. HostCoordinatorLayout stays null when the activity is
            // not an ICoordinatorBasedActivity.
            FragmentController = (IFragmentController) context;
            HostCoordinatorLayout = (context as ICoordinatorBasedActivity)?.GetBaseLayout();
        }

        public override void OnResume()
        {
            base.OnResume();
            Log.Debug("Fragment resumed: " + GetType().Name);
            ObserveAllViewModelsAsync().FireAndForget();
        }

        private async Task ObserveAllViewModelsAsync()
        {
            // Does nothing until initialization has registered a view model.
            if (_viewModels.Count > 0)
            {
                // A visible error section means an earlier load or observe failed, so the spinner
                // replaces it while observing restarts.
                if (EmptyStateSection.Visibility == ViewStates.Visible)
                {
                    ShowLoading();
                }

                var observeResult = true;

                foreach (var viewModel in _viewModels)
                {
                    // Stops at the first view model that fails and shows that model's error; the
                    // default retry of SetError then applies.
                    observeResult &= await viewModel.StartObservingAsync(CancellationToken);

                    if (!observeResult)
                    {
                        SetError(viewModel.ErrorSummary, null, Resource.String.UtilGenericButtonRetry);
                        break;
                    }
                }

                if (observeResult)
                {
                    ShowContent();
                }
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            // Uses AppContext.LogoutToken instead of the fragment's token, which OnDestroyView
            // cancels.
            _viewModels.ForEach(viewModel => { viewModel.StopObservingAsync(AppContext.LogoutToken).FireAndForget(); });
        }

        public override void OnStop()
        {
            base.OnStop();
            NumService.HideMessage();
        }

        public override void OnDestroyView()
        {
            // Cancels before disposing so that pending awaits see the cancellation; the new source
            // backs the CancellationToken property for the next view.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            // Releases bound views and detaches bindings so that they stop updating the destroyed
            // layout.
            _boundViewManager.ReleaseAllBindings();
            this.Bindings.DetatchAndClear();
            base.OnDestroyView();
        }

        ~BaseFragment()
        {
            _cancellationTokenSource.Dispose();
        }

        public void AddBoundView(IBoundView boundView)
        {
            _boundViewManager.Add(boundView);
        }

        /// <summary>
        /// Creates a view in the LoadingStateModel 
        /// </summary>
        protected View WrapView(LayoutInflater inflater, ViewGroup container, int viewResourceId)
        {
            // The state layout is inflated without being attached; the two-argument Inflate then
            // attaches the content layout inside its content_view_group frame.
            var baseLayout = inflater.Inflate(Resource.Layout.fragment_statemodel_base, container, false);
            var vg = baseLayout.FindViewById<FrameLayout>(Resource.Id.content_view_group);
            inflater.Inflate(viewResourceId, vg);

            EmptyStateSection = baseLayout.FindViewById<EmptyStateView>(Resource.Id.statemodel_error_view);
            LoadingSection = baseLayout.FindViewById<ProgressBar>(Resource.Id.loading_view);
            ContentSection = baseLayout.FindViewById<FrameLayout>(Resource.Id.content_view_group);

            return baseLayout;
        }

        protected async Task<bool> InitializeFragmentViewModelAsync(ConnectedViewModel viewModel, EventHandler retryButtonEventHandler = null, bool silentInit = false)
        {
            return await InitializeFragmentViewModelAsync(new List<ConnectedViewModel> { viewModel }, retryButtonEventHandler, silentInit);
        }

        /// <summary>
        /// Handles view models in list order and stops at the first failure of InitAsync or
        /// StartObservingAsync, keeping that model's ErrorSummary. With silentInit the content
        /// shows at once and a failure leaves the screen unchanged; otherwise a spinner shows first
        /// and a failure shows the error section. Returns true only when every model succeeds, and
        /// true for an empty list.
        /// </summary>
        protected async Task<bool> InitializeFragmentViewModelAsync(List<ConnectedViewModel> viewModels, EventHandler retryButtonEventHandler = null, bool silentInit = false)
        {
            var initResult = true;
            var errorSummary = I18N.String(I18N.UtilGenericErrorSummary);

            if (!silentInit)
            {
                ShowLoading();
            }
            else
            {
                ShowContent();
            }

            // Add viewModels to global collection so observing and stopping observing is automatic
            if (_viewModels.Count == 0)
            {
                // Only the first call registers models; view models passed in later calls are
                // still initialized but are not observed on resume.
                _viewModels.AddRange(viewModels);
            }

            foreach (var viewModel in viewModels)
            {
                initResult = await viewModel.InitAsync(CancellationToken);

                if (!initResult)
                {
                    errorSummary = viewModel.ErrorSummary;
                    break;
                }

                initResult = await viewModel.StartObservingAsync(CancellationToken);

                if (!initResult)
                {
                    errorSummary = viewModel.ErrorSummary;
                    break;
                }
            }

            if (initResult)
            {
                // Rebuilds the options menu after a successful load.
                Activity.InvalidateOptionsMenu();
                ShowContent();
            }
            else
            {
                if (!silentInit)
                {
                    SetError(errorSummary, retryButtonEventHandler, Resource.String.UtilGenericButtonRetry);
                }
            }

            return initResult;
        }

        /// <summary>
        /// Shows only the error section, with the given summary or the generic summary when it is
        /// null. Without a handler, the retry button detaches and reattaches this fragment, which
        /// recreates its view.
        /// </summary>
        protected void SetError(string errorSummary, EventHandler retryButtonEventHandler = null, int retryButtonTextResource = Resource.String.UtilGenericButtonRetry)
        {
            ContentSection.Hide();
            EmptyStateSection.Show();
            LoadingSection.Hide();

            EmptyStateSection.SetText(errorSummary ?? I18N.String(I18N.UtilGenericErrorSummary));

            if (retryButtonEventHandler != null)
            {
                EmptyStateSection.SetActionButtons(new List<EmptyStateView.EmptyStateActionButton>
                {
                    new EmptyStateView.EmptyStateActionButton(retryButtonTextResource, retryButtonEventHandler)
                });
            }
            else
            {
                EmptyStateSection.SetActionButtons(new List<EmptyStateView.EmptyStateActionButton>
                {
                    new EmptyStateView.EmptyStateActionButton(retryButtonTextResource,
                        (sender, args) => DetachAndReattach())
                });
            }
        }

        protected void ShowLoading()
        {
            LoadingSection.Show();
            ContentSection.Hide();
            EmptyStateSection.Hide();
        }

        protected void ShowContent()
        {
            ContentSection.Show();
            LoadingSection.Hide();
            EmptyStateSection.Hide();
        }

        void DetachAndReattach()
        {
            // Acts only while the fragment is resumed; CommitAllowingStateLoss lets the
            // transaction run even after the state has been saved.
            if (IsResumed)
            {
                FragmentManager.BeginTransaction().Detach(this).Attach(this).CommitAllowingStateLoss();
            }
        }

        /// <summary>
        /// On failure only the empty-state section is shown, and its text and buttons stay as they
        /// were set before.
        /// </summary>
        protected async Task<bool> InitializeFragmentWithTaskAsync(Task<bool> task)
        {
            var result = true;

            ShowLoading();
            result = await task;

            if (result)
            {
                Activity.InvalidateOptionsMenu();
                ShowContent();
            }
            else
            {
                EmptyStateSection.Show();
                ContentSection.Hide();
                LoadingSection.Hide();
            }

            return result;
        }

        protected static bool IsViewModelInitialized(BaseViewModel viewModel)
        {
            return viewModel != null;
        }

        /// <summary>
        /// A ConnectedViewModel counts as initialized only once its Initialized flag is set, not
        /// just when it is non-null.
        /// </summary>
        protected static bool IsViewModelInitialized(ConnectedViewModel viewModel)
        {
            return viewModel != null && viewModel.Initialized;
        }

        protected static bool AreViewModelsInitialized(List<ConnectedViewModel> viewModels)
        {
            // Returns true for an empty list.
            return viewModels.TrueForAll(IsViewModelInitialized);
        }

        public Snackbar BuildSnackbar(string message, int duration = Snackbar.LengthLong, string actionText = null, View.IOnClickListener listener = null)
        {
            // This overload depends on HostCoordinatorLayout, which OnAttach sets only for
            // ICoordinatorBasedActivity hosts.
            if (!(Activity is ICoordinatorBasedActivity))
            {
                throw new InvalidOperationException("This fragment's host activity does not implement ICoordinatorBasedActivity. Please implementICoordinatorBasedActivity or provide your own base view in the overloaded BuildSnackbar method");
            }

            return BuildSnackbar(HostCoordinatorLayout, message, duration, actionText, listener);
        }

        public static Snackbar BuildSnackbar(CoordinatorLayout host, string message, int duration = Snackbar.LengthLong, string actionText = null, View.IOnClickListener listener = null, int maxLines = SnackBarMaxLines)
        {
            // A null or empty message falls back to the generic error summary.
            var messageSafe = string.IsNullOrEmpty(message) ? I18N.String(I18N.UtilGenericErrorSummary) : message;
            var snackbar = Snackbar.Make(host, messageSafe, duration);

            var snackbarTextView = snackbar.View.FindViewById<TextView>(Resource.Id.snackbar_text);
            snackbarTextView.SetTextAppearance(Resource.Style.snackbarTextAppearance);
            snackbarTextView.SetMaxLines(maxLines);

            var snackbarActionView = snackbar.View.FindViewById<Button>(Resource.Id.snackbar_action);
            snackbarActionView.SetTextAppearance(Resource.Style.snackbarActionTextAppearance);

            // An action is added only when actionText is not empty; otherwise the listener is
            // ignored.
            if (!string.IsNullOrEmpty(actionText))
            {
                snackbar.SetAction(actionText, listener);
            }

            return snackbar;
        }
    }
}
