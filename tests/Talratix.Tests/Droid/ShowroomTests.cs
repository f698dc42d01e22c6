using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The showroom's jobs, run as the example runs them (AndroidHost.Phone, logged in) against the cloud stand-in
    /// serving the sample data and a showroom of two apps, two devices and two maker-wanted requests.
    /// </summary>
    [Collection("AppContext")]
    public class ShowroomTests : PhoneRun
    {
        /// <summary>
        /// Single-quoted JSON, which Newtonsoft accepts. A key with a query answers only that
        /// query, and the bare 'Showroom/GetList' key answers the other list calls, such as the
        /// Apps tab's.
        /// </summary>
        const string Showroom = @"{
 'Users/GetUserMisc': {'enablePioneerClub': true},
 'Blobs/GetIconMap': {'appDef': {'category': {'Lighting': 'i'}}, 'deviceDef': {'categoryNormal': {'Lamps': 'i'}},
   'badge': {'disabled': {'Creator': 'i', 'Maker': 'i', 'Innovation Circle': 'i', 'Early Access': 'i', 'Pioneer Club': 'i'}}},
 'Showroom/GetFeed': {'lists': [{'name': 'Apps', 'itemType': 'showroomApp'}, {'name': 'Devices', 'itemType': 'showroomDevice'}, {'name': 'Wanted', 'itemType': 'showroomMakerWanted'}]},
 'Showroom/GetList': {'name': 'Apps', 'itemType': 'showroomApp', 'categories': ['Lighting'], 'items': [
   {'name': 'sunrise', 'author': {'username': 'ann', 'fullName': 'Ann'}, 'deviceLinks': [{'softDeviceName': 'Lamp'}]},
   {'name': 'doorwatch', 'author': {'username': 'bob', 'fullName': 'Bob'}, 'deviceLinks': []}]},
 'Showroom/GetList?listName=Devices': {'name': 'Devices', 'itemType': 'showroomDevice', 'items': [
   {'name': 'huelamp', 'author': {'username': 'ann'}, 'releaseStatus': 'production'}, {'name': 'motion', 'author': {'username': 'bob'}}]},
 'Showroom/GetList?listName=Wanted': {'name': 'Wanted', 'itemType': 'showroomMakerWanted', 'items': [
   {'name': 'kettle', 'author': {'username': 'bob'}}, {'name': 'blinds', 'author': {'username': 'ann'}}]},
 'Showroom/GetAppDetail': {'name': 'sunrise', 'category': 'Lighting', 'author': {'username': 'ann', 'fullName': 'Ann'},
   'deviceLinks': [{'linkName': 'lamp', 'softDeviceName': 'Lamp'}], 'similarApps': {}},
 'Showroom/GetDeviceDetail': {'name': 'huelamp', 'category': 'Lamps', 'releaseStatus': 'production', 'author': {'username': 'ann'},
   'contributors': [{'username': 'ann', 'fullName': 'Ann'}, {'username': 'bob', 'fullName': 'Bob'}], 'relatedApps': {},
   'softPanel': {'light': {'pVars': {'level': {'type': 'number'}}}}},
 'Showroom/GetMakerWantedDetail': {'name': 'blinds', 'author': {'username': 'ann'}},
 'Showroom/GetAppPosts': {'total': 5, 'posts': [{'name': {'username': 'bob', 'timestamp': 7}, 'type': 'review', 'title': 'Great', 'message': 'Works well',
   'targetType': 'app', 'targetName': 'sunrise', 'author': {'username': 'bob', 'fullName': 'Bob'}}]},
 'Showroom/Search': {'lists': [{'name': 'found', 'itemType': 'showroomDevice', 'items': [{'name': 'huelamp', 'author': {}}]}]},
 'Showroom/GetBookmarksFeed': {'lists': [{'name': 'BookmarkedApps', 'itemType': 'showroomApp'}]},
 'Showroom/GetUserPublicInfo': {'username': 'bob', 'fullName': 'Bob', 'bio': 'I build', 'publishedApps': {'name': 'a', 'itemType': 'showroomApp',
   'items': [{'name': 'doorwatch', 'author': {}, 'deviceLinks': []}]}, 'publishedDevices': {'name': 'd', 'itemType': 'showroomDevice', 'items': [{'name': 'motion', 'author': {}}]}},
 'Posts/CreatePost': {'name': {'username': 'sample', 'timestamp': 8}},
 'Posts/GetPost': {'post': {'name': {'username': 'sample', 'timestamp': 8}, 'type': 'reply', 'author': {'username': 'sample'}}},
 'Blobs/PutImage': {'url': 'http://blobs/cover.png'},
 'MakerWanted/CheckMakerWantedName': {'errors': []}
}";

        public ShowroomTests() : base(Showroom)
        {
            // xUnit builds the class anew for each test, so every test logs in and starts outside
            // the showroom.
            LogIn();
        }

        [Fact]
        public void ListsShowEachTabsItemsAndSearchBookmarksAndTheFilterAsk()
        {
            // Both apps of the Apps list must be on the first screen, not only the first card
            // waited for.
            Assert.Contains("#title \"doorwatch\"", Run("nav navigationShowRoom", "#title \"sunrise\""));
            Run("tab 1", "#title \"motion\"");
            Run("tab 2", "#title \"blinds\"");
            Phone.Run("tab 0");

            Run("type smenu_search lamp", "#title \"huelamp\"");
            Assert.Contains("GET /v3/Showroom/Search?query=lamp", Log());
            Phone.Run("back");
            // The bookmarks screen is reached from the feed, not from the search results, so the
            // back must come first.
            Run("menu action_bookmarks", "shwBookmarksTitle");
            Phone.Run("back");

            Phone.Run("tap fab");
            Phone.Run("tap RadioButton 3");
            // The logged query pins the sort and the category that radio button 3 and the Lighting
            // category produce, with a page size of 20.
            Run("button -1", "#filtered_text \"shwFilteredByLabel\"");
            Assert.Contains("GET /v3/Showroom/GetList?listName=Apps&sort=dateAdded&count=20&categories=Lighting", Log());
        }

        [Fact]
        public void CardsOpenTheirDetailsWithBookmarkAddContributorsAndSoftPanel()
        {
            Run("nav navigationShowRoom", "#title \"sunrise\"");
            // The app card shows its linked soft device's name (Lamp) along with the category.
            Assert.Contains("#def \"Lamp\"", Run("tap base_card", "#category \"Lighting\""));

            Phone.Run("tap bookmark_btn");
            Assert.Contains("POST /v3/Users/AddBookmark?name=sunrise", Log());
            // The binding row opens the linked soft device named Lamp.
            Run("tap bindings_list 0", "#title \"Lamp\"");
            Phone.Run("back");

            // This opens the device detail from the app's def link, which answers with
            // GetDeviceDetail's huelamp.
            Run("tap def", "#categoryTextView \"Lamps\"");
            Run("tap viewMoreContributorsButton", "#userProfileName \"Bob\"");
            Phone.Run("back");
            // The soft panel lists the pVars of each panel entry by name.
            Run("tap softDeviceDetailsButton", "#row_name \"level\"");
        }

        /// <summary>
        /// Removing softPanel from Data changes only this test's device detail, because the
        /// constructor runs again for every test.
        /// </summary>
        [Fact]
        public void ADeviceWithoutASoftPanelOpensItsDetails()
        {
            ((JObject)Data["Showroom/GetDeviceDetail"]).Remove("softPanel");
            Run("nav navigationShowRoom", "#title \"sunrise\"");
            Run("tab 1", "#title \"huelamp\"");
            // A device whose detail has no softPanel must still open its detail screen.
            Run("tap base_card", "#categoryTextView \"Lamps\"");
        }

        [Fact]
        public void ReviewsAreWrittenRepliedFlaggedAndSorted()
        {
            Run("nav navigationShowRoom", "#title \"sunrise\"");
            Run("tap base_card", "#title_txt \"Great\"");
            Phone.Run("tap write_review_btn");
            Phone.Run("type titleTextEdit Lovely");
            Phone.Run("type messageEditText Wakes me gently");
            Phone.Run("menu sendReviewMenuItem");
            Assert.Contains("\"title\":\"Lovely\",\"message\":\"Wakes me gently\"", Log());

            // The success note must appear before the comments button is tapped for the reply.
            Run("show", "shwReviewPostSuccess");
            Phone.Run("tap comments_button");
            Phone.Run("type messageEditText Glad you like it");
            Phone.Run("menu sendReviewMenuItem");
            // A reply sends category and title as explicit nulls.
            Assert.Contains("\"type\":\"reply\",\"category\":null,\"title\":null,\"message\":\"Glad you like it\"", Log());

            Run("show", "shwReviewPostSuccess");
            // Index 1 flags the second post on the screen, not the canned review.
            Phone.Run("tap flag_button 1");
            Phone.Run("check spamCheckbox");
            Run("tap sendReportButton", "crdPostReportSuccess");
            Assert.Contains("{\"report\":{\"type\":\"postContentReport\"", Log());
            Assert.Contains("\"reportCategories\":[\"spamContent\"]", Log());

            // The "all reviews" screen is opened for the same app, so the sort below is asked for
            // sunrise.
            Run("tap view_all_reviews_btn", "title \"postAllReviewsGenericTitle\"");
            Run("menu action_showroom_sort", "shwSortBy");
            // Item 1 of the sort list maps to sort=popular, as the log line pins.
            Phone.Run("tap list_item_text 1");
            Assert.Contains("GET /v3/Showroom/GetAppPosts?name=sunrise&sort=popular", Log());
        }

        [Fact]
        public void AMakerWantedRequestIsCreatedThenReservedAndCancelled()
        {
            Run("nav navigationShowRoom", "#title \"sunrise\"");
            Run("tab 2", "#title \"blinds\"");
            Phone.Run("tap fab");
            // Submitting before anything is typed must show the both-empty name error.
            Run("tap list_config_dialog_create_maker_wanted_button", "#nameErrorText \"valSoftDeviceNameErrorBothEmpty\"");
            Phone.Run("type manufacturerEdit Brewco");
            Phone.Run("type modelEdit K2");
            Phone.Run("type descEdit A kettle that boils on command");
            // The file gets a random name in the temp folder, so runs never pick each other's
            // file.
            var cover = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "cover.png");
            File.WriteAllBytes(cover, new byte[] { 0x89, 0x50, 0x4e, 0x47 });
            Phone.Run("tap coverImageInvalidButton");
            Phone.Run("pick " + cover);
            Phone.Run("menu action_done");
            Run("show", "mwThanksTitle");
            // The name joins manufacturer and model, the productURI is empty since none was typed,
            // and the cover URI is Blobs/PutImage's canned url.
            Assert.Contains("\"name\":\"Brewco K2\",\"desc\":\"A kettle that boils on command\",\"productURI\":\"\",\"coverImageURI\":\"http://blobs/cover.png\"", Log());

            Run("back", "shwFeedPageTitle");
            Run("tab 2", "#title \"blinds\"");
            // Card 1 is blinds, whose author is ann rather than the logged-in user, and the
            // reserve button is offered on it.
            Run("tap base_card 1", "#btnReserve");
            Phone.Run("tap btnReserve");
            Phone.Run("button -1");
            // The cancel button only appears once the reservation has been confirmed.
            Run("show", "#btnCancelReserve");
            Phone.Run("tap btnCancelReserve");
            Phone.Run("button -1");
            Assert.Contains("POST /v3/MakerWanted/ReserveMakerWanted?name=blinds", Log());
            Assert.Contains("POST /v3/MakerWanted/CancelMakerWanted?name=blinds", Log());
            File.Delete(cover);
        }

        [Fact]
        public void PublicProfilesOpenFromAContributorAndFromMyProfile()
        {
            Run("nav navigationShowRoom", "#title \"sunrise\"");
            Run("tab 1", "#title \"huelamp\"");
            Run("tap base_card", "#viewMoreContributorsButton");
            Run("tap viewMoreContributorsButton", "#userProfileName \"Bob\"");
            // Index 1 is Bob, the second of the device's contributors.
            var bob = Run("tap var_profile 1", "#userStatusText \"I build\"");
            Assert.Contains("shwMakerProfilePageTitle", bob);
            // The profile lists the user's published apps and devices from GetUserPublicInfo's
            // nested lists.
            Assert.Contains("#title \"doorwatch\"", bob);
            Assert.Contains("#title \"motion\"", bob);
            Assert.Contains("GET /v3/Showroom/GetUserPublicInfo?username=bob", Log());

            Phone.Run("back");
            Phone.Run("back");
            Phone.Run("nav nav_settings");
            Run("tap settings_my_profile", "#btn_go_to_public_profile");
            Run("tap btn_go_to_public_profile", "shwUserProfilePageTitle");
            // Your own public profile is fetched with the logged-in user's name, sample.
            Assert.Contains("GET /v3/Showroom/GetUserPublicInfo?username=sample", Log());
        }
    }
}
