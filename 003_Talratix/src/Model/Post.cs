/*
 * Models a post for the API: it is parsed from JSON, copied, edited through setters and serialized
 * back. Reading and writing are not symmetric. The constructor fills counts, activity fields,
 * target icon and version and the vetting vote, while ToJson writes only type, category, title,
 * message, the name object, target type and name, an optional reply reference and attachments.
 * UserName is written inside the name object but the JSON constructor never reads it, so a parsed
 * post has a null UserName until a caller sets it. Two helpers stamp activity fields in
 * milliseconds since the Unix epoch.
 */
namespace Talratix.Model
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Represents a developer post. This is the model class used by the API calls.
    /// </summary>
    internal class Post
    {
        private const string NameKey = "name";
        private const string UserNameKey = "username";
        private const string TimeStampKey = "timestamp";
        private const string TypeKey = "type";
        private const string CategoryKey = "category";
        private const string TargetTypeKey = "targetType";
        private const string TargetNameKey = "targetName";
        private const string TargetIconURIKey = "targetIconURI";
        private const string TargetVersionKey = "targetVersion";
        private const string TitleKey = "title";
        private const string MessageKey = "message";
        private const string AuthorKey = "author";
        private const string ReplyToKey = "replyTo";
        private const string ReplyToUsernameKey = "username";
        private const string ReplyToTimestampKey = "timestamp";
        private const string AttachmentsKey = "attachments";
        private const string ViewCountKey = "viewCount";
        private const string BookmarkCountKey = "bookmarkCount";
        private const string UpCountKey = "upCount";
        private const string DownCountKey = "downCount";
        private const string VettingVoteKey = "vettingVote";
        private const string ReplyCountKey = "replyCount";
        private const string LastActivityKey = "lastActivity";
        private const string LastActivityAtKey = "lastActivityAt";
        private const string LastEditedAtKey = "lastEditedAt";
        private const string CreatedAtKey = "createdAt";
        /// <summary>
        /// Null means no vote was parsed; the field is set only in the constructors and is exposed
        /// read-only through VettingVote.
        /// </summary>
        private readonly int? vettingVote;

        public string Type { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public UserPublicInfo Author { get; set; }
        public List<Attachment> Attachments { get; set; }
        public long ViewCount { get; set; }
        public long BookmarkCount { get; set; }
        public long UpCount { get; set; }
        public long DownCount { get; set; }
        public long ReplyCount { get; set; }
        public string LastActivity { get; private set; }
        public long LastActivityAt { get; private set; }
        public long LastEditedAt { get; private set; }
        public long Timestamp { get; set; }
        public string ReplyToUsername { get; set; }
        public long ReplyToTimestamp { get; set; }
        public string TargetType { get; set; }
        public string TargetName { get; set; }
        public string TargetIconURI { get; set; }
        public string TargetVersion { get; }

        public string UserName { get; set; }
        /// <summary>
        /// Neither the JSON constructor nor ToJson touches this flag.
        /// </summary>
        public bool ShouldShowCategory { get; set; }
        public int? VettingVote => vettingVote;

        public Post()
        {
        }

        /// <summary>
        /// Author is shared by reference with the source post, while each attachment is copied into
        /// a new Attachment inside a new list.
        /// </summary>
        public Post(Post other)
        {
            Type = other.Type;
            Category = other.Category;
            Title = other.Title;
            Message = other.Message;
            Author = other.Author;
            // A null list stays null instead of becoming empty, which ToJson treats as having no
            // attachments key at all.
            if (other.Attachments != null)
            {
                Attachments = new List<Attachment>();
                foreach (var a in other.Attachments)
                {
                    Attachments.Add(new Attachment(a));
                }
            }
            ViewCount = other.ViewCount;
            BookmarkCount = other.BookmarkCount;
            UpCount = other.UpCount;
            DownCount = other.DownCount;
            ReplyCount = other.ReplyCount;
            LastActivity = other.LastActivity;
            LastActivityAt = other.LastActivityAt;
            LastEditedAt = other.LastEditedAt;
            Timestamp = other.Timestamp;
            ReplyToUsername = other.ReplyToUsername;
            ReplyToTimestamp = other.ReplyToTimestamp;
            TargetType = other.TargetType;
            TargetName = other.TargetName;
            TargetIconURI = other.TargetIconURI;
            TargetVersion = other.TargetVersion;
            vettingVote = other.VettingVote;
        }

        public Post(JObject json)
        {
            // The nested "name" object carries the post's timestamp, which is read further down.
            var name = (JObject)json[NameKey];
            Type = json.StringOrEmpty(TypeKey);
            Category = json.StringOrEmpty(CategoryKey);
            Title = json.StringOrEmpty(TitleKey);
            Message = json.StringOrEmpty(MessageKey);
            Author = new UserPublicInfo((JObject)json.GetValue(AuthorKey));
            // Starts empty, so a parsed post always has a list even when there is no attachments
            // key; the foreach casts every element to JObject.
            Attachments = new List<Attachment>();
            if (json[AttachmentsKey] != null)
            {
                foreach (JObject a in (JArray)json[AttachmentsKey])
                {
                    Attachments.Add(new Attachment(a));
                }
            }
            ViewCount = json.LongOrZero(ViewCountKey);
            BookmarkCount = json.LongOrZero(BookmarkCountKey);
            UpCount = json.LongOrZero(UpCountKey);
            DownCount = json.LongOrZero(DownCountKey);
            ReplyCount = json.LongOrZero(ReplyCountKey);
            LastActivity = json.StringOrEmpty(LastActivityKey);
            LastActivityAt = json.LongOrZero(LastActivityAtKey);
            LastEditedAt = json.LongOrZero(LastEditedAtKey);

            Timestamp = name.LongOrZero(TimeStampKey);
            var replyTo = (JObject)json[ReplyToKey];
            // With no replyTo object both conditional reads yield null, so ReplyToUsername stays
            // null and ReplyToTimestamp falls back to 0 through ??. UserNameKey holds the same
            // value as ReplyToUsernameKey.
            ReplyToUsername = replyTo?.StringOrEmpty(UserNameKey);
            ReplyToTimestamp = replyTo?.LongOrZero(TimeStampKey) ?? 0L;

            TargetType = json.StringOrEmpty(TargetTypeKey);
            TargetName = json.StringOrEmpty(TargetNameKey);
            TargetIconURI = json.StringOrEmpty(TargetIconURIKey);
            TargetVersion = json.StringOrEmpty(TargetVersionKey);

            // When Util.IsNullOrEmpty returns false for the token, the vote is parsed with
            // IntOrZero; otherwise it stays null, which keeps "no vote" apart from a parsed vote
            // of zero.
            if (!Util.IsNullOrEmpty(json[VettingVoteKey]))
            {
                vettingVote = json.IntOrZero(VettingVoteKey);
            }
            else
            {
                vettingVote = null;
            }
        }

        public JObject ToJson()
        {
            // Nests UserName and Timestamp under "name", the same object the constructor reads the
            // timestamp from.
            var json = new JObject()
            {
                [TypeKey] = Type,
                [CategoryKey] = Category,
                [TitleKey] = Title,
                [MessageKey] = Message,
                [NameKey] = new JObject
                {
                    [UserNameKey] = UserName,
                    [TimeStampKey] = Timestamp
                },
                [TargetTypeKey] = TargetType,
                [TargetNameKey] = TargetName
            };
            // Both parts must be set: a parsed post without replyTo has a null username and a zero
            // timestamp, so it writes no replyTo key.
            if ((ReplyToUsername != null) && (ReplyToTimestamp != 0))
            {
                json[ReplyToKey] = new JObject
                {
                    [UserNameKey] = ReplyToUsername,
                    [TimeStampKey] = ReplyToTimestamp
                };
            }
            // A parsed post always has a list, so it writes an "attachments" array, which is empty
            // when there were none.
            if (Attachments != null)
            {
                var a = new JArray();
                foreach (var attachment in Attachments)
                {
                    a.Add(attachment.ToJson());
                }
                json[AttachmentsKey] = a;
            }
            return json;
        }

        public void UpdateLastEditedToNow()
        {
            // Subtracting the Unix epoch from DateTime.UtcNow gives milliseconds, and the cast
            // truncates them; for example, 1.5 seconds past the epoch gives 1500.
            LastEditedAt = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        public void SetCreatedNow()
        {
            // Uses the same epoch-millisecond clock as UpdateLastEditedToNow, paired with the
            // fixed activity label.
            LastActivityAt = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            LastActivity = "created";
        }
    }
}
