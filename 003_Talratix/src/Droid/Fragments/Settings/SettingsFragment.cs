/*
 * Root of the settings section, registered under its own back-stack tag and nav bar item. A
 * signed-in user gets a list of rows, each of which launches a child settings page through
 * FragmentController. The logout button asks for confirmation before signing out. A signed-out
 * user gets only an empty-state panel with a button that opens the login screen. The action bar
 * title is reset on each resume.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Talratix.ViewModel;
using Talratix.Droid.Activities;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using System;

namespace Talratix.Droid.Fragments.Settings
{
    class SettingsFragment : BaseSectionRootFragment
    {
        public const string TAG = nameof(SettingsFragment);

        /// <summary>
        /// Tag and nav id that tie this fragment to its section's back stack and bottom navigation
        /// entry.
        /// </summary>
        public override string BackstackTag => TAG;
        public override int NavBarId => Resource.Id.nav_settings;

        public override View OnCreateView(
            LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_settings);

            // The login state is only checked when the view is created, so signing in elsewhere
            // takes effect the next time this view is built.
            if (AppContext.UserLoggedIn)
            {
                // Each row creates a new child fragment on every tap, so the child pages start
                // fresh each time.
                view.FindViewById<LinearLayout>(Resource.Id.settings_my_profile).Click += (sender, args) => {
                    var viewMyProfileSettings = new MyProfileFragment();
                    FragmentController.LaunchFragment(viewMyProfileSettings);
                };

                view.FindViewById<LinearLayout>(Resource.Id.settings_account_info).Click += (sender, args) => {
                    var viewAccount = new AccountInfoFragment();
                    FragmentController.LaunchFragment(viewAccount);
                };

                view.FindViewById<LinearLayout>(Resource.Id.settings_notifications).Click += (sender, args) => {
                    var viewNotifications = new SettingsNotificationsFragment();
                    FragmentController.LaunchFragment(viewNotifications);
                };

                view.FindViewById<LinearLayout>(Resource.Id.settings_stats).Click += (sender, args) => {
                    var viewStats = new StatsFragment();
                    FragmentController.LaunchFragment(viewStats);
                };

                view.FindViewById<LinearLayout>(Resource.Id.settings_sessions).Click += (sender, args) => {
                    var viewSessions = new SessionsFragment();
                    FragmentController.LaunchFragment(viewSessions);
                };

                view.FindViewById<LinearLayout>(Resource.Id.settings_about).Click += (sender, args) => {
                    var viewAbout = new AboutFragment();
                    FragmentController.LaunchFragment(viewAbout);
                };

                view.FindViewById<LinearLayout>(Resource.Id.settings_invite).Click += (sender, args) => {
                    var viewInvite = new InviteFragment();
                    FragmentController.LaunchFragment(viewInvite);
                };

                view.FindViewById<LinearLayout>(Resource.Id.settings_feedback).Click += (sender, args) => {
                    var viewFeedback = new FeedbackFragment();
                    FragmentController.LaunchFragment(viewFeedback);
                };

                view.FindViewById<Button>(Resource.Id.btn_settings_logout).Click += (sender, args) => {
                    new Android.Support.V7.App.AlertDialog.Builder(Context)
                        .SetPositiveButton(I18N.String(I18N.LspLogoutDialogPrimary), async (obj, e) => {
                            var logoutDialog = new FullscreenProgressDialog(Context, CancellationToken, message: I18N.String(I18N.LoginLogoutProgressNote));
                            // The progress dialog cannot be cancelled, so logout always finishes
                            // before the app restarts.
                            logoutDialog.SetCancelable(false);
                            await logoutDialog.Show(Application.InitManager.LogoutAsync());

                            // ClearTask clears the existing task, and Android requires NewTask
                            // alongside it. Together they make MainActivity the root of a fresh
                            // task, so back cannot return to pages of the signed-out user.
                            var intent = new Intent(Context, typeof(MainActivity));
                            intent.AddFlags(ActivityFlags.ClearTask);
                            intent.AddFlags(ActivityFlags.NewTask);
                            StartActivity(intent);
                            // The current activity is finished explicitly as well, after starting
                            // the new one.
                            Activity.Finish();
                        })
                        .SetNegativeButton(I18N.String(I18N.LspLogoutDialogSecondary), (obj, e) => { })
                        .SetTitle(I18N.String(I18N.LoginLogoutConfirmTitle))
                        .SetMessage(I18N.String(I18N.LoginLogoutConfirmContent))
                        .Show();
                };
            }
            else
            {
                // Loading and content panels are hidden so only the empty-state panel is visible.
                LoadingSection.Hide();
                ContentSection.Hide();

                EmptyStateSection.SetText(I18N.String(I18N.LoginMoreExplanationText));
                EmptyStateSection.SetActionButtons(new System.Collections.Generic.List<EmptyStateView.EmptyStateActionButton>
                {
                    new EmptyStateView.EmptyStateActionButton(Resource.String.log_in, (sender, args) => {
                        // Login opens as its own activity; this view is not rebuilt from here when
                        // it returns.
                        StartActivity(new Intent(Context, typeof(LoginActivity)));
                    })
                });

                EmptyStateSection.Show();
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.RootSettingsTitle);
        }
    }
}
