using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;

using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.AppDetail
{
    partial class AppDetailSettingsVersionFragment
    {
        /// <summary>
        /// Shows the installed version, the latest change log, the update button when an update is
        /// available and, on request, the version history.
        /// </summary>
        void CreateView(View view)
        {
            var currentVersionText = view.FindViewById<TextView>(Resource.Id.current_version_text);
            var changelogLayout = view.FindViewById<LinearLayout>(Resource.Id.changelog_ll);
            var changelogText = view.FindViewById<TextView>(Resource.Id.changelog_text);
            var updateButton = view.FindViewById<Button>(Resource.Id.update_btn);
            var historyList = view.FindViewById<RecyclerView>(Resource.Id.version_history_list);
            _historyBtn = view.FindViewById<Button>(Resource.Id.history_btn);

            Bindings.Add(this.SetBinding(() => _viewModel.CurrentVersion, () => currentVersionText.Text)
                .ConvertSourceToTarget(version => version?.Version));
            Bindings.Add(this.SetBinding(() => _viewModel.ShouldShowChangeLogSection, () => changelogLayout.Visibility)
                .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));
            Bindings.Add(this.SetBinding(() => _viewModel.ChangelogText, () => changelogText.Text));
            Bindings.Add(this.SetBinding(() => _viewModel.UpdateAvailable, () => updateButton.Visibility)
                .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));
            Bindings.Add(this.SetBinding(() => _viewModel.ShouldShowVersionHistorySection, () => _historyBtn.Visibility)
                .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));
            Bindings.Add(this.SetBinding(() => _viewModel.ShowVersionHistory, () => historyList.Visibility)
                .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));

            historyList.SetLayoutManager(new LinearLayoutManager(Context));
            historyList.SetAdapter(new ObservableRecyclerAdapter<AppVersionViewModel, CachingViewHolder>(_viewModel.VersionHistory, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
                    LayoutInflater.FromContext(Context).Inflate(Resource.Layout.version_history_item_layout, parent, false))));

            var viewDefButton = view.FindViewById<Button>(Resource.Id.view_def_btn);
            viewDefButton.Click -= ViewDefClicked;
            viewDefButton.Click += ViewDefClicked;
            _historyBtn.Click -= HistoryClicked;
            _historyBtn.Click += HistoryClicked;
            updateButton.Click -= UpdateClicked;
            updateButton.Click += UpdateClicked;
        }
    }
}
