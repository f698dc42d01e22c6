/*
 * Keeps a user's per-item state parsed from JSON. It tracks likes, bookmarks and vetting votes for
 * showroom devices, likes and bookmarks for apps, votes and favorites for posts, and a list of
 * circle users. Lookups return false or 0 when no entry exists. Every setter creates the missing
 * entry first, so state loaded from JSON and state changed later live in the same dictionaries.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Talratix.Model
{
    class UserMisc
    {
        public bool EnablePioneerClub { get; }
        public string ReservedMakerWantedRequestName { get; set; }

        private const string DevicesKey = "devices";
        private const string AppsKey = "apps";
        private const string PostsKey = "posts";
        private const string CirclesKey = "circles";
        private const string EnablePioneerClubKey = "enablePioneerClub";
        private const string ReservedMakerWantedNameKey = "reservedMakerWantedName";

        /// <summary>
        /// Both dictionaries are keyed by item name, and the same name can exist in both.
        /// </summary>
        private Dictionary<string, DeviceEntry> devices = new Dictionary<string, DeviceEntry>();
        private Dictionary<string, AppEntry> apps = new Dictionary<string, AppEntry>();
        /// <summary>
        /// Two levels: the post author's username, then the post timestamp, leading to one
        /// PostEntry.
        /// </summary>
        private Dictionary<string, Dictionary<long, PostEntry>> posts = new Dictionary<string, Dictionary<long, PostEntry>>();
        private List<UserPublicInfo> circles = new List<UserPublicInfo>();

        public UserMisc(JObject json)
        {
            //User devices
            if (json[DevicesKey] != null)
            {
                // Each property value must be an object; the property name becomes both the
                // dictionary key and the entry's name.
                foreach (var device in (JObject)json[DevicesKey])
                {
                    devices.Add(device.Key, new DeviceEntry(device.Key, (JObject)device.Value));
                }
            }

            //User apps
            if (json[AppsKey] != null)
            {
                foreach (var app in (JObject)json[AppsKey])
                {
                    apps.Add(app.Key, new AppEntry(app.Key, (JObject)app.Value));
                }
            }

            //User posts
            if (json[PostsKey] != null)
            {
                foreach (var entry in (JObject)json[PostsKey])
                {
                    var key = entry.Key;
                    foreach (var innerEntry in (JObject)entry.Value)
                    {
                        // Inner keys are numeric strings turned into longs, e.g. "123" becomes
                        // 123; a non-numeric key makes Convert.ToInt64 throw FormatException.
                        var innerKey = Convert.ToInt64(innerEntry.Key);
                        // The author's inner dictionary is created only when at least one post is
                        // read, so an author with an empty object gets no entry.
                        if (!posts.ContainsKey(key))
                        {
                            posts.Add(key, new Dictionary<long, PostEntry>());
                        }
                        posts[key].Add(innerKey, new PostEntry(key, innerKey, (JObject)innerEntry.Value));
                    }
                }
            }

            //User circles
            if (json[CirclesKey] != null)
            {
                foreach (var circle in (JArray)json[CirclesKey])
                {
                    circles.Add(new UserPublicInfo((JObject)circle));
                }
            }

            // A missing pioneer-club flag falls back to the false passed here.
            EnablePioneerClub = json.BoolOrDefault(EnablePioneerClubKey, false);
            ReservedMakerWantedRequestName = json.StringOrEmpty(ReservedMakerWantedNameKey);
        }

        /* interface user like devices */
        public bool IsShowroomItemLiked(string name) => apps.ContainsKey(name) && apps[name].Liked || devices.ContainsKey(name) && devices[name].Liked;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the name counts if either the app entry or the
        /// device entry with that name is bookmarked; IsShowroomItemLiked above works the same way
        /// for likes.
        /// </summary>
        public bool IsShowroomItemBookmarked(string name) => apps.ContainsKey(name) && apps[name].Bookmarked || devices.ContainsKey(name) && devices[name].Bookmarked;


        /* interface user post vote */
        public int PostVote(string username, long timestamp) => posts.ContainsKey(username) && posts[username].ContainsKey(timestamp) ? posts[username][timestamp].Vote : 0;


        /* interface favorite user post */
        public bool IsPostFavorited(string username, long timestamp) => posts.ContainsKey(username) && posts[username].ContainsKey(timestamp) && posts[username][timestamp].Favorite;


        /* interface has vetting vote */
        public bool HasVettingVote(string softDeviceName, string version) => devices.ContainsKey(softDeviceName) && devices[softDeviceName].VettingVote == version;



        /* public set user like device*/
        public void SetLikeShowroomItem(string name, bool like, ShowroomItemType itemType)
        {
            // ShowroomItemType.App goes to apps; every other item type is stored as a device.
            if (itemType == ShowroomItemType.App)
            {
                if (!apps.ContainsKey(name))
                {
                    // A new entry gets Liked in its initializer and the method returns; the
                    // entry's other fields keep the values DeviceEntry or AppEntry gives them.
                    apps.Add(name, new AppEntry(name)
                    {
                        Liked = like
                    });
                    return;
                }
                apps[name].Liked = like;

            }
            else
            {
                if (!devices.ContainsKey(name))
                {
                    devices.Add(name, new DeviceEntry(name)
                    {
                        Liked = like
                    });
                    return;
                }
                devices[name].Liked = like;
            }

        }

        /// <summary>
        /// Unlike SetLikeShowroomItem, this creates a blank entry first and then sets the flag,
        /// with the same App-versus-other split.
        /// </summary>
        public void SetBookmarkShowroomItem(string name, bool bookmark, ShowroomItemType itemType)
        {
            if (itemType == ShowroomItemType.App)
            {
                if (!apps.ContainsKey(name))
                {
                    apps.Add(name, new AppEntry(name));
                }
                apps[name].Bookmarked = bookmark;

            }
            else
            {
                if (!devices.ContainsKey(name))
                {
                    devices.Add(name, new DeviceEntry(name));
                }
                devices[name].Bookmarked = bookmark;
            }
        }

        /* public set user post vote */
        public void SetPostVote(string username, long timestamp, int vote)
        {
            // Both levels are created on demand, so voting on an unknown post adds an entry, and
            // PostVote then returns this vote instead of 0.
            if (!posts.ContainsKey(username)) posts.Add(username, new Dictionary<long, PostEntry>());
            if (!posts[username].ContainsKey(timestamp)) posts[username].Add(timestamp, new PostEntry(username, timestamp));
            posts[username][timestamp].Vote = vote;
        }


        /* public set user favorite user post */
        public void SetPostFavorite(string username, long timestamp, bool favorite)
        {
            // Uses the same on-demand creation as SetPostVote, and a post's vote and favorite
            // share one PostEntry.
            if (!posts.ContainsKey(username)) posts.Add(username, new Dictionary<long, PostEntry>());
            if (!posts[username].ContainsKey(timestamp)) posts[username].Add(timestamp, new PostEntry(username, timestamp));
            posts[username][timestamp].Favorite = favorite;
        }

        //add vetting vote

        public void AddVettingVote(string softDeviceName, string version)
        {
            // One version is stored per device name; a new call replaces the previous one, so
            // HasVettingVote is true only for the latest version.
            if (!devices.ContainsKey(softDeviceName))
            {
                devices.Add(softDeviceName, new DeviceEntry(softDeviceName));
            }
            devices[softDeviceName].VettingVote = version;
        }

        /*public get devices*/
        public IReadOnlyDictionary<string, DeviceEntry> GetDevices() => devices;
    }
}
