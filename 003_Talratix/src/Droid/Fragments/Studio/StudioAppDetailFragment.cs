/*
 * Shows the editor for one studio app's public media, a cover image and a video, and lets the user
 * save or publish the edits. The app name comes from the fragment arguments and is used to build
 * the main detail view model in OnCreate. The public-info view model is built only after the main
 * one has loaded, because it takes the main one as input. The view is wired in OnCreateView when
 * the models are already loaded, or at the end of BeginLoadingAsync when loading finishes after
 * the view exists. A media pick starts with StartActivityForResult and returns through
 * OnActivityResult, which passes the chosen URI to the image or video method.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using static Talratix.Extensions;
using Talratix.Model;
using static Talratix.Util;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using static Talratix.Droid.BindingHelpers;
using Uri = Android.Net.Uri;
using View = Android.Views.View;

namespace Talratix.Droid.Fragments.Studio
{
	internal class StudioAppDetailFragment : BaseStudioChildFragment
	{
		public const string TAG = nameof(StudioAppDetailFragment);
		public const string NameKey = "Name";

		/// <summary>
		/// Request codes given to StartActivityForResult; OnActivityResult switches on them to tell
		/// a picked cover image from a picked video, so the two values must differ.
		/// </summary>
		private const int CoverImageRequestCode = 1154;
		private const int VideoRequestCode = 1156;

		private string _name;

		private StudioAppDetailViewModel _viewModel;
		/// <summary>
		/// Stays null until InitViewModel has got past the main view model's init and observing
		/// steps; CreateView and the click handlers read it, so they may only run after loading
		/// succeeds.
		/// </summary>
		private StudioAppPublicInfoViewModel2 _publicInfoViewModel;
		

		private ImageView _coverImageView;
		private ImageView _videoThumbnailImageView;


		/// <summary>
		/// The name goes into the arguments bundle, which Android keeps when it re-creates the
		/// fragment, so OnCreate can always read it back from Arguments.
		/// </summary>
		public static StudioAppDetailFragment NewInstance(string name)
		{
			var fragment = new StudioAppDetailFragment();
			var args = new Bundle();
			args.PutString(NameKey, name);
			fragment.Arguments = args;
			return fragment;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_name = Arguments.GetString(NameKey);
			_viewModel = new StudioAppDetailViewModel(new StudioNameHolder(_name), CancellationToken);
			
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = WrapView(inflater, container, Resource.Layout.fragment_studio_app_detail);
			if (IsViewModelInitialized(_viewModel))
			{
				CreateView(v);
			}
			return v;
		}

		public override void OnResume()
		{
			base.OnResume();
			ActionBarTitle = I18N.String(_viewModel.IsPublished ? I18N.AcrUpdateTitle : I18N.AcrEditTitle);

			// Loading starts only while the models are not yet initialized, so coming back to an
			// already loaded fragment does not load it again.
			if (!IsViewModelInitialized(_viewModel))
			{
				BeginLoadingAsync().FireAndForget();
			}
		}

		private async Task BeginLoadingAsync()
		{
			// On success the view is wired here only if OnCreateView has already run; if it has
			// not, OnCreateView wires the view itself once it sees the initialized model.
			if (await InitializeFragmentWithTaskAsync(InitViewModel()))
			{
				if (View != null)
				{
					CreateView(View);
				}

				NumService.Handle(NewUserMessage.Key.DApps1);
			}
		}

		/// <summary>
		/// Runs four steps in order: init the main view model, start observing it, then create,
		/// init and start observing the public-info view model that takes the main one. The first
		/// step that fails shows that model's error summary with a try-again button and returns
		/// false, so the later steps are skipped.
		/// </summary>
		private async Task<bool> InitViewModel()
		{
			if (!await _viewModel.InitAsync(CancellationToken))
			{
				SetError(_viewModel.ErrorSummary, null, Resource.String.button_text_try_again);
				return false;
			}

			if (!await _viewModel.StartObservingAsync(CancellationToken))
			{
				SetError(_viewModel.ErrorSummary, null, Resource.String.button_text_try_again);
				return false;
			}

			_publicInfoViewModel = new StudioAppPublicInfoViewModel2(_name, _viewModel);

			if (!await _publicInfoViewModel.InitAsync(CancellationToken))
			{
				SetError(_publicInfoViewModel.ErrorSummary, null, Resource.String.button_text_try_again);
				return false;
			}
			if (!await _publicInfoViewModel.StartObservingAsync(CancellationToken))
			{
				SetError(_publicInfoViewModel.ErrorSummary, null, Resource.String.button_text_try_again);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fills the layout from both view models. The subtitle and save-button text follow
		/// IsPublished, and the image views show the stored cover and video-thumbnail URLs; the
		/// video button text and the delete button visibility are live bindings kept in Bindings.
		/// </summary>
		protected void CreateView(View v)
		{
			var logoLabel = v.FindViewById<TextView>(Resource.Id.logoLabel);
			logoLabel.Text = I18N.String(_viewModel.IsPublished ? I18N.AcrPublishSubtitle : I18N.AcrEditSubtitle);

			//cover image
			_coverImageView = v.FindViewById<ImageView>(Resource.Id.coverImageView);
			_coverImageView.ApplyIconUrl(Context, _publicInfoViewModel.CoverImageUrl);
			var changeCoverImageButton = v.FindViewById<Button>(Resource.Id.changeCoverImageButton);
			changeCoverImageButton.Click += ChangeCoverImageButtonOnClick;

			//video
			_videoThumbnailImageView = v.FindViewById<ImageView>(Resource.Id.videoThumbnailImageView);
			_videoThumbnailImageView.ApplyIconUrl(Context, _publicInfoViewModel.VideoThumbUrl);
			var changeVideoButton = v.FindViewById<Button>(Resource.Id.changeVideoButton);
			changeVideoButton.Click += ChangeVideoButtonOnClick;
			Bindings.Add(this.SetBinding(() => _publicInfoViewModel.LinkVideoButtonText, () => changeVideoButton.Text));

			var deleteVideoButton = v.FindViewById<Button>(Resource.Id.deleteVideoButton);
			deleteVideoButton.Click += DeleteVideoButtonOnClick;
			// The delete button is visible only while HasCloudOrLocalVideo is true;
			// ConvertBoolToViewState turns the bool into a view visibility.
			Bindings.Add(this.SetBinding(() => _publicInfoViewModel.HasCloudOrLocalVideo, () => deleteVideoButton.Visibility).ConvertSourceToTarget(ConvertBoolToViewState));

			var saveButton = v.FindViewById<Button>(Resource.Id.saveButton);
			saveButton.Text = I18N.String(_viewModel.IsPublished ? I18N.AcrSavePublish : I18N.AcrSaveEdit);
			saveButton.Click += SaveButtonOnClick;
		}

		private void ChangeCoverImageButtonOnClick(object sender, EventArgs e)
		{
			StartActivityForResult(UiUtil.GetImageIntent(), CoverImageRequestCode);
		}

		private void ChangeVideoButtonOnClick(object sender, EventArgs e)
		{
			StartActivityForResult(UiUtil.GetVideoIntent(), VideoRequestCode);
		}

		private void DeleteVideoButtonOnClick(object sender, EventArgs e)
		{
			_publicInfoViewModel.DeleteVideo();
			_videoThumbnailImageView.SetImageBitmap(null);
		}

		/// <summary>
		/// When there are neither changes nor a pending upload, this only shows a note. Otherwise a
		/// confirm dialog takes one of two paths: for a published app it saves, refreshes and
		/// publishes, and for an unpublished one it only saves. The back stack is popped only on
		/// the success branches, so the user stays in the editor after a failure.
		/// </summary>
		private void SaveButtonOnClick(object sender, EventArgs e)
		{
			if (_viewModel.IsPublished)
			{
				if (_publicInfoViewModel.HasChanges || _publicInfoViewModel.HasUpload)
				{
					new AlertDialog.Builder(Context)
						.SetTitle(Resource.String.alert_title_publish)
						.SetMessage(Resource.String.alert_text_publish)
						.SetPositiveButton(Resource.String.alert_button_publish, async (o, args) =>
						{
							// Publishing bumps the patch number before saving (a Patch of 3
							// becomes 4) and sets a fixed change-log text.
							_publicInfoViewModel.VersionNumber.Patch += 1;
							_publicInfoViewModel.ChangeLog = I18N.String(I18N.StudioDAppWhatsNewMediaUpdateMobile);

							var saveResult = await _publicInfoViewModel.SaveAsync(CancellationToken);
							await _viewModel.RefreshAsync(CancellationToken);
							AsyncResult<PublishResponse> publishResult = await _viewModel.PublishAsync(CancellationToken);
							// Branches are checked in order. A started video upload shows the
							// video note even if CloudError is set; publish success with no cloud
							// error is plain success; a failed publish after a good save shows the
							// needs-update note with the app name; anything else is a failure.
							if (publishResult.Success && saveResult.VideoUploadWasStarted)
							{
								this.BuildSnackbar(I18N.String(I18N.AcrpPublishSuccessNoteMobileVideo)).Show();
								FragmentController.PopBackStack();
							}
							else if (publishResult.Success && saveResult.CloudError == false)
							{
								this.BuildSnackbar(I18N.String(I18N.AcrpPublishSuccessNoteMobile)).Show();
								FragmentController.PopBackStack();
							}
							else if (saveResult.CloudError == false)
							{
								this.BuildSnackbar(I18N.Format(I18N.StudioAppNeedsUpdateOnWindows, _viewModel.Name)).Show();
							}
							else
							{
								this.BuildSnackbar(I18N.String(I18N.AcrpPublishFailureNoteMobile)).Show();
							}
						})
						.SetNegativeButton(Resource.String.alert_button_cancel, (o, args) => { })
						.Show();
				}
				else
				{
					this.BuildSnackbar(I18N.String(I18N.AcrNoUnpublishedChangesMessage)).Show();
				}
			}
			else
			{
				if (_publicInfoViewModel.HasChanges || _publicInfoViewModel.HasUpload)
				{
					new AlertDialog.Builder(Context)
						.SetTitle(Resource.String.alert_title_save)
						.SetMessage(Resource.String.alert_text_save)
						.SetPositiveButton(Resource.String.alert_button_save, async (o, args) =>
						{
							var saveResult = await _publicInfoViewModel.SaveAsync(CancellationToken);
							// Same order without publishing: a started video upload first, then a
							// save with no cloud error, otherwise the failure note.
							if (saveResult.VideoUploadWasStarted)
							{
								this.BuildSnackbar(I18N.String(I18N.AcrpSaveSuccessNoteMobileVideo)).Show();
								FragmentController.PopBackStack();
							}
							else if (saveResult.CloudError == false)
							{
								this.BuildSnackbar(I18N.String(I18N.AcrpSaveSuccessNoteMobile)).Show();
								FragmentController.PopBackStack();
							}
							else
							{
								this.BuildSnackbar(I18N.String(I18N.AcrpSaveFailureNoteMobile)).Show();
							}
						})
						.SetNegativeButton(Resource.String.alert_button_cancel, (o, args) => { })
						.Show();
				}
				else
				{
					this.BuildSnackbar(I18N.String(I18N.AcrNoUnpublishedChangesMessage)).Show();
				}
			}
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			// Cancelled picks, results without data and unknown request codes all go to the base
			// class.
			if (data != null && resultCode == (int) Result.Ok)
			{
				switch (requestCode)
				{
					case CoverImageRequestCode:
						// The cover upload runs behind a fullscreen progress dialog tied to the
						// fragment's CancellationToken; the video path below shows no dialog.
						var dialog = new FullscreenProgressDialog(Context, CancellationToken, message: I18N.String(I18N.UtilImageUploadingMessage));
						// The progress dialog stays up for at least 500 ms.
						dialog.Show(AddImageAsync(data.Data), minDisplayDurationMs: 500).FireAndForget();
						break;
					case VideoRequestCode:
						AddVideoAsync(data.Data).FireAndForget();
						break;
					default:
						base.OnActivityResult(requestCode, resultCode, data);
						break;
				}
			}
			else
			{
				base.OnActivityResult(requestCode, resultCode, data);
			}
		}

		private async Task AddImageAsync(Uri uri)
		{
			// Null means the image could not be read and is reported without saving anything.
			using (var stream = await UiUtil.TryGetImageStream(Context, uri))
			{
				if (stream != null)
				{
					// On a failed save the method returns before refreshing the image view, so the
					// old cover stays on screen.
					if (!await _publicInfoViewModel.SaveCoverImageAsync(stream, CancellationToken))
					{
						this.BuildSnackbar(I18N.String(I18N.UtilSaveImageFailureDesc)).Show();
						return;
					}
					_coverImageView.ApplyIconUrl(Context, _publicInfoViewModel.CoverImageUrl);
				}
				else
				{
					this.BuildSnackbar(I18N.String(I18N.PdaFilesCouldNotBeAddedTitle)).Show();
				}
			}
		}

		private async Task AddVideoAsync(Uri uri)
		{
			// The upload is created from the URI as a string and takes AppContext.LogoutToken
			// instead of the fragment's CancellationToken.
			VideoUploadErrorReason reason = await _publicInfoViewModel.CreateUploadAsync(uri.ToString(), AppContext.LogoutToken);
			if (reason == VideoUploadErrorReason.None)
			{
				// On success the thumbnail is drawn from the local URI; any other reason is turned
				// into text by VideoUpload.ReasonToString and shown in a snackbar.
				_videoThumbnailImageView.ApplyLocalVideoThumbnail(Context, uri);
			}
			else
			{
				this.BuildSnackbar(VideoUpload.ReasonToString(reason)).Show();
			}
		}
	}
}
