/*
 * Caches GET responses in memory, keyed by request path and query, for as long as the server's
 * cache-control max-age allows. CachedGetAsync is the entry point. It returns a still-valid
 * RestCacheItem's response without sending anything. Otherwise it sends the request, adding
 * if-modified-since and if-none-match from an expired entry. On a 200 it replaces the entry, and
 * on a 304 it renews the old entry and returns its stored response. RestCacheItem parses headers
 * when it is created and again on each 304. The RestCache counters record which branch each call
 * took.
 */
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix
{
    /// <summary>
    /// Local cache of read-only REST requests
    /// </summary>
    internal class RestCacheItem
    {
        public IRestResponse Response { get; private set; }
        public DateTime Timestamp { get; private set; }
        public int MaxAge { get; private set; }
        public string LastModified { get; private set; }
        public string Etag { get; private set; }
        public bool IsValid { get { return !IsExpired; } }
        public long NumHits { get; set; }

        /// <summary>
        /// Uses local time. For example, an item stored at 10:00:00 with max-age=60 stays valid
        /// through 10:01:00 and expires just after.
        /// </summary>
        public bool IsExpired { get { return (Timestamp + TimeSpan.FromSeconds(MaxAge) < DateTime.Now); } }


        private RestCacheItem(IRestResponse response)
        {
            Timestamp = DateTime.Now;
            Response = response;
        }

        /// <summary>
        /// Returns null when the response lacks a usable cache-control max-age, so callers must
        /// check for null before storing.
        /// </summary>
        public static RestCacheItem Create(IRestResponse response)
        {
            var item = new RestCacheItem(response);
            if (! item.ParseHeaders(response))
                return null;
            return item;
        }

        /// <summary>
        /// Set header fields for future use on the same object
        /// (perhaps in a Request)
        /// </summary>
        /// <param name="request"></param>
        public void PopulateRequest(RestRequest request)
        {
            if (LastModified != null)
                request.AddHeader("if-modified-since", LastModified);
            if (Etag != null)
                request.AddHeader("if-none-match", Etag);
        }

        /// <summary>
        /// Refresh timestamp and headers because of a 304-code
        /// </summary>
        /// <param name="response"></param>
        /// <returns>True if headers could be parsedfor a success</returns>
        public bool RefreshNotModified(IRestResponse response)
        {
            // The timestamp is renewed even when parsing fails. In that case MaxAge, LastModified
            // and Etag keep their old values, because ParseHeaders assigns them only on success.
            Timestamp = DateTime.Now;
            return ParseHeaders(response);
        }

        private bool ParseHeaders(IRestResponse response)
        {
            string cachecontrol = null;
            string lastmodified = null;
            string etag = null;

            // Header names are matched case-insensitively, and values that are not strings are
            // skipped. If a header appears more than once, the last occurrence wins.
            foreach (var p in response.Headers)
            {
                if (p.Name.Equals("cache-control", StringComparison.InvariantCultureIgnoreCase)
                    && p.Value is string)
                {
                    cachecontrol = (string)p.Value;
                } else if (p.Name.Equals("last-modified", StringComparison.InvariantCultureIgnoreCase)
                           && p.Value is string)
                {
                    lastmodified = (string)p.Value;
                } else if (p.Name.Equals("etag", StringComparison.InvariantCultureIgnoreCase)
                           && p.Value is string)
                {
                    etag = (string)p.Value;
                }
            }

            if (cachecontrol != null) {
                // For "public, max-age=300" the match is "max-age=300", and splitting on '='
                // yields "300". Digits beyond int range make TryParse fail, so the item is
                // rejected.
                Match m = Regex.Match(cachecontrol, @"max-age=\d+", RegexOptions.IgnoreCase);
                int age;
                if (m.Success && int.TryParse(m.Value.Split('=')[1], out age)) {
                    MaxAge = age;
                    // The validators are stored only together with a parsed max-age, so a response
                    // without max-age leaves them unchanged.
                    LastModified = lastmodified;
                    Etag = etag;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Local cache of read-only REST requests
    /// </summary>
    internal class RestCache
    {
        private Dictionary<string, RestCacheItem> cache = new Dictionary<string, RestCacheItem>();
        public bool Enabled { get; private set; } = true;
        public long NumRequests { get; private set; }
        public long NumHits { get; private set; }
        public long NumMisses { get; private set; }
        public long NumExpired { get; private set; }
        public long NumPurges { get; private set; }
        public long NumInvalidated { get; private set; }
        public long NumNotModified { get; private set; }
        public long NumNotModifiedMissingItem { get; private set; }
        public long NumNotModifiedMissingCacheControl { get; private set; }
        public long NumItemCreationFailed { get; private set; }


        //===================================================================
        // methods
        //===================================================================

        public RestCache()
        {
        }

        public void DisableCaching()
        {
            Enabled = false;
            cache.Clear();
        }

        public void EnableCaching()
        {
            Enabled = true;
        }

        /// <summary>
        /// Perform a cached get on the request given
        /// </summary>
        /// <param name="client">Client to perform request</param>
        /// <param name="request">GET request header to send</param>
        /// <param name="token">cancellation token</param>
        /// <param name="invalidate">must not honour the cache, and must perform a non-cached GET</param>
        /// <returns>Response</returns>
        public async Task<IRestResponse> CachedGetAsync(RestClient client, RestRequest request, CancellationToken token, bool invalidate)
        {
            NumRequests++;
            // The host is not part of the key, so the same path and query sent through different
            // clients share one entry.
            string key = client.BuildUri(request).PathAndQuery;
            // When caching is disabled, the request bypasses the cache entirely and only
            // NumRequests is counted.
            if (! Enabled)
                return await client.ExecuteTaskAsync(request, token);
            if (cache.ContainsKey(key))
            {
                //Always do fresh rneoval if indicated
                if (invalidate)
                {
                    NumInvalidated++;
                    // Dropping the entry means the request goes out without conditional headers,
                    // and a 304 reply would then find no entry.
                    cache.Remove(key);
                }
                else
                {
                    var ci = cache[key];
                    if (ci.IsValid)
                    {
                        NumHits++;
                        ci.NumHits++;
                        return ci.Response;
                    }
                    else
                    {
                        NumExpired++;
                        // Adds conditional headers to the caller's request and keeps the stale
                        // entry, so a 304 reply can reuse its body.
                        ci.PopulateRequest(request);
                    }
                }
            }
            var response = await client.ExecuteTaskAsync(request, token);
            if (response.StatusCode == HttpStatusCode.OK) //successful GET
            {
                if (cache.ContainsKey(key))
                {
                    // Any older entry is removed before a fresh 200 is considered. A new entry is
                    // added only if ShouldCache and Create both succeed.
                    NumPurges++;
                    cache.Remove(key);
                }
                if (ShouldCache(response))
                {
                    // Counted whenever ShouldCache passes, even when Create then returns null.
                    NumMisses++;
                    var ci = RestCacheItem.Create(response);
                    if (ci != null)
                        cache.Add(key, ci);
                    else
                        NumItemCreationFailed++;
                }
            }
            else if (response.StatusCode == HttpStatusCode.NotModified) //not modified
            {
                if (cache.ContainsKey(key))
                {
                    NumNotModified++;
                    var ci = cache[key];
                    if (! ci.RefreshNotModified(response))
                        NumNotModifiedMissingCacheControl++;
                    // Returns the originally cached response, not the body-less 304 response.
                    return ci.Response;
                }
                else
                {
                    Log.Error("CACHE: 304 returned for non-existent data: " + key);
                    NumNotModifiedMissingItem++;
                    // A 304 with no stored entry has no body to return, so it is raised as
                    // KeyNotFoundException.
                    throw new KeyNotFoundException("No such cache entry for not-modified response: " + key);
                }
            }
            // Other statuses are returned as they are, and any existing entry is left in place.
            return response;
        }

        private static bool ShouldCache(IRestResponse response)
        {
            // Checks only the first cache-control header and accepts any "max-age" text.
            // "max-age=abc" therefore passes here, but ParseHeaders then fails and
            // NumItemCreationFailed is incremented.
            foreach (var p in response.Headers)
                if (p.Name.Equals("cache-control", StringComparison.InvariantCultureIgnoreCase))
                    return Regex.Match(p.Value.ToString(), "max-age", RegexOptions.IgnoreCase).Success;
            return false;
        }
    }
}
