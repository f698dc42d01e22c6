/*
 * Adds an always-visible activity toolbar action, first in order, whose badge shows the activity
 * view model's alert count. AddToMenu binds the badge to AlertCount, so each change calls SetCount
 * with the current value. Execute opens the activity feed through the fragment controller for a
 * logged-in user, and otherwise shows the login-required dialog.
 */
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System.Threading;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Talratix.Droid.Common;
using Talratix.Droid.Utils;
using Android.Animation;

namespace Talratix.Droid.Fragments.Home.Operations
{
    class ActivityFeedOperation : BaseCountBadgeOperation, IFragmentControllerOperation
    {

        private readonly ActivityProviderViewModel _activityViewModel;

        public override int Id => Resource.Id.op_activity_feed;
        public override int TitleResource => Resource.String.ops_activity;
        public override int IconResource => Resource.Drawable.ic_menu_notifications;
        protected override int CountDrawableResourceId => Resource.Id.badge_news;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 1;
        public IFragmentController FragmentController { get; }

        public ActivityFeedOperation(ActivityProviderViewModel activityViewModel, IFragmentController fragmentController)
        {
            _activityViewModel = activityViewModel;
            FragmentController = fragmentController;
        }

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var item = base.AddToMenu(context, menu);
            // The binding is only a trigger. The value shown is re-read through GetCount, so the
            // badge and GetCount always report the same AlertCount.
            Bindings.Add(new Binding<long, long>(_activityViewModel, () => _activityViewModel.AlertCount).
                WhenSourceChanges(() => SetCount(GetCount())));

            return item;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            // The login check runs at tap time, so an action added to the menu while logged out
            // works once the user has logged in.
            if (AppContext.UserLoggedIn)
                FragmentController.LaunchFragment(new ActivityFeedFragment(), "ActivityFeedFragment");
            else
                ActionDisabledUntilLoginDialog.Show(context);
        }

        protected override long GetCount()
        {
            return _activityViewModel.AlertCount;
        }

    }
}
