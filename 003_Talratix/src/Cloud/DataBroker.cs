/*
 * Wraps the application's cloud and proxy calls so that each public operation runs as one step
 * inside a CloudBroker and returns a typed DataResult. Each method creates a broker with the
 * caller's cancellation token, adds one async step that calls CloudClient (the REST client) or
 * ProxyClient (the async switcher client), awaits ExecAsync with the caller's error handler, and
 * turns the BrokerResult into a DataResult, either directly or through BoolResult. Most steps
 * parse the JSON string in the API response into a model object and throw when that payload is
 * null. Several methods also read or write the shared AppContext.DataModel, which caches account
 * status, user miscellany, icons, activity feeds, action items and circles so later reads can skip
 * the network. Broker ids are recorded in BrokerIds by CreateBroker and removed by
 * DeregisterBroker.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talratix.SwaggerV2.Client;
using Talratix.Model;

namespace Talratix.Cloud
{
    /// <summary>
    /// Each broker is constructed with this instance as its first argument. Apart from BrokerIds,
    /// the class keeps no state of its own: the data model, the REST client and the proxy client
    /// are read from AppContext on every access, so a change to AppContext is seen by the next
    /// call.
    /// </summary>
    internal class DataBroker : ICloudBrokerParent
    {
        /// <summary>
        /// Sends url and hwId to the match endpoint and builds a MakerWantedMatch from the returned
        /// JSON object. hwId is typed object here, unlike CreateMakerWantedAsync where it is a
        /// JObject, and is passed through unchanged.
        /// </summary>
        public async Task<DataResult<MakerWantedMatch>> MatchMakerWantedAsync (
            string url, object hwId,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            // The using block disposes the broker once ExecAsync has finished, and also when the
            // awaited call throws, so the broker does not outlive this method.
            using (var broker = CreateBroker (ctoken)) {
                // A step receives the call context and the data left by any earlier step. Only one
                // step is ever added in this class, so prevData is never read. The step hands
                // ctx.CancelToken to the client instead of capturing ctoken.
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.MatchMakerWantedAsync (url, hwId, ctx.CancelToken);
                    if (apiResult.Data != null) {
                        // apiResult.Data is cast to string, so the client must return the body as
                        // raw JSON text; any other object type makes the cast throw
                        // InvalidCastException inside the step.
                        return new MakerWantedMatch (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    // Throwing instead of returning null means the DataResult never carries a
                    // MakerWantedMatch built from a missing payload; the failure goes through
                    // ExecAsync, which was given onError.
                    throw new Exception ("MatchMakerWanted data result is null");
                });
                // The DataResult is built straight from the BrokerResult, so success, cancel and
                // error come from the broker and not from this method.
                return new DataResult<MakerWantedMatch> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the service whether newName is acceptable and returns the reasons it is not, as
        /// NameChangeError values produced by NameChangeUtil.GetErrorList from the response's
        /// string codes.
        /// </summary>
        public async Task<DataResult<List<NameChangeError>>> CheckMakerWantedNameAsync (
            string newName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CheckMakerWantedNameAsync (newName, ctx.CancelToken);
                    if (apiResult.Data != null) {
                        var root = JObject.Parse ((string)apiResult.Data);
                        // This endpoint lists its problems under "errors", whereas
                        // CheckAppNameAsync and CheckDeviceNameAsync read "codes". If the key is
                        // absent the JObject indexer yields null and calling ToObject on it throws
                        // NullReferenceException.
                        var errors = root ["errors"].ToObject<List<string>> ();
                        return NameChangeUtil.GetErrorList (errors);
                    }
                    throw new Exception ("CheckMakerWanted data result is null");
                });
                return new DataResult<List<NameChangeError>> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Creates a maker-wanted request and, when both note fields are filled, attaches a
        /// feature-request post to it in the same call. Returns only success or failure.
        /// </summary>
        public async Task<DataResult<bool>> CreateMakerWantedAsync (
            MakerWantedRequest req, string noteTitle, string noteMessage, JObject hwId,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                // The body is assembled before the step is added and the lambda just captures it.
                // Its shape is { "req": <req.ToJson()>, "hwId": <hwId> } plus an optional "post"
                // key.
                var request = new JObject () { { "req", req.ToJson () } };
                request ["hwId"] = hwId;
                // Both noteTitle and noteMessage must be non-empty for a post to be attached: a
                // title with an empty message, or the reverse, sends the request with no "post"
                // key at all. The post is typed "featureRequest" and its TargetName is req.Name.
                if (!string.IsNullOrEmpty (noteTitle) && !string.IsNullOrEmpty (noteMessage)) {
                    var post = new Post () { Title = noteTitle, Message = noteMessage, Type = "featureRequest", TargetName = req.Name };
                    request ["post"] = post.ToJson ();
                }

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.CreateMakerWantedAsync (request, ctx.CancelToken);
                });
                // The step returns the client's response unchanged; only its success or failure
                // matters, because BoolResult looks at the broker status alone.
                var res = await broker.ExecAsync (onError);
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Replaces the request stored under name with req serialized by ToJson. The response body
        /// is not inspected; a failure only shows up if the client call throws or the broker
        /// reports an error.
        /// </summary>
        public async Task<DataResult<bool>> EditMakerWantedAsync (
            string name, MakerWantedRequest req,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.EditMakerWantedAsync (name, req.ToJson (), ctx.CancelToken);
                });
                var res = await broker.ExecAsync (onError);
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Marks the maker-wanted request as fulfilled by the given soft device and returns the
        /// users found in the response's "users" array, each parsed as UserPublicInfo.
        /// </summary>
        public async Task<DataResult<List<UserPublicInfo>>> FulfillMakerWantedAsync (
            string makerWantedName, string softDeviceName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.FulfillMakerWantedRequestAsync (makerWantedName, softDeviceName, ctx.CancelToken);
                    if (apiResult.Data != null) {
                        var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        // root? covers a JSON null body, for which DeserializeObject returns null.
                        // When root is null or has no "users" key, control falls through to the
                        // throw below, so an empty but present "users" array is the only way to
                        // get back an empty list.
                        if (root? ["users"] != null) {
                            List<UserPublicInfo> maybeUsers = new List<UserPublicInfo> ();
                            // Each entry is cast to JObject; an entry that is not a JSON object
                            // makes the cast throw and fails the whole step.
                            foreach (var userInfo in (JArray)root ["users"]) {
                                maybeUsers.Add (new UserPublicInfo ((JObject)userInfo));
                            }
                            return maybeUsers;
                        }
                    }
                    throw new Exception ("FulfillMakerWanted data result is empty or null");
                });
                return new DataResult<List<UserPublicInfo>> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Reserves a maker-wanted request for the current user and, on success, remembers its name
        /// in the cached UserMisc so the UI can show the reservation without another fetch.
        /// </summary>
        public async Task<DataResult<bool>> ReserveMakerWantedRequest (
            string makerWantedName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.ReserveMakerWantedAsync (
                        makerWantedName,
                        ctx.CancelToken);
                });
                var res = await broker.ExecAsync (onError);
                // The name is stored only after the broker reports success; on cancel or error the
                // cached value is left as it was. UserMisc is dereferenced without a null check,
                // so this path needs UserMisc to have been loaded, for example by
                // GetUserMiscAsync.
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc.ReservedMakerWantedRequestName = makerWantedName;
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Counterpart of ReserveMakerWantedRequest: cancels the reservation remotely and then
        /// clears the cached name.
        /// </summary>
        public async Task<DataResult<bool>> CancelReserveMakerWantedRequest (
            string makerWantedName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.CancelReserveMakerWantedAsync (
                        makerWantedName,
                        ctx.CancelToken);
                });
                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    // The cached name is cleared to String.Empty, not null. As with the
                    // reservation, the cache changes only after a successful broker run and
                    // requires UserMisc to be present.
                    AppContext.DataModel.UserMisc.ReservedMakerWantedRequestName = String.Empty;
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Posts a new item built from post.ToJson and returns the server's PostPutResponse.
        /// invalidate is handed to the client unchanged; onError comes first in the parameter list
        /// here, unlike the maker-wanted methods where it follows the data arguments.
        /// </summary>
        public async Task<DataResult<PostPutResponse>> CreatePostAsync (OnErrorHandler onError, Post post, CancellationToken ctoken,
                                                                         bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CreatePostAsync (post.ToJson (),
                                                                       ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("CreatePostAsync data result is null");
                    }
                    return new PostPutResponse (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                });

                return new DataResult<PostPutResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Updates the post identified by its author's username and its timestamp. The pair
        /// (username, timestamp) is the key that every post method in this class uses, including
        /// votes, favorites and replies.
        /// </summary>
        public async Task<DataResult<PostPutResponse>> UpdatePostAsync (OnErrorHandler onError, string username, long timestamp, Post post,
                                                                        CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    // This call goes through the WithHttpInfo variant of the client method, yet
                    // only its Data is read; a null Data throws below just as in CreatePostAsync.
                    var apiResult = await CloudClient.UpdatePostAsyncWithHttpInfo (username, timestamp,
                                                                                   post.ToJson (), ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("UpdatePostAsync data result is null");
                    }
                    return new PostPutResponse (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                });

                return new DataResult<PostPutResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Deletes the post keyed by username and timestamp. No cached post state is touched here,
        /// unlike the vote and favorite methods that update UserMisc on success.
        /// </summary>
        public async Task<DataResult<bool>> DeletePostAsync (OnErrorHandler onError, string username, long timestamp,
                                                             CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.DeletePostAsync (username, timestamp, ctx.CancelToken, invalidate);
                });

                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Withdraws the user's vote on a post and, on success, records vote value 0 for it in the
        /// cached UserMisc.
        /// </summary>
        public async Task<DataResult<bool>> DeleteVoteAsync (OnErrorHandler onError, string username, long timestamp,
                                                             CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.DeleteVoteAsync (username, timestamp, ctx.CancelToken, invalidate);
                });

                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    // Vote values cached through this class are 1 from UpVoteAsync, -1 from
                    // DownVoteAsync and 0 from DeleteVoteAsync. For example, up-voting and then
                    // deleting the vote for post (alice, 1500) leaves the cached value at 0.
                    AppContext.DataModel.UserMisc.SetPostVote (username, timestamp, 0);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Up-votes the post keyed by username and timestamp; the cache is set to 1 only after the
        /// broker succeeds.
        /// </summary>
        public async Task<DataResult<bool>> UpVoteAsync (OnErrorHandler onError, string username, long timestamp,
                                                             CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.UpVoteAsync (username, timestamp, ctx.CancelToken, invalidate);
                });

                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc.SetPostVote (username, timestamp, 1);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Down-votes the post keyed by username and timestamp; the cache is set to -1 only after
        /// the broker succeeds.
        /// </summary>
        public async Task<DataResult<bool>> DownVoteAsync (OnErrorHandler onError, string username, long timestamp,
                                                             CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.DownVoteAsync (username, timestamp, ctx.CancelToken, invalidate);
                });

                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc.SetPostVote (username, timestamp, -1);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Adds the post to the user's favorites and mirrors that in UserMisc with true once the
        /// broker succeeds.
        /// </summary>
        public async Task<DataResult<bool>> AddFavoriteAsync (OnErrorHandler onError, string username, long timestamp, CancellationToken ctoken,
                                                              bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.AddFavoriteAsync (username, timestamp, ctx.CancelToken, invalidate);
                });

                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    // Like the vote methods, this dereferences UserMisc directly, whereas the
                    // bookmark and like methods use ?. and silently skip the cache when UserMisc
                    // is null.
                    AppContext.DataModel.UserMisc.SetPostFavorite (username, timestamp, true);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Removes the post from favorites and sets the cached flag to false after a successful
        /// call.
        /// </summary>
        public async Task<DataResult<bool>> RemoveFavoriteAsync (OnErrorHandler onError, string username, long timestamp, CancellationToken ctoken,
                                                                 bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.RemoveFavoriteAsync (username, timestamp, ctx.CancelToken, invalidate);
                });

                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc.SetPostFavorite (username, timestamp, false);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Fetches one page of posts in a category. count and from are nullable so the client can
        /// leave paging to the server's defaults when either is null.
        /// </summary>
        public async Task<DataResult<PostList>> GetCategoryPostsAsync (OnErrorHandler onError, string category, string sort, int? count, int? from,
                                                                                 CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetCategoryPostsAsync (category, sort, count, from,
                                                                             ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("GetCategoryPostsAsync data result is null");
                    }
                    // The whole response object goes to PostList, which is expected to find the
                    // posts and any paging fields inside it.
                    return new PostList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                });

                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches a single post as seen by requestor; GetPublicPostAsync is the variant without a
        /// requestor.
        /// </summary>
        public async Task<DataResult<Post>> GetPostAsync (OnErrorHandler onError, string username, long timestamp, string requestor,
                                                          CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetPostAsync (username, timestamp, requestor,
                                                                    ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("GetPostAsync data result is null");
                    }
                    // The post lives under a "post" key. `as JObject` yields null when that key is
                    // missing or is not an object, and the Post constructor then receives null
                    // instead of the step throwing.
                    return new Post (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data)["post"] as JObject);
                });

                return new DataResult<Post> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Same shape as GetPostAsync but against the public endpoint, with no requestor argument.
        /// It reuses the "GetPostAsync" text in its failure message.
        /// </summary>
        public async Task<DataResult<Post>> GetPublicPostAsync (OnErrorHandler onError, string username, long timestamp,
                                                                CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetPublicPostAsync (username, timestamp,
                                                                    ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("GetPostAsync data result is null");
                    }
                    return new Post (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data) ["post"] as JObject);
                });

                return new DataResult<Post> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Lists posts belonging to username, filtered by type; includeBookmarked, sort, count and
        /// from are forwarded as given, and nulls are left for the client to handle.
        /// </summary>
        public async Task<DataResult<PostList>> GetPostsForUserAsync (OnErrorHandler onError, string username, string type, bool? includeBookmarked,
                                               string sort, int? count, int? from,
                                               CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetPostsForUserAsync (username, type, includeBookmarked,
                                                                           sort, count, from,
                                                                           ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("GetPostsForUserAsync data result is null");
                    }
                    return new PostList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                });

                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches a page of replies to the post keyed by username and timestamp, sorted by sort.
        /// </summary>
        public async Task<DataResult<PostList>> GetRepliesToPostAsync (OnErrorHandler onError, string username, long timestamp,
                                                                       string sort, int? count, int? from,
                                                                       CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetRepliesToPostAsync (username, timestamp, sort, count, from,
                                                                             ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("List of Post data result is null");
                    }
                    return new PostList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                });

                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Public counterpart of GetRepliesToPostAsync with the same paging arguments.
        /// </summary>
        public async Task<DataResult<PostList>> GetPublicRepliesToPostAsync (OnErrorHandler onError, string username, long timestamp,
                                                                       string sort, int? count, int? from,
                                                                       CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetPublicRepliesToPostAsync (username, timestamp, sort, count, from,
                                                                             ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("List of Post data result is null");
                    }
                    return new PostList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                });

                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Runs a text search over posts, optionally narrowed to a category; paging works as in
        /// GetCategoryPostsAsync.
        /// </summary>
        public async Task<DataResult<PostList>> SearchPostsAsync (OnErrorHandler onError, string query, string category, string sort,
                                                                  int? count, int? from,
                                                                  CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.SearchPostsAsync (query, category, sort, count, from,
                                                                        ctx.CancelToken, invalidate);
                    if (apiResult.Data == null) {
                        throw new Exception ("List of Post data result is null");
                    }
                    return new PostList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                });

                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Submits contentReport as JSON. The response is not parsed; BoolResult reports only
        /// whether the broker run succeeded.
        /// </summary>
        public async Task<DataResult<bool>> ReportContentAsync(OnErrorHandler onError, ContentReport contentReport,
                                                               CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {

                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.ReportContentAsync (contentReport.ToJson (),
                                                                       ctx.CancelToken, invalidate);

                });

                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Calls the add-app endpoint with name and newName and reports success or failure only.
        /// </summary>
        public async Task<DataResult<bool>> AddAppAsync (
            OnErrorHandler onError,
            string name, string newName,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.AddAppAsync (
                        name, newName,
                        ctx.CancelToken, invalidate
                    );
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches showroom detail for an app; listCount and tag are forwarded unchanged and shape
        /// what the server includes in the response.
        /// </summary>
        public async Task<DataResult<ShowroomAppDetail>> GetAppDetailAsync (
            OnErrorHandler onError,
            string name, int? listCount, string tag,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetAppDetailAsync (
                        name, listCount, tag,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new ShowroomAppDetail (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("ShowroomAppDetail data result is null");
                });
                return new DataResult<ShowroomAppDetail> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches one page of posts attached to the named app.
        /// </summary>
        public async Task<DataResult<PostList>> GetAppPostsAsync (
            OnErrorHandler onError,
            string name, string sort, int? count, int? from,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetAppPostsAsync (
                       name,  sort,  count,  from,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new PostList(JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("List of Post data result is null");
                });
                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches the bookmarks feed. count is a plain int here, so a value is always sent, while
        /// GetFeedAsync takes int? and may send none.
        /// </summary>
        public async Task<DataResult<ShowroomFeed>> GetBookmarksFeedAsync (
            OnErrorHandler onError,
            int count,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetBookmarksFeedAsync (
                        count,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new ShowroomFeed (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("BookmarksFeed data result is null");
                });
                return new DataResult<ShowroomFeed> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches showroom detail for a device; releaseStatus and tag narrow which release the
        /// server describes.
        /// </summary>
        public async Task<DataResult<ShowroomDeviceDetail>> GetDeviceDetailAsync (
            OnErrorHandler onError,
            string name, int? listCount, string releaseStatus, string tag,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetDeviceDetailAsync (
                        name, listCount, releaseStatus, tag,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new ShowroomDeviceDetail (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("ShowroomDeviceDetail data result is null");
                });
                return new DataResult<ShowroomDeviceDetail> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches posts attached to a device; types is a list of post types passed through to the
        /// client as given.
        /// </summary>
        public async Task<DataResult<PostList>> GetDevicePostsAsync (
            OnErrorHandler onError,
            string name, List<string> types, string sort, int? count, int? from,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetDevicePostsAsync (
                        name, types, sort, count, from,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new PostList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetDevicePostsAsync data result is null");
                });
                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches the general showroom feed, optionally filtered by tag and ordered by sort.
        /// </summary>
        public async Task<DataResult<ShowroomFeed>> GetFeedAsync (
            OnErrorHandler onError,
            int? count, string sort, string tag,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetFeedAsync (
                        count, sort, tag,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new ShowroomFeed (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("ShowroomFeed data result is null");
                });
                return new DataResult<ShowroomFeed> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches a named showroom list with every filter forwarded as given: query, forName and
        /// forVersion, categories and paging.
        /// </summary>
        public async Task<DataResult<ShowroomList>> GetListAsync (
            OnErrorHandler onError,
            string listName, string sort, int? count, string query,
            string forName, string forVersion, List<string> categories, int? from,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetListAsync (
                        listName,  sort,  count,  query,
                        forName,  forVersion,  categories,  from,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new ShowroomList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("ShowroomList data result is null");
                });
                return new DataResult<ShowroomList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Searches the showroom; results come back in the same ShowroomFeed shape as GetFeedAsync,
        /// so the caller can render both the same way.
        /// </summary>
        public async Task<DataResult<ShowroomFeed>> SearchAsync (
            OnErrorHandler onError,
            string query, string sort, int? count, int? from,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.SearchAsync (
                        query,  sort,  count,  from,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new ShowroomFeed (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("ShowroomFeed data result is null");
                });
                return new DataResult<ShowroomFeed> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Reads a user's public profile through the showroom endpoint. UpdateUserPublicInfoAsync
        /// calls this after an update with invalidate set to true.
        /// </summary>
        public async Task<DataResult<UserPublicInfo>> ShowroomGetUserPublicInfoAsync (
            OnErrorHandler onError,
            string username, int? count,
            CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ShowroomGetUserPublicInfoAsync (
                        username,  count,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new UserPublicInfo (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("PublicProfile data result is null");
                });
                return new DataResult<UserPublicInfo> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Reads the maker-wanted detail endpoint and parses the response as a MakerWantedRequest.
        /// GetMakerWantedDetailAsync calls the same client method but builds a
        /// ShowroomMakerWantedDetail from it.
        /// </summary>
        public async Task<DataResult<MakerWantedRequest>> GetMakerWantedRequestAsync (
            string name, string tag,
            OnErrorHandler onError, CancellationToken ctoken, bool force)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // The outer ctoken is passed straight to the client here, and force sits in
                    // the position that other methods use for invalidate.
                    var apiResult = await CloudClient.GetMakerWantedDetailAsync (
                        name, tag, ctoken, force
                    );
                    if (apiResult.Data != null) {
                        return new MakerWantedRequest (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetMakerWantedDetail data result is null");
                });
                return new DataResult<MakerWantedRequest> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Same client call as GetMakerWantedRequestAsync, parsed into the showroom detail model
        /// instead of the editable request model.
        /// </summary>
        public async Task<DataResult<ShowroomMakerWantedDetail>> GetMakerWantedDetailAsync (
            string name, string tag,
            OnErrorHandler onError, CancellationToken ctoken, bool force)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetMakerWantedDetailAsync (
                        name, tag, ctoken, force
                    );
                    if (apiResult.Data != null) {
                        return new ShowroomMakerWantedDetail (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetMakerWantedDetail data result is null");
                });
                return new DataResult<ShowroomMakerWantedDetail> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches posts attached to a maker-wanted request. The final client argument is fixed at
        /// false, so callers cannot force a refresh through this method.
        /// </summary>
        public async Task<DataResult<PostList>> GetMakerWantedPostsAsync (string name, string sort,
                                                                          int? count, int? from,
                                                                          OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetMakerWantedPostsAsync (
                        name, sort, count, from,
                        ctoken, false);
                    if (apiResult.Data != null) {
                        return new PostList (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetMakerWantedPosts data result is null");
                });
                return new DataResult<PostList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks whether the current user may vote in vetting for name and returns the "canVote"
        /// flag from the response.
        /// </summary>
        public async Task<DataResult<bool>> CanVoteVettingAsync (OnErrorHandler onError, string name,
                                                                         CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // The step returns the raw API response, not a parsed value, so the flag is
                    // read after the broker run from serverResult.Data.
                    return await CloudClient.CanVoteVettingAsync (name, ctx.CancelToken, invalidate);
                });

                var serverResult = await broker.ExecAsync (onError);
                // On cancel or error BoolResult keeps that status, so a caller can tell a failed
                // check apart from a real "cannot vote".
                if (!serverResult.Succeeded) {
                    return BoolResult (serverResult);
                }

                var apiResult = serverResult.Data as ApiResponse<object>;
                // apiResult is the step's return value cast back to ApiResponse<object>; its Data
                // is the JSON string of the response.
                var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult?.Data);
                // A response without "canVote" counts as false. For example, {"canVote": true}
                // gives true and {} gives false.
                var versionCheck = root.BoolOrDefault ("canVote", false);

                return new DataResult<bool> (versionCheck);
            }
        }


        /// <summary>
        /// Returns the cached account status when one exists, is valid and invalidate is false;
        /// otherwise fetches a fresh one for the current user and stores it in the model.
        /// </summary>
        public async Task<DataResult<AccountStatus>> GetAccountStatusAsync (OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            if (AppContext.DataModel.AccountStatus != null) {
                // PublishAppAsync and PublishSoftDeviceAsync set IsValid to false after a user's
                // first publish, which forces the next call here to go to the server even without
                // invalidate.
                if (AppContext.DataModel.AccountStatus.IsValid && !invalidate) {
                    return new DataResult<AccountStatus> (AppContext.DataModel.AccountStatus);
                }
            }
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // The email argument is null and the username comes from AppContext, so this
                    // always asks about the signed-in user; GetAccountStatusWithEmailAsync fills
                    // the other argument instead.
                    var apiResult = await CloudClient.GetAccountStatusAsync (null, AppContext.CurrentUserUsername,
                                                                             ctx.CancelToken, invalidate);
                    if (apiResult.Data != null) {
                        var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        // The assignment expression both replaces the cached status and returns
                        // the new object as the step's result.
                        return AppContext.DataModel.AccountStatus = new AccountStatus (root);
                    }
                    throw new Exception ("AccountStatus data result is null");
                });
                return new DataResult<AccountStatus> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Looks up account status by email rather than username. The result is not written to the
        /// model, so it never replaces the signed-in user's cached status.
        /// </summary>
        public async Task<DataResult<AccountStatus>> GetAccountStatusWithEmailAsync (string email, OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetAccountStatusAsync (email, null,
                                                                             ctx.CancelToken, invalidate);
                    if (apiResult.Data != null) {
                        var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        return new AccountStatus (root);
                    }
                    throw new Exception ("AccountStatus data result is null");
                });
                return new DataResult<AccountStatus> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Signs in with args and, on success, records the new session locally and gives its access
        /// token to the REST client.
        /// </summary>
        public async Task<DataResult<Session>> LoginAsync (LoginArgs args, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.LoginAsync (args, ctx.CancelToken);
                    if (apiResult.Data != null) {
                        var session = new Session (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                        // The local model receives the username, the email from args, the access
                        // token, the session id and the Pfx and CrtChain values of the session,
                        // all before the step returns.
                        AppContext.LocalDataModel.ActionLoginOk (session.Username, args.Email, session.UserAccessToken, session.Id,
                                                                 session.Pfx, session.CrtChain);
                        // After this line every later CloudClient call carries the new session's
                        // token; a failed login leaves the previous token in place because this
                        // line is never reached.
                        CloudClient.SetAuthToken (session.UserAccessToken);
                        return session;
                    }
                    throw new Exception ("LoginAsync data result is null");
                });
                return new DataResult<Session> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Rotates the login and returns the parsed JSON as is. Unlike LoginAsync, it neither
        /// records anything locally nor calls SetAuthToken, so the caller must apply anything in
        /// the result itself.
        /// </summary>
        public async Task<DataResult<JObject>> LoginRotateAsync (OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.LoginRotateAsync (ctx.CancelToken);
                    if (apiResult.Data != null) {
                        return JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                    }
                    throw new Exception ("LoginRotateAsync data result is null");
                });
                return new DataResult<JObject> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Requests that verification codes be sent, as described by args. Success means exactly
        /// HTTP 200: a 204 or any other status gives false even though no exception occurred.
        /// </summary>
        public async Task<DataResult<bool>> SendVerificationCodesAsync (JObject args, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.SendVerificationCodesAsync (args, ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Same client method as SendVerificationCodesAsync, with newSession passed as an extra
        /// argument so the request runs under that session rather than the current one.
        /// </summary>
        public async Task<DataResult<bool>> SendCompleteAccountCodesAsync (JObject args, Session newSession, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.SendVerificationCodesAsync (args, ctx.CancelToken, newSession);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Checks whether username is already taken, always asking the client to invalidate so a
        /// cached answer is not reused.
        /// </summary>
        public async Task<DataResult<bool>> UserNameInUseAsync (string username, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetUsernameStatusAsync (username, ctx.CancelToken, true);
                    if (apiResult.Data != null) {
                        dynamic root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        // The explicit bool cast throws when "inUse" is missing or not
                        // convertible, which fails the step rather than reporting the name as
                        // free.
                        return (bool)root ["inUse"];
                    }
                    throw new Exception ("UserNameInUse data result is null");
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Creates an account and returns the Session the server issues. Nothing is recorded
        /// locally and no auth token is set; CompleteAccountAsync and SendCompleteAccountCodesAsync
        /// take this Session as newSession.
        /// </summary>
        public async Task<DataResult<Session>> CreateAccountAsync (string email, string phone, string sessionName, JObject hwId, string platform, string country,
                                                                   OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CreateAccountAsync (email, phone, sessionName, hwId,
                                                                          platform, country, ctx.CancelToken);
                    if (apiResult.Data != null) {
                        return new Session (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("CreateAccountAsync data result is null");
                });
                return new DataResult<Session> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks for a temporary password to be generated for email. A null payload makes the step
        /// return null instead of throwing, so success with no data reaches the caller as a
        /// DataResult holding null.
        /// </summary>
        public async Task<DataResult<GenerateTempPasswordResult>> GenerateTempPasswordAsync (string email, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GenerateTempPasswordAsync (email, ctx.CancelToken, false);
                    if (apiResult.Data != null) {
                        return new GenerateTempPasswordResult (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    return null;
                });
                return new DataResult<GenerateTempPasswordResult> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches the signed-in user's private account information and parses it into
        /// UserAccountInfo.
        /// </summary>
        public async Task<DataResult<UserAccountInfo>> GetAccountInfoAsync (OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetAccountInfoAsync (ctx.CancelToken, invalidate);
                    if (apiResult.Data != null) {
                        return new UserAccountInfo (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetAccountInfo data result is null");
                });
                return new DataResult<UserAccountInfo> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Finishes account setup under newSession with the name, password and both verification
        /// codes. The email argument is not passed to the client.
        /// </summary>
        public async Task<DataResult<bool>> CompleteAccountAsync (string email, string fullName, string password, string emailCode, string phoneCode,
                                                                  OnErrorHandler onError, CancellationToken ctoken, Session newSession)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var result = await CloudClient.CompleteAccountAsync (fullName, password, emailCode, phoneCode, ctx.CancelToken, newSession);
                    // The username is recorded locally only when the status is 200 and a body is
                    // present; a 200 with no body still returns true but records nothing.
                    if (result.StatusCode == 200 && result.Data != null) {
                        var data = JsonConvert.DeserializeObject<JObject> ((string)result.Data);
                        AppContext.LocalDataModel.ActionCompleteAccountOk ((string)data ["username"]);
                    }
                    return result.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Saves publicInfo for username, refreshes the showroom copy of the profile, and returns
        /// the "iconURI" from the update response.
        /// </summary>
        public async Task<DataResult<string>> UpdateUserPublicInfoAsync (string username, UserPublicInfo publicInfo,
                                                                         OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var result = await CloudClient.UpdateUserPublicInfoAsync (username, publicInfo, ctx.CancelToken);
                    // The refresh passes a null error handler, a count of 20 and invalidate true;
                    // its DataResult is not used, and it runs before the update response is
                    // parsed.
                    await ShowroomGetUserPublicInfoAsync(null, username, 20, ctoken, true);

                    // Data must be a JSON object string; the returned value is null when "iconURI"
                    // is absent, because casting a missing token to string gives null.
                    var jObject = JObject.Parse((string)result.Data);
                    return (string)jObject["iconURI"];
                });
                return new DataResult<string> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Records acceptance of the terms; true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> AgreeToTermsAsync (OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.AgreeToTermsAsync (ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Changes the account email from args; as with the other private-info calls, success means
        /// HTTP 200 and nothing is cached locally.
        /// </summary>
        public async Task<DataResult<bool>> ChangeEmailAsync (ChangeUserPrivateInfoArgs args, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.ChangeEmailAsync (args, ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Changes the password from args; true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> ChangePasswordAsync (ChangeUserPrivateInfoArgs args, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.ChangePasswordAsync (args, ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Changes the phone number from args; true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> ChangePhoneAsync (ChangeUserPrivateInfoArgs args, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.ChangePhoneAsync (args, ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Sends the notification settings as JSON; true only for HTTP 200.
        /// GetNotificationSettingsAsync reads them back.
        /// </summary>
        public async Task<DataResult<bool>> PutNotificationSettingsAsync (NotificationSettings settings, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.PutNotificationSettingsAsync (settings.ToJson(), ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Reads the notification settings and parses them into NotificationSettings; a null body
        /// fails the step.
        /// </summary>
        public async Task<DataResult<NotificationSettings>> GetNotificationSettingsAsync (OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetNotificationSettingsAsync (ctx.CancelToken);
                    if (apiResult.Data != null) {
                        return new NotificationSettings (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetNotificationSettings data result is null");
                });
                return new DataResult<NotificationSettings> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Changes the time zone from args; true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> ChangeTimezoneAsync (ChangeUserPrivateInfoArgs args, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.ChangeTimezoneAsync (args, ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Resets the password from args; true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> ResetPasswordAsync (ChangeUserPrivateInfoArgs args, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.ResetPasswordAsync(args, ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Sends settings.ToJson through the same client method as PutNotificationSettingsAsync and
        /// reports true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> SaveUserAccountSettings(UserAccountInfoSettings settings,
                                                                    OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.PutNotificationSettingsAsync (settings.ToJson (), ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the service to prepare the user's personal data; true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> RequestPersonalDataAsync (OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.RequestPersonalData (ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Shared by the studio write methods: turns a JSON string into a StudioResponse, or throws
        /// with context prefixed to the message, so CloneApp gives "CloneApp data result is null".
        /// </summary>
        private static StudioResponse ParseStudioResponse (object data, string context)
        {
            if (data != null) {
                return new StudioResponse (JsonConvert.DeserializeObject<JObject> ((string)data));
            }
            throw new Exception (context + " data result is null");
        }

        /// <summary>
        /// Fetches an app's source for username at releaseStatus and returns it as a plain JObject
        /// without wrapping it in a model type.
        /// </summary>
        public async Task<DataResult<JObject>> GetAppSourceAsync (
            string name, string username, string releaseStatus,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetAppSourceAsync (
                        name, username, releaseStatus,
                        ctoken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                    }
                    throw new Exception ("AppSource data result is null");
                });
                return new DataResult<JObject> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches the app templates available to username and converts them with ToObject, so
        /// DAppTemplate is filled by Json.NET's normal property mapping rather than by a JObject
        /// constructor.
        /// </summary>
        public async Task<DataResult<List<DAppTemplate>>> GetDScriptAppTemplatesAsync (
            string username,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetDScriptAppTemplatesAsync (
                        username, ctoken, invalidate
                    );
                    if (apiResult.Data != null) {
                        // The payload must be a top-level JSON array; DeserializeObject<JArray>
                        // throws on an object body.
                        return JsonConvert.DeserializeObject<JArray> ((string)apiResult.Data).ToObject<List<DAppTemplate>> ();
                    }
                    throw new Exception ("DScriptDependencies data result is null");
                });
                return new DataResult<List<DAppTemplate>> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches what appName needs for username and wraps the response in DAppSupport.
        /// </summary>
        public async Task<DataResult<DAppSupport>> GetDScriptDependenciesAsync (
            string username,
            string appName,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetDScriptDependenciesAsync (
                        username, appName, ctoken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new DAppSupport (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("DScriptDependencies data result is null");
                });
                return new DataResult<DAppSupport> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches a soft device definition for name, username and version and maps it with
        /// ToObject, so property names in the JSON must match DAppSoftDeviceDef.
        /// </summary>
        public async Task<DataResult<DAppSoftDeviceDef>> GetDScriptSoftDeviceDetailAsync (
            string name, string username, string version,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetDScriptSoftDeviceDetailAsync (
                        name, username, version,
                        ctoken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data).ToObject<DAppSoftDeviceDef> ();
                    }
                    throw new Exception ("DScriptSoftDeviceDetail data result is null");
                });
                return new DataResult<DAppSoftDeviceDef> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Saves appSource under name; force is forwarded to the client, and the reply is parsed
        /// through ParseStudioResponse.
        /// </summary>
        public async Task<DataResult<StudioResponse>> SaveAppSourceAsync (
            string name, JObject appSource, bool force,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.SaveAppSourceAsync (
                        name, appSource, force,
                        ctoken, invalidate
                    );
                    return ParseStudioResponse(apiResult.Data, "SaveAppSource");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Abandons the named soft device. The response is ignored and the step returns true
        /// whenever the client call completes without throwing.
        /// </summary>
        public async Task<DataResult<bool>> AbandonSoftDeviceAsync (
            string name,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.AbandonSoftDeviceAsync (
                        name,
                        ctx.CancelToken
                    );
                    return true;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Checks a studio app name change and returns the server's verdict as StudioNameCheck. The
        /// client receives newName before oldName, the reverse of this method's own parameter
        /// order.
        /// </summary>
        public async Task<DataResult<StudioNameCheck>> CheckStudioAppNameAsync(string oldName, string newName, bool forPublish,
                                                                               OnErrorHandler onError,
                                                                               CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker(ctoken)) {
                broker.Add(async (ctx, prevData) => {
                    var apiResult = await CloudClient.CheckAppNameAsync(newName, oldName,  forPublish,
                                                                        ctx.CancelToken, invalidate);
                    if (apiResult.Data != null) {
                        return new StudioNameCheck (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception("CheckAppName data result is null");
                });
                return new DataResult<StudioNameCheck>(await broker.ExecAsync(onError));
            }
        }

        /// <summary>
        /// Same check as CheckStudioAppNameAsync for soft devices; newName again goes to the client
        /// first.
        /// </summary>
        public async Task<DataResult<StudioNameCheck>> CheckSoftDeviceNameAsync (
            string oldName, string newName, bool forPublish,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CheckSoftDeviceNameAsync (
                        newName, oldName, forPublish,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioNameCheck (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("CheckSoftDeviceName data result is null");
                });
                return new DataResult<StudioNameCheck> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Copies app sourceName at version into a new app called newName and returns the studio
        /// response.
        /// </summary>
        public async Task<DataResult<StudioResponse>> CloneAppAsync (string sourceName, string version, string newName,
                                                                     OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CloneAppAsync (sourceName, version, newName, ctx.CancelToken);
                    return ParseStudioResponse(apiResult.Data, "CloneApp");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Creates a soft device from templateName, with the given manufacturer, model, bridge,
        /// protocol and softDevice content all forwarded unchanged.
        /// </summary>
        public async Task<DataResult<StudioResponse>> CreateSoftDeviceFromTemplateAsync (string templateName, string newName,
                                                                                         string manufacturer, string model,
                                                                                         string bridgeName, string protocolId,
                                                                                         JObject softDevice,
                                                                                         OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CreateSoftDeviceFromTemplateAsync (
                        templateName, newName, manufacturer, model, bridgeName, protocolId, softDevice,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "CreateSoftDeviceFromTemplate");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Forks a public soft device at version into the user's studio.
        /// </summary>
        public async Task<DataResult<StudioResponse>> ForkPublicSoftDeviceAsync(string softDeviceName, string version,
                                                                       OnErrorHandler onError,CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ForkPublicSoftDeviceAsync (softDeviceName, version,
                                                                                 ctx.CancelToken);
                    return ParseStudioResponse(apiResult.Data, "ForkPublicSoftDevice");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the service to generate a soft device for the device identified by hwId on
        /// bridgeName, using the supplied names and model fields.
        /// </summary>
        public async Task<DataResult<StudioResponse>> GenerateSoftDeviceAsync (JObject hwId, string bridgeName,
                                                                               string newName, string manufacturer,
                                                                               string model,
                                                                               string modelNumber,
                                                                               OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GenerateSoftDeviceAsync (hwId, bridgeName, newName, manufacturer, model,
                                                                               modelNumber, ctx.CancelToken);
                    return ParseStudioResponse (apiResult.Data, "GenerateSoftDevice");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Lists existing soft device templates. Unlike most getters, a null payload or a missing
        /// "templates" key gives an empty list rather than a failure.
        /// </summary>
        public async Task<DataResult<List<StudioExistingDeviceTemplate>>> GetExistingSoftDeviceTemplatesAsync (
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetExistingSoftDeviceTemplatesAsync (
                        ctx.CancelToken, invalidate
                    );
                    // The list is created before the null checks so that every path through the
                    // step returns a list, never null.
                    var result = new List<StudioExistingDeviceTemplate> ();
                    if (apiResult.Data != null) {
                        var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        if (root ["templates"] != null) {
                            foreach (var item in (JArray)root ["templates"]) {
                                result.Add (new StudioExistingDeviceTemplate ((JObject)item));
                            }
                        }
                    }
                    return result;
                });
                return new DataResult<List<StudioExistingDeviceTemplate>> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Finds the soft device that matches the named home device.
        /// </summary>
        public async Task<DataResult<StudioSoftDeviceMatch>> GetMatchingSoftDeviceAsync (

            string homeDeviceName,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetMatchingSoftDeviceAsync (
                        homeDeviceName, ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioSoftDeviceMatch (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetMatchingSoftDevice data result is null");
                });
                return new DataResult<StudioSoftDeviceMatch> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Returns the raw content of soft device name at version as a JObject.
        /// </summary>
        public async Task<DataResult<JObject>> GetSoftDeviceContentAsync (
            string name, string version,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetSoftDeviceContentAsync (
                        name, version,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                    }
                    throw new Exception ("GetSoftDeviceContent data result is null");
                });
                return new DataResult<JObject> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches the content of one template for the given protocol and bridge, parsed into
        /// StudioSoftDeviceTemplateContent.
        /// </summary>
        public async Task<DataResult<StudioSoftDeviceTemplateContent>> GetSoftDeviceTemplateContentAsync (

            string templateName,
            string protocolName,
            string bridgeName,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetSoftDeviceTemplateContentAsync (
                        templateName,
                        protocolName,
                        bridgeName,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioSoftDeviceTemplateContent (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetSoftDeviceTemplateContent data result is null");
                });
                return new DataResult<StudioSoftDeviceTemplateContent> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Lists soft device templates for a protocol and bridge. A null payload or a missing
        /// "templates" key yields an empty list, as in GetExistingSoftDeviceTemplatesAsync.
        /// </summary>
        public async Task<DataResult<List<StudioSoftDeviceTemplate>>> GetSoftDeviceTemplatesAsync (

            string protocolId,
            string bridgeName,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetSoftDeviceTemplatesAsync (
                        protocolId,
                        bridgeName,
                        ctx.CancelToken, invalidate
                    );
                    var result = new List<StudioSoftDeviceTemplate> ();
                    if (apiResult.Data != null) {
                        var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        if (root ["templates"] != null) {
                            foreach (var item in (JArray)root ["templates"]) {
                                result.Add (new StudioSoftDeviceTemplate ((JObject)item));
                            }
                        }
                    }
                    return result;
                });
                return new DataResult<List<StudioSoftDeviceTemplate>> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches studio detail for the named app.
        /// </summary>
        public async Task<DataResult<StudioAppDetail>> GetStudioAppDetailAsync (
            string name,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetStudioAppDetailsAsync (
                        name, ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioAppDetail (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetStudioAppDetail data result is null");
                });
                return new DataResult<StudioAppDetail> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches the change history of app name at version.
        /// </summary>
        public async Task<DataResult<StudioAppHistory>> GetStudioAppHistoryAsync (
            string name, string version,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetStudioAppHistoryAsync (
                        name, version,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioAppHistory (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetStudioAppHistory data result is null");
                });
                return new DataResult<StudioAppHistory> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Lists studio reviews as Post objects read from "reviews"; a null payload or a missing
        /// key gives an empty list, and each entry must be a JSON object.
        /// </summary>
        public async Task<DataResult<List<Post>>> GetStudioReviewsAsync(
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetStudioReviewsAsync (
                        ctx.CancelToken, invalidate
                    );
                    var result = new List<Post> ();
                    if (apiResult.Data != null) {
                        var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        if (root ["reviews"] != null) {
                            foreach (var item in (JArray)root ["reviews"]) {
                                result.Add (new Post ((JObject)item));
                            }
                        }
                    }
                    return result;
                });
                return new DataResult<List<Post>> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches studio detail for the named soft device.
        /// </summary>
        public async Task<DataResult<StudioSoftDeviceDetail>> GetStudioSoftDeviceDetailAsync (
            string name,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetStudioSoftDeviceDetailAsync (
                        name, ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioSoftDeviceDetail (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetStudioSoftDeviceDetail data result is null");
                });
                return new DataResult<StudioSoftDeviceDetail> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches the change history of soft device name at version.
        /// </summary>
        public async Task<DataResult<StudioDeviceHistory>> GetStudioSoftDeviceHistoryAsync (
            string name, string version,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetStudioSoftDeviceHistoryAsync (
                        name, version,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioDeviceHistory (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetStudioSoftDeviceHistory data result is null");
                });
                return new DataResult<StudioDeviceHistory> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches the studio statistics for the signed-in user.
        /// </summary>
        public async Task<DataResult<StudioStats>> GetStudioStatsAsync (
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetStudioStatsAsync (
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new StudioStats (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetStudioStats data result is null");
                });
                return new DataResult<StudioStats> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Requests upload credentials for a cover video of dAppName with the given dimensions and
        /// rotation.
        /// </summary>
        public async Task<DataResult<StudioVideoUploadCredential>> GetDAppVideoUploadCredentialAsync (
            string dAppName, uint width, uint height, int rotation,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // The request is built inside the step. For width 1920, height 1080 and
                    // rotation 90 it is
                    // {"mediaType":"coverVideo","resolution":"1920x1080","rotation":"90"};
                    // rotation is sent as a string.
                    var fuJsonRequest = new JObject () {
                        { "mediaType", "coverVideo" },
                        { "resolution", String.Format("{0}x{1}", width, height) },
                        { "rotation", String.Format ("{0}", rotation) }
                    };
                    var apiResult = await CloudClient.GetUploadCredentialAsync (dAppName, fuJsonRequest,
                                                                                ctx.CancelToken, invalidate);
                    if (apiResult.Data != null) {
                        return new StudioVideoUploadCredential (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetUploadCredential data result is null");
                });
                return new DataResult<StudioVideoUploadCredential> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Runs the server's pre-publish check for an app and returns its findings without
        /// publishing anything.
        /// </summary>
        public async Task<DataResult<StudioAppPrePublish>> PrepublishAppCheckAsync (
            string name,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.PrepublishAppCheckAsync (
                        name,
                        ctx.CancelToken
                    );
                    if (apiResult.Data != null) {
                        return new StudioAppPrePublish (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("PrepublishAppCheck data result is null");
                });
                return new DataResult<StudioAppPrePublish> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Runs the server's pre-publish check for a soft device.
        /// </summary>
        public async Task<DataResult<SoftDevicePrePublish>> PrepublishSoftDeviceCheckAsync (
            string name,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.PrepublishSoftDeviceCheckAsync (
                        name,
                        ctx.CancelToken
                    );
                    if (apiResult.Data != null) {
                        return new SoftDevicePrePublish (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("PrepublishSoftDeviceCheck data result is null");
                });
                return new DataResult<SoftDevicePrePublish> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Publishes the app and, when the server says this was the user's first publish, marks the
        /// cached account status stale.
        /// </summary>
        public async Task<DataResult<PublishResponse>> PublishAppAsync (
            string name,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.PublishAppAsync (
                        name,
                        ctx.CancelToken
                    );
                    if (apiResult.Data != null) {
                        var response = new PublishResponse (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                        // Setting IsValid to false makes the next GetAccountStatusAsync refetch,
                        // so status that depends on having published becomes visible. With no
                        // cached status there is nothing to mark.
                        if ((AppContext.DataModel.AccountStatus != null) && response.FirstUserPublish) {
                            AppContext.DataModel.AccountStatus.IsValid = false;
                        }
                        return response;
                    }
                    throw new Exception ("PublishAppAsync data result is null");
                });
                return new DataResult<PublishResponse> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Publishes a soft device; breakCompatibility is forwarded to the client. The
        /// first-publish handling matches PublishAppAsync.
        /// </summary>
        public async Task<DataResult<PublishResponse>> PublishSoftDeviceAsync (
            string name, bool breakCompatibility,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.PublishSoftDeviceAsync (
                        name, breakCompatibility,
                        ctx.CancelToken
                    );
                    if (apiResult.Data != null) {
                        var response = new PublishResponse (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                        if ((AppContext.DataModel.AccountStatus != null) && response.FirstUserPublish) {
                            AppContext.DataModel.AccountStatus.IsValid = false;
                        }
                        return response;
                    }
                    throw new Exception ("PublishSoftDeviceAsync data result is null");
                });
                return new DataResult<PublishResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Regenerates deviceName for bridgeName; force is forwarded and the reply is parsed as a
        /// StudioResponse.
        /// </summary>
        public async Task<DataResult<StudioResponse>> RegenerateSoftDeviceAsync (
            string deviceName, string bridgeName, bool force,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RegenerateSoftDeviceAsync (
                        deviceName, bridgeName, force,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "RegenerateSoftDevice");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Removes the studio app. The client's response is ignored; true means only that the call
        /// did not throw.
        /// </summary>
        public async Task<DataResult<bool>> RemoveAppAsync(
            string name,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RemoveAppAsync (
                        name,
                        ctx.CancelToken
                    );
                    return true;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Removes the studio soft device; success is judged the same way as in RemoveAppAsync.
        /// </summary>
        public async Task<DataResult<bool>> RemoveSoftDeviceAsync(
            string name,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RemoveSoftDeviceAsync (
                        name,
                        ctx.CancelToken
                    );
                    return true;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Renames a studio app and returns the server's StudioResponse for the new name.
        /// </summary>
        public async Task<DataResult<StudioResponse>> RenameAppAsync (
           string name, string newName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RenameAppAsync (
                        name, newName,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "RenameApp");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Renames a soft device and also sends its manufacturer and model.
        /// </summary>
        public async Task<DataResult<StudioResponse>> RenameSoftDeviceAsync(
           string name, string newName, string manufacturer, string model,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RenameSoftDeviceAsync (
                        name, newName, manufacturer, model,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "RenameSoftDevice");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Discards unsaved app changes; force is forwarded to the client.
        /// </summary>
        public async Task<DataResult<StudioResponse>> RevertAppChangesAsync (
            string name, bool force,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RevertAppChangesAsync (
                        name, force,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "RevertAppChanges");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Discards unsaved soft device changes; force is forwarded to the client.
        /// </summary>
        public async Task<DataResult<StudioResponse>> RevertSoftDeviceChangesAsync (
            string name, bool force,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RevertSoftDeviceChangesAsync (
                        name, force,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "RevertSoftDeviceChanges");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Saves softDevice under name; force is forwarded and the reply goes through
        /// ParseStudioResponse.
        /// </summary>
        public async Task<DataResult<StudioResponse>> SaveSoftDeviceAsync (
            string name, JObject softDevice, bool force,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.SaveSoftDeviceAsync (
                        name, softDevice, force,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "SaveSoftDevice");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Saves the app's public information. The body is serialized inside the step, so it
        /// reflects publicInfo as it is when the step runs.
        /// </summary>
        public async Task<DataResult<StudioResponse>> SaveAppPublicInfoAsync (
            string name, StudioAppPublicInfo publicInfo,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var body = publicInfo.ToJson ();

                    var apiResult = await CloudClient.SaveAppPublicInfoAsync (
                        name, body,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "SaveAppPublicInfo");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Saves a soft device's public information, serialized inside the step as in
        /// SaveAppPublicInfoAsync.
        /// </summary>
        public async Task<DataResult<StudioResponse>> SaveSoftDevicePublicInfoAsync (
            string name, StudioSoftDevicePublicInfo publicInfo,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var body = publicInfo.ToJson ();

                    var apiResult = await CloudClient.SaveSoftDevicePublicInfoAsync (
                        name, body,
                        ctx.CancelToken
                    );
                    return ParseStudioResponse(apiResult.Data, "SaveSoftDevicePublicInfo");
                });
                return new DataResult<StudioResponse> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Unpublishes the app. The response is ignored; true means only that the call completed
        /// without an exception.
        /// </summary>
        public async Task<DataResult<bool>> UnpublishAppAsync (
            string name,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.UnpublishAppAsync (
                        name,
                        ctx.CancelToken
                    );
                    return true;
                });
                return new DataResult<bool> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Read by the methods here for cached data such as feeds, icons, the app profile and
        /// action items.
        /// </summary>
        private DataModel CloudCache {
            get { return AppContext.DataModel; }
        }

        /// <summary>
        /// Public accessor returning the same model object as CloudCache.
        /// </summary>
        public DataModel Model {
            get { return AppContext.DataModel; }
        }

        /// <summary>
        /// The REST client used by most steps; LoginAsync changes its auth token, which affects
        /// every later call through this property.
        /// </summary>
        private Client CloudClient {
            get { return AppContext.Client; }
        }

        /// <summary>
        /// The async client, used for follow, app and device control, and proxy mapping.
        /// ExecDeviceCommandAsync and SetDevicePvarAsync reach the same object through
        /// AppContext.AsyncClient.
        /// </summary>
        private SwitcherClient ProxyClient {
            get { return AppContext.AsyncClient; }
        }

        public DataBroker ()
        {
        }

        /// <summary>
        /// Looks for id among the entries of a dictionary change event and returns the matching
        /// value through item. Entries in NewItems are searched first; OldItems are searched only
        /// when no new entry matched.
        /// </summary>
        private bool DictionaryItemChanged<K, V> (K id, NotifyCollectionChangedEventArgs args, out V item)
        {
            bool found = false;
            // item is set to default first so it has a defined value on the not-found path, where
            // the method returns false.
            item = default (V);

            if (args.NewItems != null) {
                // Every element of NewItems must be a KeyValuePair<K,V>; any other element type
                // makes the foreach cast throw InvalidCastException.
                foreach (KeyValuePair<K,V> newItem in args.NewItems) {
                    K newKey = newItem.Key;
                    if (newKey.Equals (id)) {
                        item = newItem.Value;
                        found = true;
                        break;
                    }
                }
            }

            // Because old items are checked only when no new item matched, a replace event that
            // carries the key in both lists returns the new value. For example, replacing key 5
            // from "a" to "b" yields "b".
            if ((!found) && args.OldItems != null) {
                foreach (KeyValuePair<K,V> oldItem in args.OldItems) {
                    K oldKey = oldItem.Key;
                    if (oldKey.Equals (id)) {
                        item = oldItem.Value;
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Every public operation gets its broker here, so each broker's id is recorded in
        /// BrokerIds while it is in use.
        /// </summary>
        private CloudBroker CreateBroker (CancellationToken ctoken)
        {
            var broker = new CloudBroker (this, ctoken);
            BrokerIds.Add (broker.Id);
            return broker;
        }

        /// <summary>
        /// Removes the id that CreateBroker recorded. List.Remove deletes only the first matching
        /// entry and does nothing when the id is absent.
        /// </summary>
        public void DeregisterBroker (CloudBroker broker)
        {
            BrokerIds.Remove (broker.Id);
        }

        /// <summary>
        /// Ids of brokers created by CreateBroker and not yet deregistered.
        /// </summary>
        private List<long> BrokerIds = new List<long> ();


        /// <summary>
        /// Uploads blob and turns the JSON reply into a Blob description; both UploadBlobAsync
        /// overloads end up here.
        /// </summary>
        private async Task<object> InternalUploadBlobAsync (ICloudCallContext ctx, Stream blob)
        {
            var apiResult = await CloudClient.UploadBlobAsync (blob, ctx.CancelToken);
            if (apiResult.Data != null) {
                return new Blob (JObject.Parse ((string)apiResult.Data));
            }
            throw new Exception ("Upload Blob data result was null");
        }

        /// <summary>
        /// Convenience overload for text content: writes the string into a memory stream and
        /// uploads that through the stream overload.
        /// </summary>
        public async Task<DataResult<Blob>> UploadBlobAsync (string blob,
                                                             OnErrorHandler onError, CancellationToken ctoken)
        {
            using (MemoryStream stream = new MemoryStream()) {
                // StreamWriter(Stream) encodes as UTF-8 without a byte order mark, so the uploaded
                // bytes are the UTF-8 form of blob. Disposing the writer also closes the
                // MemoryStream, which is why the upload is awaited inside both using blocks.
                using (StreamWriter writer = new StreamWriter(stream)) {
                    writer.Write (blob);
                    // Flush pushes the buffered characters into the stream; without it the stream
                    // could still be empty when the upload reads it.
                    writer.Flush ();
                    // After writing, the position sits at the end of the stream; rewinding to 0
                    // lets the client read the content from the start.
                    stream.Position = 0;

                    return await UploadBlobAsync (stream, onError, ctoken);
                }
            }
        }

        /// <summary>
        /// Uploads the stream as is, from its current position; the caller keeps ownership and this
        /// method does not dispose it.
        /// </summary>
        public async Task<DataResult<Blob>> UploadBlobAsync (Stream blob,
                                                             OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalUploadBlobAsync (ctx, blob);
                    }
                );
                return new DataResult<Blob> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Uploads an image and parses the reply into the same Blob type that blob uploads use.
        /// </summary>
        private async Task<object> InternalUploadImageAsync (ICloudCallContext ctx, Stream image)
        {
            var apiResult = await CloudClient.UploadImageAsync (image, ctx.CancelToken);
            if (apiResult.Data != null) {
                return new Blob (JObject.Parse ((string)apiResult.Data));
            }
            throw new Exception ("Upload Image data result was null");
        }

        /// <summary>
        /// Uploads image through InternalUploadImageAsync; the caller keeps ownership of the
        /// stream.
        /// </summary>
        public async Task<DataResult<Blob>> UploadImageAsync (Stream image,
                                                              OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalUploadImageAsync (ctx, image);
                    }
                );
                return new DataResult<Blob> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the service for the session entry point and returns its "uri" with "/v4" appended
        /// as a string.
        /// </summary>
        public async Task<DataResult<string>> GetSessionEntryPointAsync (OnErrorHandler onError,
                                                                       CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetSessionEntryPoint (ctx.CancelToken);
                    if (apiResult.Data != null) {
                        var replicaInfo = JObject.Parse ((string)apiResult.Data);
                        // A "uri" value of X becomes X followed by "/v4"; if "uri" is missing the
                        // cast gives null and the result is just "/v4".
                        return (string)replicaInfo ["uri"] + "/v4";
                    }
                    throw new Exception ("GetSessionEntryPoint result was null");
                });

                return new DataResult<string> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the service for the web entry point of the given type and returns its "baseUri" as
        /// a Uri.
        /// </summary>
        public async Task<DataResult<Uri>> GetWebDomainEntryPointAsync (string type,
                                                                        OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetWebDomainEntryPointAsync (type, ctx.CancelToken);
                    if (apiResult.Data != null) {
                        var replicaInfo = JObject.Parse ((string)apiResult.Data);
                        // The Uri constructor throws for a null, relative or malformed "baseUri",
                        // which fails the step instead of returning a partial value.
                        return new Uri ((string)replicaInfo ["baseUri"]);
                    }
                    throw new Exception ("GetWebDomainEntryPointAsync result was null");
                });

                return new DataResult<Uri> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Calls the version check endpoint and parses the reply into CheckVersionResponse; a null
        /// payload throws.
        /// </summary>
        private async Task<object> InternalCheckVersionAsync (ICloudCallContext ctx)
        {
            var apiResult = await CloudClient.CheckVersionAsync (ctx.CancelToken);
            if (apiResult.Data != null) {
                return new CheckVersionResponse (JObject.Parse ((string)apiResult.Data));
            }
            throw new Exception ("Check Version data response was null");
        }

        /// <summary>
        /// Runs the version check inside a broker so it gets the same cancel and error handling as
        /// the other calls.
        /// </summary>
        public async Task<DataResult<CheckVersionResponse>> CheckVersionAsync( OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalCheckVersionAsync (ctx);
                    }
                );
                return new DataResult<CheckVersionResponse> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Registers the bridge described by bridge and returns the server's JSON reply. The outer
        /// ctoken is passed to the client directly.
        /// </summary>
        public async Task<DataResult<JObject>> AddBridgeAsync(JObject bridge, OnErrorHandler onError,
                                                              CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        var apiResult = await CloudClient.AddBridgeAsync (bridge, ctoken);
                        if (apiResult.Data != null) {
                            return JObject.Parse ((string)apiResult.Data);
                        }
                        throw new Exception ("AddBridge data result was null");
                    }
                );
                return new DataResult<JObject> (await broker.ExecAsync (onError));
            }
        }
        
        
        /// <summary>
        /// Asks the proxy client to start reporting the devices behind controllerId on the given
        /// bridge and protocol; its JObject result is returned unchanged.
        /// </summary>
        private async Task<object> InternalStartReportControllerDevicesAsync (
            ICloudCallContext ctx,
            string bridgeName, 
            string protocolId, 
            string controllerId)
        {
            return await ProxyClient.StartReportControllerDevicesAsync (bridgeName, protocolId, controllerId, ctx.CancelToken);
        }
        
        /// <summary>
        /// Wraps InternalStartReportControllerDevicesAsync in a broker;
        /// StopReportControllerDevicesAsync undoes it with the same three identifiers.
        /// </summary>
        public async Task<DataResult<JObject>> StartReportControllerDevicesAsync (
            string bridgeName, 
            string protocolId, 
            string controllerId, 
            OnErrorHandler onError, 
            CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalStartReportControllerDevicesAsync (
                            ctx,
                            bridgeName, 
                            protocolId, 
                            controllerId); 
                    }
                );
                return new DataResult<JObject> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Stops the reporting started by StartReportControllerDevicesAsync for the same bridge,
        /// protocol and controller.
        /// </summary>
        public async Task<DataResult<JObject>> StopReportControllerDevicesAsync (
            string bridgeName, 
            string protocolId, 
            string controllerId, 
            OnErrorHandler onError, 
            CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.StopReportControllerDevicesAsync (
                            bridgeName, 
                            protocolId, 
                            controllerId, 
                            ctx.CancelToken);
                    }
                );
                return new DataResult<JObject> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches activities and merges them into the user's activity or alert feed in the model,
        /// returning how many entries were stored or changed. FindActivityFeedAsync and
        /// GetActivityFeedAsync both run through here.
        /// </summary>
        private async Task<object> InternalFindActivityFeedAsync (
            ICloudCallContext ctx,
            DateTime? startTime, long? startOrder,
            DateTime? endTime, long? endOrder, bool? alertsOnly,
            int? count, bool invalidate)
        {
            var apiResult = await CloudClient.FindActivityFeedAsync (startTime, startOrder,
                                                                     endTime, endOrder, alertsOnly,
                                                                     count, ctx.CancelToken, invalidate);
            int changedCnt = 0;
            if (apiResult.Data != null) {
                var root = JsonConvert.DeserializeObject<JObject>((string)apiResult.Data);
                // The response must contain an "activities" array; when it is missing, array is
                // null and the loops below throw NullReferenceException.
                var array = root["activities"] as JArray;

                // Whether the time range is open is decided only by startTime and endTime;
                // startOrder and endOrder alone do not switch to the merge branch.
                if ((startTime == null) && (endTime == null)) {
                    // Don't have a time range so this is the only answer we have.
                    // Replace existing list with what we have.
                    var activities = new List<Activity>();
                    foreach (JObject activity in array) {
                        activities.Add(new Activity(activity));
                    }
                    // A null alertsOnly counts as false, so only an explicit true writes the alert
                    // feed.
                    if ((alertsOnly != null) && (bool)alertsOnly) {
                        ctx.Model.ActionSetAlertFeed(activities);
                    } else {
                        ctx.Model.ActionSetActivityFeed(activities);
                    }
                    // In replace mode the count is the number of activities received; for example
                    // 12 activities give 12, even if most were already cached.
                    changedCnt = activities.Count;
                } else {
                    // In merge mode each activity is added one at a time and counted only when the
                    // add call returns a positive number. For example, 5 activities of which 2
                    // were already present and return 0 give 3.
                    if ((alertsOnly != null) && (bool)alertsOnly) {
                        foreach (JObject activity in array) {
                            if (ctx.Model.ActionAddAlertFeedItem(new Activity(activity)) > 0) {
                                changedCnt++;
                            }
                        }
                    } else {
                        foreach (JObject activity in array) {
                            if (ctx.Model.ActionAddActivityFeedItem(new Activity(activity)) > 0) {
                                changedCnt++;
                            }
                        }
                    }
                }
            }
            // The count is boxed as object because broker steps return object;
            // FindActivityFeedAsync reads it back as int?.
            return changedCnt;
        }

        /// <summary>
        /// Fetches a window of the activity feed and merges it into the cache, returning the count
        /// from InternalFindActivityFeedAsync. Leaving both start and end times null replaces the
        /// cached feed instead of merging.
        /// </summary>
        public async Task<DataResult<int?>> FindActivityFeedAsync (
            DateTime? startTime, long? startOrder,
            DateTime? endTime, long? endOrder, bool? alertsOnly,
            int? count,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalFindActivityFeedAsync (
                            ctx,
                            startTime, startOrder, endTime, endOrder, alertsOnly, count,
                            invalidate);
                    }
                );
                return new DataResult<int?> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Reloads the whole feed with no time range, replacing the cached list, and returns a
        /// DataResult that is tied to the cached feed or alert list.
        /// </summary>
        public async Task<DataResult<List<Activity>>> GetActivityFeedAsync (
            int? count, bool? alertsOnly,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalFindActivityFeedAsync(
                            ctx,
                            null, null, null, null, alertsOnly, count, invalidate);
                    }
                );
                var res = await broker.ExecAsync (onError);
                // The list passed in is chosen after the run from alertsOnly, using the same
                // null-as-false rule as the internal method, so it matches the feed that was just
                // replaced.
                if ((alertsOnly != null) && (bool)alertsOnly) {
                    return new DataResult<List<Activity>>(
                        res,
                        () => { return CloudCache.GetAlertFeed(); }
                    );
                } else {
                    return new DataResult<List<Activity>>(
                        res,
                        () => { return CloudCache.GetActivityFeed(); }
                    );
                }
            }
        }

        /// <summary>
        /// Subscribes to an app's activity stream through the proxy client, which receives the
        /// model so it can record the subscription there.
        /// </summary>
        public async Task<DataResult<bool>> FollowAppActivityStreamAsync (string appName, string ownerName,
                                                                          OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.FollowAppActivityStreamAsync(ctx.Model, appName, ownerName, ctx.CancelToken);
                    });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Cancels an app activity stream subscription; silent is forwarded and the final proxy
        /// argument is always false.
        /// </summary>
        public async Task<DataResult<bool>> UnfollowAppActivityStreamAsync (
            string appName, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken,
            bool silent = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.UnfollowAppActivityStreamAsync (
                            ctx.Model, appName, ownerName, ctx.CancelToken,
                            silent, false);
                    });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Subscribes to a device's activity stream through the proxy client, passing the model as
        /// for apps.
        /// </summary>
        public async Task<DataResult<bool>> FollowDeviceActivityStreamAsync (
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.FollowDeviceActivityStreamAsync (ctx.Model, name,
                                                                                  ownerName, ctx.CancelToken);
                    });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Cancels a device activity stream subscription; silent is forwarded unchanged.
        /// </summary>
        public async Task<DataResult<bool>> UnfollowDeviceActivityStreamAsync (
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken,
            bool silent = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.UnfollowDeviceActivityStreamAsync (ctx.Model, name,
                                                                                    ownerName, ctx.CancelToken,
                                                                                    silent);
                    });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the server how many activities fall between the given bounds. Unlike the find
        /// methods, it does not touch the model.
        /// </summary>
        private async Task<object> InternalCountActivityAsync (
            ICloudCallContext ctx,
            DateTime? startTime, long? startOder,
            DateTime? endTime, long? endOrder, bool? alertsOnly)
        {
            var apiResult = await CloudClient.CountActivityAsync (
                startTime, startOder,
                endTime, endOrder, alertsOnly,
                ctx.CancelToken);
            // ?. covers a null apiResult as well as a null Data; either case yields 0 instead of a
            // failure, so the caller cannot tell an empty window from a missing reply.
            if (apiResult?.Data != null) {
                var root = JObject.Parse((string)apiResult.Data);
                // The explicit long cast throws when "activityCount" is absent, which does fail
                // the step.
                return (long)root ["activityCount"];
            }
            return 0;
        }

        /// <summary>
        /// Wraps InternalCountActivityAsync. The boxed long or int returned by the step is what the
        /// DataResult&lt;long&gt; is built from.
        /// </summary>
        public async Task<DataResult<long>> CountActivityAsync (

            DateTime? startTime, long? startOrder,
            DateTime? endTime, long? endOrder, bool? alertsOnly,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalCountActivityAsync (
                            ctx,
                            startTime, startOrder,
                            endTime, endOrder, alertsOnly);
                    }
                );
                return new DataResult<long> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Same replace-or-merge logic as InternalFindActivityFeedAsync, scoped to one app
        /// identified by appName and ownerName.
        /// </summary>
        private async Task<object> InternalFindAppActivityStreamAsync (
            ICloudCallContext ctx,
            string appName, string ownerName,
            DateTime? startTime, long? startOrder,
            DateTime? endTime, long? endOrder, bool? alertsOnly,
            int? count, bool invalidate)
        {
            var apiResult = await CloudClient.FindAppActivityStreamAsync (
                appName, ownerName,
                startTime, startOrder,
                endTime, endOrder, alertsOnly,
                count,
                ctx.CancelToken, invalidate);
            int changedCnt = 0;
            if (apiResult.Data != null) {
                var root = JsonConvert.DeserializeObject<JObject>((string)apiResult.Data);
                var array = root["activities"] as JArray;

                // Both times null means the reply is the whole stream and replaces the cached one
                // for this app; otherwise each activity is merged into it.
                if ((startTime == null) && (endTime == null)) {
                    // Don't have a time range so this is the only answer we have.
                    // Replace existing list with what we have.
                    var activities = new List<Activity>();
                    foreach (JObject activity in array) {
                        activities.Add(new Activity(activity));
                    }
                    if ((alertsOnly != null) && (bool)alertsOnly) {
                        ctx.Model.ActionSetAppAlertStream(appName, ownerName, activities);
                    } else {
                        ctx.Model.ActionSetAppActivityStream(appName, ownerName, activities);
                    }
                    changedCnt = activities.Count;
                } else {
                    if ((alertsOnly != null) && (bool)alertsOnly) {
                        foreach (JObject activity in array) {
                            // The app add calls return bool, so an activity counts when the call
                            // returns true, whereas the user feed counts a positive int.
                            if (ctx.Model.ActionAddAppAlert(appName, ownerName, new Activity(activity))) {
                                changedCnt++;
                            }
                        }
                    } else {
                        foreach (JObject activity in array) {
                            if (ctx.Model.ActionAddAppActivity(appName, ownerName, new Activity(activity))) {
                                changedCnt++;
                            }
                        }
                    }
                }
            }
            return changedCnt;
        }

        /// <summary>
        /// Reloads an app's whole stream, replacing the cached copy, and returns a DataResult tied
        /// to the cached app alert stream or activity stream.
        /// </summary>
        public async Task<DataResult<List<Activity>>> GetAppActivityStreamAsync (
            string appName, string ownerName, int? count, bool? alertsOnly,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalFindAppActivityStreamAsync(
                            ctx,
                            appName, ownerName,
                            null, null, null, null, alertsOnly, count,
                            invalidate);
                    }
                );
                var res = await broker.ExecAsync (onError);

                // The lambda chooses the alert or activity stream from alertsOnly, again treating
                // null as false, and reads it from the cache for this app and owner.
                return new DataResult<List<Activity>>(
                    res,
                    () => { return ((alertsOnly != null) && (bool)alertsOnly
                        ? CloudCache.GetAppAlertStream(appName, ownerName)
                        : CloudCache.GetAppActivityStream(appName, ownerName));});
            }
        }

        /// <summary>
        /// Fetches a bounded window of an app's stream and merges it, returning the number of
        /// activities stored or changed.
        /// </summary>
        public async Task<DataResult<int?>> FindAppActivityStreamAsync (
            string appName, string ownerName,
            DateTime? startTime, long? startOrder,
            DateTime? endTime, long? endOrder, bool? alertsOnly,
            int? count,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalFindAppActivityStreamAsync(
                            ctx,
                            appName, ownerName,
                            startTime, startOrder, endTime, endOrder, alertsOnly, count,
                            invalidate);
                    }
                );
                return new DataResult<int?> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Same replace-or-merge logic as InternalFindAppActivityStreamAsync, keyed by deviceName
        /// and ownerName.
        /// </summary>
        private async Task<object> InternalFindDeviceActivityStreamAsync (
            ICloudCallContext ctx,
            string deviceName, string ownerName,
            DateTime? startTime, long? startOrder,
            DateTime? endTime, long? endOrder, bool? alertsOnly,
            int? count, bool invalidate)
        {
            var apiResult = await CloudClient.FindDeviceActivityStreamAsync (
                deviceName, ownerName,
                startTime, startOrder,
                endTime, endOrder, alertsOnly,
                count,
                ctx.CancelToken, invalidate);
            int changedCnt = 0;
            if (apiResult.Data != null) {
                var root = JsonConvert.DeserializeObject<JObject>((string)apiResult.Data);
                var array = root["activities"] as JArray;

                // With no time bounds the reply replaces the device's cached stream; with any
                // bound each activity is merged and counted when the add call returns true.
                if ((startTime == null) && (endTime == null)) {
                    // Don't have a time range so this is the only answer we have.
                    // Replace existing list with what we have.
                    var activities = new List<Activity>();
                    foreach (JObject activity in array) {
                        activities.Add(new Activity(activity));
                    }
                    if ((alertsOnly != null) && (bool)alertsOnly) {
                        ctx.Model.ActionSetDeviceAlertStream(deviceName, ownerName, activities);
                    } else {
                        ctx.Model.ActionSetDeviceActivityStream(deviceName, ownerName, activities);
                    }
                    changedCnt = activities.Count;
                } else {
                    if ((alertsOnly != null) && (bool)alertsOnly) {
                        foreach (JObject activity in array) {
                            if (ctx.Model.ActionAddDeviceAlert(deviceName, ownerName, new Activity(activity))) {
                                changedCnt++;
                            }
                        }
                    } else {
                        foreach (JObject activity in array) {
                            if (ctx.Model.ActionAddDeviceActivity(deviceName, ownerName, new Activity(activity))) {
                                changedCnt++;
                            }
                        }
                    }
                }
            }
            return changedCnt;
        }

        /// <summary>
        /// Reloads a device's whole stream and returns a DataResult tied to the cached device alert
        /// stream or activity stream.
        /// </summary>
        public async Task<DataResult<List<Activity>>> GetDeviceActivityStreamAsync (
            string deviceName, string ownerName, int? count, bool? alertsOnly,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalFindDeviceActivityStreamAsync(
                            ctx,
                            deviceName, ownerName,
                            null, null, null, null, alertsOnly, count,
                            invalidate);
                    }
                );
                var res = await broker.ExecAsync (onError);

                return new DataResult<List<Activity>>(
                    res,
                    () => { return ((alertsOnly != null) && (bool)alertsOnly
                        ? CloudCache.GetDeviceAlertStream(deviceName, ownerName)
                        : CloudCache.GetDeviceActivityStream(deviceName, ownerName));});
            }
        }

        /// <summary>
        /// Fetches a bounded window of a device's stream, merges it, and returns the count.
        /// </summary>
        public async Task<DataResult<int?>> FindDeviceActivityStreamAsync (
            string deviceName, string ownerName,
            DateTime? startTime, long? startOrder,
            DateTime? endTime, long? endOrder, bool? alertsOnly,
            int? count,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await InternalFindDeviceActivityStreamAsync(
                            ctx,
                            deviceName, ownerName,
                            startTime, startOrder, endTime, endOrder, alertsOnly, count,
                            invalidate);
                    }
                );
                return new DataResult<int?> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Downloads the icon map and stores the app category, device category and badge icon sets
        /// in the model. A missing reply or body returns false rather than throwing.
        /// </summary>
        private async Task<object> InternalGetIconMapAsync (ICloudCallContext ctx)
        {
            var apiResult = await CloudClient.GetIconMapAsync (ctx.CancelToken);
            if ((apiResult == null) || (apiResult.Data == null)) {
                return false;
            }
            var root = JObject.Parse ((string)apiResult.Data);
            // Each of the three sections is optional; a missing section leaves that part of the
            // model untouched. Inside a present section the cast to JObject throws when a named
            // key holds something other than an object.
            var appDefIcons = root["appDef"];
            if (appDefIcons != null) {
                ctx.Model.ActionSetAppCategoryIcons (
                    (JObject)appDefIcons ["category"], (JObject)appDefIcons ["categoryActive"]);
            }
            var devDefIcons = root["deviceDef"];
            if (devDefIcons != null) {
                // The device section uses "categoryNormal" for its first set, while the app
                // section uses "category".
                ctx.Model.ActionSetDeviceCategoryIcons (
                    (JObject)devDefIcons ["categoryNormal"], (JObject)devDefIcons ["categoryActive"]);
            }
            var badgeIcons = root["badge"];
            if (badgeIcons != null) {
                ctx.Model.ActionSetBadgeIcons (
                    (JObject)badgeIcons ["disabled"], (JObject)badgeIcons ["active"]);
            }
            return true;
        }

        /// <summary>
        /// Makes sure the icon maps are loaded, going to the server only when force is set or one
        /// of the three cached sets is empty.
        /// </summary>
        public async Task<DataResult<bool>> PopulateIconMapAsync (
            OnErrorHandler onError, CancellationToken ctoken, bool force=false)
        {
            var model = CloudCache;
            if (!force) {
                // All three sets must be non-empty to skip the fetch; for example, app and device
                // icons cached but no badge icons still triggers a full download.
                if ((model.GetAppCategoryIcons().Count > 0) &&
                    (model.GetDeviceCategoryIcons().Count > 0) &&
                    (model.GetBadgeIcons().Count > 0)) {
                    return TrueResult;
                }
            }
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await InternalGetIconMapAsync (ctx);
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Returns the client's Data as is; GenerateIconAsync expects it to be the image bytes.
        /// </summary>
        private async Task<object> InternalGenerateIconAsync (ICloudCallContext ctx, string text)
        {
            return (await CloudClient.GenerateIconAsync (text, ctx.CancelToken)).Data;
        }

        /// <summary>
        /// Builds a two-character icon text from text and asks the server to render it as an image.
        /// </summary>
        public async Task<DataResult<byte[]>> GenerateIconAsync (string text,
                                                                 OnErrorHandler onError, CancellationToken ctoken)
        {
            // A null text returns null itself, not a DataResult with error status, and no broker
            // is created.
            if (text == null) {
                return null;
            }

            // Everything except ASCII letters and digits is removed. For example "Hi-Fi!" becomes
            // "HiFi" and "é7" becomes "7".
            string iconText = Regex.Replace (text, "[^a-zA-Z0-9]", "");
            if (iconText.Length < ICON_LENGTH) {
                // Short text is padded with random letters to ICON_LENGTH: Repeat makes one copy
                // of chars per missing slot and a random letter is taken from each copy. For
                // example "7" becomes "7" plus one random letter, and an empty result becomes two
                // random letters.
                iconText += new string (Enumerable.Repeat (chars, ICON_LENGTH - iconText.Length)
                                        .Select (s => s [random.Next (s.Length)]).ToArray ());
            } else {
                // Longer text is cut to its first ICON_LENGTH characters; for example "HiFi"
                // becomes "Hi".
                iconText = iconText.Substring (0, ICON_LENGTH);
            }

            using (var broker = CreateBroker (ctoken)) {
               broker.Add (async (ctx, prevData) => {
                    return await InternalGenerateIconAsync (ctx, iconText);
                });
                return new DataResult<byte[]> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Sends the image in blob with the given scale and returns the rendered icon bytes; a null
        /// reply fails the step.
        /// </summary>
        public async Task<DataResult<byte[]>> GenerateSoftDeviceIconAsync (Stream blob,
                                                                           double scale,
                                                                           OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GenerateSoftDeviceIconAsync (blob, scale, ctoken);
                    if (apiResult.Data != null) {
                        return apiResult.Data;
                    }
                    throw new Exception ("GenerateSoftDeviceIcon data was null");
                });
                return new DataResult<byte[]> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Follows an app for the given topic lists through the proxy client, which also receives
        /// the model.
        /// </summary>
        public async Task<DataResult<bool>> FollowAppAsync (
            string appName, string ownerName, List<List<string>> topics,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.FollowAppAsync(ctx.Model, appName,
                                                                ownerName, topics,
                                                                ctx.CancelToken);
                    });
                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Unfollows an app's topics; force and silent are forwarded to the proxy client unchanged.
        /// </summary>
        public async Task<DataResult<bool>> UnfollowAppAsync (
            string appName, string ownerName, List<List<string>> topics,
            OnErrorHandler onError, CancellationToken ctoken,
            bool force = false, bool silent = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.UnfollowAppAsync (ctx.Model, appName, ownerName, topics,
                                                                   ctx.CancelToken, force, silent);
                    });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Sets one variable of the user's home app through the proxy client, using the app's
        /// address from the cached model.
        /// </summary>
        public async Task<DataResult<bool>> SetAppVarAsync(
            string appName, string ownerName, string appVar, object value,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                // The app is looked up before any broker step runs; when it is not in the model
                // the method returns false with no network call.
                HomeApp homeApp = AppContext.DataModel.GetHomeApp(appName, ownerName);
                if (homeApp == null) {
                    return BoolResult(false);
                }
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.SetAppVarAsync(homeApp.Addr, appVar, value, ctoken);
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Resets all variables of the named app through the proxy client.
        /// </summary>
        public async Task<DataResult<bool>> ResetAppVarsAsync(
            string appName, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.ResetAppVarsAsync(appName, ownerName, ctoken);
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Starts the app; forceLockType, forceStart and timeout are forwarded unchanged, and null
        /// leaves each one to the proxy client.
        /// </summary>
        public async Task<DataResult<bool>> StartAppAsync(
            string appName, string ownerName, string forceLockType, bool? forceStart, int? timeout,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.StartAppAsync(appName, ownerName,
                                                               forceLockType, forceStart, timeout, ctoken);
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Stops the named app through the proxy client.
        /// </summary>
        public async Task<DataResult<bool>> StopAppAsync(
            string appName, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.StopAppAsync(appName, ownerName, ctoken);
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Opens the app; connectDevices is forwarded and may be null.
        /// </summary>
        public async Task<DataResult<bool>> OpenAppAsync(
            string appName, string ownerName, bool? connectDevices,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        return await ProxyClient.OpenAppAsync(appName, ownerName, connectDevices, ctoken);
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Closes the app and, when the proxy reports success, clears that app's messages from the
        /// model.
        /// </summary>
        public async Task<DataResult<bool>> CloseAppAsync(
            string appName, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        var result = await ProxyClient.CloseAppAsync(appName, ownerName, ctoken);
                        // Messages are kept when the close reports false, so a failed close leaves
                        // the app's message list as it was.
                        if (result) {
                            ctx.Model.ActionClearAppMessages(appName, ownerName);
                        }
                        return result;
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Shares the app with a user given by email or username. The response is ignored and true
        /// means the call completed without throwing.
        /// </summary>
        public async Task<DataResult<bool>> ShareAppAsync (
            string name, string email, string username,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        var res = await CloudClient.ShareAppAsync (name, email, username, ctoken);

                        return true;
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Removes a share made by ShareAppAsync; success is judged in the same way.
        /// </summary>
        public async Task<DataResult<bool>> UnshareAppAsync (
            string name, string email, string username,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (
                    async (ctx, prevData) => {
                        var res = await CloudClient.UnshareAppAsync (name, email, username, ctoken);
                        return true;
                    });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches home app detail and applies it to the cached app named name before returning it.
        /// </summary>
        public async Task<DataResult<HomeAppDetail>> GetHomeAppDetailAsync (
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetHomeAppDetailAsync (
                        name, ownerName, ctoken, invalidate);
                    if (apiResult.Data != null) {
                        var detail = new HomeAppDetail (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                        // The model is updated inside the step, so the cache already holds the new
                        // detail when the caller sees the result.
                        CloudCache.ActionApplyHomeAppDetail (name, detail);
                        return detail;
                    }
                    throw new Exception ("HomeAppDetail data result is null");
                });
                return new DataResult<HomeAppDetail> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Replaces the app's device links with the given list; the client's third argument is
        /// fixed at false.
        /// </summary>
        public async Task<DataResult<bool>> ChangeAppDeviceLinksAsync(
            string name,
            List<HomeDeviceLink> deviceLinks,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // Each link is serialized in list order; an empty deviceLinks sends an empty
                    // list, and a null one throws inside the step.
                    var deviceList = new List<JObject>();
                    foreach (var homeDevLink in  deviceLinks) {
                        deviceList.Add(homeDevLink.ToJson());
                    }

                    var apiResult = await CloudClient.ChangeAppDeviceLinksAsync(
                        name, deviceList, false, ctoken);
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Sends the app's notification settings as JSON for the given owner.
        /// </summary>
        public async Task<DataResult<bool>> ChangeAppNotificationSettingsAsync(
            string name, string ownerName, AppNotifications notificationSettings,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ChangeAppNotificationSettingsAsync(
                        name, ownerName, notificationSettings.ToJson (), ctoken);
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Changes the app's lock setting; true means the call completed without throwing.
        /// </summary>
        public async Task<DataResult<bool>> ChangeAppLockSettingAsync(
            string name, string ownerName, string lockSetting,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ChangeAppLockSettingsAsync(
                        name, ownerName, lockSetting, ctoken);
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Removes the home app for the given owner; the response is ignored.
        /// </summary>
        public async Task<DataResult<bool>> RemoveHomeAppAsync(
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RemoveHomeAppAsync(
                        name, ownerName, ctoken);
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Renames a home app; success is judged only by the call completing.
        /// </summary>
        public async Task<DataResult<bool>> RenameHomeAppAsync(
            string name, string newName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RenameHomeAppAsync(
                        name, newName, ctoken);
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Moves the app to version; the client's third argument is fixed at false.
        /// </summary>
        public async Task<DataResult<bool>> ChangeAppVersion(
            string name, string version,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ChangeAppVersionAsync(
                        name, version, false, ctoken);
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Checks a home app rename and maps the server's "codes" array to NameChangeError values
        /// through NameChangeUtil.
        /// </summary>
        public async Task<DataResult<List<NameChangeError>>> CheckAppNameAsync (
            string oldName, string newName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CheckAppNameAsync(oldName, newName, ctoken);
                    if (apiResult.Data != null) {
                        var root = JObject.Parse ((string)apiResult.Data);
                        var errors = root ["codes"].ToObject<List<string>>();
                        return NameChangeUtil.GetErrorList(errors);
                    }
                    throw new Exception ("CheckAppName result was null");
                });

                return new DataResult<List<NameChangeError>>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Saves a customized interface for the app; the response is ignored.
        /// </summary>
        public async Task<DataResult<bool>> CustomizeAppInterfaceAsync (
            string name, JObject appInterfaceJson, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CustomizeAppInterfaceAsync (
                        name, appInterfaceJson, ownerName,
                        ctx.CancelToken
                    );
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches the user's app profile, stores it in the model, and returns a DataResult tied to
        /// the cached copy.
        /// </summary>
        public async Task<DataResult<AppProfile>> GetAppProfileAsync (
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetAppProfileAsync (
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        var profile = new AppProfile(JObject.Parse((string)apiResult.Data));
                        // Storing the profile before returning keeps CloudCache.appProfile, which
                        // the lambda below reads, in step with the fetched value.
                        ctx.Model.ActionSetAppProfile(profile);
                        return profile;
                    }
                    throw new Exception ("GetAppProfile data result was null");
                });
                return new DataResult<AppProfile> (await broker.ExecAsync (onError),
                () => {
                    return CloudCache.appProfile; });
            }
        }


        /// <summary>
        /// Sends profile to the server and then runs GetAppProfileAsync inside the step, which
        /// refetches the profile and stores it in the model.
        /// </summary>
        public async Task<DataResult<AppProfile>> UpdateAppProfileAsync (
            AppProfile profile,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var json = profile.ToJson();
                    var apiResult = await CloudClient.UpdateAppProfileAsync (
                        json,
                        ctx.CancelToken
                    );

                    // The nested call uses the same onError and ctoken and creates its own broker,
                    // so BrokerIds briefly holds two ids for this operation.
                    return await GetAppProfileAsync(onError, ctoken);
                });
                return new DataResult<AppProfile> (await broker.ExecAsync (onError),
                () => {
                    return CloudCache.appProfile; });
            }
        }

        /// <summary>
        /// Reads a user's public profile through the users endpoint rather than the showroom one
        /// used by ShowroomGetUserPublicInfoAsync.
        /// </summary>
        public async Task<DataResult<UserPublicInfo>> UsersGetUserPublicInfoAsync (
            string username, int? count,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.UsersGetUserPublicInfoAsync (
                        username, count,
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        return new UserPublicInfo (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                    }
                    throw new Exception ("GetUserPublicInfo data result is null");
                });
                return new DataResult<UserPublicInfo> (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches the action items, replaces the cached list with them, and returns a DataResult
        /// tied to the cached action items.
        /// </summary>
        public async Task<DataResult<List<ActionItem>>> FindActionItemsAsync (
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.FindActionItemsAsync (
                        ctx.CancelToken, invalidate
                    );
                    if (apiResult.Data != null) {
                        // The payload is a top-level JSON array, and every element must be an
                        // object or the foreach cast throws.
                        var array = JArray.Parse((string)apiResult.Data);

                        List<long> ids = new List<long>();
                        List<ActionItem> result = new List<ActionItem>();
                        foreach (JObject item in array) {
                            ActionItem actItem = new ActionItem(item);
                            // Each item's Timestamp is collected as its id; DeleteActionItemAsync
                            // and AcceptActionItemAsync use the same timestamp to remove an item
                            // from the model.
                            ids.Add(actItem.Timestamp);
                            result.Add(actItem);
                        }
                        ctx.Model.ActionSetActionItems(result);
                        return ids;
                    }
                    // A null payload returns an empty id list without touching the cached items,
                    // so earlier action items stay in the model.
                    return new List<long>();
                });
                return new DataResult<List<ActionItem>> (await broker.ExecAsync (onError),
                () => {
                    return CloudCache.GetActionItems(); });
            }
        }

        /// <summary>
        /// Deletes the action item with this timestamp remotely and then removes it from the model.
        /// </summary>
        public async Task<DataResult<bool>> DeleteActionItemAsync (long timestamp, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.DeleteActionItemAsync (timestamp, ctx.CancelToken);
                    // The removal runs only when the client call returns; an exception skips it,
                    // leaving the item in the cache.
                    ctx.Model.ActionRemoveActionItem(timestamp);
                    return apiResult;
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Accepts the action item with its AcceptToken and then removes it from the model by its
        /// Timestamp.
        /// </summary>
        public async Task<DataResult<bool>> AcceptActionItemAsync (ActionItem actionItem, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.AcceptActionItemAsync (actionItem.AcceptToken, ctx.CancelToken);
                    ctx.Model.ActionRemoveActionItem(actionItem.Timestamp);
                    return apiResult;
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }


        /// <summary>
        /// Fetches the user's circle and parses the "circleUsers" array into CircleUser objects.
        /// Nothing is cached; GetCircleUserDetailsAsync keeps its own cached form.
        /// </summary>
        public async Task<DataResult<List<CircleUser>>> GetCircleUsersAsync (
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetCircleUsersAsync(ctx.CancelToken, invalidate);
                    if (apiResult.Data != null) {
                        // A missing "circleUsers" key makes the array null and the foreach throws.
                        var array = (JArray)JsonConvert.DeserializeObject<JObject>((string)apiResult.Data) ["circleUsers"];
                        var result = new List<CircleUser>();
                        foreach (JObject user in array) {
                            result.Add(new CircleUser(user));
                        }
                        return result;
                    }
                    throw new Exception ("GetCircleUsers data result is null");
                });
                return new DataResult<List<CircleUser>> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Returns the cached circle and fetches the detailed form only when the model says the
        /// circle is invalid.
        /// </summary>
        public async Task<DataResult<MyCirclesList>> GetCircleUserDetailsAsync (OnErrorHandler onError,
                                                                          CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // When the cache is valid no request is made, even if invalidate is true;
                    // invalidate only reaches the client once a fetch happens.
                    if (ctx.Model.IsCircleInvalid()) {
                        var apiResult = await CloudClient.GetCircleUserDetailsAsync(ctx.CancelToken, invalidate);
                        if (apiResult.Data != null) {
                            var array = (JArray)JsonConvert.DeserializeObject<JObject>((string)apiResult.Data) ["circleUserDetails"];
                            var result = new List<CircleUserDetail>();
                            foreach (JObject user in array) {
                                result.Add(new CircleUserDetail(user));
                            }
                            // SetCircle replaces the cached circle; a null payload skips it, and
                            // the step then returns the circle as it was before.
                            ctx.Model.SetCircle(result);
                        }

                    }
                    return ctx.Model.GetCircle() ;
                });
                return new DataResult<MyCirclesList> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Removes a user from the circle, identified by email, username, or both.
        /// </summary>
        public async Task<DataResult<bool>> RemoveCircleAsync (string username, string email,
                                                               OnErrorHandler onError, CancellationToken ctoken)
        {
            // Only both values being null is rejected; either one on its own is enough. Since the
            // method is async, the ArgumentNullException goes onto the returned task rather than
            // being thrown at the call site.
            if ((username == null) && (email == null)) {
                throw new ArgumentNullException ("email", "one of email or username is required");
            }

            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.RemoveCircle(email, username, ctx.CancelToken);
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Shares the named items with a circle member given by email or username, with the same
        /// both-null check as RemoveCircleAsync.
        /// </summary>
        public async Task<DataResult<bool>> ShareToCircleAsync (List<String> names, string email, string username,
                                                                OnErrorHandler onError, CancellationToken ctoken)
        {
            if ((username == null) && (email == null)) {
                throw new ArgumentNullException ("email", "one of email or username is required");
            }

            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.ShareToCircleAsync(names, email, username,
                                                                      ctx.CancelToken);
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Stops sharing one item with a circle member; the same both-null check applies.
        /// </summary>
        public async Task<DataResult<bool>> UnshareFromCircleAsync (SharedCircleItem item, string email, string username,
                                                                OnErrorHandler onError, CancellationToken ctoken)
        {
            if ((username == null) && (email == null)) {
                throw new ArgumentNullException ("email", "one of email or username is required");
            }

            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // The single item is wrapped in a one-element list because the client takes an
                    // UnshareInfo holding a list.
                    return await CloudClient.UnshareFromCircleAsync(
                        new UnshareInfo(new List<SharedCircleItem> { item }), email, username,
                        ctx.CancelToken);
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Lists the user's sessions. Here apiResult.Data is enumerated directly instead of being
        /// parsed from a string, and each element must be a JObject.
        /// </summary>
        public async Task<DataResult<List<Session>>> FindSessionsAsync (
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.FindSessionsAsync (ctoken);
                    if (apiResult.Data != null) {
                        var sessions = new List<Session> ();

                        foreach (var sessionData in apiResult.Data) {
                            sessions.Add (new Session ((JObject)sessionData));
                        }
                        return sessions;
                    }
                    throw new Exception ("FindSessions data result is null");
                });
                return new DataResult<List<Session>> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Invalidates the session with sessionId; the outcome is success or failure only.
        /// </summary>
        public async Task<DataResult<bool>> InvalidateSessionAsync (long sessionId, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.InvalidateSessionAsync (sessionId, ctoken);
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Sends an invitation to email; the outcome is success or failure only.
        /// </summary>
        public async Task<DataResult<bool>> InviteUserAsync (string email, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.InviteUserAsync (email, ctoken);
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Bookmarks a showroom item and, when UserMisc is loaded, marks it as bookmarked there
        /// with its itemType.
        /// </summary>
        public async Task<DataResult<bool>> AddBookmarkAsync (OnErrorHandler onError, string name,
                                                              ShowroomItemType itemType,
                                                              CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.AddBookmarkAsync (name, ctx.CancelToken, invalidate);
                });
                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    // ?. skips the cache update when UserMisc has not been loaded; the remote
                    // bookmark is already made, and a later GetUserMiscAsync with invalidate would
                    // pick it up.
                    AppContext.DataModel.UserMisc?.SetBookmarkShowroomItem (name, true, itemType);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Removes a bookmark and clears the cached flag when UserMisc is loaded.
        /// </summary>
        public async Task<DataResult<bool>> RemoveBookmarkAsync (OnErrorHandler onError, string name,
                                                                 ShowroomItemType itemType,
                                                                 CancellationToken ctoken, bool invalidate = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.RemoveBookmarkAsync (name, ctx.CancelToken, invalidate);
                });
                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc?.SetBookmarkShowroomItem (name, false, itemType);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Likes a showroom item and sets the cached like flag when UserMisc is loaded; the
        /// client's last argument is fixed at false.
        /// </summary>
        public async Task<DataResult<bool>> AddLikeAsync (OnErrorHandler onError, string name, ShowroomItemType itemType,
                                                          CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.AddLikeAsync (name, ctx.CancelToken, false);
                });
                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc?.SetLikeShowroomItem (name, true, itemType);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Removes a like and clears the cached flag when UserMisc is loaded.
        /// </summary>
        public async Task<DataResult<bool>> RemoveLikeAsync (OnErrorHandler onError, string name, ShowroomItemType itemType,
                                                             CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.RemoveLikeAsync (name, ctx.CancelToken, false);
                });
                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc?.SetLikeShowroomItem (name, false, itemType);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Casts an up-vote in vetting with a title and message, then records that this name and
        /// version has been voted on.
        /// </summary>
        public async Task<DataResult<bool>> UpVoteVettingAsync (OnErrorHandler onError, string name, string version,
                                                                string title, string message,
                                                                CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.UpVoteVettingAsync (name, title, message, ctx.CancelToken, false);
                });
                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    // version is sent only to the cache, not to the client, so the record is kept
                    // per name and version.
                    AppContext.DataModel.UserMisc?.AddVettingVote (name, version);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Casts a down-vote in vetting; it is recorded in the cache the same way as an up-vote.
        /// </summary>
        public async Task<DataResult<bool>> DownVoteVettingAsync (OnErrorHandler onError, string name, string version,
                                                                  string title, string message,
                                                                  CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await CloudClient.DownVoteVettingAsync (name, title, message, ctx.CancelToken, false);
                });
                var res = await broker.ExecAsync (onError);
                if (res.Succeeded) {
                    AppContext.DataModel.UserMisc?.AddVettingVote (name, version);
                }
                return BoolResult (res);
            }
        }

        /// <summary>
        /// Returns the cached UserMisc unless invalidate is set or nothing is cached yet, in which
        /// case it is fetched and stored.
        /// </summary>
        public async Task<DataResult<UserMisc>> GetUserMiscAsync (OnErrorHandler onError, CancellationToken ctoken,
                                                                   bool invalidate = false)
        {
            // Unlike GetAccountStatusAsync there is no validity flag: once loaded, only invalidate
            // forces a refetch.
            if (AppContext.DataModel.UserMisc != null) {
                if (!invalidate) {
                    return new DataResult<UserMisc> (AppContext.DataModel.UserMisc);
                }
            }
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetUserMiscAsync (ctx.CancelToken, invalidate);
                    if (apiResult.Data != null) {
                        var root = JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data);
                        return AppContext.DataModel.UserMisc = new UserMisc (root);
                    }
                    throw new Exception ("UserMisc data result is null");
                });
                return new DataResult<UserMisc> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the service to send a download link for platform; true only for HTTP 200.
        /// </summary>
        public async Task<DataResult<bool>> SendDownloadLinkAsync (string platform, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var r = await CloudClient.SendDownloadLinkAsync (platform, ctx.CancelToken);
                    return r.StatusCode == 200;
                });
                return BoolResult (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Creates a device from softDeviceName at version for the device identified by hwId, with
        /// the given name and config.
        /// </summary>
        public async Task<DataResult<bool>> CreateDeviceAsync (
            string softDeviceName, string version, JObject hwId,
            string name, JObject config, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    // The body is built inside the step as
                    // {"name","hwId","softDeviceName","version","config"}; a null config or hwId
                    // is stored as a JSON null.
                    JObject createRequest = new JObject () {
                        { "name", name }, { "hwId", hwId },
                        { "softDeviceName", softDeviceName }, { "version", version },
                        { "config", config }
                    };
                    await CloudClient.CreateDeviceAsync(createRequest, ctx.CancelToken);
                    return true;
                });
                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Runs command cmdId of serviceId on a cached home device through the async client and
        /// returns its JObject reply.
        /// </summary>
        public async Task<DataResult<JObject>> ExecDeviceCommandAsync (
            string name, string ownerName, string serviceId, string cmdId,
            Dictionary<string,object> cmdParams,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                // The device must already be in the model, since its address is needed; when it is
                // missing the method returns an error-status result with no network call.
                HomeDevice homeDevice = AppContext.DataModel.GetHomeDevice(name, ownerName);
                if (homeDevice == null) {
                    return new DataResult<JObject>(default(JObject),
                                                   DataResult<JObject>.Status.Error);
                }
                broker.Add (async (ctx, prevData) => {
                    JArray cmdParamsDef = new JArray();
                    // Each parameter becomes a two-element array of name and value; for example
                    // {"level": 50} becomes [["level", 50]]. A null cmdParams throws inside the
                    // step.
                    foreach (var entry in cmdParams) {
                        cmdParamsDef.Add(new JArray(entry.Key) { entry.Value });
                    }
                    return await AppContext.AsyncClient.ExecDeviceCommandAsync(
                        homeDevice.Addr, serviceId, cmdId, cmdParamsDef, ctx.CancelToken);
                });
                return new DataResult<JObject>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Reads the events cached for the device straight from the model, with no network call and
        /// no broker.
        /// </summary>
        public  List<EventMessage> GetDeviceEvents(string name, string ownerName)
        {
            return CloudCache.GetDeviceEvents(name, ownerName);
        }

        /// <summary>
        /// Checks a device rename for the given soft device and version and maps the "codes" array
        /// to NameChangeError values.
        /// </summary>
        public async Task<DataResult<List<NameChangeError>>> CheckDeviceNameAsync (
            string oldName, string newName, string softDeviceName, string version, OnErrorHandler onError,
            CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.CheckDeviceNameAsync(oldName, newName,
                                                                           softDeviceName, version,
                                                                           ctx.CancelToken);
                    if (apiResult.Data != null) {
                        var root = JObject.Parse ((string)apiResult.Data);
                        var errors = root ["codes"].ToObject<List<string>>();
                        return NameChangeUtil.GetErrorList(errors);
                    }
                    throw new Exception ("CheckDeviceName result was null");
                });

                return new DataResult<List<NameChangeError>>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Fetches home device detail and applies it to the cached device named name before
        /// returning it.
        /// </summary>
        public async Task<DataResult<HomeDeviceDetail>> GetHomeDeviceDetailAsync (
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken, bool invalidate=false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.GetHomeDeviceDetailAsync (
                        name, ownerName, ctoken, invalidate);
                    if (apiResult.Data != null) {
                        var detail = new HomeDeviceDetail (JsonConvert.DeserializeObject<JObject> ((string)apiResult.Data));
                        CloudCache.ActionApplyHomeDeviceDetail (name, detail);
                        return detail;
                    }
                    throw new Exception ("HomDeviceDetail data result is null");
                });
                return new DataResult<HomeDeviceDetail> (await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Moves the device to version; any non-null response counts as success, and a null one
        /// fails the step.
        /// </summary>
        public async Task<DataResult<bool>> ChangeDeviceVersionAsync(
            string name, string version,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ChangeDeviceVersionAsync(
                        name, version, false, ctoken);
                    if (apiResult != null) {
                        return true;
                    }
                    throw new Exception ("ChangeDeviceVersion result is null");
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Renames a device; the result is judged only by whether the client returned something.
        /// </summary>
        public async Task<DataResult<bool>> RenameDeviceAsync(
            string name, string newName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RenameDeviceAsync(
                        name, newName, ctoken);
                    if (apiResult != null) {
                        return true;
                    }
                    throw new Exception ("RenameDeviceAsync result is null");
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks for the device identified by hwId to be shared; true once the call completes.
        /// </summary>
        public async Task<DataResult<bool>> RequestShareDeviceAsync(
            JObject hwId,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    await CloudClient.RequestShareDeviceAsync(hwId, ctoken);
                    return true;
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Withdraws a share request made through RequestShareDeviceAsync, converted to a bool
        /// result through BoolResult.
        /// </summary>
        public async Task<DataResult<bool>> CancelRequestShareDeviceAsync(JObject hwId, OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    await CloudClient.CancelRequestShareDeviceAsync(hwId, ctoken);
                    return true;
                });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Sends the device's notification settings as JSON; a null response fails the step.
        /// </summary>
        public async Task<DataResult<bool>> ChangeDeviceNotificationsAsync(
            string name, string ownerName,
            DeviceNotificationSettings notificationSettings,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ChangeDeviceNotificationsAsync(
                        name, ownerName, notificationSettings.ToJson (), ctoken);
                    if (apiResult != null) {
                        return true;
                    }
                    throw new Exception ("ChangeDeviceNotifications result is null");
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Resets the device for the given owner; a null response fails the step.
        /// </summary>
        public async Task<DataResult<bool>> ResetDeviceAsync(
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ResetDeviceAsync(
                        name, ownerName, ctoken);
                    if (apiResult != null) {
                        return true;
                    }
                    throw new Exception ("ResetDevice result is null");
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Shares a device with a user given by email or username; a null response fails the step.
        /// </summary>
        public async Task<DataResult<bool>> ShareDeviceAsync(
            string name, string email, string username,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.ShareDeviceAsync(
                        name, email, username, ctoken);
                    if (apiResult != null) {
                        return true;
                    }
                    throw new Exception ("ShareDevice result is null");
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Removes a share made by ShareDeviceAsync; a null response fails the step.
        /// </summary>
        public async Task<DataResult<bool>> UnshareDeviceAsync(
            string name, string email, string username,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.UnshareDeviceAsync(
                        name, email, username, ctoken);
                    if (apiResult != null) {
                        return true;
                    }
                    throw new Exception ("UnshareDevice result is null");
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Removes the device for the given owner; a null response fails the step.
        /// </summary>
        public async Task<DataResult<bool>> RemoveDeviceAsync(
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    var apiResult = await CloudClient.RemoveDeviceAsync(
                        name, ownerName, ctoken);
                    if (apiResult != null) {
                        return true;
                    }
                    throw new Exception ("RemoveDevice result is null");
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Opens the device through the proxy client; forceLock is forwarded and may be null.
        /// </summary>
        public async Task<DataResult<bool>> OpenDeviceAsync(
            string name, string ownerName, bool? forceLock,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await ProxyClient.OpenDeviceAsync(name, ownerName, forceLock, ctoken);
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Closes the device through the proxy client.
        /// </summary>
        public async Task<DataResult<bool>> CloseDeviceAsync(
            string name, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await ProxyClient.CloseDeviceAsync(name, ownerName, ctoken);
                });

                return new DataResult<bool>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Writes a single value to a cached home device through the async client, addressed by
        /// service and variable id.
        /// </summary>
        public async Task<DataResult<bool>> SetDevicePvarAsync(
            string name, string ownerName, string serviceId, string pvarId, object value,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                // As in ExecDeviceCommandAsync, the device must be in the model; when it is
                // missing the method returns false without a network call.
                HomeDevice homeDevice = AppContext.DataModel.GetHomeDevice(name, ownerName);
                if (homeDevice == null) {
                    return BoolResult(false);
                }
                broker.Add (async (ctx, prevData) => {
                    // A dictionary value is converted into a JObject with one JValue per entry so
                    // it serializes as a JSON object. The captured value is replaced, so the
                    // converted form is what gets sent.
                    if (value is IDictionary<string, object>) {
                        JObject jObject = new JObject();
                        foreach (var entry in (IDictionary<string,object>)value) {
                            jObject[entry.Key] = new JValue(entry.Value);
                        }
                        value = jObject;
                    }

                    // The payload is a list of triples; for example service "light", variable
                    // "level" and 50 give [["light","level",50]].
                    var pvars = new JArray () { new JArray () { serviceId, pvarId, value } };
                    return await AppContext.AsyncClient.SetDevicePvarsAsync(homeDevice.Addr, pvars, ctx.CancelToken);
                });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Starts following debug output for the device; true once the proxy call completes.
        /// </summary>
        public async Task<DataResult<bool>> FollowDeviceDebugAsync(
            string deviceName, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    await ProxyClient.FollowDeviceDebugAsync(deviceName, ownerName, ctx.CancelToken);
                    return true;
                });
                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Stops following debug output; silent is forwarded unchanged.
        /// </summary>
        public async Task<DataResult<bool>> UnfollowDeviceDebugAsync(
            string deviceName, string ownerName,
            OnErrorHandler onError, CancellationToken ctoken,
            bool silent = false)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    await ProxyClient.UnfollowDeviceDebugAsync(deviceName, ownerName, ctx.CancelToken, silent);
                    return true;
                });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Enables the named device; true once the call completes without throwing.
        /// </summary>
        public async Task<DataResult<bool>> EnableDeviceAsync(string deviceName,
                                                             OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    await CloudClient.EnableDeviceAsync(deviceName, ctx.CancelToken);
                    return true;
                });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Disables the named device; true once the call completes without throwing.
        /// </summary>
        public async Task<DataResult<bool>> DisableDeviceAsync(string deviceName,
                                                               OnErrorHandler onError, CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    await CloudClient.DisableDeviceAsync(deviceName, ctx.CancelToken);
                    return true;
                });

                return BoolResult(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Asks the proxy client for the address mapped to publicUrl and returns it as a string.
        /// </summary>
        public async Task<DataResult<string>> GetProxyMappedUrl(string publicUrl,
                                                                OnErrorHandler onError,
                                                                CancellationToken ctoken)
        {
            using (var broker = CreateBroker (ctoken)) {
                broker.Add (async (ctx, prevData) => {
                    return await ProxyClient.GetProxyMap(publicUrl, ctx.CancelToken);
                });

                return new DataResult<string>(await broker.ExecAsync (onError));
            }
        }

        /// <summary>
        /// Handler passed to every ExecAsync call in this class; it receives the DataErrorArgs of a
        /// failed call and returns a bool.
        /// </summary>
        public delegate bool OnErrorHandler (DataErrorArgs args);

        /// <summary>
        /// Every successful BoolResult returns this same instance rather than a new one, and
        /// PopulateIconMapAsync returns it directly when the icon cache is already filled.
        /// </summary>
        private static readonly DataResult<bool> TrueResult = new DataResult<bool> (true);
        private static readonly DataResult<bool> FalseResult = new DataResult<bool> (false);

        /// <summary>
        /// Turns a broker outcome into a bool result: success gives true, while cancel and error
        /// give false and keep their status so callers can tell them apart.
        /// </summary>
        public static DataResult<bool> BoolResult (BrokerResult res)
        {
            if (res.Succeeded) {
                return TrueResult;
            }
            // Only Cancel and Error map to a status of their own; any other non-success status
            // falls through.
            switch (res.Status) {
                case BrokerResult.ResultStatus.Cancel:
                    return new DataResult<bool> (false, DataResult<bool>.Status.Cancel);
                case BrokerResult.ResultStatus.Error:
                    return new DataResult<bool> (false, DataResult<bool>.Status.Error);
            }
            // Reaching this point means the status was neither success, cancel nor error; the
            // debug alert flags it and a plain false is returned.
            DebugAlert.Fail ("Missing case");
            return new DataResult<bool> (false);
        }

        /// <summary>
        /// Converts a bool known before any call, as in SetAppVarAsync and SetDevicePvarAsync when
        /// the cached item is missing; both values map to the shared instances.
        /// </summary>
        public static DataResult<bool> BoolResult (bool value)
        {
            return value ? TrueResult : FalseResult;
        }

        /// <summary>
        /// One shared generator for the random padding letters in GenerateIconAsync.
        /// </summary>
        private static Random random = new Random ();
        /// <summary>
        /// The 52 ASCII letters, upper case then lower case, from which padding characters are
        /// drawn; digits never appear in padding.
        /// </summary>
        private static readonly string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        /// <summary>
        /// Icon text is always exactly this many characters after padding or truncation in
        /// GenerateIconAsync.
        /// </summary>
        private static readonly int ICON_LENGTH = 2;

    }
}
