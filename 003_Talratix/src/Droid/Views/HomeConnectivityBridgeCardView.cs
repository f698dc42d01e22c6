/*
 * Shows one bridge as a home card: its connection status, and a recycled list with one row per
 * protocol. BindViewHolder sets up each row, choosing which buttons and bindings to use from the
 * protocol kind and whether the bridge is local. Row clicks go to nested listener objects, which
 * open system settings, launch a fragment, or start the configure flow in ConfigureHueClicked.
 * That flow runs a progress dialog, then ShowHueConfigurationDialogAsync, then a configure or
 * disable call. BindViewHolder and UpdateConnectionStatus both read _viewModel, so it must be set
 * before either runs.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Common;
using Talratix.Droid.Utils;
using GalaSoft.MvvmLight.Helpers;
using Binding = GalaSoft.MvvmLight.Helpers.Binding;
using SupportAlertDialogBuilder = Android.Support.V7.App.AlertDialog.Builder;

namespace Talratix.Droid.Views
{
	partial class HomeConnectivityBridgeCardView : BaseHomeCardView
	{
		/// <summary>
		/// Result of the configuration dialog. ConfigureHueClicked turns None into no change,
		/// Enable into ConfigureAsync and Disable into DisableAsync.
		/// </summary>
		public enum ApplyAction
		{
			None,
			Enable,
			Disable
		}
		/// <summary>
		/// Keys for the per-row bindings kept in a CachingViewHolder. BindViewHolder deletes every
		/// key in _protocolItemBindingKeys before saving new bindings, so a recycled row stops
		/// following the protocol it showed before.
		/// </summary>
		const string ErrorTextBindingKey = "ErrorTextBindingKey";
		const string ErrorVisibleBindingKey = "ErrorVisibleBindingKey";
		const string DisableVisibleBindingKey = "DisableVisibleBindingKey";
		const string EnableVisibleBindingKey = "EnableVisibleBindingKey";
		const string ConfigureButtonVisibilityBindingKey = "ConfigureButtonVisibleBindingKey";
		const string ControllerNameBindingKey = "ControllerNameBindingKey";
		const string ControllerNameBindingVisibilityKey = "ControllerNameBindingVisibilityKey";
		const string ControllerTypeBindingKey = "ControllerTypeBindingKey";
		const string ControllerTypeBindingVisibilityKey = "ControllerTypeBindingVisibilityKey";
		const string ControllerVisibleBindingKey = "ControllerVisibleBindingKey";
		const string SettingsTextVisibleBindingKey = "SettingsTextVisibleBindingKey";
		const string StatusHolderVisibilityBindingKey = "StatusHolderVisibilityBindingKey";

		readonly IFragmentController _fragmentController;

		readonly TextView _titleTextView;

		readonly ImageView _connectedState;

		readonly TextView _connectedTextView;

		readonly TextView _descriptionTextView;

		readonly RecyclerView _protocolsList;

		readonly LinearLayout _updateSection;

		readonly LinearLayout _errorSection;

		/// <summary>
		/// These three fields are not set in the constructor. _coordinatorLayout anchors every
		/// snackbar, _viewModel is read by binding and status code, and _hostFragment is handed to
		/// the Bluetooth configure listener.
		/// </summary>
		CoordinatorLayout _coordinatorLayout;
		BridgeVM _viewModel;
		HomeConnectivityFragment _hostFragment;

		/// <summary>
		/// Inflates the card layout into this view, caches its fixed child views, gives the
		/// protocol list a vertical LinearLayoutManager and wires the two card-level buttons.
		/// </summary>
		public HomeConnectivityBridgeCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			LayoutInflater.FromContext(Context).Inflate(Resource.Layout.home_connectivity_bridge_card_view, this,
				true);

			_titleTextView = FindViewById<TextView>(Resource.Id.titleTextView);

			_connectedState = FindViewById<ImageView>(Resource.Id.connectedState);

			_connectedTextView = FindViewById<TextView>(Resource.Id.connectedTextView);

			_updateSection = FindViewById<LinearLayout>(Resource.Id.updateSection);
			var updateInfoButton = FindViewById<ImageButton>(Resource.Id.updateInfoButton);

			_descriptionTextView = FindViewById<TextView>(Resource.Id.descriptionTextView);

			_protocolsList = FindViewById<RecyclerView>(Resource.Id.protocolsList);
			_protocolsList.SetLayoutManager(new LinearLayoutManager(Context));

			_errorSection = FindViewById<LinearLayout>(Resource.Id.errorSection);
			var restartButton = FindViewById<Button>(Resource.Id.restartButton);

			// Removing each handler before adding it keeps exactly one subscription per button.
			updateInfoButton.Click -= UpdateInfoButtonOnClick;
			updateInfoButton.Click += UpdateInfoButtonOnClick;

			restartButton.Click -= RestartButtonOnClick;
			restartButton.Click += RestartButtonOnClick;

			// The `as` cast gives null when the hosting context does not implement
			// IFragmentController. ManageHueDevicesClicked is the only member that uses this
			// field.
			_fragmentController = Context as IFragmentController;
		}

		/// <summary>
		/// The keys below are cleared on every rebind. Every key saved in BindViewHolder is in
		/// this list.
		/// </summary>
		readonly string[] _protocolItemBindingKeys =
		{
			ErrorTextBindingKey,
			ErrorVisibleBindingKey,
			DisableVisibleBindingKey,
			EnableVisibleBindingKey,
			ConfigureButtonVisibilityBindingKey,
			ControllerNameBindingKey,
			ControllerVisibleBindingKey,
			SettingsTextVisibleBindingKey,
			StatusHolderVisibilityBindingKey,
			ControllerNameBindingVisibilityKey,
			ControllerTypeBindingKey,
			ControllerTypeBindingVisibilityKey
		};

		/// <summary>
		/// Fills one recycled protocol row. It resets the shared view state, sets the static texts,
		/// attaches live bindings to the protocol and the bridge, and then picks the row's buttons
		/// by protocol kind. Every binding is saved in the holder so the next bind can delete it.
		/// </summary>
		void BindViewHolder(CachingViewHolder holder, BridgeProtocolVM protocol, int position)
		{
			var nameText = holder.FindCachedViewById<TextView>(Resource.Id.titleTextView);
			var descText = holder.FindCachedViewById<TextView>(Resource.Id.descTextView);
			var errorText = holder.FindCachedViewById<TextView>(Resource.Id.errorText);
			var statusText = holder.FindCachedViewById<TextView>(Resource.Id.status_overlay);
			var controllerTypeText = holder.FindCachedViewById<TextView>(Resource.Id.controllerType);
			var controllerNameText = holder.FindCachedViewById<TextView>(Resource.Id.controllerName);
			var configureBtn = holder.FindCachedViewById<Button>(Resource.Id.configureBtn);
			var settingsButton = holder.FindCachedViewById<Button>(Resource.Id.settingsButton);
			var statusHolder = holder.FindCachedViewById<LinearLayout>(Resource.Id.status_holder);
			// Earlier binds may have hidden these views on a reused holder. They are shown again
			// here, and the branches below hide what the current protocol does not use.
			var viewsToRefresh = new View[]
			{
				nameText,
				descText,
				errorText,
				settingsButton,
				controllerNameText,
				configureBtn
			};

			// Old bindings are deleted first, so a stale binding cannot change visibility again
			// after the reset below.
			_protocolItemBindingKeys.ForEach(bindingKey => holder.DeleteBinding(bindingKey));
			viewsToRefresh.ForEach(view => view.Show());

			nameText.Text = protocol.Name;
			descText.Text = protocol.Desc;

			#region Error text/visibility binding/listener
			// Error text visibility follows ErrorSummary through BindingHelpers.VisibleIfNotNull.
			// A tap opens a dialog with the full summary.
			var errorBinding = new Binding<string, ViewStates>(protocol, () => protocol.ErrorSummary, errorText, () => errorText.Visibility)
				.ConvertSourceToTarget(BindingHelpers.VisibleIfNotNull);
			holder.SaveBinding(ErrorVisibleBindingKey, errorBinding);
			errorText.SetOnClickListener(new ErrorTextClickListener(this, protocol));
			#endregion

			#region Overlay/Enabled Binding/Listener
			// This binding has no target property. Each change of Enabled runs the callback, which
			// relabels and recolours the status badge. The cast requires the badge background to
			// be a GradientDrawable, otherwise it throws InvalidCastException.
			var calculateShowHide = new Binding<bool, bool>(protocol, () => protocol.Enabled).WhenSourceChanges(() =>
			{
				if (protocol.Enabled)
				{
					statusText.Text = I18N.String(I18N.ConnProtocolStatusEnabled);
					((GradientDrawable) statusText.Background).SetColor(
						UiUtil.GetCompatColorStateList(Context, Resource.Color.DataBook_colorPrimaryLight));
					statusText.SetTooltipText(I18N.String(I18N.ConnProtocolStatusEnabled));
				}
				else
				{
					statusText.Text = I18N.String(I18N.ConnProtocolStatusDisabled);
					((GradientDrawable) statusText.Background).SetColor(
						UiUtil.GetCompatColorStateList(Context, Resource.Color.DataBook_colorStatusInfo));
					statusText.SetTooltipText(I18N.String(I18N.ConnProtocolStatusDisabled));
				}
			});
			// Saved only so the next bind can delete it and stop the callback from touching a view
			// that now shows another protocol.
			holder.SaveBinding(DisableVisibleBindingKey, calculateShowHide);
			#endregion

			#region StatusHolder Binding
			// For a remote bridge, the status holder follows the bridge's Connected flag. For a
			// local bridge, no binding is made here.
			if (!_viewModel.IsLocal)
			{
				var statusHolderBinding = new Binding<bool, ViewStates>(_viewModel, () => _viewModel.Connected, statusHolder, () => statusHolder.Visibility)
					.ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState);
				holder.SaveBinding(StatusHolderVisibilityBindingKey, statusHolderBinding);
			}
			#endregion

			#region Ble / Lan / Notification / Hue
			// Bluetooth is detected by a flag, and the other kinds by exact id strings. An id that
			// matches no branch hides every action view.
			if (protocol.IsBluetooth)
			{
				settingsButton.Hide();
				controllerTypeText.Hide();
				controllerNameText.Hide();
				if (_viewModel.IsLocal)
				{
					// The inverse converter shows the enable button only while the protocol is
					// disabled, so the button hides itself once enabling succeeds.
					var buttonBinding = new Binding<bool, ViewStates>(protocol, () => protocol.Enabled, configureBtn, () => configureBtn.Visibility)
						.ConvertSourceToTarget(BindingHelpers.InverseConvertBoolToViewState);
					holder.SaveBinding(ConfigureButtonVisibilityBindingKey, buttonBinding);
					configureBtn.Text = I18N.String(I18N.ConnProtocolEnableBluetooth);
					// The host fragment runs the Bluetooth configuration, so the click is passed
					// to it rather than handled by this card.
					configureBtn.SetOnClickListener(
						new ConfigureProtocolWithPermissionsListener(_hostFragment, protocol));
				}
			}
			else if (protocol.Id.Equals("com.dalvadex.lan"))
			{
				settingsButton.Hide();
				controllerTypeText.Hide();
				controllerNameText.Hide();

				if (_viewModel.IsLocal)
				{
					var buttonBinding =
						new Binding<bool, ViewStates>(protocol, () => protocol.Enabled, configureBtn, () => configureBtn.Visibility)
							.ConvertSourceToTarget(BindingHelpers.InverseConvertBoolToViewState);
					holder.SaveBinding(ConfigureButtonVisibilityBindingKey, buttonBinding);
					configureBtn.Text = I18N.String(I18N.ConnProtocolEnableLAN);
					// For LAN, the enable button does not enable anything directly.
					// SettingsClickListener routes it to the Wi-Fi settings screen.
					configureBtn.SetOnClickListener(new SettingsClickListener(this, protocol));
				}
			}
			else if (protocol.Id.Equals("com.dalvadex.notification"))
			{
				controllerTypeText.Hide();
				controllerNameText.Hide();

				if (_viewModel.IsLocal)
				{
					// Opens the system notification-listener settings through
					// SettingsClickListener.
					settingsButton.Text = I18N.String(I18N.DdiOpenNotificationSettingsAndroid);
					settingsButton.SetOnClickListener(new SettingsClickListener(this, protocol));
				}
				else
				{
					settingsButton.Hide();
				}

				configureBtn.Hide();
			}
			else if (protocol.Id.Equals("com.dalvadex.hue"))
			{
				controllerNameText.Show();
				controllerTypeText.Show();
				// The four bindings below set the controller texts. Both visibility bindings read
				// ControllerName, so the type text is shown or hidden together with the name text.
				var nameBinding = new Binding<string, string>(protocol, () => protocol.ControllerName, controllerNameText, () => controllerNameText.Text);
				holder.SaveBinding(ControllerTypeBindingKey, nameBinding);
				var namevisibilityBinding = new Binding<string, ViewStates>(protocol, () => protocol.ControllerName, controllerNameText, () => controllerNameText.Visibility)
					.ConvertSourceToTarget(BindingHelpers.EmptyStringVisibilityToggle);
				holder.SaveBinding(ControllerNameBindingVisibilityKey, namevisibilityBinding);
				var typeBinding = new Binding<string, string>(protocol, () => protocol.ControllerTypeDisplayName, controllerTypeText, () => controllerTypeText.Text);
				holder.SaveBinding(ControllerNameBindingKey, typeBinding);
				var typeVisibilityBinding = new Binding<string, ViewStates>(protocol, () => protocol.ControllerName, controllerTypeText, () => controllerTypeText.Visibility)
					.ConvertSourceToTarget(BindingHelpers.EmptyStringVisibilityToggle);
				holder.SaveBinding(ControllerTypeBindingVisibilityKey, typeVisibilityBinding);

				// On a local bridge, the manage button is visible only while the protocol is
				// enabled, and the configure button is always shown.
				if (_viewModel.IsLocal)
				{
					settingsButton.Text = I18N.String(I18N.ConnProtocolItemManageDevicesButton);
					var settingsVisibilityBinding =
						new Binding<bool, ViewStates>(protocol, () => protocol.Enabled, settingsButton, () => settingsButton.Visibility)
							.ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState);
					holder.SaveBinding(SettingsTextVisibleBindingKey, settingsVisibilityBinding);
					settingsButton.SetOnClickListener(new SettingsClickListener(this, protocol));

					configureBtn.Text = I18N.String(I18N.ConnProtocolConfigureButton);
					configureBtn.SetOnClickListener(new ConfigureHueClickListener(this, _viewModel));
					configureBtn.Show();
				}
			}
			else
			{
				settingsButton.Hide();
				configureBtn.Hide();
				controllerTypeText.Hide();
				controllerNameText.Hide();
			}

			// Runs after every branch: a remote bridge never shows the settings or configure
			// buttons, even where a branch above called Show.
			if (!_viewModel.IsLocal)
			{
				settingsButton.Hide();
				configureBtn.Hide();
			}

			#endregion
		}

		/// <summary>
		/// Opens the controller fragment for the given bridge and owner, using the class name as
		/// the fragment tag.
		/// </summary>
		private void ManageHueDevicesClicked(string bridgeName, string bridgeOwnerName)
		{
			_fragmentController.LaunchFragment(
				ConnectivityControllerFragment.NewInstance(bridgeName, bridgeOwnerName, "com.dalvadex.hue"),
				nameof(ConnectivityControllerFragment));
		}

		/// <summary>
		/// Sends a settings tap to the matching card method, using the same protocol checks, in the
		/// same order, as BindViewHolder. A protocol that matches none of them does nothing.
		/// </summary>
		private class SettingsClickListener : Java.Lang.Object, View.IOnClickListener
		{
			readonly HomeConnectivityBridgeCardView _view;
			readonly BridgeProtocolVM _protocol;

			public SettingsClickListener(HomeConnectivityBridgeCardView view, BridgeProtocolVM protocol)
			{
				_view = view;
				_protocol = protocol;
			}

			public void OnClick(View v)
			{
				if (_protocol.IsBluetooth)
				{
					_view.BluetoothSettingsClicked();
				}
				else if (_protocol.Id.Equals("com.dalvadex.lan"))
				{
					_view.NetworkSettingsClicked();
				}
				else if (_protocol.Id.Equals("com.dalvadex.notification"))
				{
					_view.NotificationSettingsClicked();
				}
				else if (_protocol.Id.Equals("com.dalvadex.hue"))
				{
					_view.ManageHueDevicesClicked(_protocol.BridgeName, _protocol.BridgeOwnerName);
				}
			}
		}

		/// <summary>
		/// Passes a tap to the host fragment's Bluetooth configuration. The returned task is not
		/// awaited; FireAndForget takes it over.
		/// </summary>
		private class ConfigureProtocolWithPermissionsListener : Java.Lang.Object, View.IOnClickListener
		{
			private readonly HomeConnectivityFragment _hostFragment;
			private readonly BridgeProtocolVM _protocol;

			public ConfigureProtocolWithPermissionsListener(HomeConnectivityFragment hostFragment, BridgeProtocolVM protocol)
			{
				_hostFragment = hostFragment;
				_protocol = protocol;
			}

			public void OnClick(View v)
			{
				_hostFragment.ConfigureBluetoothProtocol(_protocol).FireAndForget();
			}
		}

		/// <summary>
		/// Each of the three settings methods starts a system settings screen by its intent action
		/// string, from the card's context.
		/// </summary>
		void NotificationSettingsClicked()
		{
			var intent = new Intent("android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS");
			Context.StartActivity(intent);
		}

		void BluetoothSettingsClicked()
		{
			var intent = new Intent("android.settings.BLUETOOTH_SETTINGS");
			Context.StartActivity(intent);
		}

		void NetworkSettingsClicked()
		{
			var intent = new Intent("android.settings.WIFI_SETTINGS");
			Context.StartActivity(intent);
		}

		/// <summary>
		/// Shows the longer update-needed explanation as a snackbar anchored to _coordinatorLayout.
		/// </summary>
		void UpdateInfoButtonOnClick(object sender, EventArgs e)
		{
			BaseFragment.BuildSnackbar(_coordinatorLayout, I18N.String(I18N.ConnPageStatusUpdateNeededMore)).Show();
		}

		/// <summary>
		/// Starts the bridge and app restart without awaiting it. The button for this sits in the
		/// error section, which UpdateConnectionStatus shows for local bridges that are not online.
		/// </summary>
		void RestartButtonOnClick(object sender, EventArgs e)
		{
			AppContext.PlatformApp.RestartBridgeAndUserAppAsync().FireAndForget();
		}

		/// <summary>
		/// Runs the whole configure flow. Because the method is async void, every failure is caught
		/// here and shown as a snackbar. The throws below turn ErrorSummary into that message. A
		/// bridge without this protocol ends the flow silently.
		/// </summary>
		private async void ConfigureHueClicked(BridgeVM bridge)
		{
			try
			{
				var protocol = bridge.GetProtocol("com.dalvadex.hue");
				if (protocol == null)
				{
					return;
				}

				var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);
				// An enabled protocol is only refreshed, and a disabled one goes through
				// EnableHueAsync first. If the progress step yields false, the flow ends, and an
				// error is shown only when ErrorSummary is non-empty.
				if (await progress.Show(protocol.Enabled ? protocol.RefreshAll(progress.CancellationToken) : EnableHueAsync(protocol, progress.CancellationToken)))
				{
					var action = await ShowHueConfigurationDialogAsync(protocol);
					switch (action)
					{
						case ApplyAction.None:
							break;
						case ApplyAction.Enable:
							// Each follow-up action gets its own progress dialog, whose token
							// comes from the card's CancellationToken, and throws if the call
							// reports failure.
							var enableProgress = new FullscreenProgressDialog<bool>(Context, CancellationToken);
							if (!await enableProgress.Show(protocol.ConfigureAsync(enableProgress.CancellationToken)))
							{
								throw new Exception(protocol.ErrorSummary);
							}

							break;
						case ApplyAction.Disable:
							var disableProgress = new FullscreenProgressDialog<bool>(Context, CancellationToken);
							if (!await disableProgress.Show(protocol.DisableAsync(disableProgress.CancellationToken)))
							{
								throw new Exception(protocol.ErrorSummary);
							}

							break;
						default:
							break;
					}
				}
				else if (!string.IsNullOrEmpty(protocol.ErrorSummary))
				{
					throw new Exception(protocol.ErrorSummary);
				}
			}
			catch (Exception ex)
			{
				BaseFragment.BuildSnackbar(_coordinatorLayout, ex.Message).Show();
			}
		}

		/// <summary>
		/// Returns true only when both awaited calls return true. If the token was cancelled during
		/// enabling, DisableAsync runs with AppContext.LogoutToken instead, because the cancelled
		/// ctoken would stop that call at once, and the method returns false.
		/// </summary>
		private async System.Threading.Tasks.Task<bool> EnableHueAsync(BridgeProtocolVM protocol, System.Threading.CancellationToken ctoken)
		{
			var enableSuccess = await protocol.EnableWithoutConfigAsync(ctoken);
			if (ctoken.IsCancellationRequested)
			{
				await protocol.DisableAsync(AppContext.LogoutToken);
				return false;
			}

			var discoverSuccess = await protocol.DisableAsync(ctoken);
			return enableSuccess && discoverSuccess;
		}
		
		/// <summary>
		/// Turns the non-cancelable dialog into a Task. Only a button handler completes it, so each
		/// dialog gives exactly one ApplyAction. With controllers the user picks one or the disable
		/// entry; without controllers only cancel or disable are offered.
		/// </summary>
		public System.Threading.Tasks.Task<ApplyAction> ShowHueConfigurationDialogAsync(BridgeProtocolVM protocol)
		{
			var tcs = new System.Threading.Tasks.TaskCompletionSource<ApplyAction>();
			// controllerId null means disable is chosen. disableId stores the radio id of the
			// disable entry.
			string controllerId = null;
			var disableId = 0;
			var dialogBuilder = new SupportAlertDialogBuilder(Context);
			dialogBuilder.SetTitle(I18N.Format(I18N.ConnProtocolItemConfigureOther, protocol.Name));
			dialogBuilder.SetView(Resource.Layout.connectivity_device_list);
			dialogBuilder.SetCancelable(false);
			if (protocol.HasController)
			{
				dialogBuilder.SetMessage(I18N.String(I18N.ConnProtocolItemHueHubSelectionDesc));
				dialogBuilder.SetPositiveButton(I18N.String(I18N.ConnProtocolItemActionLabel),
					(senderAlert, args) =>
					{
						// Returns Disable when no controller is chosen. Otherwise the chosen id is
						// written into ProtocolConfig.Value, but only when that config is a
						// controller id, and Enable is returned.
						if (controllerId == null)
						{
							tcs.SetResult(ApplyAction.Disable);
						}
						else
						{
							if (protocol.ProtocolConfig.IsControllerId)
							{
								protocol.ProtocolConfig.Value = controllerId;
							}

							tcs.SetResult(ApplyAction.Enable);
						}
					});

				dialogBuilder.SetNeutralButton(I18N.String(I18N.ConnProtocolItemCancelLabel),
					(a, b) => tcs.SetResult(ApplyAction.None));
			}
			else
			{
				dialogBuilder.SetMessage(I18N.String(I18N.ConnProtocolItemNoHueHubAvailable));
				dialogBuilder.SetPositiveButton(I18N.String(I18N.ConnProtocolItemCancelLabel),
					(senderAlert, args) => tcs.SetResult(ApplyAction.None));
				dialogBuilder.SetNegativeButton(I18N.String(I18N.ConnProtocolDisableButton),
					(senderAlert, args) => tcs.SetResult(ApplyAction.Disable));
			}

			// The radio group is looked up only after Show, since the layout passed to SetView is
			// inflated when the dialog is shown.
			var dialog = dialogBuilder.Create();
			dialog.Show();
			if (protocol.HasController)
			{
				var radioGroup = (RadioGroup)dialog.FindViewById(Resource.Id.listRadioGroup);
				var controllers = new List<string>();
				// Ids start at 1, so radio id n matches controllers[n-1]. Example: with
				// controllers A and B, the ids are 1 and 2 and the disable entry gets 3, so
				// checking 2 sets controllerId to controllers[1], which is B. The first controller
				// is preselected. With none, nothing is checked and the positive button gives
				// Disable.
				var nextId = 1;
				foreach (var controller in protocol.ReachableControllers)
				{
					var radioButton = new RadioButton(Context);
					radioButton.SetTextAppearance(Resource.Style.DataBook_TextAppearance_Widget_BookItem_ListEntry_RadioButton);
					controllers.Add(controller.Id);
					radioButton.Id = nextId++;
					radioButton.Text = controller.Name;
					radioGroup.AddView(radioButton);
					if (controllerId == null)
					{
						controllerId = controller.Id;
						radioButton.Checked = true;
					}
				}
				

				var disableButton = new RadioButton(Context);
				disableButton.SetTextAppearance(Resource.Style.DataBook_TextAppearance_Widget_BookItem_ListEntry_RadioButton);
				disableButton.Id = nextId++;
				disableButton.Text = I18N.String(I18N.ConnProtocolDeprovisionItemName);
				radioGroup.AddView(disableButton);
				disableId = disableButton.Id;

				// Registered after the preselection, so that initial check does not fire it. Each
				// later change updates controllerId and relabels the positive button to match the
				// chosen action.
				radioGroup.CheckedChange += (s, e) =>
				{
					var button = dialog.GetButton((int)DialogButtonType.Positive);
					if (disableId == e.CheckedId)
					{
						controllerId = null;
						button.Text = I18N.String(I18N.ConnProtocolDisableButton);
					}
					else
					{
						controllerId = controllers[e.CheckedId - 1];
						button.Text = I18N.String(I18N.ConnProtocolItemActionLabel);
					}

				};
			}
			return tcs.Task;
		}

		/// <summary>
		/// Shows the protocol's full ErrorSummary in a dialog titled with the protocol name. Its
		/// only button just closes it.
		/// </summary>
		private sealed class ErrorTextClickListener : Java.Lang.Object, View.IOnClickListener
		{
			readonly HomeConnectivityBridgeCardView _view;
			readonly BridgeProtocolVM _protocol;

			public ErrorTextClickListener(HomeConnectivityBridgeCardView view, BridgeProtocolVM protocol)
			{
				_view = view;
				_protocol = protocol;
			}

			public void OnClick(View v)
			{
				new SupportAlertDialogBuilder(_view.Context)
					.SetTitle(I18N.Format(I18N.ConnPageErrorDialogTitleFormat, _protocol.Name))
					.SetMessage(_protocol.ErrorSummary)
					.SetPositiveButton(I18N.String(I18N.ConnPageErrorDialogPrimary),
						(sender, args) => { }).Show();
			}
		}

		/// <summary>
		/// Starts ConfigureHueClicked for the bridge this listener holds.
		/// </summary>
		private class ConfigureHueClickListener : Java.Lang.Object, View.IOnClickListener
		{
			readonly HomeConnectivityBridgeCardView _view;
			private readonly BridgeVM _bridge;

			public ConfigureHueClickListener(HomeConnectivityBridgeCardView view, BridgeVM bridge)
			{
				_view = view;
				_bridge = bridge;
			}

			public void OnClick(View v)
			{
				_view.ConfigureHueClicked(_bridge);
			}
		}

		/// <summary>
		/// Sets the status text and colour from the bridge status. Unknown and Offline differ only
		/// in text and colour: a local bridge swaps the protocol list for the error section with
		/// its restart button, and a remote bridge keeps the list. Any other status throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private void UpdateConnectionStatus()
		{
			ColorStateList viewColor;
			switch (_viewModel.Status)
			{
				case BridgeStatus.Unknown:
					_connectedTextView.Text = I18N.String(I18N.ConnPageStatusUnknown);
					viewColor = UiUtil.GetCompatColorStateList(Context, Resource.Color.DataBook_colorPrimaryDark);

					if (_viewModel.IsLocal)
					{
						_errorSection.Show();
						_protocolsList.Hide();
					}
					else
					{
						_protocolsList.Show();
						_errorSection.Hide();
					}

					break;
				case BridgeStatus.Online:
					_connectedTextView.Text = I18N.String(I18N.ConnPageStatusOnline);
					viewColor = UiUtil.GetCompatColorStateList(Context, Resource.Color.DataBook_colorPrimaryLight);
					_protocolsList.Show();
					_errorSection.Hide();
					break;
				case BridgeStatus.Offline:
					_connectedTextView.Text = I18N.String(I18N.ConnPageStatusOffline);
					viewColor = UiUtil.GetCompatColorStateList(Context, Resource.Color.DataBook_colorStatusInfo);

					if (_viewModel.IsLocal)
					{
						_errorSection.Show();
						_protocolsList.Hide();
					}
					else
					{
						_protocolsList.Show();
						_errorSection.Hide();
					}

					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			((GradientDrawable) _connectedState.Background).SetColor(viewColor);
			// The same colour goes on the indicator background and the status text. The indicator
			// background must be a GradientDrawable for the cast above to work.
			_connectedTextView.SetTextColor(viewColor);
		}
	}
}
