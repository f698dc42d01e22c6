/*
 * Shows a dialog listing contributors from a caller-supplied collection of user preview view
 * models in a vertical RecyclerView. OnCreateView binds the collection to a recycler adapter. The
 * adapter's per-row callback fills a profile card from each item and wires its click. A click
 * dismisses the dialog and asks the hosting activity, as an IFragmentController, to open that
 * user's public profile. The dialog also dismisses itself whenever it pauses.
 */
using System.Collections.ObjectModel;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Talratix.Droid.Fragments.Dialog.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Dialog
{
    class ContributorsListDialogFragment : BaseDialogFragment
    {
        public const string TAG = "ContributorsListDialogFragment";

        private ObservableCollection<UserPreviewViewModel> _viewModels;

        /// <summary>
        /// The collection is held by reference and given to the adapter only when OnCreateView
        /// runs.
        /// </summary>
        public ContributorsListDialogFragment(ObservableCollection<UserPreviewViewModel> viewModels)
        {
            _viewModels = viewModels;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.contributors_list_dialog_fragment_layout, container, false);
            var list = view.FindViewById<RecyclerView>(Resource.Id.contributors_list);
            // A LinearLayoutManager lays the rows out as a single vertical list; the RecyclerView
            // shows nothing without a layout manager.
            list.SetLayoutManager(new LinearLayoutManager(Context));
            list.SetAdapter(_viewModels.GetRecyclerAdapter<UserPreviewViewModel>(ContributorBindViewHolder, Resource.Layout.contributor_list_item));
            return view;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Dismissing on pause means the dialog is gone once another screen covers it or the
            // app goes to the background.
            Dismiss();
        }

        private void ContributorBindViewHolder(CachingViewHolder holder, UserPreviewViewModel item, int position)
        {
            var profile = new Views.UserProfileArgs
            {
                DisplayName = item.DisplayName,
                Username = item.Username,
                IconUrl = item.IconUrl,
                IsCreator = item.IsCreator,
                IsMaker = item.IsMaker,
                IsEarlyAccess = item.IsEarlyAccess,
                IsInnovator = item.IsInnovator,
                IsPioneerClub = item.IsPioneerClub
            };
            var minicard = holder.FindCachedViewById<Views.UserProfileCardView>(Resource.Id.var_profile);
            minicard.SetUserProfile(profile, Fragments.Showroom.PublicProfileFragment.UserProfileReferralType.Maker);

            // Removing the handler before adding it keeps one subscription when a recycled holder
            // is bound again. Without it, each rebind would add another handler and one tap would
            // open the profile several times.
            minicard.Clicked -= ContributorClicked;
            minicard.Clicked += ContributorClicked;
        }

        private void ContributorClicked(string username)
        {
            Dismiss();
            // The dialog closes before the profile is launched. The launch depends on the hosting
            // activity implementing IFragmentController and passes null as the second argument.
            var fragment = Fragments.Showroom.PublicProfileFragment.NewInstance(username,
                Fragments.Showroom.PublicProfileFragment.UserProfileReferralType.Maker);
            (Activity as Interfaces.IFragmentController).LaunchFragment(fragment, null);
        }
    }
}
