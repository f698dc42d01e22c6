/*
 * Runs the menu action that submits the maker-wanted request held by MakerWantedViewModel behind a
 * fullscreen progress dialog. If the request fails, it shows the view model's error summary in a
 * snackbar. If it succeeds, it pops the back stack to the root fragment tag and opens the thanks
 * fragment with the view model's Name. AddToMenu binds the menu item's enabled state to changes in
 * the view model. Execute starts the async work without awaiting it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Extensions = Talratix.Extensions;
using I18N = Talratix.I18N;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
	/// <summary>
	/// Operation that submits a maker-wanted request and, on success, shows the thank-you page.
	/// </summary>
	class RequestMakerWantedOperation : BaseOperation, IFragmentControllerOperation
	{
		#region Members

		private readonly MakerWantedViewModel _viewModel;
		private readonly string _rootFragmentTag;

		public IFragmentController FragmentController { get; }

		public override int Id => Resource.Id.action_done;

		public override int TitleResource => Resource.String.ShwRequestMakerWanted;

		public override ShowAsAction ShowAsAction => ShowAsAction.WithText | ShowAsAction.Always;

		/// <summary>
		/// Both flags are read on every access, so the value always reflects the view model's
		/// current state. The item is enabled only once the view model is initialized and it
		/// reports that a request can be submitted.
		/// </summary>
		public override bool IsEnabled => _viewModel.Initialized && _viewModel.CanSumbitRequest;

		#endregion

		#region Constructor

		public RequestMakerWantedOperation(MakerWantedViewModel viewModel, IFragmentController fragmentController, string rootFragmentTag)
		{
			_viewModel = viewModel;
			_rootFragmentTag = rootFragmentTag;
			FragmentController = fragmentController;
		}

		#endregion

		#region IOperation Methods

		public override IMenuItem AddToMenu(Context context, IMenu menu)
		{
			var menuItem = base.AddToMenu(context, menu);

			// The binding fires when PrimaryButtonEnabled changes, but it applies IsEnabled rather
			// than the watched value. The item's state therefore follows Initialized and
			// CanSumbitRequest at that moment.
			Bindings.Add(new Binding<bool, bool>(_viewModel, () => _viewModel.PrimaryButtonEnabled).WhenSourceChanges(() =>
			{
				menuItem.SetEnabled(IsEnabled);
			}));

			return menuItem;
		}

		public override void Execute(Context context, CancellationToken ctoken)
		{
			// The task is passed to FireAndForget and not awaited, so Execute returns before the
			// request finishes.
			ExecuteAsync(context, ctoken).FireAndForget();
		}

		#endregion

		#region Private members

		private async Task ExecuteAsync(Context context, CancellationToken ctoken)
		{
			var progress = new FullscreenProgressDialog<bool>(context, ctoken);

			// The request gets the dialog's token, not ctoken directly, so cancelling through the
			// dialog reaches the post.
			var success = await progress.Show(_viewModel.PostRequestAsync(progress.CancellationToken), 500);

			if (!success)
			{
				// If the context is not an ICoordinatorBasedActivity, the null-conditional passes
				// a null layout to BuildSnackbar.
				BaseFragment.BuildSnackbar(
						(context as ICoordinatorBasedActivity)?.GetBaseLayout(), 
						_viewModel.ErrorSummary, Snackbar.LengthLong)
					.Show();
				return;
			}

			var list = _viewModel.Name;
			// The stack is popped back to the root tag before launching, so the thanks page is
			// placed above that root rather than above the request screen.
			FragmentController.PopBackStackHierarchical(_rootFragmentTag);
			FragmentController.LaunchFragment(MakerWantedThanksFragment.NewInstance(list),
				MakerWantedThanksFragment.TAG);
		}

		#endregion
	}
}
