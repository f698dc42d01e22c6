/*
 * Shows the details of one showroom device item, identified by the name and release status in the
 * fragment arguments. OnCreate builds a ShowroomDeviceDetailViewModel and also gives it to the
 * base class as ItemViewModel. OnResume starts loading when the view model is not initialized and
 * no load is running. A successful load builds the view, if one exists, and passes a new-user
 * message key to NumService. CreateView fills each section from the view model, hides sections
 * whose data is empty or absent, and wires buttons that open dialogs or launch fragments through
 * FragmentController. Adding a device, voting and opening soft-device details need a logged-in
 * user; otherwise a login-required dialog is shown.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using RestSharp;
using Extensions = Talratix.Extensions;

namespace Talratix.Droid.Fragments.Showroom
{
	/// <summary>
	/// Fragment that displays data for a given Showroom Device item, and allows
	/// the user to add a device for that item.
	/// </summary>
	class StoreDeviceDetailFragment : BaseShowroomItemDetailsFragment
	{
		#region Private members

		private string _releaseStatus;
		private string _name;
		private ShowroomDeviceDetailViewModel _viewModel;
		/// <summary>
		/// Set while BeginLoadingAsync is awaiting, so OnResume does not start a second load at the
		/// same time.
		/// </summary>
		private bool _isLoading;

		/// <summary>
		/// Each read creates a new flag fragment for the current view model.
		/// </summary>
		protected override ShowroomFlagItemFragment FlagFragment => ShowroomFlagItemFragment.NewInstance(_viewModel);

		#endregion

		#region Static Members

		public const string TAG = nameof(StoreDeviceDetailFragment);

		/// <summary>
		/// Both keys equal their own names through nameof, and are used as dialog keys and fragment
		/// tags for the vote messages.
		/// </summary>
		public const string VoteAlreadyVotedKey = nameof(VoteAlreadyVotedKey);

		public const string VoteCantVoteKey = nameof(VoteCantVoteKey);

		public const string NameKey = "Name";

		public const string ReleaseStatusKey = "ReleaseStatus";

		/// <summary>
		/// Constructor-style factory method for creating a new instance of this Fragment.
		/// </summary>
		/// <param name="name">Name of the Showroom Item to display details for.</param>
		/// <returns>Instance of StoreDeviceDetailFragment</returns>
		public static StoreDeviceDetailFragment NewInstance(string name, string releaseStatus)
		{
			var fragment = new StoreDeviceDetailFragment();
			var bundle = new Bundle();

			bundle.PutString(ReleaseStatusKey, releaseStatus);
			bundle.PutString(NameKey, name);

			fragment.Arguments = bundle;

			return fragment;
		}

		#endregion

		#region Lifecycle Methods

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Arguments is read without a null check, so the fragment must be created through
			// NewInstance.
			_name = Arguments.GetString(NameKey);
			_releaseStatus = Arguments.GetString(ReleaseStatusKey);

			_viewModel = new ShowroomDeviceDetailViewModel(_name, _releaseStatus);
			// The base class receives the same view model instance through ItemViewModel, so both
			// sides see the same loaded data.
			ItemViewModel = _viewModel;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var result = WrapView(inflater, container, Resource.Layout.ShowroomDeviceDetailLayout);

			// If the view model is already loaded, for example when the view is recreated, the
			// view is filled at once. Otherwise BeginLoadingAsync fills it.
			if (IsViewModelInitialized(_viewModel))
				CreateView(result);

			return result;
		}

		public override void OnResume()
		{
			base.OnResume();

			ActionBarTitle = I18N.String(I18N.ShwDeviceDetailPage);

			// Loading starts in OnResume rather than OnCreate, so a screen left before loading
			// finished tries again when it is shown again, unless that load is still running.
			if (!_isLoading && !IsViewModelInitialized(_viewModel))
				BeginLoadingAsync().FireAndForget();
		}

		private async Task BeginLoadingAsync()
		{
			_isLoading = true;
			bool success;
			try
			{
				success = await InitializeFragmentViewModelAsync(_viewModel);
			}
			finally
			{
				// The flag is cleared in finally, so a failed or throwing load does not block the
				// retry on the next OnResume.
				_isLoading = false;
			}

			// If the load failed, nothing is built and the next OnResume tries again. If the view
			// is gone, OnCreateView builds it later, because the view model is initialized by
			// then.
			if (View != null && success)
			{
				CreateView(View);
			}

			if (success)
			{
				// This does not depend on View, so the message key is handled once per successful
				// load even if no view exists.
				NumService.Handle(NewUserMessage.Key.SoftDevices1);
			}
		}

		#endregion

		#region View Setup

		protected override void CreateView(View v)
		{
			// The base class fills its part of the layout first; the rest of this method adds the
			// device-specific sections.
			base.CreateView(v);

			var addDeviceButton = v.FindViewById<Button>(Resource.Id.addDeviceButton);
			// This button appears only for early-access items and only shows an informational
			// dialog. Device discovery is started from addDeviceButton1 through AddDeviceClicked.
			addDeviceButton.Visibility = _viewModel.IsEarlyAccess ? ViewStates.Visible : ViewStates.Gone;
			addDeviceButton.Click += (sender, args) =>
			{
				MessageDialogFragment.NewInstance(
						this,
						string.Empty,
						I18N.String(I18N.DefEAVersionsNoHtml),
						I18N.String(I18N.ShwOkPrimaryButton), null, null, VoteAlreadyVotedKey)
					.Show(FragmentManager, VoteAlreadyVotedKey);
			};

			var category = v.FindViewById<TextView>(Resource.Id.categoryTextView);
			category.Text = _viewModel.Category;
			category.Click += CategoryClicked;
			BindingHelpers.ApplyIconUrl(v.FindViewById<ImageView>(Resource.Id.categoryImageView), Context, 
				_viewModel.CategoryIcon);
			var numDevices = v.FindViewById<TextView>(Resource.Id.numDevicesTextView);
			numDevices.Text = _viewModel.NumDevices.ToString();
			numDevices.SetTooltipText(I18N.String(I18N.ShwDevicesAddedTooltipText));
			var numDApps = v.FindViewById<TextView>(Resource.Id.dAppsTextView);
			numDApps.Text = _viewModel.NumApps.ToString();
			numDApps.SetTooltipText(I18N.String(I18N.ShwDappsPublishedTooltipText));

			var versionHistory = v.FindViewById<View>(Resource.Id.versionHistoryTextView);
			// The version history label and the contributors button share one rule: they are shown
			// only when contributors may be viewed and the item is not early access.
			versionHistory.Visibility = _viewModel.ViewAllContributorsVisible && !_viewModel.IsEarlyAccess ? ViewStates.Visible : ViewStates.Gone;
			var viewMoreContributorsButton = v.FindViewById<Button>(Resource.Id.viewMoreContributorsButton);
			viewMoreContributorsButton.Visibility = _viewModel.ViewAllContributorsVisible && !_viewModel.IsEarlyAccess ? ViewStates.Visible : ViewStates.Gone;
			viewMoreContributorsButton.Click += (sender, args) =>
			{
				new ContributorsListDialogFragment(_viewModel.Contributors).Show(FragmentManager, "ContributorsListDialogFragment");
			};

			var altVersionHolder =  v.FindViewById<LinearLayout>(Resource.Id.altVersionHolderLayout);
			var altVersionInfoTextView = v.FindViewById<TextView>(Resource.Id.altVersionInfoTextView);
			var altVersionActionTextView = v.FindViewById<TextView>(Resource.Id.altVersionActionTextView);

			altVersionHolder.Visibility = _viewModel.HasAlternateVersion ? ViewStates.Visible : ViewStates.Gone;

			// The info text needs both an alternate version and a production item, while the
			// action text needs only an alternate version.
			altVersionInfoTextView.Visibility = _viewModel.HasAlternateVersion && _viewModel.IsProduction ? ViewStates.Visible : ViewStates.Gone;
			altVersionInfoTextView.Text = _viewModel.AltVersionText;

			altVersionActionTextView.Visibility = _viewModel.HasAlternateVersion ? ViewStates.Visible : ViewStates.Gone;
			altVersionActionTextView.Text = _viewModel.AltVersionButtonText;

			altVersionActionTextView.Click += (sender, args) =>
			{
				// Opens another instance of this screen for the same title with the alternate
				// release status. It uses the view model's Title rather than the name from the
				// arguments.
				FragmentController.LaunchFragment(NewInstance(_viewModel.Title, _viewModel.AltVersionReleaseStatus));
			};

			var shortDescription = v.FindViewById<TextView>(Resource.Id.shortDescriptionTextView);
			shortDescription.Text = _viewModel.ShortDescription;
			var connectVia = v.FindViewById<TextView>(Resource.Id.connectsViaTextView);

			// Only null hides the field; an empty string is still shown as empty text.
			if (_viewModel.ConnectVia != null)
				connectVia.Text = _viewModel.ConnectVia;
			else
				connectVia.Hide();

			var connectsViaInfoButton = v.FindViewById<ImageView>(Resource.Id.connectsViaInfoButton);
			if (_viewModel.IsBuiltIn)
			{
				// Removing before adding keeps a single handler if CreateView runs again.
				// ConnectsViaInfoClicked checks IsBuiltIn again when clicked.
				connectsViaInfoButton.Click -= ConnectsViaInfoClicked;
				connectsViaInfoButton.Click += ConnectsViaInfoClicked;
				connectsViaInfoButton.Show();
			}
			else
			{
				connectsViaInfoButton.Hide();
			}

			var addDeviceButton1 = v.FindViewById<Button>(Resource.Id.addDeviceButton1);
			addDeviceButton1.Click += AddDeviceClicked;

			var earlyAccessLayout = v.FindViewById<LinearLayout>(Resource.Id.earlyAccessLayout);
			var voteButton = v.FindViewById<Button>(Resource.Id.voteButton);
			var yesText = v.FindViewById<TextView>(Resource.Id.yesTextView);
			var noText = v.FindViewById<TextView>(Resource.Id.noTextView);

			if (_viewModel.IsEarlyAccess)
			{
				voteButton.Click += VoteClicked;
				// These bindings keep the yes and no counts in step with the view model after the
				// view is built. They exist only for early-access items.
				Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.YesVoteCount, yesText, () => yesText.Text));
				Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.NoVoteCount, noText, () => noText.Text));

				earlyAccessLayout.Show();
			}
			else
			{
				earlyAccessLayout.Hide();
			}

			var whatsNew = v.FindViewById<ExpandableTextView>(Resource.Id.whatsNewTextView);
			var whatsNewLayout = v.FindViewById<LinearLayout>(Resource.Id.whatsNewLayout);
			if (!string.IsNullOrEmpty(_viewModel.WhatsNew))
			{
				whatsNewLayout.Show();
				whatsNew.SetText(_viewModel.WhatsNew);
			}
			else
			{
				whatsNewLayout.Hide();
			}

			var versionHistoryButton = v.FindViewById<Button>(Resource.Id.versionHistoryButton);
			if (_viewModel.HasVersionHistory)
			{
				versionHistoryButton.Show();
				versionHistoryButton.Click -= VersionHistoryClicked;
				versionHistoryButton.Click += VersionHistoryClicked;
			}
			else
			{
				versionHistoryButton.Hide();
			}

			v.FindViewById<TextView>(Resource.Id.manufacturerTextView).Text = _viewModel.Manufacturer;
			v.FindViewById<TextView>(Resource.Id.modelTextView).Text = _viewModel.Model;

			var modelNumberLayout = v.FindViewById<LinearLayout>(Resource.Id.modelNumberLayout);
			if (!string.IsNullOrEmpty(_viewModel.ModelNumber))
			{
				v.FindViewById<TextView>(Resource.Id.modelNumberTextView).Text = _viewModel.ModelNumber;
				modelNumberLayout.Show();
			}
			else
			{
				modelNumberLayout.Hide();
			}

			var driverAppLayout = v.FindViewById<LinearLayout>(Resource.Id.driverAppLayout);
			if (!string.IsNullOrEmpty(_viewModel.AndroidStorePackageName))
			{
				var driverAppButton = v.FindViewById<Button>(Resource.Id.driverAppButton);
				driverAppButton.Click -= DriverAppButtonOnClick;
				driverAppButton.Click += DriverAppButtonOnClick;

				driverAppLayout.Show();
			}
			else
			{
				driverAppLayout.Hide();
			}

			var attachmentsLayout = v.FindViewById<LinearLayout>(Resource.Id.attachmentsLayout);
			if (_viewModel.Attachments.Count > 0)
			{
				var attachmentsTextView = v.FindViewById<TextView>(Resource.Id.attachmentsTextView);
				// Attachment names are shown one per line; for example, two attachments named a
				// and b give "a\nb". An empty list hides the whole section.
				var content = _viewModel.Attachments.Select(attachment => attachment.Name);
				attachmentsTextView.Text = string.Join("\n", content);

				attachmentsLayout.Show();
			}
			else
			{
				attachmentsLayout.Hide();
			}

			var connectionInstructions = v.FindViewById<LinearLayout>(Resource.Id.connectionInstructionsLayout);
			if (!string.IsNullOrEmpty(_viewModel.ConnectionInstructions))
			{
				v.FindViewById<ExpandableTextView>(Resource.Id.connectionInstructionsTextView)
					.SetText(_viewModel.ConnectionInstructions);

				connectionInstructions.Show();
			}
			else
			{
				connectionInstructions.Hide();
			}

			var disconnectionInstructions = v.FindViewById<LinearLayout>(Resource.Id.disconnectionInstructionsLayout);
			if (!string.IsNullOrEmpty(_viewModel.DisconnectionInstructions))
			{
				v.FindViewById<ExpandableTextView>(Resource.Id.disconnectionInstructionsTextView)
					.SetText(_viewModel.DisconnectionInstructions);

				disconnectionInstructions.Show();
			}
			else
			{
				disconnectionInstructions.Hide();
			}

			var hostnamesLayout = v.FindViewById<LinearLayout>(Resource.Id.hostnamesLayout);

			if (_viewModel.Hostnames.Count > 0)
			{
				// Hostnames are joined the same way, one per line, and the section is hidden when
				// there are none.
				v.FindViewById<TextView>(Resource.Id.hostnamesTextView).Text =
					string.Join("\n", _viewModel.Hostnames);

				hostnamesLayout.Show();
			}
			else
			{
				hostnamesLayout.Hide();
			}

			var appsList = v.FindViewById<StoreItemListView>(Resource.Id.appsList);
			if (_viewModel.ShouldShowAppsPanel)
			{
				appsList.SetStoreItemListAdapter(_viewModel.Apps, this);
				appsList.Show();
			}
			else
			{
				appsList.Hide();
			}

			var details = v.FindViewById<Button>(Resource.Id.softDeviceDetailsButton);
			details.Click += (sender, args) =>
			{
				// Login is checked at click time, not when the view is built, so logging in later
				// enables the action without rebuilding the view.
				if (AppContext.UserLoggedIn)
				{
					FragmentController.LaunchFragment(
						SoftDeviceSummaryFragment.NewInstance(
							_viewModel.SoftPanelJson, _viewModel.SoftPanelConfigService),
						SoftDeviceSummaryFragment.TAG);
				}
				else
				{
                    Showroom.Dialogs.ActionDisabledUntilLoginDialog.Show(Context);
				}
			};
		}

		#endregion

		#region Event Handlers

		private void ConnectsViaInfoClicked(object sender, EventArgs e)
		{
			// Checked again here, so the dialog appears only for built-in items even if the
			// handler remains attached.
			if (_viewModel.IsBuiltIn)
			{
                Showroom.Dialogs.BuiltInInfoDialog.Show(Context);
			}
		}

		private void DriverAppButtonOnClick(object sender, EventArgs e)
		{
			GooglePlayUtils.OpenAppInPlayStore(Context, _viewModel.AndroidStorePackageName);
		}

		/// <summary>
		/// The checks run in a fixed order: not logged in shows the login dialog, already voted
		/// shows its message, being allowed to vote opens the vote screen, and anything else shows
		/// the can't-vote message. HasVotedVetting wins even when CanVoteVetting is also true.
		/// </summary>
		private void VoteClicked(object sender, EventArgs e)
		{
			if (AppContext.UserLoggedIn)
			{
				if (_viewModel.HasVotedVetting)
				{
					MessageDialogFragment.NewInstance(
							this,
							I18N.String(I18N.VoteAlreadyVotedTitle),
							I18N.String(I18N.VoteAlreadyVotedContent),
							I18N.String(I18N.VoteAlreadyVotedPrimaryButton),
							null,
							null,
							VoteAlreadyVotedKey)
						.Show(FragmentManager, VoteAlreadyVotedKey);
				}
				else if (_viewModel.CanVoteVetting)
				{
					// The vote screen is opened with the name from the arguments, not the view
					// model's Title.
					FragmentController.LaunchFragment(VettingVersionVoteFragment.NewInstance(_name),
						VettingVersionVoteFragment.TAG);
				}
				else
				{
					MessageDialogFragment.NewInstance(
							this,
							I18N.String(I18N.VoteCantVotedTitle),
							I18N.String(I18N.VoteCantVotedContent),
							I18N.String(I18N.VoteCantVotedPrimaryButton),
							null,
							null,
							VoteCantVoteKey)
						.Show(FragmentManager, VoteCantVoteKey);
				}
			}
			else
			{
				Showroom.Dialogs.ActionDisabledUntilLoginDialog.Show(Context);
			}
		}

		private void CategoryClicked(object sender, EventArgs e)
		{
			// Opens the showroom on the Devices tab with this item's category as the filter, which
			// the Devices list page receives once.
			var fragment = ShowroomFragment.NewInstance(ShowroomFragment.ListTargetDevices, _viewModel.Category);
			FragmentController.LaunchFragment(fragment, true);
		}

		#endregion
		private void AddDeviceClicked(object sender, EventArgs e)
		{
			if (AppContext.UserLoggedIn)
			{
				if (_viewModel.IsEarlyAccess)
				{
					// Early-access items ask for confirmation first. Only the positive button
					// starts discovery; the negative button just closes the dialog.
					new AlertDialog.Builder(Context)
						.SetTitle(Resource.String.did_you_vote_title)
						.SetMessage(Resource.String.did_you_vote_description)
						.SetPositiveButton(Resource.String.did_you_vote_ver, (o, args) =>
						{
							UiUtil.StartDeviceDiscovery(Context, FragmentController, _viewModel.Title, _viewModel.ReleaseStatus, DdiScanSource.Showroom);
						})
						.SetNegativeButton(Resource.String.did_you_vote_cancel, (o, args) => { })
						.Show();
				}
				else
				{
					// Both paths start discovery with the view model's Title and ReleaseStatus,
					// tagged with the Showroom source.
					UiUtil.StartDeviceDiscovery(Context, FragmentController, _viewModel.Title, _viewModel.ReleaseStatus, DdiScanSource.Showroom);
				}
			}
			else
			{
				Showroom.Dialogs.ActionDisabledUntilLoginDialog.Show(Context);
			}
		}

		private void VersionHistoryClicked(object sender, EventArgs e)
		{
			// Version history uses the name and release status from the arguments, not the view
			// model's values.
			var fragment = DeviceVersionHistoryFragment.NewInstance(_name, _releaseStatus);
			FragmentController.LaunchFragment(fragment);
		}
	}
}
