/*
 * Shows the version history of one showroom app, identified by the name passed to NewInstance. The
 * name travels in the fragment arguments to OnCreate, which builds the detail view model from it.
 * The list is built at once when that model is already loaded, or after OnResume's load succeeds.
 * Each row shows a version, its release date and, when present, its changelog.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom
{
    internal partial class ShowroomAppVersionHistoryFragment : BaseShowroomChildFragment
    {
        public new const string TAG = nameof(ShowroomAppVersionHistoryFragment);

        public const string NameKey = "name";

        private ShowroomAppDetailViewModel _viewModel;

        public static ShowroomAppVersionHistoryFragment NewInstance(string name)
        {
            var fragment = new ShowroomAppVersionHistoryFragment();

            var bundle = new Bundle();
            bundle.PutString(NameKey, name);

            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Reads the name stored by NewInstance; a fragment created without those arguments has
            // no Arguments to read here.
            _viewModel = new ShowroomAppDetailViewModel(Arguments.GetString(NameKey));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.ShowroomAppVersions);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.ShwAppAllVersions);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel);

            // Skipped when loading failed or the view was destroyed while it ran.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        private void BindViewHolder(GalaSoft.MvvmLight.Helpers.CachingViewHolder holder, ShowroomVersionSummaryViewModel vm, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.versionTextView).Text = vm.Version;
            holder.FindCachedViewById<TextView>(Resource.Id.releaseDateTextView).Text = vm.ReleaseDate;

            var changelogHeader = holder.FindCachedViewById<TextView>(Resource.Id.changelogHeaderTextView);
            var changelog = holder.FindCachedViewById<TextView>(Resource.Id.changelogTextView);

            // A null or empty changelog hides both the text and its header, so such rows show only
            // version and date.
            if (!string.IsNullOrEmpty(vm.ChangeLog))
            {
                changelog.Text = vm.ChangeLog;
                changelog.Show();
                changelogHeader.Show();
            }
            else
            {
                changelog.Hide();
                changelogHeader.Hide();
            }
        }
    }
}
