/*
 * Hosts the activity feed by placing a Feed-type ActivityFragment into feedFragmentContainer once
 * the view exists, and sets the title on each resume.
 */
using System;
using Android.OS;
using Android.Views;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Home
{
	class ActivityFeedFragment : BaseHomeChildFragment
	{
        public const string TAG = "ActivityFeedFragment";

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return WrapView(inflater, container, Resource.Layout.activity_feed_layout);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
			var transaction = ChildFragmentManager.BeginTransaction();
			// Replace swaps out whatever fragment is already in the container, so a re-created
			// view does not stack a second feed.
			transaction.Replace(Resource.Id.feedFragmentContainer, ActivityFragment.NewInstance(ActivityFragment.ActivityType.Feed, "", "", ""));
			transaction.Commit();
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.DshActivitiesTitle);
        }
    }
}
