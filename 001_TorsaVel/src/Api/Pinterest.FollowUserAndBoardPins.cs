/*
 * Automates two Pinterest web-resource calls on behalf of a stored account: following a user by
 * name, and collecting a board's pins page by page. Both methods build a fresh HttpClientHandler
 * per call and route it through the account's proxy when one is enabled. They authenticate with
 * the account's CSRF token, _b value and session cookie. Both post multipart form data holding a
 * source_url and a JSON data field, and both save the account back through _db.AccountMgr with
 * IsAuthorized cleared when the server rejects the session. The pin reader calls itself with each
 * next bookmark, appending to one shared list.
 */
using System;
using VelvotiaModels;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using CsvHelper;
using TorsaVel.Classes;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Text;
using static VelvotiaModels.PinManager;
using System.Data.SqlTypes;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.FollowUserManager;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        #region FollowUserManager
        /// <summary>
        /// Any success status returns (true, record), even when the response lacks a
        /// resource_response.data object; in that case the record keeps its default field values. A
        /// failure status returns (false, null). Network and JSON parse errors are not caught and
        /// reach the caller.
        /// </summary>
        public async Task<(bool result, FollowUserManager.FollowUser followUser)> FollowUserAsync(AccountManager.Account account, string userName)
        {
            using (HttpClientHandler clientHandler = new HttpClientHandler())
            {

                Uri followUri = new(Globals.PINTEREST_URL + "resource/UserFollowResource/create/");

                // Set proxy
                ProxyManager.Proxy proxy = _db.ProxyMgr.GetProxy(account.Id);
                // A null proxy record, or UseProxy false, leaves the handler's default proxy
                // settings in place.
                if (proxy?.UseProxy == true)
                {
                    clientHandler.Proxy = Globals.GetProxy(proxy.IP);
                    clientHandler.UseProxy = true;
                }

                // Set cookies
                clientHandler.CookieContainer = new CookieContainer();
                // The cookies are bound to the follow URI, so the container attaches them to
                // requests within that URI's scope. The _auth value is fixed; the others come from
                // the account.
                clientHandler.CookieContainer.Add(followUri, new Cookie("_auth", "1"));
                clientHandler.CookieContainer.Add(followUri, new Cookie("csrftoken", account.CsrfToken));
                clientHandler.CookieContainer.Add(followUri, new Cookie("_b", account.Bparam));
                clientHandler.CookieContainer.Add(followUri, new Cookie("_pinterest_sess", account.Session));

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, followUri);
                    request.Headers.Add("Accept", "application/json, text/javascript, */*; q=0.01");
                    request.Headers.Add("Accept-Encoding", "gzip, deflate, br, zstd");
                    request.Headers.Add("Accept-Language", "en-NL,en;q=0.9,en-GB;q=0.8,en-US;q=0.7,nl;q=0.6");
                    request.Headers.Add("Dnt", "1");
                    // The CSRF token goes out both as this header and as the csrftoken cookie, so
                    // the two values match.
                    request.Headers.Add("X-Csrftoken", account.CsrfToken);
                    request.Headers.Add("X-Pinterest-AppState", "active");
                    request.Headers.Add("X-Pinterest-PWS-Handler", "www/[username].js");
                    // The source URL is the user's profile path, and the same text is repeated as
                    // the source_url form field below.
                    request.Headers.Add("X-Pinterest-Source-Url", $"/{userName}//");
                    request.Headers.Add("X-Requested-With", "XMLHttpRequest");
                    request.Headers.UserAgent.ParseAdd("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_11_5) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/52.0.2743.116 Safari/537.36");

                    // Doubled braces in the interpolated string produce literal braces. For
                    // userName alice the field becomes
                    // {"options":{"username":"alice"},"context":{}}.
                    var rawData = $"{{\"options\":{{\"username\":\"{userName}\"}},\"context\":{{}}}}";

                    var content = new MultipartFormDataContent{
                                { new StringContent($"/{userName}//"), "source_url" },
                                { new StringContent(rawData), "data" }
                        };

                    request.Content = content;

                    var response = await client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseJson = JObject.Parse(await response.Content.ReadAsStringAsync());

                        FollowUserManager.FollowUser followUser = new FollowUserManager.FollowUser();
                        if (responseJson["resource_response"]?["data"] is JObject data)
                        {
                            followUser.IsUnfollowed = false;
                            followUser.IsPosted = true;
                            followUser.PostedOn = DateTime.UtcNow;
                            followUser.UserId = data["id"]?.ToString() ?? string.Empty;
                        }
                        
                        return (true, followUser);
                    }
                    else
                    {
                        // A 401 and a 429 are both treated as a lost session, so a rate-limited
                        // account is also flagged unauthorized and persisted. Any other failure
                        // status leaves the account unchanged.
                        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.TooManyRequests)
                        {
                            account.IsAuthorized = false;
                            _db.AccountMgr.UpdateAccount(account);
                        }
                    }
                }
            }

            return (false, null);  
        }
        #endregion

        #region Pinterest + Pin
        /// <summary>
        /// The optional bookmark and pinInfo parameters carry the recursion state. A top-level call
        /// passes neither. Each follow-up page request passes the server's next bookmark and the
        /// same list, so pins from every fetched page accumulate in one list, which is returned to
        /// the outermost caller.
        /// </summary>
        public async Task<List<Pin>> GetPinsFromBoardUrl(AccountManager.Account account, string boardUrl, CancellationToken token = default, string? bookmark = null, List<Pin>? pinInfo = null)
        {
            // Creates the accumulator on the first call; recursive calls reuse the caller's list.
            pinInfo ??= new List<Pin>();

            if (string.IsNullOrEmpty(boardUrl))
            {
                throw new ArgumentNullException(nameof(boardUrl));
            }

            // Get board url
            string path = Globals.GetPathFromUrl(boardUrl);

            // The board ID is resolved from the URL path before any feed request. An empty result
            // aborts with an exception, so no feed request is sent.
            string boardId = await GetBoardIdFromBoardUrlAsync(account, path);
            if (string.IsNullOrEmpty(boardId))
            {
                throw new Exception("Could not retrieve board ID from the URL");
            }

            try
            {
                // A new handler and client are created per call, and so per page. Nested page
                // requests run inside this block, and each handler is disposed when its own call
                // ends.
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    Uri boardFeedUri = new Uri(Globals.PINTEREST_URL + "resource/BoardFeedResource/get/");

                    // Set proxy
                    ProxyManager.Proxy proxy = _db.ProxyMgr.GetProxy(account.Id);
                    if (proxy?.UseProxy == true)
                    {
                        clientHandler.Proxy = Globals.GetProxy(proxy.IP);
                        clientHandler.UseProxy = true;
                    }

                    // Set cookies
                    clientHandler.CookieContainer = new CookieContainer();
                    clientHandler.CookieContainer.Add(boardFeedUri, new Cookie("_auth", "1"));
                    clientHandler.CookieContainer.Add(boardFeedUri, new Cookie("csrftoken", account.CsrfToken));
                    clientHandler.CookieContainer.Add(boardFeedUri, new Cookie("_b", account.Bparam));
                    clientHandler.CookieContainer.Add(boardFeedUri, new Cookie("_pinterest_sess", account.Session));

                    using (HttpClient client = new HttpClient(clientHandler))
                    {
                        var request = new HttpRequestMessage(HttpMethod.Post, boardFeedUri);
                        request.Headers.Add("Accept", "application/json,text/javascript,*/*; q=0.01");
                        request.Headers.Add("Accept-Language", "en-US,en;q=0.5");
                        request.Headers.Add("Cache-Control", "no-cache");
                        request.Headers.Add("DNT", "1");
                        request.Headers.Add("X-APP-VERSION", "18733c1");
                        request.Headers.Add("X-CSRFToken", account.CsrfToken);
                        request.Headers.Add("X-NEW-APP", "1");
                        request.Headers.Add("X-Pinterest-AppState", "active");
                        request.Headers.Add("x-pinterest-pws-handler", "www/board.js");
                        request.Headers.Add("x-pinterest-source-url", boardUrl);
                        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
                        request.Headers.UserAgent.ParseAdd("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_11_5) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/52.0.2743.116 Safari/537.36");

                        // Without a bookmark the request asks for the first page; with one, it
                        // adds a bookmarks array holding it. page_size asks for up to 100 pins per
                        // request.
                        string rawData = string.IsNullOrEmpty(bookmark)
                            ? $"{{\"options\":{{\"board_id\":\"{boardId}\",\"board_url\":\"{boardUrl}\",\"field_set_key\":\"react_grid_pin\",\"page_size\":100}},\"context\":{{}}}}"
                            : $"{{\"options\":{{\"board_id\":\"{boardId}\",\"board_url\":\"{boardUrl}\",\"field_set_key\":\"react_grid_pin\",\"page_size\":100,\"bookmarks\":[\"{bookmark}\"]}},\"context\":{{}}}}";

                        var content = new MultipartFormDataContent{
                                        { new StringContent(boardUrl), "source_url" },
                                        { new StringContent(rawData), "data" } };
                        request.Content = content;

                        // The cancellation token reaches this send and each recursive page
                        // request.
                        var response = await client.SendAsync(request, token);
                        if (response.IsSuccessStatusCode)
                        {
                            JObject responseJson = JObject.Parse(await response.Content.ReadAsStringAsync());

                            if (responseJson["resource_response"]?["data"] is JArray data)
                            {
                                foreach (var pin in data)
                                {
                                    // Entries without an images object are skipped. For kept pins,
                                    // missing fields become null and text fields are trimmed.
                                    // ImageUrl takes the orig size and Thumbnail the 236x size.
                                    if (pin["images"] is not null)
                                    {
                                        pinInfo.Add(new Pin
                                        {
                                            PinId = pin["id"]?.ToString(),
                                            Title = pin["title"]?.ToString()?.Trim(),
                                            Description = pin["description"]?.ToString()?.Trim(),
                                            Link = pin["link"]?.ToString()?.Trim(),
                                            ImageUrl = pin["images"]?["orig"]?["url"]?.ToString(),
                                            Thumbnail = pin["images"]?["236x"]?["url"]?.ToString()
                                        });
                                    }
                                }
                            }

                            // Paging continues while fewer than 100 pins are collected and the
                            // bookmark this call received is not -end-. Example: the first page
                            // yields 40 pins and bookmark B; since 40 < 100, the method recurses
                            // with B. That page adds 70, giving 110, so no third request is made.
                            // A missing or empty next bookmark also stops paging.
                            if (bookmark != "-end-" && pinInfo.Count < 100)
                            {
                                var newBookmark = responseJson["resource"]?["options"]?["bookmarks"]?[0]?.ToString();
                                if (!string.IsNullOrEmpty(newBookmark))
                                {
                                    // The return value is not used, because the recursive call
                                    // fills and returns this same list.
                                    await GetPinsFromBoardUrl(account, boardUrl, token, newBookmark, pinInfo);
                                }
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // Here only 401 flags the account. Other failure statuses, including
                            // 429, return the pins gathered so far without raising an error.
                            account.IsAuthorized = false;
                            _db.AccountMgr.UpdateAccount(account);
                        }

                        // Reached on both success and failure, so a failed later page still
                        // returns the earlier pages' pins.
                        return pinInfo;
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so board-ID, HTTP, cancellation and
                // parse errors reach the caller unchanged.
                throw;
            }
        }
        #endregion
    }
}
