/*
 * Shows a list of circles the user can share to and lets one be picked, while the menu's
 * add-permit operation issues the share through the same ViewModel. The content is built right
 * away in OnCreateView when ViewModel is already initialized. Otherwise OnResume starts loading
 * and BeginLoadingAsync builds the content once initialization succeeds. A row tap writes the
 * choice into ViewModel.ShareToCircle, and each new circle choice clears ShareToEmail.Value.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using GalaSoft.MvvmLight.Helpers;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Request.Target;
using Talratix.ViewModel;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Common.Operations;
using Android.Support.Design.Widget;
using Talratix.Droid.Interfaces;
using System.Collections.Immutable;
using Android.Support.V7.App;

namespace Talratix.Droid.Fragments.Common
{
	internal abstract partial class BaseAddPermitSharingSubFragment : BaseHomeChildFragment
    {
        protected BaseSharingViewModel ViewModel;

	    /// <summary>
	    /// Created once and cached in _operationList, so the AddPermitOperation keeps whatever
	    /// ViewModel referenced on first access; assigning ViewModel later does not reach it.
	    /// </summary>
	    protected override ImmutableList<IOperation> Operations => 
	        _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
                new AddPermitOperation(ViewModel, FragmentController)));
	    
		private ObservableRecyclerAdapter<CircleViewModel, CachingViewHolder> _adapter;
		
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            var view = WrapView(inflater, container, Resource.Layout.ShareToCircle);

            // When the view model is not ready yet, the bare layout is returned and the content is
            // built after loading finishes.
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
            if (initialized)
	        {
                // The fragment may have lost its view while loading was awaited; then only the
                // content build is skipped, and NumService.Handle still runs.
                if (View != null)
                {
                    CreateView(View);
                }

                NumService.Handle(NewUserMessage.Key.Sharing5);
            }
        }

        private void ShareInfoClicked(object sender, EventArgs e)
        {
            var txtView = sender as TextView;
            var startIdx = txtView.SelectionStart;
            var endIdx = txtView.SelectionEnd;

            // A selection index other than -1 at either end shows the sharing message dialog.
            if (startIdx != -1 || endIdx != -1)
            {
                new AlertDialog.Builder(Context)
                    .SetMessage(I18N.String(I18N.DefSharing))
                    .Show();
                return;
            }
        }

        private void CircleClicked(int oldPos, View oldView, int newPos, View newView)
        {
            // Selects when a different row is tapped or nothing is selected yet; tapping the
            // selected row again deselects it. Example: tap row 2 and it becomes ShareToCircle
            // with a purple background; tap row 2 again and ShareToCircle becomes null and the row
            // turns inactive.
            if (oldView != newView || ViewModel.ShareToCircle == null)
            {
                ViewModel.ShareToEmail.Value = "";
                ViewModel.ShareToCircle = _adapter.GetItem(newPos);

                // oldView is null on the first selection, when no row was highlighted before.
                if (oldView != null)
                {
                    oldView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.inactiveBackground));
                }

                newView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.activePurpleBackground));
            }
            else
            {
                ViewModel.ShareToCircle = null;
                newView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.inactiveBackground));
            }
        }

        private void BindViewHolder(CachingViewHolder holder, BaseViewModel item, int pos)
		{
		    if (item is CircleViewModel)
		    {
		        var c = item as CircleViewModel;
                
		        var icon = holder.FindCachedViewById<ImageView>(Resource.Id.icone);
		        BindingHelpers.ApplyIconUrl(Context, icon, c.IconUrl);
		        holder.FindCachedViewById<TextView>(Resource.Id.circleName).Text = c.Name;
            }
            else
            {
                // Items that are not circles are collapsed to zero height so they take no space in
                // the list.
                var lp = holder.ItemView.LayoutParameters;
                lp.Height = 0;
                holder.ItemView.LayoutParameters = lp;
            }
        }
    }
}
