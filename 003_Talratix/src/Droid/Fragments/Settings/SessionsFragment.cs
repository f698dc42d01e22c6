/*
 * Lists the account's login sessions and lets the user log any of them out. The view model is
 * loaded on the first resume, and CreateView then builds the list. BindViewHolder fills each row
 * and gives its close icon a SessionCloseClickListener that holds that row's session. A click
 * leads to SessionCloseClicked, which asks for confirmation. For the current session it then runs
 * Application.InitManager.LogoutAsync; for any other session it calls the view model's
 * LogoutSessionAsync and redraws the list.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Java.Lang;
using Object = Java.Lang.Object;
using Extensions = Talratix.Extensions;

namespace Talratix.Droid.Fragments.Settings
{
    internal partial class SessionsFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(SessionsFragment);

        private LoginSessionsViewModel _viewModel;

        /// <summary>
        /// Notified after a remote session is logged out, so the rows redraw.
        /// </summary>
        private ObservableRecyclerAdapter<Session, CachingViewHolder> _adapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new LoginSessionsViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            View v = WrapView(inflater, container, Resource.Layout.content_sessions);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.LspTitle);

            // Loads only while the view model is uninitialized, so later resumes reuse the list
            // already loaded.
            if (!IsViewModelInitialized(_viewModel))
            {
                Talratix.Extensions.FireAndForget(BeginLoadingAsync());
            }
        }

        /// <summary>
        /// Rows are reused, so every text, color, tooltip and listener is set on each bind.
        /// Skipping one would let a row keep the previous session's state.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, Session session, int position)
        {
            ImageView platformIcon = holder.FindCachedViewById<ImageView>(Resource.Id.platform_icon);
            TextView sessionName = holder.FindCachedViewById<TextView>(Resource.Id.session_name);
            TextView sessionStatus = holder.FindCachedViewById<TextView>(Resource.Id.session_status);
            TextView currentSessionTextView = holder.FindCachedViewById<TextView>(Resource.Id.current_session);
            TextView lastSessionLoginTextView = holder.FindCachedViewById<TextView>(Resource.Id.last_session_login);
            ImageView closeSessionImageView = holder.FindCachedViewById<ImageView>(Resource.Id.close_session);

            // The platform string must match exactly, case included. Null, "android" or "Windows"
            // all get the web icon.
            if (session.Platform == null)
                platformIcon.SetImageResource(Resource.Drawable.ic_web);
            else if (session.Platform.Equals("Android"))
                platformIcon.SetImageResource(Resource.Drawable.ic_android);
            else if (session.Platform.Equals("iOS"))
                platformIcon.SetImageResource(Resource.Drawable.ic_ios);
            else
                platformIcon.SetImageResource(Resource.Drawable.ic_web);

            sessionName.Text = session.SessionName;

            if (session.Active)
            {
                // The badge backgrounds must be GradientDrawables or the casts throw. Active
                // sessions get a green badge and inactive ones a grey badge.
                sessionStatus.Text = I18N.String(I18N.LspActiveLabel);
                ((GradientDrawable) sessionStatus.Background).SetColor(UiUtil.GetCompatColorStateList(Context,
                    Resource.Color.cloudGreen));
                sessionStatus.SetTooltipText(I18N.String(I18N.LspActiveTooltipText));
            }
            else
            {
                sessionStatus.Text = I18N.String(I18N.LspInactiveLabel);
                ((GradientDrawable) sessionStatus.Background).SetColor(UiUtil.GetCompatColorStateList(Context,
                    Resource.Color.cloudGrey));
                sessionStatus.SetTooltipText(I18N.String(I18N.LspInactiveTooltipText));
            }

            ((GradientDrawable) currentSessionTextView.Background).SetColor(UiUtil.GetCompatColorStateList(Context,
                Resource.Color.cloudBlue));
            // The current-session badge shows only for the session marked Current.
            currentSessionTextView.SetVisibilityToBool(session.Current);
            lastSessionLoginTextView.Text = session.LastActivityString;
            // SetOnClickListener replaces the row's earlier listener, so a reused row closes the
            // session it shows now.
            closeSessionImageView.SetOnClickListener(new SessionCloseClickListener(this, session));
            closeSessionImageView.SetTooltipText(I18N.String(I18N.LspLogoutTooltipText));
        }

        /// <summary>
        /// Both branches share the title, message and cancel button. They differ only in the
        /// confirm action.
        /// </summary>
        private void SessionCloseClicked(Session session)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);

            // The current session is ended through the app-wide LogoutAsync instead of through the
            // view model.
            if (_viewModel.IsCurrentSession(session))
            {
                builder.SetPositiveButton(I18N.String(I18N.LspLogoutDialogPrimary), async (obj, e) =>
                    {
                        FullscreenProgressDialog dialog = new FullscreenProgressDialog(Context, CancellationToken,
                            null, I18N.String(I18N.LoginLogoutProgressNote));
                        await dialog.Show(Application.InitManager.LogoutAsync());
                    })
                    .SetNegativeButton(I18N.String(I18N.LspLogoutDialogSecondary), (obj, e) => { })
                    .SetTitle(I18N.Format(I18N.LspLogoutDialogTitle, session.SessionName))
                    .SetMessage(I18N.Format(I18N.LspLogoutDialogDesc, session.SessionName));
            }
            else
            {
                builder.SetPositiveButton(I18N.String(I18N.LspLogoutDialogPrimary), async (obj, e) =>
                    {
                        FullscreenProgressDialog<bool> dialog =
                            new FullscreenProgressDialog<bool>(Context, CancellationToken);
                        // The dialog passes its own token to LogoutSessionAsync and returns its
                        // bool. Success redraws the list, and failure shows the error summary.
                        bool opSuccess = await dialog.Show(_viewModel.LogoutSessionAsync(session, dialog.CancellationToken));

                        if (!opSuccess)
                        {
                            this.BuildSnackbar(_viewModel.ErrorSummary).Show();
                        }
                        else
                        {
                            _adapter.NotifyDataSetChanged();
                        }
                    })
                    .SetNegativeButton(I18N.String(I18N.LspLogoutDialogSecondary), (obj, e) => { })
                    .SetTitle(I18N.Format(I18N.LspLogoutDialogTitle, session.SessionName))
                    .SetMessage(I18N.Format(I18N.LspLogoutDialogDesc, session.SessionName));
            }

            builder.Show();
        }

        private async Task BeginLoadingAsync()
        {
            // CreateView runs only if loading succeeded and the fragment's view still exists.
            await InitializeFragmentViewModelAsync(_viewModel);
            if (IsViewModelInitialized(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object because an Android click listener must be a Java object.
        /// It keeps one row's session and forwards it to SessionCloseClicked when clicked.
        /// </summary>
        private class SessionCloseClickListener : Object, View.IOnClickListener
        {
            private readonly SessionsFragment _fragment;
            private readonly Session _session;

            public SessionCloseClickListener(SessionsFragment fragment, Session session)
            {
                _fragment = fragment;
                _session = session;
            }

            public void OnClick(View v)
            {
                _fragment.SessionCloseClicked(_session);
            }
        }
    }
}
