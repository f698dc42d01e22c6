using System;
using Newtonsoft.Json.Linq;

using Talratix.ViewModel;

namespace Talratix.Model
{
    /* This class models a "report" about content that might be offensive or
     * otherwise objectionable.
     * 
     * The following types of reports exist:
     *  - Post Report: A report on a post (message in a group chat message board).
     *  - App Report: A report on an app.
     *      
     * A report carries one or more categories (malicious, spam, offensive), an
     * optional message and the identifying information for the selected content.
    */
    internal class ContentReport
    {
        public static readonly string CR_CATEGORY_OFFENSIVE = "offensiveContent";
        public static readonly string CR_CATEGORY_MALICIOUS = "maliciousContent";
        public static readonly string CR_CATEGORY_SPAM = "spamContent";


        private const string TypeKey = "type";
        private const string NameKey = "name";
        private const string PostNameKey = "postName";
        private const string ReportCategoriesKey = "reportCategories";
        private const string MessageKey = "message";
        private const string UserNameKey = "username";
        private const string TimeStampKey = "timestamp";
        private const string ReportKey = "report";


        // One of two content report types.
        //  Post - A report for a particular post within a group's message board
        //  App - A report for a particular software device
        public string Type { get; set; }

        // The name of the App being reported. This field is used when the type is not Post.
        public string Name { get; set; }

        // The name of the user that posted the message (Post reports only)
        public string PostUsername { get; set; }

        // The timestamp that the post was created
        public long PostTimestamp { get; set; }

        // User submitted message if they had one
        public string Message { get; set; }

        // Report that is Malicious
        public bool Malicious { get; set; }

        // Report that is Objectionable
        public bool Objectionable { get; set; }

        // Report that is Spam
        public bool Spam { get; set; }

        public JObject ToJson()
        {
            // Message is always written, as a JSON null when none was entered.
            JObject reportJson = new JObject
            {
                [TypeKey] = Type,
                [MessageKey] = this.Message
            };

            // Post reports nest the poster's username and timestamp under "postName"; every other
            // type sends only the app name.
            if (Type == ContentReportViewModel.CR_TYPE_POST)
            {
                // post object
                reportJson[PostNameKey] = new JObject
                {
                    [UserNameKey] = PostUsername,
                    [TimeStampKey] = PostTimestamp
                };
            }
            else
            {
                // app name
                reportJson[NameKey] = Name;
            }

            // categories
            JArray categoryArr = new JArray();
            // Categories are added in a fixed order: malicious, offensive, spam. With no flag set
            // the array is empty rather than omitted.
            if (Malicious)
                categoryArr.Add(CR_CATEGORY_MALICIOUS);
            if (Objectionable)
                categoryArr.Add(CR_CATEGORY_OFFENSIVE);
            if (Spam)
                categoryArr.Add(CR_CATEGORY_SPAM);

            reportJson[ReportCategoriesKey] = categoryArr;

            // The server expects the report wrapped in a single "report" object.
            return new JObject
            {
                [ReportKey] = reportJson
            };
        }
    }
}
