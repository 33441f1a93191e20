/*
 * Searches Pinterest boards for a query and keeps only the collaborative ones, signing each
 * request with the account's stored cookies and, if one is set, its proxy. Pages are fetched by
 * the method calling itself with the bookmark from the previous response and the same list. Each
 * call adds new boards to that shared list, so the top-level caller gets every page's boards.
 * Paging stops once the list reaches five times searchCount or no bookmark comes back.
 * LastAddedBookmark holds where a later search should resume.
 */
using Newtonsoft.Json;
using VelvotiaModels;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Linq;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        private async Task<(bool, List<GroupBoard>)> SearchGroupBoardsInternal(
    AccountManager.Account account, string searchQuery, string bookmark, int searchCount, List<GroupBoard> groupBoardInfo)
        {
            // This check sits outside the try block, so a blank query throws to the caller instead
            // of returning false.
            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                throw new ArgumentNullException(nameof(searchQuery), "Keyword cannot be null or empty.");
            }

            // A null list means this is the first page. LastAddedBookmark is set on the nested
            // calls that fetch later pages, and again once a page has been read.
            if (groupBoardInfo == null)
            {
                groupBoardInfo = new List<GroupBoard>();
            }
            else
            {
                LastAddedBookmark = bookmark;
            }

            // Target total across all pages; for example, searchCount 3 keeps paging until at
            // least 15 collaborative boards are collected.
            int desiredCount = 5 * searchCount;

            string BASE_RESOURCE_URL = Classes.Globals.PINTEREST_URL + "resource/BaseSearchResource/get/";
            string sourceUrl = $"/search/boards/?q={Uri.EscapeDataString(searchQuery)}";

            string dataPayload;
            // The first page sends the full options with a page size of 14. Later pages send only
            // the bookmark, query and scope. searchQuery is placed into the JSON text as it is,
            // without escaping.
            if (string.IsNullOrEmpty(bookmark))
            {
                dataPayload =
$"{{\"options\":{{\"appliedProductFilters\":\"---\",\"auto_correction_disabled\":false,\"query\":\"{searchQuery}\",\"scope\":\"boards\",\"source_url\":\"/search/boards/?q={Uri.EscapeDataString(searchQuery)}&rs=content_type_filter\",\"top_pin_id\":null,\"page_size\":14}},\"context\":{{}}}}";
            }
            else
            {
                dataPayload =
$"{{\"options\":{{\"bookmarks\":[\"{bookmark}\"],\"query\":\"{searchQuery}\",\"scope\":\"boards\"}},\"context\":{{}}}}";
            }

            // The whole request goes out as a GET, with the JSON payload URL-encoded into the data
            // query parameter.
            string apiUrl = $"{BASE_RESOURCE_URL}?source_url={Uri.EscapeDataString(sourceUrl)}&data={Uri.EscapeDataString(dataPayload)}";

            // A fresh handler and cookie jar are built on every call, including each recursive
            // page, so no cookies carry over between pages.
            var handler = new HttpClientHandler
            {
                CookieContainer = new CookieContainer()
            };

            Uri pinterestUri = new Uri(Classes.Globals.PINTEREST_URL);
            handler.CookieContainer.Add(pinterestUri, new Cookie("_auth", "0"));
            handler.CookieContainer.Add(pinterestUri, new Cookie("csrftoken", account.CsrfToken));
            handler.CookieContainer.Add(pinterestUri, new Cookie("_b", account.Bparam));
            handler.CookieContainer.Add(pinterestUri, new Cookie("_pinterest_sess", account.Session));

            // The proxy is looked up per account and applied only when a record exists and its
            // UseProxy flag is set.
            var proxy = _db.ProxyMgr.GetProxy(account.Id);
            if (proxy != null && proxy.UseProxy)
            {
                handler.Proxy = Classes.Globals.GetProxy(proxy.IP);
                handler.UseProxy = true;
            }

            using (var client = new HttpClient(handler))
            {
                // This setting is process-wide and affects every ServicePointManager connection,
                // not just this client.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                client.DefaultRequestHeaders.TryAddWithoutValidation("accept", "application/json, text/javascript, */*; q=0.01");
                client.DefaultRequestHeaders.TryAddWithoutValidation("accept-language", "en-US,en;q=0.9,hi;q=0.8");
                client.DefaultRequestHeaders.TryAddWithoutValidation("priority", "u=1, i");
                client.DefaultRequestHeaders.Referrer = pinterestUri;
                client.DefaultRequestHeaders.TryAddWithoutValidation("screen-dpr", "2.0000000298023224");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua", "\"Google Chrome\";v=\"135\", \"Not-A.Brand\";v=\"8\", \"Chromium\";v=\"135\"");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua-full-version-list", "\"Google Chrome\";v=\"135.0.7049.42\", \"Not-A.Brand\";v=\"8.0.0.0\", \"Chromium\";v=\"135.0.7049.42\"");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua-mobile", "?1");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua-model", "\"Nexus 5\"");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua-platform", "\"Android\"");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua-platform-version", "\"6.0\"");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-fetch-dest", "empty");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-fetch-mode", "cors");
                client.DefaultRequestHeaders.TryAddWithoutValidation("sec-fetch-site", "same-origin");
                client.DefaultRequestHeaders.TryAddWithoutValidation("x-app-version", "2ca7188");
                client.DefaultRequestHeaders.TryAddWithoutValidation("x-b3-flags", "0");
                client.DefaultRequestHeaders.TryAddWithoutValidation("x-pinterest-appstate", "active");
                client.DefaultRequestHeaders.TryAddWithoutValidation("x-pinterest-pws-handler", "www/search/[scope].js");
                client.DefaultRequestHeaders.TryAddWithoutValidation("x-pinterest-source-url", $"/search/boards/?q={Uri.EscapeDataString(searchQuery)}&rs=content_type_filter");
                client.DefaultRequestHeaders.TryAddWithoutValidation("x-requested-with", "XMLHttpRequest");

                try
                {
                    HttpResponseMessage response = await client.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        dynamic resultJson = JsonConvert.DeserializeObject(json);
                        // If any level of this path is missing, nothing is added,
                        // LastAddedBookmark is left unchanged and no further page is requested.
                        if (resultJson?.resource_response?.data?.results != null)
                        {
                            foreach (var board in resultJson.resource_response.data.results)
                            {
                                // Boards that are not collaborative are skipped but still use up a
                                // page slot, so several pages may be needed to reach the target.
                                if (board.is_collaborative == true)
                                {
                                    // This removes duplicates by id across all pages, because the
                                    // list is shared through the recursion.
                                    if (!groupBoardInfo.Any(x => x.Id == board.id.ToString()))
                                    {
                                        GroupBoard gb = new GroupBoard();
                                        gb.Id = board.id;
                                        gb.Title = board.name;
                                        gb.Url = board.url.ToString().StartsWith("/") ? $"https://pinterest.com{board.url}" : $"https://pinterest.com/{board.url}";
                                        // Stores the number of collaborating users as a string,
                                        // not their names.
                                        gb.Collaborators = board.collaborating_users.Count.ToString();
                                        gb.Followers = board.owner.follower_count;
                                        gb.Pins = board.pin_count;
                                        gb.OwnerName = board.owner.full_name;

                                        groupBoardInfo.Add(gb);
                                    }
                                }
                            }

                            // "See more" goes on from the page after the last one fetched here.
                            LastAddedBookmark = resultJson.resource_response.bookmark?.ToString() ?? "-end-";

                            // This compares the bookmark passed into this call, not the new one,
                            // against the indented JSON-array text for "-end-".
                            if ((bookmark != "[\r\n  \"-end-\"\r\n]") && groupBoardInfo.Count < desiredCount)
                            {
                                if (resultJson.resource_response.bookmark != null)
                                {
                                    string nextBookmark = resultJson.resource_response.bookmark.ToString();
                                    // The nested call's success flag is not read; its boards still
                                    // reach the caller through the shared list.
                                    await SearchGroupBoardsInternal(account, searchQuery, nextBookmark, searchCount, groupBoardInfo);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A 401 marks the account as unauthorized and saves it. This and any other
                        // failure status fall through to return true with the list as it stands.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            account.IsAuthorized = false;
                            _db.AccountMgr.UpdateAccount(account);
                        }
                    }
                }
                catch (HttpRequestException)
                {
                    // On failure the boards gathered so far, including those from earlier pages,
                    // are returned alongside false.
                    return (false, groupBoardInfo);
                }
                catch (Exception)
                {
                    return (false, groupBoardInfo);
                }
            }
            // Reached after a success response, a non-success status, or a response with no
            // results.
            return (true, groupBoardInfo);
        }
    }
}
