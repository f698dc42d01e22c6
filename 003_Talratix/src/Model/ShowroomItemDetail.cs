/*
 * Base for showroom item details. Its protected constructor reads the shared fields from a JSON
 * config, including lists of image and video URIs and a version history. Each list is created
 * empty by its initializer and only filled, so a missing key leaves an empty list, never null.
 * Properties have private setters or none, so from outside the class only the lists' contents can
 * change after construction.
 */
namespace Talratix.Model
{
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    internal abstract class ShowroomItemDetail
    {
        private const string NameKey = "name";
        private const string ShortDescriptionKey = "shortDescription";
        private const string IconURIKey = "iconURI";
        private const string ImageURIsKey = "imageURIs";
        private const string VideoURIsKey = "videoURIs";
        private const string AuthorKey = "author";
        private const string CategoryKey = "category";
        private const string AppCountKey = "appCount";
        private const string VersionHistoryKey = "versionHistory";
        private const string ShareLinkKey = "shareLink";
        private const string CoverImageURIKey = "coverImageURI";
        private const string TagKey = "tag";

        public string Name { get; private set; }
        public string Tag { get; private set; }
        public string ShortDescription { get; private set; }
        public string IconURI { get; private set; }
        public string CoverImageURI { get; }
        public UserPublicInfo Author { get; private set; }
        public string Category { get; private set; }
        public long AppCount { get; private set; }
        public string ShareLink { get; private set; }
        public List<string> ImageURIs { get; } = new List<string>();
        public List<string> VideoURIs { get; } = new List<string>();
        public List<VersionSummary> VersionHistory { get; } = new List<VersionSummary>();
        /// <summary>
        /// Takes the first version-history entry in JSON order, or an empty string when there is
        /// none; for example, entries "2.0.0" then "1.0.0" give "2.0.0".
        /// </summary>
        public string LatestVersion => VersionHistory.Count > 0 ? VersionHistory[0].Version : string.Empty;

        protected ShowroomItemDetail(JObject config)
        {
            Name = config.StringOrEmpty(NameKey);
            Tag = config.StringOrEmpty(TagKey);
            ShortDescription = config.StringOrEmpty(ShortDescriptionKey);
            IconURI = config.StringOrEmpty(IconURIKey);
            CoverImageURI = config.StringOrEmpty(CoverImageURIKey);
            // A present key must hold an array, or the cast fails; each element is added through
            // its ToString(), which for a JSON string gives the text without quotes.
            if (config[ImageURIsKey] != null)
            {
                var imagesList = (JArray)config[ImageURIsKey];
                foreach (var image in imagesList)
                {
                    ImageURIs.Add(image.ToString());
                }
            }
            if (config[VideoURIsKey] != null)
            {
                var videoList = (JArray)config[VideoURIsKey];
                foreach (var video in videoList)
                {
                    VideoURIs.Add(video.ToString());
                }
            }
            // Unlike the lists, the author is checked by token type, so a missing, null or
            // non-object author leaves Author null instead of throwing.
            if (config.GetValue(AuthorKey)?.Type == JTokenType.Object)
            {
                Author = new UserPublicInfo((JObject)config.GetValue(AuthorKey));
            }

            Category = config.StringOrEmpty(CategoryKey);
            AppCount = config.LongOrZero(AppCountKey);

            if (config[VersionHistoryKey] != null)
            {
                // Each entry must be an object for the VersionSummary cast, and the entries keep
                // their JSON order, which LatestVersion relies on.
                var versionHistoryList = (JArray)config[VersionHistoryKey];
                foreach (var version in versionHistoryList)
                {
                    VersionHistory.Add(new VersionSummary((JObject)version));
                }
            }
            ShareLink = config.StringOrEmpty(ShareLinkKey);
        }
    }
}
