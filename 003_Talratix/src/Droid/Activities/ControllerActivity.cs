using System.Linq;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;

using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Talratix.Droid.Activities
{
    /// <summary>
    /// What MainActivity and LoginActivity share: the action bar, the status view and the
    /// coordinator layout of their layouts, and the back stack calls that do not depend on the
    /// section roots.
    /// </summary>
    internal abstract class ControllerActivity : AppCompatActivity, IActionBarController, ICoordinatorBasedActivity
    {
        private CoordinatorLayout _baseLayout;
        private Toolbar _toolbar;
        private FrameLayout _statusContainer;

        /// <summary>
        /// Called after SetContentView: finds the shared views and makes the toolbar the action bar.
        /// </summary>
        protected void BindControllerViews()
        {
            _baseLayout = FindViewById<CoordinatorLayout>(Resource.Id.main_coordinator_layout);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _statusContainer = FindViewById<FrameLayout>(Resource.Id.status_container);
            SetSupportActionBar(_toolbar);
        }

        public void LaunchFragment(BaseFullScreenFragment fragment, string tag = null)
        {
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragment_container, fragment, tag)
                .AddToBackStack(tag)
                .Commit();
        }

        /// <summary>
        /// A page that keeps its own back stack of child pages (device detail and its settings)
        /// goes back one child page; the page itself leaves once its child stack is empty.
        /// </summary>
        public void PopBackStack()
        {
            if (!PopShownChildPage())
            {
                SupportFragmentManager.PopBackStack();
            }
        }

        public override void OnBackPressed()
        {
            if (!PopShownChildPage())
            {
                base.OnBackPressed();
            }
        }

        private bool PopShownChildPage()
        {
            var shown = SupportFragmentManager.FindFragmentById(Resource.Id.fragment_container);
            if (shown == null || !shown.IsAdded || shown.ChildFragmentManager.BackStackEntryCount == 0)
            {
                return false;
            }
            shown.ChildFragmentManager.PopBackStack();
            return true;
        }

        /// <summary>
        /// A section root is shown under the back stack, not on it: popping to it pops the whole
        /// stack.
        /// </summary>
        public void PopBackStackHierarchical(string tag, PopBackStackFlags flags = PopBackStackFlags.None)
        {
            var onStack = Enumerable.Range(0, SupportFragmentManager.BackStackEntryCount).Any(i => SupportFragmentManager.GetBackStackEntryAt(i).Name == tag);
            SupportFragmentManager.PopBackStack(onStack ? tag : null, (int) (onStack ? flags : PopBackStackFlags.Inclusive));
        }

        #region IActionBarController

        public void SetTitle(string title)
        {
            SupportActionBar.Title = title;
        }

        public void SetHomeAsUpEnabled(bool enabled)
        {
            SupportActionBar.SetDisplayHomeAsUpEnabled(enabled);
        }

        public void SetHomeAsUpIcon(int iconId)
        {
            SupportActionBar.SetHomeAsUpIndicator(iconId);
        }

        public void SetStatusViewEnabled(bool enabled)
        {
            _statusContainer.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetStatusView(View view)
        {
            _statusContainer.RemoveAllViews();

            if (view != null)
            {
                _statusContainer.AddView(view);
            }
        }

        public void SetScrollFlags(int scrollFlags)
        {
            if (_toolbar.LayoutParameters is AppBarLayout.LayoutParams layoutParams)
            {
                layoutParams.ScrollFlags = scrollFlags;
            }
        }

        public void SetActionBarVisible(bool actionBarVisible)
        {
            if (actionBarVisible)
            {
                SupportActionBar.Show();
            }
            else
            {
                SupportActionBar.Hide();
            }
        }

        #endregion

        public CoordinatorLayout GetBaseLayout()
        {
            return _baseLayout;
        }
    }
}
