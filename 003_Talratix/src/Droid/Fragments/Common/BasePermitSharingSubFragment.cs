/*
 * Lists existing shares, each with a resend and a revoke button, and opens a user's public profile
 * when a share is selected. Content is built in OnCreateView if ViewModel is initialized,
 * otherwise after OnResume finishes initializing it. Resend runs at once under a fullscreen
 * progress dialog. Revoke first asks for confirmation in a MessageDialogFragment and remembers the
 * permit in _permit, then performs the revoke when the dialog reports a positive result back to
 * this fragment. If either action fails, ViewModel.ErrorSummary is shown in a snackbar.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Request.Target;
using Java.Lang;

namespace Talratix.Droid.Fragments.Common
{
	internal abstract partial class BasePermitSharingSubFragment : BaseFragment, IMessageDialogResultReceiver
	{
	    protected BaseSharingViewModel ViewModel;

        /// <summary>
        /// Concrete screens supply their page texts.
        /// </summary>
        protected abstract string PageTitle { get; }

        protected abstract string PageSubtitle { get; }

        protected abstract string CurrentShareTitle { get; }

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
		    var view = WrapView(inflater, container, Resource.Layout.RevokePermit);

			if (IsViewModelInitialized(ViewModel))
			{
				CreateView(view);
			}

			return view;
		}

        public override void OnResume()
        {
            base.OnResume();

            if (!IsViewModelInitialized(ViewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            var initialized = await InitializeFragmentViewModelAsync(ViewModel);
            // Content is built only if loading succeeded and the fragment still has its view.
            if (initialized && View != null)
	        {
	            CreateView(View);
	        }		
	    }

        /// <summary>
        /// Each concrete screen decides what adding a share does.
        /// </summary>
        protected abstract void AddShareClicked(object sender, System.EventArgs e);

        /// <summary>
        /// Maps each row's resend button to the visibility binding currently attached to it, so a
        /// recycled row can drop the binding for the item it showed before.
        /// </summary>
        private readonly Dictionary<View, Binding> _resendBindings = new Dictionary<View, Binding>();
        
        private void BindViewHolder(CachingViewHolder holder, BaseViewModel item, int pos)
        {
            if (item is ShareViewModel)
            {
                var permit = (item as ShareViewModel);

                var icon = holder.FindCachedViewById<ImageView>(Resource.Id.icone);
                BindingHelpers.ApplyIconUrl(Context, icon, permit.Icon);

                holder.FindCachedViewById<TextView>(Resource.Id.txt_name).Text = permit.Name;
                holder.FindCachedViewById<TextView>(Resource.Id.date_issue).Text = permit.IssueTime;
                
                var resendBtn = holder.FindCachedViewById<Button>(Resource.Id.btn_resend);
                // Each bind replaces the binding held for this row's button, detaching the earlier one.
                Binding oldBinding;
                // The old binding is also taken out of Bindings, so rebinding recycled rows again
                // and again does not keep adding entries there.
                if (_resendBindings.TryGetValue(resendBtn, out oldBinding))
                {
                    oldBinding.Detach();
                    Bindings.Remove(oldBinding);
                }
                // The resend button's visibility follows permit.Pending, converted to a view state
                // by ConvertBoolToViewState, and updates whenever Pending changes.
                var resendBinding = this.SetBinding(() => permit.Pending, () => resendBtn.Visibility).ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState);
                _resendBindings[resendBtn] = resendBinding;
                Bindings.Add(resendBinding);
                // New listeners capture the permit being bound now, so a recycled row acts on the
                // item it currently shows.
                resendBtn.SetOnClickListener(new ResendPermitClickListener(this, permit));
                holder.FindCachedViewById<ImageView>(Resource.Id.btn_revoke).SetOnClickListener(new RevokePermitClickListener(this, permit));
            }
            else
            {
                // Items that are not shares collapse to zero height.
                var lp = holder.ItemView.LayoutParameters;
                lp.Height = 0;
                holder.ItemView.LayoutParameters = lp;
            }
	    }

        private void UserClicked(BaseViewModel item)
        {
            // Only shares open a profile; other items are ignored.
            if (item is ShareViewModel)
            {
                var publicProfileFragment = PublicProfileFragment.NewInstance((item as ShareViewModel).Username,
                    PublicProfileFragment.UserProfileReferralType.User);

                FragmentController.LaunchFragment(publicProfileFragment);
            }
        }

        #region revoke permit
        /// <summary>
        /// Holds the permit between showing the confirmation and its positive result. A second
        /// revoke tap before answering replaces it, so the later permit is the one revoked.
        /// </summary>
        private ShareViewModel _permit;
        /// <summary>
        /// Used both as the dialog's fragment tag and as the tag passed back to the result
        /// callbacks.
        /// </summary>
        private const string RevokePermitKey = "revokePermit";

        private void RevokePermit(ShareViewModel permit)
        {
            _permit = permit;
            MessageDialogFragment
                .NewInstance(this, ViewModel.RevokePermitTitle(permit), ViewModel.RevokePermitMessage(permit),
                    I18N.String(I18N.CommonRevokePermitAction), I18N.String(I18N.CommonRevokePermitCancel), null,
                    RevokePermitKey).Show(FragmentManager, RevokePermitKey);
        }

        /// <summary>
        /// Derives from Java.Lang.Object because Xamarin.Android requires Android listener
        /// interfaces to be implemented by Java-peered objects.
        /// </summary>
        private class RevokePermitClickListener : Object, View.IOnClickListener
        {
            private readonly BasePermitSharingSubFragment _fragment;
            private readonly ShareViewModel _vm;
            
            public RevokePermitClickListener(BasePermitSharingSubFragment fragment, ShareViewModel permit)
            {
                _fragment = fragment;
                _vm = permit;
            }

            public void OnClick(View v)
            {
                _fragment.RevokePermit(_vm);
            }
        }

        private async Task ResendPermit(ShareViewModel permit)
        {
            var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
            // The progress dialog stays up until ResendShareAsync completes, and the request is
            // given the dialog's CancellationToken.
            var success = await dialog.Show(ViewModel.ResendShareAsync(permit, dialog.CancellationToken));

            if (!success)
            {
                BuildSnackbar(ViewModel.ErrorSummary).Show();
            }
        }

        public async void OnPositiveResult(string tag)
        {
            // Matches with StartsWith, so any tag beginning with RevokePermitKey triggers the
            // revoke of _permit.
            if (tag.StartsWith(RevokePermitKey))
            {
                var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
                var success = await dialog.Show(ViewModel.RevokeShareAsync(_permit, dialog.CancellationToken));

                if (!success)
                {
                    BuildSnackbar(ViewModel.ErrorSummary).Show();
                }
            }
        }

        private class ResendPermitClickListener : Object, View.IOnClickListener
        {
            private readonly BasePermitSharingSubFragment _fragment;
            private readonly ShareViewModel _vm;

            public ResendPermitClickListener(BasePermitSharingSubFragment fragment, ShareViewModel permit)
            {
                _fragment = fragment;
                _vm = permit;
            }

            public void OnClick(View v)
            {
                _fragment.ResendPermit(_vm).FireAndForget();
            }
        }

        /// <summary>
        /// Cancelling the confirmation needs no action; _permit is simply overwritten by the next
        /// revoke.
        /// </summary>
        public void OnNegativeResult(string tag)
        {
        }

        public void OnNeutralResult(string tag)
        {
        }
        #endregion
    }
}
