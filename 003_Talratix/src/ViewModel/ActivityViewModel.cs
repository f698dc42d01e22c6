/*
 * Turns one Activity from the model into display text for the feeds. The constructor chooses a
 * Body from the activity's kind and its Data values, and the properties give a relative Timestamp
 * and a Date group label. Some Body texts depend on whether the current user is the actor or the
 * owner. The static GetDate also labels feed headers, and the two sorting methods order items
 * newest first and group them by that label, which ActivityProvider uses to build headers.
 */
using System;
using System.Linq;
using Talratix.Model;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
	internal class ActivityViewModel : BaseViewModel, IListItem
	{
		private Activity activity;
		public Activity Activity
		{
			get
			{
				return activity;
			}
			private set
			{
				activity = value;
				OnPropertyChanged( nameof( Activity ) );
			}
		}

		/// <summary>
		/// Computed on each read, so raising a Timestamp change is enough to refresh the text.
		/// </summary>
		public string Timestamp
		{
			get
			{
				return Util.GenerateTimestampString( Activity.LocalTimestamp );
			}
		}
		/// <summary>
		/// Serves as the group key and decides whether a new item needs its own header, so two
		/// items share a group exactly when this string matches.
		/// </summary>
		public string Date
		{
			get
			{
				return GetDate( Activity.LocalTimestamp );
			}
		}

		/// <summary>
		/// Compares against midnight of the current local day. A timestamp after today's midnight
		/// is Today, and one after yesterday's midnight is Yesterday. Anything earlier gets the
		/// culture's month-day pattern, with the year added only when it differs from the current
		/// year, upper-cased. Because the comparisons are strict, a timestamp exactly at today's
		/// midnight falls into Yesterday; future timestamps read Today.
		/// </summary>
		public static string GetDate( DateTime timestamp )
		{
			var now = DateTime.Now;
			var today = now.Date;
			var yesterday = today.Date.Subtract( new TimeSpan( 1, 0, 0, 0 ) );

			if ( today.CompareTo( timestamp ) < 0 )
			{
				return I18N.String( I18N.ActTodayHeader );
			}
			else if ( yesterday.CompareTo( timestamp ) < 0 )
			{
				return I18N.String( I18N.ActYesterdayHeader );
			}
			else
			{
				return ( ( now.Year == timestamp.Year ) ? timestamp.ToString( "M" ) : ( timestamp.ToString( "M" ) + ", " + timestamp.ToString( "yyyy" ) ) ).ToUpper();
			}
		}

		public string IconUrl
		{
			get
			{
				return Activity.IconUrl;
			}
		}

		public string Title
		{
			get
			{
				return Activity.Name;
			}
		}

		public string Body { get; private set; }

		public ActivityViewModel( Activity activity )
		{
			Activity = activity;

			// isMe means the current user performed the activity, and isMyApp means the current
			// user owns its subject. Each checks the Has flag first, so a missing actor or owner
			// gives false.
			var isMe = activity.HasActor && activity.Actor.Username == AppContext.CurrentUserUsername;
			var isMyApp = activity.HasOwner && activity.Owner.Username == AppContext.CurrentUserUsername;

			// Each case sets Body once. The Data keys read depend on the kind, and the (string)
			// casts take the JSON token's string value.
			switch ( activity.Type )
			{
				case Activity.Kind.DEVICE_ADDED:
					Body = I18N.String( I18N.ActDeviceAdded );
					break;

				case Activity.Kind.DEVICE_REMOVED:
					Body = I18N.String( I18N.ActDeviceRemoved );
					break;

				case Activity.Kind.APP_ADDED:
					Body = I18N.String( I18N.ActAppAdded );
					break;

				case Activity.Kind.APP_REMOVED:
					Body = I18N.String( I18N.ActAppRemoved );
					break;

				case Activity.Kind.APP_SHARE_INVITED:
					Body = I18N.Format( I18N.ActDAppShareInviteSent, activity.Target.DisplayName );
					break;

				case Activity.Kind.DEVICE_SHARE_INVITED:
					Body = I18N.Format( I18N.ActDeviceShareInviteSent, activity.Target.DisplayName );
					break;

				case Activity.Kind.APP_SHARE_INVITE_ACCEPTED:
					if ( isMyApp )
					{
						// For accepted share invites the owner sees the actor's name; others see a
						// fixed message.
						Body = I18N.Format( I18N.ActDAppShareInviteAcceptedOwner, activity.Actor.DisplayName );
					}
					else
					{
						Body = I18N.String( I18N.ActDAppShareInviteAcceptedUser );
					}
					break;

				case Activity.Kind.DEVICE_SHARE_INVITE_ACCEPTED:
					if ( isMyApp )
					{
						Body = I18N.Format( I18N.ActDeviceShareInviteAcceptedOwner, activity.Actor.DisplayName );
					}
					else
					{
						Body = I18N.String( I18N.ActDeviceShareInviteAcceptedUser );
					}
					break;

				case Activity.Kind.APP_SHARE_INVITE_EXPIRED:
					Body = I18N.Format( I18N.ActDAppShareInviteExpired, activity.Target.DisplayName );
					break;

				case Activity.Kind.DEVICE_SHARE_INVITE_EXPIRED:
					Body = I18N.Format( I18N.ActDeviceShareInviteExpired, activity.Target.DisplayName );
					break;

				case Activity.Kind.DEVICE_SHARE_REQUESTED:
					Body = I18N.String( I18N.ActDeviceShareRequested );
					break;

				case Activity.Kind.DEVICE_SHARE_REQUEST_ACCEPTED:
					if ( isMyApp )
					{
						// Here the owner sees the target's name and others see the owner's name,
						// reusing the invite-accepted strings.
						Body = I18N.Format( I18N.ActDeviceShareInviteAcceptedOwner, activity.Target.DisplayName );
					}
					else
					{
						Body = I18N.Format( I18N.ActDeviceShareInviteAcceptedUser, activity.Owner.DisplayName );
					}
					break;

				case Activity.Kind.SOFT_PANEL_SET_PVAR:
					// The actor's own text passes raw Data values to Format. Other users' text
					// first runs them through Util.GetFormatEscapedString and adds the actor's
					// name. The three soft-panel cases below follow the same split.
					if ( isMe )
					{
						Body = I18N.Format( I18N.ActSoftPanelSetPvarActor, activity.Data["pVar"], activity.Data["value"] );
					}
					else
					{
						Body = I18N.Format( I18N.ActSoftPanelSetPvarOther, Util.GetFormatEscapedString( (string)activity.Data["pVar"] ), Util.GetFormatEscapedString( (string)activity.Data["value"] ), activity.Actor.DisplayName );
					}
					break;

				case Activity.Kind.SOFT_PANEL_SET_PVAR_ERROR:
					if ( isMe )
					{
						Body = I18N.Format( I18N.ActSoftPanelSetPvarActorError, activity.Data["pVar"], activity.Data["value"] );
					}
					else
					{
						Body = I18N.Format( I18N.ActSoftPanelSetPvarOtherError, Util.GetFormatEscapedString( (string)activity.Data["pVar"] ), Util.GetFormatEscapedString( (string)activity.Data["value"] ), activity.Actor.DisplayName );
					}
					break;

				case Activity.Kind.SOFT_PANEL_EXEC_CMD:
					if ( isMe )
					{
						Body = I18N.Format( I18N.ActSoftPanelExecCmdActor, activity.Data["cmd"] );
					}
					else
					{
						Body = I18N.Format( I18N.ActSoftPanelExecCmdOther, Util.GetFormatEscapedString( (string)activity.Data["cmd"] ), activity.Actor.DisplayName );
					}
					break;

				case Activity.Kind.SOFT_PANEL_EXEC_CMD_ERROR:
					if ( isMe )
					{
						Body = I18N.Format( I18N.ActSoftPanelExecCmdActorError, activity.Data["cmd"] );
					}
					else
					{
						Body = I18N.Format( I18N.ActSoftPanelExecCmdOtherError, Util.GetFormatEscapedString( (string)activity.Data["cmd"] ), activity.Actor.DisplayName );
					}
					break;

				case Activity.Kind.APP_STARTED:
					Body = I18N.String( I18N.ActAppStarted );
					break;

				case Activity.Kind.APP_STOPPED:
					Body = I18N.String( I18N.ActAppStopped );
					break;

				case Activity.Kind.APP_UPDATED:
					{
						// Only development to development counts as a private update. Any other
						// pair, including a missing status, shows the public message with the
						// version from Data.
						var prev = (string)activity.Data["prevReleaseStatus"];
						var current = (string)activity.Data["releaseStatus"];

						if ( "development" == prev && prev == current )
						{
							Body = I18N.String( I18N.ActAppPrivateVersionUpdated );
						}
						else
						{
							Body = I18N.Format( I18N.ActAppPublicVersionUpdated, activity.Data["version"] );
						}
					}
					break;

				case Activity.Kind.DEVICE_UPDATED:
					{
						var prev = (string)activity.Data["prevReleaseStatus"];
						var current = (string)activity.Data["releaseStatus"];

						// Checked in order: still development gives a private update; newly
						// development gives updated-to-private; experimental gives the vetting
						// message with the version; anything else gives the public message. For
						// example, prev development and current experimental skips the first two
						// checks and reads as vetting.
						if ( "development" == prev && prev == current )
						{
							Body = I18N.String( I18N.ActDevicePrivateVersionUpdated );
						}
						else if ( "development" == current && prev != current )
						{
							Body = I18N.String( I18N.ActDeviceUpdatedToPrivateVersion );
						}
						else if ( "experimental" == current )
						{
							Body = I18N.Format( I18N.ActDeviceVettingVersionUpdated, activity.Data["version"] );
						}
						else
						{
							Body = I18N.Format( I18N.ActDevicePublicVersionUpdated, activity.Data["version"] );
						}
					}
					break;

				case Activity.Kind.DEVICE_HEALTH:
					Body = Util.GetDeviceHealthMessage( (string)activity.Data["type"] );
					break;

				case Activity.Kind.APP_HEALTH:
					// The owner is a nested JSON object in Data, wrapped in UserPublicInfo to get
					// its username and full name.
					var owner = new UserPublicInfo( (JObject)activity.Data["owner"] );
					Body = Util.GetAppHealthMessage( (string)activity.Data["type"], (string)activity.Data["deviceName"], owner.Username, owner.FullName );
					break;

				case Activity.Kind.APP_NOTIFY:
				case Activity.Kind.APP_ALERT:
					// Both kinds show the msg text from Data unchanged.
					Body = (string)activity.Data["msg"];
					break;

				case Activity.Kind.APP_NOTIFY_DISABLED:
					Body = I18N.String( I18N.ActAppNotifyDisabled );
					break;

				case Activity.Kind.APP_ALERT_DISABLED:
					Body = I18N.String( I18N.ActAppAlertDisabled );
					break;

				case Activity.Kind.DEVICE_ERROR:
					{
						// Non-empty details are shown as they are; otherwise a default message is
						// looked up by errorType.
						var details = (string)activity.Data["details"];

						if ( string.IsNullOrEmpty( details ) )
						{
							Body = Util.GetDefaultAdapterErrorMessage( (string)activity.Data["errorType"] );
						}
						else
						{
							Body = details;
						}
					}
					break;

				case Activity.Kind.DEVICE_ALERT:
					{
						var details = (string)activity.Data["details"];
						var type = (string)activity.Data["type"];
						// The default text is computed for every alert but used only when type is
						// not Other or details are empty. Example: type Other with details shows
						// just the details; another type with details shows the default, a colon
						// and the details; empty details show only the default.
						var @default = Util.GetDefaultDeviceAlertMessage( type );
						bool detailsIsEmpty = string.IsNullOrEmpty( details );
						if ( type == "Other" && !detailsIsEmpty )
						{
							//we don't want to print "Other":details, since users know that "Other" is probably not used and would be confusing.
							Body = details;
						}
						else
						{
							Body = detailsIsEmpty ? @default : @default + ": " + details;
						}
					}
					break;

				case Activity.Kind.APP_DEVICE_LOCK_REQUIRED_ERROR:
					Body = I18N.String( I18N.ActAppDeviceLockError );
					break;

				case Activity.Kind.APP_LOST_PERMIT_ERROR:
					Body = I18N.String( I18N.ActAppLostPermitError );
					break;

				case Activity.Kind.APP_GET_PVAR_ERROR:
					Body = I18N.Format( I18N.ActAppGetPvarError, activity.Data["pVar"] );
					break;

				case Activity.Kind.APP_SET_PVAR_ERROR:
					Body = I18N.Format( I18N.ActAppSetPvarError, activity.Data["pVar"], activity.Data["value"] );
					break;

				case Activity.Kind.APP_EXEC_CMD_ERROR:
					Body = I18N.Format( I18N.ActAppExecCmdError, activity.Data["cmd"] );
					break;

				// Unknown kinds log a warning and fall back to the msg field, like notifications.
				case Activity.Kind.UNKNOWN:
					Serilog.Log.Warning( "Unsupported activity type, using default presentation" );
					Body = (string)activity.Data["msg"];
					break;

				case Activity.Kind.DEVICE_CONNECTED:
					Body = I18N.String( I18N.DeviceHealthConnected );
					break;

				case Activity.Kind.DEVICE_DISCONNECTED:
					Body = I18N.String( I18N.DeviceHealthDisconnected );
					break;

				// Any kind not listed triggers DebugAlert.Fail and shows a placeholder body.
				default:
					DebugAlert.Fail( "Mising type" );
					Body = "MISSING TYPE";
					break;
			}
		}

		/// <summary>
		/// Orders newest first, with higher Order first on equal timestamps, then groups by Date.
		/// LINQ grouping keeps groups in order of first appearance and items in input order, so the
		/// newest day comes out first. AddActivity keeps the same order for single inserts.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<System.Linq.IGrouping<string, ActivityViewModel>> GetSortedList( System.Collections.Generic.IList<ActivityViewModel> list )
		{
			return
				( from a in list orderby a.Activity.LocalTimestamp descending,
				  a.Activity.Order descending
				  group a by a.Date );
		}

		/// <summary>
		/// Same ordering and grouping as GetSortedList, limited to items whose Alert flag is set.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<System.Linq.IGrouping<string, ActivityViewModel>> GetSortedAlertList( System.Collections.Generic.IList<ActivityViewModel> list )
		{
			return
				( from a in list where a.Activity.Alert orderby a.Activity.LocalTimestamp descending,
				  a.Activity.Order descending
				  group a by a.Date );
		}
	}
}
