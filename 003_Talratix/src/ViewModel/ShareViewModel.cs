/*
 * Wraps a Share for list display, turning its cloud timestamps into localized date text. An
 * IssueDate of zero or less marks the share as pending. In that case IssueTime shows the pending
 * text, and PendingText shows the days left until ExpirationDate when that date is positive.
 */
using Talratix.Model;
using System;

namespace Talratix.ViewModel
{
	class ShareViewModel : BaseViewModel, IListItem
	{
		/// <summary>
		/// The format string is read once, when the class is first used.
		/// </summary>
		protected static readonly string ShortDateString = I18N.String(I18N.CommonShortDateStringFormat);
		public Model.Share Share { get; private set; }
		public string Shared
		{
			get
			{
				string formatted = Util.ConvertFromCloudTime(Share.IssueDate).ToString(ShortDateString);
				return I18N.Format(I18N.SettingsCircleSharedOutgoingDate, formatted);
			}
		}
		public string Icon
		{
			get
			{
				return Share?.User.IconURI;
			}
		}
		public string Name
		{
			get
			{
				return Util.GetPublicUserDisplayName(Share.User.FullName, Share.Email);
			}
		}
		public string Username
		{
			get
			{
				// An empty string is returned in place of a null or whitespace username.
				return string.IsNullOrWhiteSpace(Share.User.Username) ? "" : Share.User.Username;
			}
		}
		public bool CanViewPublicProfile
		{
			get
			{
				return !string.IsNullOrWhiteSpace(Share.User.Username);
			}
		}
		public string IssueTime
		{
			get
			{
				string formatted = Share.IssueDate > 0 ? TimestampToString(Share.IssueDate) : "";
				return Share.IssueDate > 0 ? I18N.Format(I18N.DdsShareItemIssueTime, formatted) : I18N.String(I18N.SettingsCircleCardPendingText);
			}
		}

		public bool Pending
		{
			get
			{
				return Share.IssueDate <= 0;
			}
		}

		public virtual string PendingText
		{
			get
			{
				if (!Pending)
				{
					return "";
				}
				else if (Share.ExpirationDate > 0)
				{
					var date = Util.ConvertFromCloudTime(Share.ExpirationDate);
					// TimeSpan.Days truncates, so an expiration 3 days 20 hours away shows 3. One
					// already past gives zero or a negative number.
					var days = date.Subtract(DateTime.Now).Days;
					return I18N.Format(I18N.SettingsCircleCardPendingExpiresText, days);
				}
				else
				{
					return I18N.String(I18N.SettingsCircleCardPendingText);
				}
			}
		}

		private string TimestampToString(long time)
		{
			return Util.ConvertFromCloudTime(time).ToString(I18N.String(I18N.CommonShortDateStringFormat));
		}

		public ShareViewModel(Share share)
		{
			Share = share;
		}
	}
}
