/*
 * Gives the rest of the app one object for making calls to a REST server, with one async method
 * per server operation, each returning the server's ApiResponse. The constructor builds a single
 * ApiClient from the given Uri and sets its user agent and certificate check. It wraps that client
 * in one Configuration and hands it to Init, which builds fourteen API objects that all share it.
 * Most methods pass the bearerToken field, which stays an empty string until SetAuthToken runs, so
 * callers log in, call SetAuthToken, and only then make token-bearing calls. Login, account
 * creation, password reset and the public reads send no token, and CompleteAccountAsync takes its
 * token from a Session argument. The activity queries turn DateTime bounds into numbers with
 * Util.ConvertToCloudTime and step the start position back by one through ComputeNextStartTime.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talratix.Model;
using System.Collections.Generic;
using Talratix.SwaggerV2.Api;
using Talratix.SwaggerV2.Client;
using System.Threading;
using System.Net.Http;

namespace Talratix
{
	/// <summary>
	/// Each instance is tied to one base Uri for its whole life, because nothing here changes the
	/// client after construction. The only state that changes later is the token pair set by
	/// SetAuthToken.
	/// </summary>
	sealed class Client
	{
		/// <summary>
		/// These defaults are overwritten by the only constructor. Every Client therefore holds the
		/// host and port of the Uri it was built with, not localhost and 3200.
		/// </summary>
		private string host = "localhost";
		private int port = 3200;

		/// <summary>
		/// Both start empty. Until SetAuthToken is called, every token-bearing wrapper passes an
		/// empty string as its token argument.
		/// </summary>
		private string authToken = "";
		private string bearerToken = "";
	
		/// <summary>
		/// This is the one ApiClient behind every API object. Its RestClient carries the user agent
		/// and certificate callback set in the constructor, and CheckVersionAsync reads the user
		/// agent back from it.
		/// </summary>
		private SwaggerV2.Client.ApiClient client;

		/// <summary>
		/// There is one API object per server area, and all are built in Init from the same
		/// configuration. Each wrapper below forwards to exactly one of them and adds at most the
		/// token and a small JSON body.
		/// </summary>
		private EntryPointsV3Api dbEntryPoints;
		private ActivitiesV3Api dbActivities;
		private ActionItemsV3Api dbActionItems;
		private CirclesV3Api dbCircles;
		private UsersV3Api dbUsers;
		private HomeV3Api dbHome;
		private ShowroomV3Api dbShowroom;
		private AuthV3Api dbAuth;
		private StudioV3Api dbStudio;
		private PostsV3Api dbPosts;
		private BridgesV3Api dbBridges;
		private MakerWantedV3Api dbMakerWanted;
		private SessionsV3Api dbSessions;
		private BlobsV3Api dbBlobs;

		public Client(Uri uri, string userAgent)
		{
			// For an absolute Uri with no explicit port, System.Uri reports the scheme's default,
			// so an https address without a port gives 443. A null uri throws
			// NullReferenceException here, before anything else is set up.
			host = uri.Host;
			port = uri.Port;

			// OriginalString is the text the Uri was created from, not its normalized form.
			// Whatever the caller wrote, such as a trailing slash, becomes the client's base path
			// unchanged.
			client = new ApiClient(uri.OriginalString);
			// The user agent is also the value CheckVersionAsync sends, so the string passed here
			// is what the server sees as the client version.
			client.RestClient.UserAgent = userAgent;
			// TLS chain checks for this RestClient go to
			// X509Certificate2Helpers.ValidateDalvadexRESTCertChain instead of the platform
			// default. The certificate argument is not passed on, so the helper decides from the
			// sender, the chain and the policy errors alone.
			client.RestClient.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
				X509Certificate2Helpers.ValidateDalvadexRESTCertChain(sender, chain, sslPolicyErrors);
			
			// The configured ApiClient is the first argument, and every other optional argument is
			// null except the final 30000. Because the same Configuration goes to every API object
			// in Init, they all use this client and its RestClient settings.
			Configuration configuration = new Configuration(
				client,
				null,
				null, 
				null, 
				null, 
				null, 
				null, 
				null, 
				null,
				30000
			);
			// Init has to run before any wrapper is used, since the wrappers dereference the db
			// fields without null checks. It is only called here, so every constructed Client has
			// all fourteen fields set.
			Init (configuration);
		}

		/// <summary>
		/// This is private and called only from the constructor. Every API object receives the same
		/// configuration instance, which means they share one ApiClient instead of each holding
		/// separate connection settings.
		/// </summary>
		void Init(SwaggerV2.Client.Configuration configuration)
		{
			dbEntryPoints = new EntryPointsV3Api (configuration);
			dbActivities = new ActivitiesV3Api (configuration);
			dbActionItems = new ActionItemsV3Api (configuration);
			dbCircles = new CirclesV3Api (configuration);
			dbUsers = new UsersV3Api (configuration);
			dbHome = new HomeV3Api (configuration);
			dbShowroom = new ShowroomV3Api (configuration);
			dbAuth = new AuthV3Api (configuration);
			dbStudio = new StudioV3Api (configuration);
			dbPosts = new PostsV3Api (configuration);
			dbBridges = new BridgesV3Api (configuration);
			dbMakerWanted = new MakerWantedV3Api (configuration);
			dbSessions = new SessionsV3Api (configuration);
			dbBlobs = new BlobsV3Api (configuration);
		}

		/// <summary>
		/// The token is stored raw, and in header form with a "Bearer " prefix. For example,
		/// "abc123" becomes "Bearer abc123", while null becomes "Bearer " because C# concatenation
		/// treats null as empty. Nothing trims or checks the token. Each wrapper reads bearerToken
		/// when it is called, so a new token affects only calls that start afterwards.
		/// </summary>
		public void SetAuthToken(string token) {
			authToken = token;
			bearerToken = "Bearer " + authToken;
		}

		/// <summary>
		/// The name and newName are forwarded in their given order, followed by the current bearer
		/// token.
		/// </summary>
		public async Task<ApiResponse<object>> AddAppAsync(string name, string newName,
			CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.AddAppAsyncWithHttpInfo(name, newName, bearerToken, ctoken, invalidate);
		}

		/// <summary>
		/// No token field is read here. Its request is the same whether or not SetAuthToken has
		/// been called, unlike AddAppAsync and GetBookmarksFeedAsync in the same API group.
		/// </summary>
		public async Task<ApiResponse<object>> GetAppDetailAsync(string name, int? listCount, string tag, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.GetAppDetailAsyncWithHttpInfo(name, listCount, tag, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetAppPostsAsync(string name, string sort, int? count, int? from, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.GetAppPostsAsyncWithHttpInfo(name, sort, count, from, ctoken, invalidate);
		}

		/// <summary>
		/// count is a plain int here, not int? as in the other feed and list wrappers. A value is
		/// always sent, and 0 is passed through unchanged.
		/// </summary>
		public async Task<ApiResponse<object>> GetBookmarksFeedAsync(int count, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.GetBookmarksFeedAsyncWithHttpInfo(count, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetDeviceDetailAsync(string name, int? listCount, string releaseStatus, string tag, 
			CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.GetDeviceDetailAsyncWithHttpInfo(name, listCount, releaseStatus, tag, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetDevicePostsAsync(string name, List<string> types, string sort, int? count, int? from, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.GetDevicePostsAsyncWithHttpInfo(name, types, sort, count, from, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetFeedAsync(int? count, string sort, string tag, 
			CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.GetFeedAsyncWithHttpInfo(count, sort, tag, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetListAsync(string listName, string sort, int? count,
			string query, string forName, string forVersion, List<string> categories, int? from, CancellationToken ctoken, bool invalidate = false)
		{
			// The bearer token goes in fourth, between count and query, so the API's argument
			// order differs from this wrapper's own parameter order after count.
			return await dbShowroom.GetListAsyncWithHttpInfo(listName, sort, count, bearerToken, query, forName,
				forVersion, categories, from, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> SearchAsync(string query, string sort, int ? count, int? from, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.SearchAsyncWithHttpInfo(query, sort, count, from, ctoken, invalidate);
		}

		/// <summary>
		/// This is the token-free showroom version of the public profile read.
		/// UsersGetUserPublicInfoAsync further down fetches the same kind of data but sends the
		/// bearer token.
		/// </summary>
		public async Task<ApiResponse<object>> ShowroomGetUserPublicInfoAsync(string username, int? count, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbShowroom.GetUserPublicInfoAsyncWithHttpInfo(username, count, cancellationToken, invalidate);
		}

		/// <summary>
		/// invalidate has no default here, unlike the other showroom wrappers, so every caller must
		/// pass it explicitly.
		/// </summary>
		public async Task<ApiResponse<object>> GetMakerWantedDetailAsync(string name, string tag, CancellationToken ctoken, bool invalidate) {
			return await dbShowroom.GetMakerWantedDetailAsyncWithHttpInfo(name, tag, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetMakerWantedPostsAsync(string name, string sort, int? count, 
			int? from, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbShowroom.GetMakerWantedPostsAsyncWithHttpInfo(name, sort, count, from, ctoken, invalidate);
		}

		/// <summary>
		/// The bookmark and like wrappers send only the name and the current token. Before
		/// SetAuthToken, that token is the empty string.
		/// </summary>
		public async Task<ApiResponse<object>> AddBookmarkAsync(string name, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.AddBookmarkAsyncWithHttpInfo(name, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> RemoveBookmarkAsync(string name, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.RemoveBookmarkAsyncWithHttpInfo(name, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> AddLikeAsync(string name, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.AddLikeAsyncWithHttpInfo(name, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> RemoveLikeAsync(string name, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.RemoveLikeAsyncWithHttpInfo(name, bearerToken, ctoken, invalidate);
		}

		/// <summary>
		/// The parameter is named softDeviceName here and name in DownVoteVettingAsync, but both
		/// are passed in the same first position.
		/// </summary>
		public async Task<ApiResponse<object>> UpVoteVettingAsync(string softDeviceName, string title, string feedback, CancellationToken ctoken, bool invalidate = false)
		{
			// The feedback text goes into the JSON body under the key "message", next to "title".
			// The body travels as a separate argument after the token.
			var args = new JObject{ ["title"] = title, ["message"] = feedback };
			return await dbUsers.UpVoteVettingAsyncWithHttpInfo(softDeviceName, bearerToken, args, ctoken, invalidate);
		}

		/// <summary>
		/// This builds the same two-key body as UpVoteVettingAsync and calls the down-vote
		/// operation with the same argument layout.
		/// </summary>
		public async Task<ApiResponse<object>> DownVoteVettingAsync(string name, string title, string feedback, CancellationToken ctoken, bool invalidate = false) {
			var args = new JObject{ ["title"] = title, ["message"] = feedback};
			return await dbUsers.DownVoteVettingAsyncWithHttpInfo(name, bearerToken, args, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> CanVoteVettingAsync(string name, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.CanVoteVettingAsyncWithHttpInfo(name, bearerToken, ctoken, invalidate);
		}

		/// <summary>
		/// In this call the bearer token comes first, with email and username after it. That is the
		/// reverse of most user wrappers, which put the name before the token.
		/// </summary>
		public async Task<ApiResponse<object>> GetAccountStatusAsync(string email, string username, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.GetAccountStatusAsyncWithHttpInfo(bearerToken, email, username, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetUserMiscAsync(CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.GetUserMiscAsyncWithHttpInfo(bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetUsernameStatusAsync(string username, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbUsers.GetUsernameStatusAsyncWithHttpInfo(username, bearerToken, ctoken, invalidate);
		}

		/// <summary>
		/// invalidate is always false here, and the wrapper takes no parameter to change it.
		/// </summary>
		public async Task<ApiResponse<object>> UpdateUserPublicInfoAsync(string username, UserPublicInfo publicInfo, CancellationToken ctoken)
		{
			// publicInfo is turned into JSON before the request is sent. A null publicInfo throws
			// NullReferenceException here, so no request is made.
			return await dbUsers.UpdateUserPublicInfoAsyncWithHttpInfo(username, publicInfo.ToJson(),
				bearerToken, ctoken, false);
		}

		/// <summary>
		/// This sends the token together with username and count. invalidate has no default, so
		/// callers always choose it.
		/// </summary>
		public async Task<ApiResponse<object>> UsersGetUserPublicInfoAsync(string username, int? count,
			CancellationToken ctoken, bool invalidate)
		{
			return await dbUsers.GetUserPublicInfoAsyncWithHttpInfo(username, bearerToken, count, ctoken, invalidate);
		}

		/// <summary>
		/// The single email is wrapped as {"email": email}. Like the other action-item writes,
		/// invalidate is fixed at false.
		/// </summary>
		public async Task<ApiResponse<object>> InviteUserAsync(string email, CancellationToken ctoken)
		{
			return await dbActionItems.InviteUserAsyncWithHttpInfo (new JObject { ["email"] = email },
				bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> GetHomeDeviceDetailAsync(string name, string ownerName, CancellationToken ctoken, bool invalidate)
		{
			// The two arguments between the token and ownerName are always null from this wrapper.
			// GetHomeAppDetailAsync fills the same two slots with null as well.
			return await dbHome.GetHomeDeviceDetailAsyncWithHttpInfo(name, bearerToken, null, null, ownerName, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> ChangeDeviceVersionAsync(string name, string version, bool force, CancellationToken ctoken)
		{
			return await dbHome.ChangeDeviceVersionAsyncWithHttpInfo(name, version, bearerToken, force, ctoken, false);
		}

		public async Task<ApiResponse<object>> RenameDeviceAsync(string name, string newName, CancellationToken ctoken)
		{
			return await dbHome.RenameDeviceAsyncWithHttpInfo(name, newName, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> RequestShareDeviceAsync(JObject hwId, CancellationToken ctoken)
		{
			// The caller's hwId object is nested under the "hwId" key of a new JObject rather than
			// sent as the whole body. CancelRequestShareDeviceAsync builds the same shape.
			return await dbHome.RequestShareDeviceAsyncWithHttpInfo (new JObject {
				["hwId"] = hwId
			}, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> CancelRequestShareDeviceAsync(JObject hwId, CancellationToken ctoken)
		{
			return await dbHome.CancelRequestShareDeviceAsyncWithHttpInfo (new JObject {
				["hwId"] = hwId
			}, bearerToken, ctoken, false);
		}

		/// <summary>
		/// The settings object goes second, before the token, and ownerName goes after the token.
		/// It is forwarded as an untyped object without being turned into JSON here.
		/// </summary>
		public async Task<ApiResponse<object>> ChangeDeviceNotificationsAsync(string name, string ownerName, object notificationSettings, CancellationToken ctoken)
		{
			return await dbHome.ChangeDeviceNotificationsAsyncWithHttpInfo(name, notificationSettings,
				bearerToken, ownerName, ctoken, false);
		}

		public async Task<ApiResponse<object>> ResetDeviceAsync(string name, string ownerName, CancellationToken ctoken)
		{
			return await dbHome.ResetDeviceAsyncWithHttpInfo (name, bearerToken, ownerName, ctoken, false);
		}

		public async Task<ApiResponse<object>> ShareDeviceAsync(string name, string email, string username, CancellationToken ctoken)
		{
			return await dbHome.ShareDeviceAsyncWithHttpInfo (name, bearerToken, email, username, ctoken, false);
		}

		public async Task<ApiResponse<object>> UnshareDeviceAsync(string name, string email, string username, CancellationToken ctoken)
		{
			return await dbHome.UnshareDeviceAsyncWithHttpInfo (name, bearerToken, email, username, ctoken, false);
		}

		public async Task<ApiResponse<object>> RemoveDeviceAsync(string name, string ownerName, CancellationToken ctoken)
		{
			return await dbHome.RemoveDeviceAsyncWithHttpInfo (name, bearerToken, ownerName, ctoken, false);
		}

		/// <summary>
		/// The wrapper name says create, but it forwards to the add-device operation. The device
		/// object is passed through as is.
		/// </summary>
		public async Task<ApiResponse<object>> CreateDeviceAsync(object device, CancellationToken ctoken)
		{
			return await dbHome.AddDeviceAsyncWithHttpInfo (device, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> EnableDeviceAsync(string name, CancellationToken ctoken)
		{
			return await dbHome.EnableDeviceAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> DisableDeviceAsync(string name, CancellationToken ctoken)
		{
			return await dbHome.DisableDeviceAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> ShareAppAsync(string name, string email, string username, CancellationToken ctoken)
		{
			return await dbHome.ShareAppAsyncWithHttpInfo(name, bearerToken, email, username, ctoken, false);
		}

		public async Task<ApiResponse<object>> UnshareAppAsync(string name, string email, string username, CancellationToken ctoken)
		{
			return await dbHome.UnshareAppAsyncWithHttpInfo(name, bearerToken, email, username, ctoken, false);
		}

		public async Task<ApiResponse<object>> GetHomeAppDetailAsync(string name, string ownerName, CancellationToken ctoken, bool invalidate)
		{
			return await dbHome.GetHomeAppDetailAsyncWithHttpInfo(name, bearerToken, null, null, ownerName, ctoken, invalidate);
		}

		/// <summary>
		/// force is forwarded after the token. The links object reaches the API untouched.
		/// </summary>
		public async Task<ApiResponse<object>> ChangeAppDeviceLinksAsync(string name, object links, bool force, CancellationToken ctoken)
		{
			return await dbHome.ChangeAppDeviceLinksAsyncWithHttpInfo (name, links, bearerToken, force, ctoken, false);
		}

		public async Task<ApiResponse<object>> ChangeAppNotificationSettingsAsync(string name, string ownerName, object notificationSettings, CancellationToken ctoken)
		{
			return await dbHome.ChangeAppNotificationsAsyncWithHttpInfo(name,
				notificationSettings, bearerToken, ownerName, ctoken, false);
		}

		public async Task<ApiResponse<object>> ChangeAppLockSettingsAsync(string name, string ownerName, string lockSetting, CancellationToken ctoken)
		{
			return await dbHome.ChangeAppLockSettingAsyncWithHttpInfo (name, lockSetting, bearerToken, ownerName, ctoken, false);
		}

		public async Task<ApiResponse<object>> RemoveHomeAppAsync(string name, string ownerName, CancellationToken ctoken)
		{
			return await dbHome.RemoveAppAsyncWithHttpInfo (name, bearerToken, ownerName, ctoken, false);
		}

		public async Task<ApiResponse<object>> RenameHomeAppAsync(string name, string newName, CancellationToken ctoken)
		{
			return await dbHome.RenameAppAsyncWithHttpInfo (name, newName, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> ChangeAppVersionAsync(string name, string version, bool force, CancellationToken ctoken)
		{
			return await dbHome.ChangeAppVersionAsyncWithHttpInfo (name, version, bearerToken, force, ctoken, false);
		}

		/// <summary>
		/// This home-API overload takes oldName first but sends newName first, followed by the
		/// token and then oldName.
		/// </summary>
		public async Task<ApiResponse<object>> CheckAppNameAsync(string oldName, string newName, CancellationToken ctoken)
		{
			// The studio overload further down has the same name but adds a bool forPublish. A
			// call of the form (string, string, CancellationToken) binds to this home version.
			return await dbHome.CheckAppNameAsyncWithHttpInfo (newName, bearerToken, oldName, ctoken, false);
		}

		public async Task<ApiResponse<object>> CheckDeviceNameAsync(string oldName, string newName, string softDeviceName, string version, CancellationToken ctoken)
		{
			return await dbHome.CheckDeviceNameAsyncWithHttpInfo (newName, bearerToken, oldName, softDeviceName, version, ctoken, false);
		}

		public async Task<ApiResponse<object>> CustomizeAppInterfaceAsync(string name, object mapperDef, string ownerName, CancellationToken ctoken)
		{
			return await dbHome.CustomizeAppInterfaceAsyncWithHttpInfo (name, mapperDef, bearerToken, ownerName, ctoken, false);
		}

		/// <summary>
		/// The username and releaseStatus come before the token. The caller's invalidate is passed
		/// on rather than pinned to false.
		/// </summary>
		public async Task<ApiResponse<object>> GetAppSourceAsync(string name, string username, string releaseStatus, CancellationToken ctoken, bool invalidate)
		{
			return await dbStudio.GetAppSourceAsyncWithHttpInfo(name, username, releaseStatus, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetDScriptAppTemplatesAsync(string username, CancellationToken ctoken, bool invalidate)
		{
			return await dbStudio.GetDScriptAppTemplatesAsyncWithHttpInfo(username, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetDScriptDependenciesAsync(string username, string appName, CancellationToken ctoken, bool invalidate)
		{
			return await dbStudio.GetDScriptDependenciesAsyncWithHttpInfo(username, bearerToken, appName, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetDScriptSoftDeviceDetailAsync(string name, string username, string version, CancellationToken ctoken, bool invalidate)
		{
			return await dbStudio.GetDScriptSoftDeviceDetailAsyncWithHttpInfo(name, username, version, bearerToken, ctoken, invalidate);
		}
			
		/// <summary>
		/// This is the only save wrapper in the studio group that exposes invalidate; the other
		/// saves pass false. The appSource JObject is forwarded unchanged, with force after the
		/// token.
		/// </summary>
		public async Task<ApiResponse<object>> SaveAppSourceAsync(string name, JObject appSource , bool force, CancellationToken ctoken, bool invalidate)
		{
			return await dbStudio.SaveAppSourceAsyncWithHttpInfo(name, appSource, bearerToken, force, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> AbandonSoftDeviceAsync (string name, CancellationToken ctoken)
		{
			return await dbStudio.AbandonSoftDeviceAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		/// <summary>
		/// This studio overload takes newName first, unlike the home overload above, and passes
		/// forPublish on after oldName.
		/// </summary>
		public async Task<ApiResponse<object>> CheckAppNameAsync(string newName, string oldName, bool forPublish, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.CheckAppNameAsyncWithHttpInfo (newName, bearerToken, oldName, forPublish, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> CheckSoftDeviceNameAsync(string newName, string oldName, bool forPublish, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.CheckSoftDeviceNameAsyncWithHttpInfo (newName, bearerToken, oldName, forPublish, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> CloneAppAsync(string sourceName, string version, string newName, CancellationToken ctoken)
		{
			return await dbStudio.CloneAppAsyncWithHttpInfo(sourceName, version, newName, bearerToken, ctoken, false);
		}

		/// <summary>
		/// All six strings and the softDevice object are forwarded in parameter order, with the
		/// bearer token placed just after softDevice.
		/// </summary>
		public async Task<ApiResponse<object>> CreateSoftDeviceFromTemplateAsync(string templateName, string newName, string manufacturer,
			string model, string bridgeName, string protocolId, object softDevice, CancellationToken ctoken)
		{
			return await dbStudio.CreateSoftDeviceFromTemplateAsyncWithHttpInfo(templateName, newName, manufacturer, model,
				bridgeName, protocolId, softDevice, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> ForkPublicSoftDeviceAsync(string softDeviceName, string version, CancellationToken ctoken)
		{
			return await dbStudio.ForkPublicSoftDeviceAsyncWithHttpInfo (softDeviceName, version, bearerToken, ctoken, false);
		}

		/// <summary>
		/// The token sits in the middle of the argument list, after newName and before
		/// manufacturer, model and modelNumber.
		/// </summary>
		public async Task<ApiResponse<object>> GenerateSoftDeviceAsync(object hwId, string bridgeName, string newName, 
			string manufacturer, string model, string modelNumber, CancellationToken ctoken)
		{
			return await dbStudio.GenerateSoftDeviceAsyncWithHttpInfo (hwId, bridgeName, newName, bearerToken,
				manufacturer, model, modelNumber, ctoken, false);
		}

		public async Task<ApiResponse<object>> GetExistingSoftDeviceTemplatesAsync(CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetExistingSoftDeviceTemplatesAsyncWithHttpInfo (bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetMatchingSoftDeviceAsync(string homeDeviceName, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetMatchingSoftDeviceAsyncWithHttpInfo (homeDeviceName, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetSoftDeviceContentAsync(string name, string version, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetSoftDeviceContentAsyncWithHttpInfo (name, version, bearerToken, ctoken, invalidate);
		}
		/// <summary>
		/// The parameters are declared as templateName, protocolName, bridgeName, but the call
		/// passes templateName, bridgeName, protocolName. Callers and the API see different orders
		/// for the last two.
		/// </summary>
		public async Task<ApiResponse<object>> GetSoftDeviceTemplateContentAsync(string templateName, string protocolName, string bridgeName,
			CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetSoftDeviceTemplateContentAsyncWithHttpInfo (templateName, bridgeName, 
				protocolName, bearerToken, ctoken, invalidate);
		}

		/// <summary>
		/// Unlike the template-content wrapper above, this one forwards protocolId and bridgeName
		/// in the same order it receives them.
		/// </summary>
		public async Task<ApiResponse<object>> GetSoftDeviceTemplatesAsync(string protocolId, string bridgeName, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetSoftDeviceTemplatesAsyncWithHttpInfo (protocolId, bridgeName, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetStudioAppDetailsAsync(string name, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetStudioAppDetailsAsyncWithHttpInfo (name, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetStudioAppHistoryAsync(string name, string version, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetStudioAppHistoryAsyncWithHttpInfo (name, version, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetStudioReviewsAsync(CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetStudioReviewsAsyncWithHttpInfo (bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetStudioSoftDeviceDetailAsync(string name, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetStudioSoftDeviceDetailAsyncWithHttpInfo(name, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetStudioSoftDeviceHistoryAsync(string name, string version, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetStudioSoftDeviceHistoryAsyncWithHttpInfo (name, version, bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetStudioStatsAsync(CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetStudioStatsAsyncWithHttpInfo (bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetUploadCredentialAsync(string name, JObject par, CancellationToken ctoken, bool invalidate = false)
		{
			return await dbStudio.GetUploadCredentialAsyncWithHttpInfo (name, par, bearerToken, ctoken, invalidate);
		}

		/// <summary>
		/// The prepublish, publish, remove, rename, revert and unpublish wrappers below all take no
		/// invalidate and pass false.
		/// </summary>
		public async Task<ApiResponse<object>> PrepublishAppCheckAsync(string name, CancellationToken ctoken)
		{
			return await dbStudio.PrepublishAppCheckAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> PrepublishSoftDeviceCheckAsync(string name, CancellationToken ctoken)
		{
			return await dbStudio.PrepublishSoftDeviceCheckAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> PublishAppAsync(string name, CancellationToken ctoken)
		{
			return await dbStudio.PublishAppAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		/// <summary>
		/// breakCompatibility goes before the token. It is passed on as given, with no default.
		/// </summary>
		public async Task<ApiResponse<object>> PublishSoftDeviceAsync(string name, bool breakCompatibility, CancellationToken ctoken)
		{
			return await dbStudio.PublishSoftDeviceAsyncWithHttpInfo (name, breakCompatibility, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> RegenerateSoftDeviceAsync(string deviceName, string bridgeName, bool force, CancellationToken ctoken)
		{
			return await dbStudio.RegenerateSoftDeviceAsyncWithHttpInfo (deviceName, bridgeName, bearerToken, force, ctoken, false);
		}

		public async Task<ApiResponse<object>> RemoveAppAsync(string name, CancellationToken ctoken)
		{
			return await dbStudio.RemoveAppAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> RemoveSoftDeviceAsync(string name, CancellationToken ctoken)
		{
			return await dbStudio.RemoveSoftDeviceAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> RenameAppAsync(string name, string newName, CancellationToken ctoken)
		{
			return await dbStudio.RenameAppAsyncWithHttpInfo (name, newName, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> RenameSoftDeviceAsync(string name, string newName, string manufacturer,
			string model, CancellationToken ctoken)
		{
			return await dbStudio.RenameSoftDeviceAsyncWithHttpInfo (name, newName, manufacturer, model,
				bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> RevertAppChangesAsync(string name, bool force, CancellationToken ctoken)
		{
			return await dbStudio.RevertAppChangesAsyncWithHttpInfo(name, bearerToken, force, ctoken, false);
		}

		public async Task<ApiResponse<object>> RevertSoftDeviceChangesAsync(string name, bool force, CancellationToken ctoken)
		{
			return await dbStudio.RevertSoftDeviceChangesAsyncWithHttpInfo (name, bearerToken, force, ctoken, false);
		}

		public async Task<ApiResponse<object>> SaveAppPublicInfoAsync(string name, object publicInfo, CancellationToken ctoken)
		{
			return await dbStudio.SaveAppPublicInfoAsyncWithHttpInfo (name, publicInfo, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> SaveSoftDeviceAsync(string name, object softDevice, bool force, CancellationToken ctoken)
		{
			return await dbStudio.SaveSoftDeviceAsyncWithHttpInfo (name, softDevice, bearerToken, force, ctoken, false);
		}

		public async Task<ApiResponse<object>> SaveSoftDevicePublicInfoAsync(string name, object publicInfo, CancellationToken ctoken)
		{
			return await dbStudio.SaveSoftDevicePublicInfoAsyncWithHttpInfo (name, publicInfo, bearerToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> UnpublishAppAsync(string name, CancellationToken ctoken)
		{
			return await dbStudio.UnpublishAppAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}

		/// <summary>
		/// The entry-point wrappers pass no invalidate argument at all. Only the token, the
		/// optional type and the cancellation token reach the API.
		/// </summary>
		public async Task<ApiResponse<object>> GetSessionEntryPoint(CancellationToken cancelToken)
		{
			return await dbEntryPoints.GetSessionEntryPointAsyncWithHttpInfo(bearerToken, cancelToken);
		}

		public async Task<ApiResponse<object>> GetWebDomainEntryPointAsync(string type, CancellationToken cancellationToken)
		{
			return await dbEntryPoints.GetWebDomainEntryPointAsyncWithHttpInfo(bearerToken, type, cancellationToken);
		}

		public async Task<ApiResponse<object>> CreatePostAsync(JObject post, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.CreatePostAsyncWithHttpInfo(post, bearerToken, cancellationToken, invalidate);
		}

		/// <summary>
		/// This wrapper has the same name as the API method it calls. As in every post wrapper
		/// below, a post is identified by the pair of username and timestamp.
		/// </summary>
		public async Task<ApiResponse<object>> UpdatePostAsyncWithHttpInfo(string username, long timestamp, JObject post, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.UpdatePostAsyncWithHttpInfo(username, timestamp, post, bearerToken, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> AddFavoriteAsync(string username, long timestamp, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.AddFavoriteAsyncWithHttpInfo(username, timestamp, bearerToken, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> DeletePostAsync(string username, long timestamp, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.DeletePostAsyncWithHttpInfo(username, timestamp, bearerToken, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> DeleteVoteAsync(string username, long timestamp, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.DeleteVoteAsyncWithHttpInfo(username, timestamp, bearerToken, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> DownVoteAsync(string username, long timestamp, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.DownVoteAsyncWithHttpInfo(username, timestamp, bearerToken, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> RemoveFavoriteAsync(string username, long timestamp, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.RemoveFavoriteAsyncWithHttpInfo(username, timestamp, bearerToken, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> UpVoteAsync(string username, long timestamp, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.UpVoteAsyncWithHttpInfo(username, timestamp, bearerToken, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> GetCategoryPostsAsync(string category, string sort, int? count,
			int? from, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.GetCategoryPostsAsyncWithHttpInfo(category, bearerToken, sort, count, from, cancellationToken, invalidate);
		}

		/// <summary>
		/// requestor is forwarded after the token, so a post can be read with both the caller's
		/// token and a separate requestor name.
		/// </summary>
		public async Task<ApiResponse<object>> GetPostAsync(string username, long timestamp, string requestor,
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.GetPostAsyncWithHttpInfo(username, timestamp, bearerToken, requestor, cancellationToken, invalidate);
		}

		/// <summary>
		/// The public post reads send no token. GetPublicRepliesToPostAsync works the same way, in
		/// contrast to GetPostAsync and GetRepliesToPostAsync, which send the bearer token.
		/// </summary>
		public async Task<ApiResponse<object>> GetPublicPostAsync(string username, long timestamp, 
			CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.GetPublicPostAsyncWithHttpInfo(username, timestamp, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> GetPostsForUserAsync(string username, string type, bool? includeBookmarked, string sort, int? count,
			int? from, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.GetPostsForUserAsyncWithHttpInfo(username, bearerToken, type, includeBookmarked, sort, count, from, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> GetRepliesToPostAsync(string username, long timestamp, string sort, int? count,
			int? from, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.GetRepliesToPostAsyncWithHttpInfo(username, timestamp, bearerToken, sort, count, from, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> GetPublicRepliesToPostAsync(string username, long timestamp, string sort, int? count,
			int? from, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.GetPublicRepliesToPostAsyncWithHttpInfo(username, timestamp, sort, count, from, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> SearchPostsAsync(string query, string category, string sort, int? count,
			int? from, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.SearchPostsAsyncWithHttpInfo(query, bearerToken, category, sort, count, from, cancellationToken, invalidate);
		}

		public async Task<ApiResponse<object>> ReportContentAsync(JObject report, CancellationToken cancellationToken, bool invalidate = false)
		{
			return await dbPosts.ReportContentAsyncWithHttpInfo(report, bearerToken, cancellationToken, invalidate);
		}

		/// <summary>
		/// No token is sent, because this call comes before the caller has one. The body always
		/// includes "termsAgreed": true, whatever the caller intends.
		/// </summary>
		public async Task<ApiResponse<object>> CreateAccountAsync(string email, string phone, string sessionName,
			JObject hwId, string platform, string country, CancellationToken ctoken)
		{
			var args = new JObject { ["email"] = email, ["termsAgreed"] = true, ["sessionName"] = sessionName, ["hwId"] = hwId, ["platform"] = platform, ["country"] = country};
			// IsNullOrWhiteSpace treats null, "" and "  " alike, so none of them adds a "phone"
			// key. CompleteAccountAsync checks only for null.
			if (!String.IsNullOrWhiteSpace(phone))
			{
				args["phone"] = phone;
			}
			return await dbAuth.CreateAccountAsyncWithHttpInfo(args, ctoken);
		}

		/// <summary>
		/// The email is wrapped as {"email": email} and sent without a token, so it also works
		/// before login.
		/// </summary>
		public async Task<ApiResponse<object>> GenerateTempPasswordAsync(string email, CancellationToken ctoken, bool invalidate) {
			return await dbAuth.GenerateTempPasswordAsyncWithHttpInfo (new JObject { ["email"] = email }, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetAccountInfoAsync(CancellationToken ctoken, bool invalidate) {
			return await dbAuth.GetUserAccountInfoAsyncWithHttpInfo (bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetAppProfileAsync(CancellationToken ctoken, bool invalidate)
		{
			// The username is read from AppContext.CurrentUserUsername when the call starts, not
			// taken as a parameter. The profile fetched belongs to whoever that static value names
			// at that moment.
			return await dbUsers.GetUserAppProfileAsyncWithHttpInfo (bearerToken, AppContext.CurrentUserUsername,
				ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> UpdateAppProfileAsync(JObject profile, CancellationToken ctoken)
		{
			return await dbUsers.UpdateUserAppProfileAsyncWithHttpInfo (profile, bearerToken, ctoken);
		}

		/// <summary>
		/// The args object is turned into JSON and sent without a bearer token. Whatever the
		/// response carries, this wrapper stores nothing, so later calls stay token-free until
		/// SetAuthToken is called.
		/// </summary>
		public async Task<ApiResponse<object>> LoginAsync(LoginArgs args, CancellationToken ctoken) {
			return await dbAuth.LoginAsyncWithHttpInfo (args.ToJson (), ctoken);
		}

		/// <summary>
		/// The current bearer token is sent. Any token returned in the response reaches later calls
		/// only if the caller passes it to SetAuthToken.
		/// </summary>
		public async Task<ApiResponse<object>> LoginRotateAsync(CancellationToken ctoken) {
			return await dbAuth.LoginRotateAsyncWithHttpInfo (bearerToken, ctoken);
		}


		public async Task<ApiResponse<object>> SendVerificationCodesAsync(JObject args, CancellationToken ctoken, Session newSession = null) {
			// If a session is given, its token is used. For example, UserAccessToken "s1" gives
			// "Bearer s1". With a null session, the current bearerToken is used instead.
			var bt = newSession != null ? "Bearer " + newSession.UserAccessToken : bearerToken;
			return await dbAuth.SendVerificationCodesAsyncWithHttpInfo (args, bt, ctoken);

		}

		/// <summary>
		/// Only newSession supplies the token, so the field set by SetAuthToken plays no part here.
		/// A null newSession throws NullReferenceException, after the body has been built but
		/// before any request is sent.
		/// </summary>
		public async Task<ApiResponse<object>> CompleteAccountAsync(string fullName, string password, string emailCode, 
			string phoneCode, CancellationToken ctoken, Session newSession)
		{
			// The body shape is {"fullName", "password", "verificationCodes": {"email":
			// emailCode}}. A phone code, if present, is added inside the same nested object.
			var args = new JObject {
				["fullName"] = fullName,
				["password"] = password,
				["verificationCodes"] = new JObject{

					["email"] = emailCode
				}
			};

			// Only null leaves the phone code out. An empty string is sent as "phone": "".
			if (phoneCode != null)
			{
				// Indexing args by "verificationCodes" returns the nested JObject built above, so
				// the phone key ends up next to the email key inside it.
				args ["verificationCodes"] ["phone"] = phoneCode;
			}

			var bt = "Bearer " + newSession.UserAccessToken;


			return await dbAuth.CompleteAccountAsyncWithHttpInfo (args, bt, ctoken);
		}

		public async Task<ApiResponse<object>> AgreeToTermsAsync(CancellationToken ctoken)
		{
			return await dbAuth.AgreeToTermsAsyncWithHttpInfo(bearerToken, ctoken);
		}

		/// <summary>
		/// The email, password, phone and timezone changes all take ChangeUserPrivateInfoArgs, turn
		/// it into JSON with ToJson and send it with the bearer token.
		/// </summary>
		public async Task<ApiResponse<object>> ChangeEmailAsync(ChangeUserPrivateInfoArgs _params, CancellationToken ctoken)
		{
			return await dbAuth.ChangeEmailAsyncWithHttpInfo (_params.ToJson (), bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> ChangePasswordAsync(ChangeUserPrivateInfoArgs _params, CancellationToken ctoken)
		{
			return await dbAuth.ChangePasswordAsyncWithHttpInfo (_params.ToJson (), bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> ChangePhoneAsync(ChangeUserPrivateInfoArgs _params, CancellationToken ctoken)
		{
			return await dbAuth.ChangePhoneAsyncWithHttpInfo (_params.ToJson (), bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> PutNotificationSettingsAsync(JObject settings, CancellationToken ctoken) {
			return await dbAuth.PutNotificationSettingsAsyncWithHttpInfo (settings, bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> GetNotificationSettingsAsync(CancellationToken ctoken) {
			return await dbAuth.GetNotificationSettingsAsyncWithHttpInfo (bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> ChangeTimezoneAsync(ChangeUserPrivateInfoArgs _params, CancellationToken ctoken)
		{
			return await dbAuth.ChangeTimeZoneAsyncWithHttpInfo (_params.ToJson (), bearerToken, ctoken);
		}

		/// <summary>
		/// Unlike the change wrappers above, this sends no token. The request is made from the
		/// serialized arguments alone.
		/// </summary>
		public async Task<ApiResponse<object>> ResetPasswordAsync(ChangeUserPrivateInfoArgs _params, CancellationToken ctoken)
		{
			return await dbAuth.ResetPasswordAsyncWithHttpInfo (_params.ToJson (), ctoken);
		}

		/// <summary>
		/// The user agent string set in the constructor is sent, not a token. The version check
		/// therefore reflects the agent this Client was built with.
		/// </summary>
		public async Task<ApiResponse<object>> CheckVersionAsync(CancellationToken ctoken)
		{
			return await dbEntryPoints.CheckVersionAsyncWithHttpInfo (client.RestClient.UserAgent, ctoken);
		}

		public async Task<ApiResponse<object>> RequestPersonalData(CancellationToken ctoken)
		{
			return await dbAuth.RequestPersonalDataAsyncWithHttpInfo (bearerToken, ctoken);
		}

		/// <summary>
		/// This steps a (time, order) start position back by one. A null time gives (null, null). A
		/// null order gives (time, null) with time unchanged. Otherwise the order is lowered by
		/// one, and if that makes it negative, the order becomes null and the time is lowered by
		/// one instead.
		/// </summary>
		private Tuple<long?, long?> ComputeNextStartTime(DateTime? time, long? order) {
			// A null time makes startTime null, so the check below fails and any order is dropped
			// by the final return.
			long? startTime = time == null ? null : (long?)Util.ConvertToCloudTime ((DateTime)time);
			if (order != null && startTime != null) {
				order--;
				// This is the borrow case. Starting from time 1000 with order 0, the order becomes
				// -1 and then null, and the time becomes 999, giving (999, null). A negative order
				// such as -3 follows the same path.
				if (order < 0) {
					order = null;
					startTime--;
				}
				// With time 1000 and order 5 the result is (1000, 4), so only the order moves
				// back.
				return new Tuple<long?, long?> (startTime, order);
			}
			// Reached when either value is null. For time 1000 with no order the result is (1000,
			// null), and the time is not lowered in this branch.
			return new Tuple<long?, long?> (startTime, null);
		}

		/// <summary>
		/// Only the start bound goes through ComputeNextStartTime. The end bound is converted
		/// directly and endOrder is passed unchanged, so only the start side of the range is moved.
		/// </summary>
		public async Task<ApiResponse<object>> FindActivityFeedAsync(DateTime? startTime, long? startOrder, DateTime? endTime, long? endOrder,
			bool? alertsOnly, int? count, CancellationToken ctoken, bool invalidate) {
			var t = ComputeNextStartTime (startTime, startOrder);
			return await dbActivities.FindActivityFeedAsyncWithHttpInfo (bearerToken, t.Item1, t.Item2,
				endTime == null ? null : (long?)Util.ConvertToCloudTime ((DateTime)endTime),
				endOrder, alertsOnly, count, ctoken, invalidate);
		}

		/// <summary>
		/// This uses the same start and end handling as FindActivityFeedAsync but has no count or
		/// invalidate argument.
		/// </summary>
		public async Task<ApiResponse<object>> CountActivityAsync(DateTime? startTime, long? startOrder, DateTime? endTime, long? endOrder, bool? alertsOnly, CancellationToken ctoken) {
			var t = ComputeNextStartTime (startTime, startOrder);
			return await dbActivities.CountActivityAsyncWithHttpInfo (bearerToken, t.Item1, t.Item2,
				endTime == null ? null : (long?)Util.ConvertToCloudTime ((DateTime)endTime), 
				endOrder, alertsOnly, ctoken);
		}

		/// <summary>
		/// The app and device streams handle start and end bounds the same way as the feed. They
		/// put the app or device name and ownerName before the token.
		/// </summary>
		public async Task<ApiResponse<object>> FindAppActivityStreamAsync(string appName, string ownerName, DateTime? startTime, long? startOrder,
			DateTime? endTime, long? endOrder, bool? alertsOnly, int? count, CancellationToken ctoken, bool invalidate)
		{
			var t = ComputeNextStartTime (startTime, startOrder);
			return await dbActivities.FindAppActivityStreamAsyncWithHttpInfo (appName, ownerName, bearerToken, t.Item1,
				t.Item2, endTime == null ? null : (long?)Util.ConvertToCloudTime ((DateTime)endTime),
				endOrder, alertsOnly, count, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> FindDeviceActivityStreamAsync(string deviceId, string ownerName, DateTime? startTime, long? startOrder,
			DateTime? endTime, long? endOrder, bool? alertsOnly, int? count, CancellationToken ctoken, bool invalidate) {
			var t = ComputeNextStartTime (startTime, startOrder);
			return await dbActivities.FindDeviceActivityStreamAsyncWithHttpInfo (deviceId, ownerName, bearerToken, t.Item1,
				t.Item2, endTime == null ? null : (long?)Util.ConvertToCloudTime ((DateTime)endTime),
				endOrder, alertsOnly, count, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> FindActionItemsAsync(CancellationToken ctoken, bool invalidate)
		{
			return await dbActionItems.FindActionItemsAsyncWithHttpInfo (bearerToken, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> DeleteActionItemAsync(long timestamp, CancellationToken ctoken)
		{
			return await dbActionItems.DeleteActionItemAsyncWithHttpInfo (timestamp, bearerToken, ctoken, false);
		}

		/// <summary>
		/// Only the accept token is sent, not the bearer token. The result therefore depends on
		/// acceptToken alone and not on SetAuthToken.
		/// </summary>
		public async Task<ApiResponse<object>> AcceptActionItemAsync(string acceptToken, CancellationToken ctoken)
		{
			return await dbActionItems.AcceptActionItemAsyncWithHttpInfo (acceptToken, ctoken, false);
		}

		public async Task<ApiResponse<object>> SendDownloadLinkAsync(string platform, CancellationToken ctoken)
		{
			return await dbActionItems.SendDownloadLinkAsyncWithHttpInfo (platform, bearerToken, ctoken, false);
		}

		/// <summary>
		/// The argument after the token is always null from this wrapper. GetCircleUserDetailsAsync
		/// passes null in the same slot.
		/// </summary>
		public async Task<ApiResponse<object>> GetCircleUsersAsync(CancellationToken ctoken, bool invalidate)
		{
			return await dbCircles.GetCircleUsersAsyncWithHttpInfo(bearerToken, null, ctoken, invalidate);
		}

		public async Task<ApiResponse<object>> GetCircleUserDetailsAsync(CancellationToken ctoken, bool invalidate)
		{
			return await dbCircles.GetCircleUserDetailsAsyncWithHttpInfo(bearerToken, null, ctoken, invalidate);
		}

		/// <summary>
		/// The wrapper's parameters are email then username, but the API receives username then
		/// email after the token.
		/// </summary>
		public async Task<ApiResponse<object>> RemoveCircle(string email, string username, CancellationToken ctoken)
		{
			return await dbCircles.RemoveCircleAsyncWithHttpInfo(bearerToken, username, email, ctoken);
		}

		/// <summary>
		/// The names list is forwarded as is, followed by the token, email and username. The list
		/// is not copied or checked here.
		/// </summary>
		public async Task<ApiResponse<object>> ShareToCircleAsync(List<string> names, string email, string username, CancellationToken ctoken)
		{
			return await dbCircles.ShareToCircleAsyncWithHttpInfo (names, bearerToken, email, username, ctoken);
		}

		public async Task<ApiResponse<object>> UnshareFromCircleAsync(UnshareInfo info, string email, string username, CancellationToken ctoken)
		{
			return await dbCircles.UnshareFromCircleAsyncWithHttpInfo(info, bearerToken, email, username, ctoken);
		}

		public async Task<ApiResponse<object>> AddBridgeAsync(object bridge, CancellationToken ctoken)
		{
			return await dbBridges.AddBridgeAsyncWithHttpInfo (bridge, bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> CheckMakerWantedNameAsync(string newName, CancellationToken ctoken)
		{
			// This is the only wrapper in this class that passes true as the final argument. Every
			// other wrapper with that slot passes false or the caller's invalidate.
			return await dbMakerWanted.CheckMakerWantedNameAsyncWithHttpInfo (newName, bearerToken, ctoken, true);
		}

		public async Task<ApiResponse<object>> CreateMakerWantedAsync(object model, CancellationToken ctoken)
		{
			return await dbMakerWanted.CreateMakerWantedAsyncWithHttpInfo (model, bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> EditMakerWantedAsync(string name, object model, CancellationToken ctoken)
		{
			return await dbMakerWanted.EditMakerWantedAsyncWithHttpInfo (name, model, bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> FulfillMakerWantedRequestAsync(string makerWantedName, string softDeviceName, CancellationToken ctoken)
		{
			return await dbMakerWanted.FulfillMakerWantedRequestAsyncWithHttpInfo (makerWantedName, softDeviceName, bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> MatchMakerWantedAsync(string url, object hwId, CancellationToken ctoken)
		{
			return await dbMakerWanted.MatchMakerWantedAsyncWithHttpInfo (bearerToken, url, hwId, ctoken);
		}

		public async Task<ApiResponse<object>> ReserveMakerWantedAsync(string name, CancellationToken ctoken)
		{
			return await dbMakerWanted.ReserveMakerWantedAsyncWithHttpInfo(name, bearerToken, ctoken, false);
		}

		/// <summary>
		/// The wrapper is named cancel-reserve but forwards to the cancel-maker-wanted operation,
		/// passing the name and token.
		/// </summary>
		public async Task<ApiResponse<object>> CancelReserveMakerWantedAsync(string name, CancellationToken ctoken)
		{
			return await dbMakerWanted.CancelMakerWantedAsyncWithHttpInfo (name, bearerToken, ctoken, false);
		}
			
		/// <summary>
		/// The result is typed as a list of objects, unlike the ApiResponse&lt;object&gt; returned
		/// by almost every other wrapper.
		/// </summary>
		public async Task<ApiResponse<List<object>>> FindSessionsAsync(CancellationToken ctoken)
		{
			return await dbSessions.FindSessionsAsyncWithHttpInfo(bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> InvalidateSessionAsync(long sessionId, CancellationToken ctoken)
		{
			return await dbSessions.InvalidateSessionAsyncWithHttpInfo(sessionId, bearerToken, ctoken);
		}
		/// <summary>
		/// The icon map is fetched with only a cancellation token, so no token is sent.
		/// </summary>
		public async Task<ApiResponse<object>> GetIconMapAsync(CancellationToken ctoken) {
			return await dbBlobs.GetIconMapAsyncWithHttpInfo (ctoken);
		}

		/// <summary>
		/// The body comes back as raw bytes, like GenerateSoftDeviceIconAsync, rather than a parsed
		/// object.
		/// </summary>
		public async Task<ApiResponse<byte[]>> GenerateIconAsync(string text, CancellationToken ctoken) {
			return await dbBlobs.GenerateAcronymIconAsyncWithHttpInfo (text, bearerToken, ctoken);
		}

		/// <summary>
		/// The stream is handed over as is. This class neither rewinds nor disposes it, so its
		/// position and lifetime stay with the caller, and the same holds for UploadImageAsync.
		/// </summary>
		public async Task<ApiResponse<object>> UploadBlobAsync(Stream blob, CancellationToken ctoken) {
			return await dbBlobs.PutBlobAsyncWithHttpInfo (blob, bearerToken, ctoken);
		}

		public async Task<ApiResponse<object>> UploadImageAsync(Stream image, CancellationToken ctoken) {
			return await dbBlobs.PutImageAsyncWithHttpInfo (image, bearerToken, ctoken);
		}

		/// <summary>
		/// The stream and scale are forwarded with the token between them. scale is a double,
		/// passed without range checks.
		/// </summary>
		public async Task<ApiResponse<byte[]>> GenerateSoftDeviceIconAsync(Stream blob, double scale, CancellationToken ctoken) {
			return await dbBlobs.GenerateSoftDeviceIconAsyncWithHttpInfo (blob, bearerToken, scale, ctoken);
		}
	}
}
