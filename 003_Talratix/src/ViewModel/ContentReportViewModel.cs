using Talratix.Model;

namespace Talratix.ViewModel
{
	/// <summary>
	/// View model that assists a user in entering a content report.
	/// </summary>
	internal class ContentReportViewModel : BaseViewModel
	{
		/// <summary>
		/// These values must match the server's report type names; changing one breaks report
		/// submission for that type.
		/// </summary>
		public static readonly string CR_TYPE_APP = "appContentReport"; // see also web server constant
		public static readonly string CR_TYPE_DEVICE = "deviceContentReport"; // see also web server constant
		public static readonly string CR_TYPE_MAKER_WANTED = "makerWantedContentReport"; // see also web server constant
		public static readonly string CR_TYPE_POST = "postContentReport"; // see also web server constant

		public string ReportDescription
		{
			get
			{
				// Post reports use their own description wording, and Name holds the post author's
				// name.
				if ( ContentReport.Type == CR_TYPE_POST ) {
					return I18N.Format( I18N.CrdPostReportDescription, ContentReport.Name );

				} else {
					return I18N.Format( I18N.CrdReportDescription, ContentReport.Name );
				}
			}
		}

		public string MaliciousActivityPrompt =>
			I18N.String( I18N.CrdMaliciousActivityPrompt );

		public string ObjectionableContentPrompt =>
			I18N.String( I18N.CrdObjectionableContentPrompt );

		public string SpamContentPrompt => 
			I18N.String( I18N.CrdSpamPrompt );

		public string CommentsPrompt =>
			I18N.String( I18N.CrdCommentsPrompt );

		/// <summary>
		/// Only apps and devices can be reported as malicious; posts and wanted requests offer only
		/// objectionable and spam.
		/// </summary>
		public bool ShouldShowMalicious => ContentReport.Type == CR_TYPE_APP ||
		                                   ContentReport.Type == CR_TYPE_DEVICE;

		public bool Malicious
		{
			get { return ContentReport.Malicious; }
			set
			{
				ContentReport.Malicious = value;
				// Submit stays disabled until at least one reason is ticked.
				OnPropertyChanged( nameof( SubmitButtonEnabled ) );
			}
		}

		public bool Objectionable
		{
			get { return ContentReport.Objectionable; }
			set
			{
				ContentReport.Objectionable = value;
				OnPropertyChanged( nameof( SubmitButtonEnabled ) );
			}
		}

		public bool Spam
		{
			get { return ContentReport.Spam; }
			set
			{
				ContentReport.Spam = value;
				OnPropertyChanged( nameof( SubmitButtonEnabled ) );
			}
		}

		public bool SubmitButtonEnabled => Malicious ||
										   Objectionable ||
										   Spam;

		public string Message
		{
			get { return ContentReport.Message; }
			// No change notification is raised, as nothing else depends on the message.
			set { ContentReport.Message = value; }
		}

		public ContentReport ContentReport { get; } = new ContentReport();

		private ContentReportViewModel( string reportType )
		{
			ContentReport.Type = reportType;
		}

		/// <summary>
		/// Ctor.  Use when no username/timestamp info is required.
		/// </summary>
		/// <param name="reportType">Type of content being reported.</param>
		/// <param name="name">Name of object being reported.</param>
		public ContentReportViewModel( string reportType, string name ) : this( reportType )
		{
			ContentReport.Name = name;
		}

		/// <summary>
		/// Ctor.  Use when content is post.
		/// </summary>
		/// <param name="reportType">Type of content being reported.</param>
		/// <param name="username">User that is subject of report.</param>
		/// <param name="authorName">Name of user that is subject of report.</param>
		/// <param name="timestamp">Timestamp of post that is subject of report.</param>
		public ContentReportViewModel( string reportType, string username, string authorName, long timestamp )
			: this( reportType, authorName )
		{
			ContentReport.PostUsername = username;
			ContentReport.PostTimestamp = timestamp;
		}

	}

}
