using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;

using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal partial class DeviceDetailSettingsVersionFragment
    {
        /// <summary>
        /// Shows the installed version, the picker of available versions with the update button,
        /// the change log of the picked version and, on request, the version history.
        /// </summary>
        void CreateView(View view)
        {
            var currentVersionText = view.FindViewById<TextView>(Resource.Id.current_version_text);
            var changelogLayout = view.FindViewById<LinearLayout>(Resource.Id.changelog_ll);
            var changelogText = view.FindViewById<TextView>(Resource.Id.changelog_text);
            var updateButton = view.FindViewById<Button>(Resource.Id.update_btn);
            var historyList = view.FindViewById<RecyclerView>(Resource.Id.version_history_list);
            _historyBtn = view.FindViewById<Button>(Resource.Id.history_btn);
            _versionPicker = view.FindViewById<Spinner>(Resource.Id.version_picker);

            _versionPickerAdapter = new SpinnerArrayAdapter(Context, _viewModel.AvailableVersions);
            _versionPicker.Adapter = _versionPickerAdapter;
            // IList.IndexOf gives -1 when SelectedVersion is not in AvailableVersions.
            _versionPicker.SetSelection(_viewModel.AvailableVersions.IndexOf(_viewModel.SelectedVersion));
            // Position indexes AvailableVersions, the same list the spinner adapter shows, so both
            // must stay in the same order.
            _versionPicker.ItemSelected += (sender, args) => _viewModel.SelectedVersion = _viewModel.AvailableVersions[args.Position];

            // A null version gives null text rather than throwing.
            Bindings.Add(this.SetBinding(() => _viewModel.CurrentVersion, () => currentVersionText.Text)
                .ConvertSourceToTarget(version => version?.Version));
            Bindings.Add(this.SetBinding(() => _viewModel.SelectedVersion, () => changelogText.Text)
                .ConvertSourceToTarget(version => version?.ChangeLog));
            // The source is SelectedVersion, but the value comes from ShouldShowChangeLogSection.
            // It is recomputed only when the selected version changes.
            Bindings.Add(this.SetBinding(() => _viewModel.SelectedVersion, () => changelogLayout.Visibility)
                .ConvertSourceToTarget(version => BindingHelpers.ConvertBoolToViewState(_viewModel.ShouldShowChangeLogSection)));
            // Same pattern: EnableUpdate is read again only when SelectedVersion changes, not when
            // EnableUpdate itself changes.
            Bindings.Add(this.SetBinding(() => _viewModel.SelectedVersion, () => updateButton.Enabled)
                .ConvertSourceToTarget(version => _viewModel.EnableUpdate));
            Bindings.Add(this.SetBinding(() => _viewModel.ShowVersionHistory, () => historyList.Visibility)
                .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));
            // Set once, not bound, so later changes to ShouldShowVersionHistorySection do not show
            // or hide the button.
            _historyBtn.Visibility = BindingHelpers.ConvertBoolToViewState(_viewModel.ShouldShowVersionHistorySection);

            historyList.SetLayoutManager(new LinearLayoutManager(Context));
            historyList.SetAdapter(new ObservableRecyclerAdapter<VersionViewModel, CachingViewHolder>(_viewModel.VersionHistory, BindViewHolder)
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
