using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The studio's jobs, run as the example runs them (AndroidHost.Phone, logged in) against the cloud stand-in
    /// serving the sample data with two studio apps (one published, with six linked devices) and two studio devices.
    /// </summary>
    [Collection("AppContext")]
    public class StudioTests : PhoneRun
    {
        /// <summary>
        /// Sunrise has six device links, which the collapsed card shows as four plus a "+2"
        /// counter.
        /// </summary>
        const string Studio = @"{
 'homeMap': {'apps': [
   {'name': 'Sunrise', 'owner': {'username': 'sample'}, 'author': {'username': 'sample', 'fullName': 'Sample User'}, 'shortDescription': 'Wakes the lamp',
    'studio': {'isPublished': true, 'hasChanges': true}, 'deviceLinks': [{'softDeviceName': 'D0'}, {'softDeviceName': 'D1'}, {'softDeviceName': 'D2'},
    {'softDeviceName': 'D3'}, {'softDeviceName': 'D4'}, {'softDeviceName': 'D5'}]},
   {'name': 'Doorwatch', 'owner': {'username': 'sample'}, 'author': {'username': 'sample'}, 'studio': {}, 'deviceLinks': []}],
   'studioSoftDevices': [{'name': 'MyLamp', 'summary': 'My own lamp'}, {'name': 'MySensor', 'isPublished': true}]},
 'Studio/GetStudioAppDetails': {'name': 'Doorwatch', 'publicInfo': {'version': '0.1.0', 'summary': 'Door alerts', 'category': 'Lighting'}},
 'Studio/GetUploadCredential': {'uploadLocation': 's3://videos/sample/Doorwatch.mp4', 'credential': {'AccessKeyId': 'k', 'SecretAccessKey': 's', 'SessionToken': 't'}},
 'Studio/GetStudioStats': {'appPublishedCount': 2, 'appAddCount': 15, 'appStats': [{'name': 'Sunrise', 'addCount': 12}]},
 'Studio/GetStudioReviews': {'reviews': [{'name': {'username': 'fan', 'timestamp': 1}, 'author': {'username': 'fan'}, 'message': 'Too bright'},
   {'name': {'username': 'fan2', 'timestamp': 2}, 'author': {'username': 'fan2'}, 'message': 'Wakes me gently'}]},
 'Blobs/GetIconMap': {'badge': {'disabled': {'Creator': 'i', 'Maker': 'i', 'Innovation Circle': 'i', 'Early Access': 'i', 'Pioneer Club': 'i'}}}
}";

        public StudioTests() : base(Studio)
        {
            LogIn();
        }

        [Fact]
        public void StudioListsTheUsersAppsAndDevicesAndOpensAnAppsDetailAndTheStats()
        {
            var apps = Run("nav nav_studio", "#title \"Sunrise\"");
            Assert.Contains("#title \"Doorwatch\"", apps);
            Assert.Contains("#extra_items_count_text \"+2\"", apps);
            // Expanding the card must reveal the last link, D5.
            Assert.Contains("#simple_device_card_link_text \"D5\"", Run("tap expand_button_layout", "#extra_items_list"));
            Assert.Contains("#title \"MySensor\"", Run("tab 1", "#title \"MyLamp\""));

            Phone.Run("tab 0");
            // Row 1 is Doorwatch. Its detail has no video yet, so the video button offers to add
            // one.
            Run("tap edit_button 1", "#changeVideoButton \"acrpVideoAddLabel\"");
            Assert.Contains("GET /v3/Studio/GetStudioAppDetails?name=Doorwatch", Log());

            Phone.Run("back");
            Phone.Run("nav nav_settings");
            // #pending shows appAddCount (15), not the per-app add count of 12.
            var stats = Run("tap settings_stats", "#pending \"15\"");
            Assert.Contains("#published_txt \"2\"", stats);
            Assert.Contains("#illustration_clearer_text \"Sunrise\"", stats);
            Assert.Contains("#message_txt \"Too bright\"", stats);
            Assert.DoesNotContain("#no_reviews_text", stats);
        }

        /// <summary>A video file whose track header gives its picture size (1920 x 1080), then some data.</summary>
        static byte[] Video()
        {
            // A box is a 4-byte big-endian length that counts its own 8-byte header, then a 4-char
            // type. Reverse turns BitConverter's little-endian bytes around. For example, tkhd
            // with 84 body bytes is 92 in all.
            byte[] Box(string type, byte[] body) => BitConverter.GetBytes(8 + body.Length).Reverse().Concat(type.Select(c => (byte)c)).Concat(body).ToArray();
            // Width and height are 16.16 fixed-point: 7*256+128 = 1920 and 4*256+56 = 1080.
            var size = new byte[] { 7, 128, 0, 0, 4, 56, 0, 0 };
            // The 76 zero bytes are the version-0 tkhd fields that come before width and height.
            return Box("moov", Box("trak", Box("tkhd", new byte[76].Concat(size).ToArray()))).Concat(Box("mdat", new byte[4000])).ToArray();
        }

        [Fact]
        public void APickedVideoIsTranscodedAndUploadedToTheStorageTheCredentialNames()
        {
            var video = Video();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "clip.mp4");
            File.WriteAllBytes(path, video);

            Run("nav nav_studio", "#title \"Doorwatch\"");
            Run("tap edit_button 1", "#changeVideoButton");
            Phone.Run("tap changeVideoButton");
            Phone.Run("pick " + path);
            Run("tap saveButton", "alert_title_save");
            Run("button -1", "acrpSaveSuccessNoteMobileVideo");

            // The picture is 1920x1080, but the credential is asked for 1280x720.
            Assert.Contains("POST /v3/Studio/GetUploadCredential?name=Doorwatch {\"mediaType\":\"coverVideo\",\"resolution\":\"1280x720\",\"rotation\":\"0\"}", Log());
            // Waits for the upload to be sent before the log is read.
            Sent("upload PUT");
            Assert.Contains($"upload PUT /videos/sample/Doorwatch.mp4 {video.Length} bytes", Log());
            File.Delete(path);
        }

        [Fact]
        public void AListingTheCloudFailsToSaveIsReportedAsNotSaved()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "clip.mp4");
            File.WriteAllBytes(path, Video());
            Data["Studio/SaveAppPublicInfo"] = JObject.Parse("{\"status\": 400, \"body\": {\"name\": \"BadRequest\"}}");

            Run("nav nav_studio", "#title \"Doorwatch\"");
            Run("tap edit_button 1", "#changeVideoButton");
            Phone.Run("tap changeVideoButton");
            Phone.Run("pick " + path);
            Run("tap saveButton", "alert_title_save");
            Run("button -1", "acrpSaveFailureNoteMobile");
            // A failed save is sent only once, never retried.
            Assert.Single(Requests("POST /v3/Studio/SaveAppPublicInfo"));
            File.Delete(path);
        }
    }
}
