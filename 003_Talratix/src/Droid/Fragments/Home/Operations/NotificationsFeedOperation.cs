/*
 * Adds an always-visible action-items toolbar action, second in order, whose badge shows the
 * action item list count. AddToMenu binds the badge to ActionItemListCount, so each change calls
 * SetCount with the current value. Execute opens the action item list through the fragment
 * controller for a logged-in user, and otherwise shows the login-required dialog.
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
    class NotificationsFeedOperation : BaseCountBadgeOperation, IFragmentControllerOperation
    {
        private readonly ActionItemListViewModel _actionViewModel;

        public override int Id => Resource.Id.op_notifications;
        public override int TitleResource => Resource.String.ops_info;
        public override int IconResource => Resource.Drawable.ic_menu_exclamation;
        protected override int CountDrawableResourceId => Resource.Id.badge_actions;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 2;
        public IFragmentController FragmentController { get; }
        
        public NotificationsFeedOperation(ActionItemListViewModel actionViewModel, IFragmentController fragmentController)
        {
            _actionViewModel = actionViewModel;
            FragmentController = fragmentController;
        }

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var item = base.AddToMenu(context, menu);
            // Only the source change is used from this binding. The count is re-read through
            // GetCount, so the badge always matches ActionItemListCount.
            Bindings.Add(new Binding<long, object>(_actionViewModel, () => _actionViewModel.ActionItemListCount).
                WhenSourceChanges(() => SetCount(GetCount())));

            return item;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            // The login check runs at tap time, so the action starts working once the user logs
            // in, without the menu being rebuilt.
            if (AppContext.UserLoggedIn)
                FragmentController.LaunchFragment(new ActionItemListFragment(), "ActionItemListFragment");
            else
                ActionDisabledUntilLoginDialog.Show(context);
        }

        protected override long GetCount()
        {
            // Read directly from the view model each time, so it gives the current count at the
            // moment SetCount is called.
            return _actionViewModel.ActionItemListCount;
        }


    }
}
