/*
 * Follows and unfollows boards and users, collects boards to follow from keyword searches, pages
 * through user lists, and starts group board searches. Most calls build an anonymous options
 * object and pass it to SendResourceAsync. That method serializes the object, sends it through an
 * HttpClient built on AccountHandler's cookies and proxy, and returns (ok, parsed JSON, error
 * text). On a 401 it marks the account unauthorized through _db.AccountMgr. Board search keeps its
 * paging position in the bookmark of each keyword's FollowKeywordMgr row, so each run picks up one
 * page further on.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorsaVel.Classes;
using VelvotiaModels;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.FollowBoardManager;
using static VelvotiaModels.FollowUserManager;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        #region Follow and unfollow boards
        /// <summary>
        /// Follows the board by its Pinterest id. Returns the board's link on success and the
        /// error text on failure.
        /// </summary>
        public async Task<(bool Success, string RedirectLink)> FollowBoardAsync(AccountManager.Account account, FollowBoard board)
        {
            // The source URL falls back to "/" when the board has no url. FollowBoardId is the
            // Pinterest id sent, and the link is the host plus the url path from the response, or
            // the bare host when the response has no url.
            var (ok, response, error) = await SendResourceAsync(account, HttpMethod.Post, "BoardFollowResource/create", board.url ?? "/",
                new { options = new { board_id = board.FollowBoardId }, context = new { } });
            return ok ? (true, "https://pinterest.com" + response["resource_response"]?["data"]?["url"]) : (false, error);
        }

        public async Task<(bool Success, string RedirectLink)> UnFollowBoard(AccountManager.Account account, string boardId)
        {
            var (ok, response, error) = await SendResourceAsync(account, HttpMethod.Post, "BoardFollowResource/delete", "/",
                new { options = new { board_id = boardId }, context = new { } });
            return ok ? (true, "https://pinterest.com" + response["resource_response"]?["data"]?["url"]) : (false, error);
        }

        /// <summary>
        /// Searches boards for each follow keyword of the board, one page per keyword from the
        /// keyword's stored bookmark on, and saves them as FollowBoard rows of the board. The next
        /// bookmark is kept on the keyword's row of this board; past the last page it starts over.
        /// </summary>
        public async Task GetBoardsToFollowFromWeb(AccountManager.Account account, Board board, bool isAutoQueue, DBGlobals.TaskType taskType, DBManager db, CancellationToken cancellationToken)
        {
            // Distinct searches a keyword listed twice only once per run. Unlike GetPinFromWeb,
            // keywords and bookmarks are looked up under the taskType passed in.
            foreach (string keyword in db.FollowKeywordMgr.GetKeywords(board.Id, account.Id, taskType).Distinct())
            {
                cancellationToken.ThrowIfCancellationRequested();
                // keywordRow can be null, in which case the search starts at the first page.
                var keywordRow = db.FollowKeywordMgr.GetBookmark(keyword, board.Id, account.Id, taskType);
                string bookmark = keywordRow?.Bookmark;
                // The cast to object lets both anonymous shapes share one variable, so the
                // bookmarks key is sent only when a bookmark exists.
                var options = string.IsNullOrEmpty(bookmark)
                    ? (object)new { query = keyword, scope = "boards", page_size = 25 }
                    : new { query = keyword, scope = "boards", page_size = 25, bookmarks = new[] { bookmark } };
                // As a GET, the options travel in the query string built by SendResourceAsync.
                var (ok, response, _) = await SendResourceAsync(account, HttpMethod.Get, "BaseSearchResource/get",
                    $"/search/boards/?q={Uri.EscapeDataString(keyword)}", new { options, context = new { } }, cancellationToken);
                if (!ok)
                {
                    // A 401 has marked the account; other failures leave the keyword for the next run.
                    continue;
                }

                var boards = new List<FollowBoard>();
                // A missing results array yields an empty list, which is still passed to
                // SaveFollowBoards.
                foreach (var result in response["resource_response"]?["data"]?["results"] ?? new JArray())
                {
                    // BoardId is the local board the result is collected for, and FollowBoardId is
                    // the found board's Pinterest id. PinCount is 0 when pin_count is absent.
                    boards.Add(new FollowBoard
                    {
                        AccountId = account.Id,
                        BoardId = board.Id,
                        FollowBoardId = result["id"]?.ToString(),
                        Name = result["name"]?.ToString(),
                        BoardName = result["name"]?.ToString(),
                        ImageThumbnail = result["image_thumbnail_url"]?.ToString(),
                        CreatorName = result["owner"]?["full_name"]?.ToString(),
                        CreatorUsername = result["owner"]?["username"]?.ToString(),
                        url = result["url"]?.ToString(),
                        Privacy = result["privacy"]?.ToString(),
                        PinCount = result["pin_count"]?.Value<int>() ?? 0,
                        IsAutoQueue = isAutoQueue,
                        CollectedOn = DateTime.Now,
                        QueuedOn = DateTime.Now,
                        Type = taskType,
                    });
                }
                // Saving comes before the bookmark moves on, so if saving throws, the same page is
                // fetched on the next run.
                db.FollowBoardMgr.SaveFollowBoards(boards);

                // Only an existing keyword row gets its bookmark advanced. Without one, every run
                // fetches the first page again.
                if (keywordRow != null)
                {
                    string next = response["resource_response"]?["bookmark"]?.ToString();
                    // "-end-" is stored as null so the next run starts over at the first page. A
                    // response with no bookmark also stores null.
                    db.FollowKeywordMgr.SaveBookmark(keyword, board.Id, account.Id, taskType, next == "-end-" ? null : next);
                }
            }
        }
        #endregion

        #region Follow and unfollow users
        /// <summary>
        /// Follows the user by user name through FollowUserAsync(Account, string). Returns the
        /// user's profile link on success and the error text on failure.
        /// </summary>
        public async Task<(bool Success, string RedirectLink)> FollowUserAsync(AccountManager.Account account, FollowUser user)
        {
            // Only HttpRequestException becomes a failed result here. Other exceptions from the
            // overload, such as a JSON parse error, reach the caller.
            try
            {
                var (result, followed) = await FollowUserAsync(account, user.UserName);
                if (!result)
                {
                    // The overload clears IsAuthorized on a 401 or 429, so reading it after the
                    // call separates those cases. A 429, for example, gives "The account is not
                    // authorized.", while a 500 gives "Could not follow ...".
                    return (false, account.IsAuthorized ? $"Could not follow {user.UserName}." : "The account is not authorized.");
                }
                // An existing UserId is kept. The followed user's id can be empty when the
                // response carried no data object.
                if (string.IsNullOrEmpty(user.UserId))
                {
                    user.UserId = followed.UserId;
                }
                return (true, $"https://www.pinterest.com/{user.UserName}/");
            }
            catch (HttpRequestException ex)
            {
                return (false, ex.Message);
            }
        }

        public async Task<(bool Success, string RedirectLink)> UnFollowUserAsync(AccountManager.Account account, string userId)
        {
            var (ok, response, error) = await SendResourceAsync(account, HttpMethod.Post, "UserFollowResource/delete", "/",
                new { options = new { user_id = userId }, context = new { } });
            // The profile link uses the username returned in the response data, not the userId
            // passed in.
            return ok ? (true, $"https://www.pinterest.com/{response["resource_response"]?["data"]?["username"]}/") : (false, error);
        }

        /// <summary>
        /// The profile counts (pins, followers, boards) of a user, as GetUserProfile reads them.
        /// </summary>
        public Task<(bool, FollowUser)> GetUserInfosAsync(AccountManager.Account account, string userName)
        {
            return GetUserProfile(account, userName);
        }

        /// <summary>
        /// Pages through the user search of the keyword until the last page or at least 100 users.
        /// </summary>
        public async Task<List<FollowUser>> GetUsersUsingKeywordAsync(AccountManager.Account account, string keyword, CancellationToken token)
        {
            // The do-while fetches at least one page even when the cap can't matter.
            var users = new List<FollowUser>();
            string cursor = null;
            do
            {
                // Cancellation is checked before each page request, not during it.
                token.ThrowIfCancellationRequested();
                var page = await GetUsersPageAsync(account, keyword, cursor, token);
                users.AddRange(page.Users);
                // A null or empty cursor ends the loop. The 100 cap is checked only after a whole
                // page is added, so 90 users plus a page of 25 returns 115.
                cursor = page.NextCursor;
            } while (!string.IsNullOrEmpty(cursor) && users.Count < 100);
            return users;
        }

        /// <summary>
        /// The users that userName follows, page by page until the last page or at least 100 users.
        /// </summary>
        public async Task<List<FollowUser>> GetFollowingUsersForUrlAsync(AccountManager.Account account, string userName)
        {
            var users = new List<FollowUser>();
            string bookmark = null;
            do
            {
                // With page_size 50, two full pages reach the cap. A first page of 40 users leads
                // to a second request, which can bring the total to 90.
                var options = string.IsNullOrEmpty(bookmark)
                    ? (object)new { username = userName, page_size = 50 }
                    : new { username = userName, page_size = 50, bookmarks = new[] { bookmark } };
                var (ok, response, _) = await SendResourceAsync(account, HttpMethod.Get, "UserFollowingResource/get",
                    $"/{userName}/following/", new { options, context = new { } });
                // A failed page ends paging but keeps the users from earlier pages.
                // SendResourceAsync has already marked a 401.
                if (!ok)
                {
                    break;
                }
                foreach (var user in response["resource_response"]?["data"] ?? new JArray())
                {
                    users.Add(new FollowUser
                    {
                        UserId = user["id"]?.ToString(),
                        UserName = user["username"]?.ToString(),
                        FullName = user["full_name"]?.ToString(),
                        FirstName = user["first_name"]?.ToString(),
                        LastName = user["last_name"]?.ToString(),
                        ImageSmallUrl = user["image_medium_url"]?.ToString(),
                        ImageMediumUrl = user["image_medium_url"]?.ToString(),
                        FollowersCount = user["follower_count"]?.Value<int>() ?? 0,
                    });
                }
                // A missing bookmark or "-end-" ends paging.
                bookmark = response["resource_response"]?["bookmark"]?.ToString();
            } while (!string.IsNullOrEmpty(bookmark) && bookmark != "-end-" && users.Count < 100);
            return users;
        }
        #endregion

        #region Group boards
        /// <summary>
        /// A new search (empty bookmark) starts SearchCount over; "see more" passes
        /// LastAddedBookmark and the raised SearchCount.
        /// </summary>
        public async Task<(bool, List<GroupBoard>)> SearchGroupBoards(AccountManager.Account account, string keyword, string bookmark, int searchCount)
        {
            // Only a new search resets SearchCount. A "see more" call leaves the field as it was
            // and passes its count straight on.
            if (string.IsNullOrEmpty(bookmark))
            {
                SearchCount = searchCount;
            }
            return await SearchGroupBoardsInternal(account, keyword, bookmark, searchCount, null);
        }
        #endregion

        /// <summary>
        /// A handler with the account's session cookies and, when it uses one, its proxy.
        /// </summary>
        private HttpClientHandler AccountHandler(AccountManager.Account account)
        {
            // The returned handler is owned by the HttpClient built on it, which disposes it along
            // with itself.
            HttpClientHandler clientHandler = new HttpClientHandler();
            Uri baseUri = new Uri(Globals.PINTEREST_URL);

            // A missing proxy record or UseProxy set to false sends requests directly.
            ProxyManager.Proxy proxy = _db.ProxyMgr.GetProxy(account.Id);
            if (proxy?.UseProxy == true)
            {
                clientHandler.Proxy = Globals.GetProxy(proxy.IP);
                clientHandler.UseProxy = true;
            }

            clientHandler.CookieContainer = new CookieContainer();
            // Here the cookies are scoped to the base URI, not to one endpoint as in
            // FollowUserAsync, so they go with every resource call and the image upload.
            clientHandler.CookieContainer.Add(baseUri, new Cookie("_auth", "1"));
            clientHandler.CookieContainer.Add(baseUri, new Cookie("csrftoken", account.CsrfToken));
            clientHandler.CookieContainer.Add(baseUri, new Cookie("_b", account.Bparam));
            clientHandler.CookieContainer.Add(baseUri, new Cookie("_pinterest_sess", account.Session));
            return clientHandler;
        }

        /// <summary>
        /// One call of a Pinterest resource with the account's cookies and proxy: POST sends
        /// source_url and data as form fields, GET as query values. Returns the parsed answer, or
        /// the error text; a 401 marks the account unauthorized.
        /// </summary>
        private async Task<(bool, JObject, string)> SendResourceAsync(AccountManager.Account account, HttpMethod method, string resource, string sourceUrl, object data, CancellationToken token = default)
        {
            using HttpClient client = new HttpClient(AccountHandler(account));
            Uri baseUri = new Uri(Globals.PINTEREST_URL);
            // The data is serialized once and used either as a query value or as a form field.
            string rawData = JsonConvert.SerializeObject(data);
            // For a GET, both values are escaped into the query string. Any other method sends
            // them as multipart form fields and puts no query on the URI.
            var request = method == HttpMethod.Get
                ? new HttpRequestMessage(method, new Uri(baseUri, $"resource/{resource}/?source_url={Uri.EscapeDataString(sourceUrl)}&data={Uri.EscapeDataString(rawData)}"))
                : new HttpRequestMessage(method, new Uri(baseUri, $"resource/{resource}/"))
                {
                    Content = new MultipartFormDataContent { { new StringContent(sourceUrl), "source_url" }, { new StringContent(rawData), "data" } }
                };
            request.Headers.Add("Accept", "application/json, text/javascript, */*; q=0.01");
            request.Headers.Add("X-Csrftoken", account.CsrfToken);
            request.Headers.Add("X-Pinterest-AppState", "active");
            request.Headers.Add("X-Pinterest-Source-Url", sourceUrl);
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            request.Headers.UserAgent.ParseAdd("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_11_5) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/52.0.2743.116 Safari/537.36");

            try
            {
                // The token cancels only the send. A cancellation is not caught here, so it
                // reaches the caller.
                var response = await client.SendAsync(request, token);
                // The body is read before the status is checked so that a failed answer can still
                // give its error message.
                string body = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // A success body that isn't a JSON object throws from here to the caller.
                    return (true, JObject.Parse(body), null);
                }
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    account.IsAuthorized = false;
                    _db.AccountMgr.UpdateAccount(account);
                }
                // The error text comes from resource_response.error.message when the answer has one.
                string message = null;
                // An error body that isn't JSON is ignored, and the text falls back to the status,
                // such as "429 Too Many Requests".
                try { message = JObject.Parse(body)["resource_response"]?["error"]?["message"]?.ToString(); } catch (JsonException) { }
                return (false, null, message ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
            }
            catch (HttpRequestException ex)
            {
                // Network failures become a failed result with the exception's message. Other
                // exception types propagate.
                return (false, null, ex.Message);
            }
        }
    }
}
