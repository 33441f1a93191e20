using System.Net;
using Newtonsoft.Json.Linq;
using TorsaVel.Classes;
using VelvotiaModels;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.PinManager;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        #region Boards
        /// <summary>
        /// The account's boards (own and collaborating) as new Board rows of the account. Empty
        /// when the call fails; a 401 marks the account unauthorized.
        /// </summary>
        public async Task<List<Board>> GetBoards(AccountManager.Account account)
        {
            var (ok, response, _) = await SendResourceAsync(account, HttpMethod.Get, "BoardsResource/get", $"/{account.UName}/boards/",
                new { options = new { username = account.UName, page_size = 250, privacy_filter = "all", field_set_key = "detailed" }, context = new { } });
            var boards = new List<Board>();
            foreach (var board in ok ? response["resource_response"]?["data"] ?? new JArray() : new JArray())
            {
                boards.Add(new Board
                {
                    BoardId = board["id"]?.ToString(),
                    BoardName = board["name"]?.ToString(),
                    BoardUrl = "https://www.pinterest.com" + board["url"],
                    AccountId = account.Id
                });
            }
            return boards;
        }

        public async Task<bool> CreateBoard(AccountManager.Account account, string boardName, string boardDescription)
        {
            var (ok, _, _) = await SendResourceAsync(account, HttpMethod.Post, "BoardResource/create", $"/{account.UName}/boards/",
                new { options = new { name = boardName, description = boardDescription ?? "", privacy = "public" }, context = new { } });
            return ok;
        }

        /// <summary>
        /// The Pinterest id of the board at "username/board-slug" (a board URL's path); empty when
        /// the path names no board.
        /// </summary>
        public async Task<string> GetBoardIdFromBoardUrlAsync(AccountManager.Account account, string boardPath)
        {
            var parts = (boardPath ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return string.Empty;
            }
            var (ok, response, _) = await SendResourceAsync(account, HttpMethod.Get, "BoardResource/get", $"/{parts[0]}/{parts[1]}/",
                new { options = new { username = parts[0], slug = parts[1], field_set_key = "detailed" }, context = new { } });
            return ok ? response["resource_response"]?["data"]?["id"]?.ToString() ?? string.Empty : string.Empty;
        }
        #endregion

        #region Find pins
        /// <summary>
        /// Searches pins for each keyword of the board, one page per keyword from the keyword's
        /// stored bookmark on, and saves them as Pin rows of the board and task type: queued when
        /// isAutoQueue, else for review. The pin and repin settings both keep the board's keywords
        /// under TaskType.Pin. The next bookmark is kept on the keyword's row; past the last page
        /// it starts over.
        /// </summary>
        public async Task GetPinFromWeb(AccountManager.Account account, Board board, bool isAutoQueue, DBGlobals.TaskType taskType, DBManager db, CancellationToken cancellationToken)
        {
            foreach (string keyword in db.KeywordMgr.GetKeywords(board.Id, account.Id, DBGlobals.TaskType.Pin).Distinct())
            {
                cancellationToken.ThrowIfCancellationRequested();
                string bookmark = db.KeywordMgr.GetBookmark(keyword, board.Id, account.Id, DBGlobals.TaskType.Pin)?.Bookmark;
                var options = string.IsNullOrEmpty(bookmark)
                    ? (object)new { query = keyword, scope = "pins", page_size = 25 }
                    : new { query = keyword, scope = "pins", page_size = 25, bookmarks = new[] { bookmark } };
                var (ok, response, _) = await SendResourceAsync(account, HttpMethod.Post, "BaseSearchResource/get",
                    $"/search/pins/?q={Uri.EscapeDataString(keyword)}&rs=typed", new { options, context = new { } }, cancellationToken);
                if (!ok)
                {
                    continue;
                }

                var pins = new List<Pin>();
                foreach (var pin in response["resource_response"]?["data"]?["results"] ?? new JArray())
                {
                    if (pin["images"] is not null)
                    {
                        pins.Add(new Pin
                        {
                            PinId = pin["id"]?.ToString(),
                            Title = pin["title"]?.ToString()?.Trim(),
                            Description = pin["description"]?.ToString()?.Trim(),
                            Link = pin["link"]?.ToString()?.Trim(),
                            ImageUrl = pin["images"]?["orig"]?["url"]?.ToString(),
                            Thumbnail = pin["images"]?["236x"]?["url"]?.ToString(),
                            Keyword = keyword
                        });
                    }
                }
                SavePins(db, pins, account, board, isAutoQueue, taskType);

                string next = response["resource_response"]?["bookmark"]?.ToString();
                db.KeywordMgr.SaveBookmark(keyword, board.Id, account.Id, DBGlobals.TaskType.Pin, next == "-end-" ? null : next);
            }
        }

        /// <summary>
        /// The pins of each board URL (GetPinsFromBoardUrl), saved as Pin rows of the board like
        /// GetPinFromWeb does. A URL that names no board is skipped.
        /// </summary>
        public async Task GetPinsFromBoardUrls(AccountManager.Account account, Board board, bool isAutoQueue, List<string> boardUrls, DBGlobals.TaskType taskType, DBManager db, CancellationToken cancellationToken)
        {
            foreach (string boardUrl in boardUrls ?? new List<string>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    SavePins(db, await GetPinsFromBoardUrl(account, boardUrl, cancellationToken), account, board, isAutoQueue, taskType);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Console.WriteLine($"Board {boardUrl}: {ex.Message}");
                }
            }
        }

        private static void SavePins(DBManager db, List<Pin> pins, AccountManager.Account account, Board board, bool isAutoQueue, DBGlobals.TaskType taskType)
        {
            foreach (var pin in pins)
            {
                pin.AccountId = account.Id;
                pin.BoardId = board.Id;
                pin.Type = taskType;
                pin.IsAutoQueue = isAutoQueue;
                pin.CollectedOn = DateTime.Now;
                pin.QueuedOn = DateTime.Now;
            }
            db.PinMgr.SavePins(pins);
        }
        #endregion

        #region Post
        /// <summary>
        /// Pins the pin's image (a URL) with its title, description and link to the board. Returns
        /// the new pin's link, or the error text.
        /// </summary>
        public async Task<(bool Success, string RedirectLink)> PostPin(Pin pin, AccountManager.Account account, Board board)
        {
            return await CreatePin(account, board, pin.ImageUrl, pin.Title, pin.Description, pin.Link, "scraped");
        }

        /// <summary>
        /// Saves a copy of the Pinterest pin pin.PinId to the board with the pin's description
        /// and link.
        /// </summary>
        public async Task<(bool Success, string RedirectLink)> PostRepin(Pin pin, AccountManager.Account account, Board board)
        {
            var (ok, response, error) = await SendResourceAsync(account, HttpMethod.Post, "RepinResource/create", $"/pin/{pin.PinId}/",
                new { options = new { pin_id = pin.PinId, board_id = board.BoardId, title = pin.Title, description = pin.Description, link = pin.Link, is_buyable_pin = false }, context = new { } });
            return ok ? (true, $"https://www.pinterest.com/pin/{response["resource_response"]?["data"]?["id"]}/") : (false, error);
        }

        /// <summary>
        /// Pins an image to the board. filePath is a URL (pinned as it is) or a local file, which
        /// is uploaded first.
        /// </summary>
        public async Task<(bool Success, string RedirectLink)> PostImage(string title, string description, string sourceLink, string filePath, AccountManager.Account accountModel, Board boardModel)
        {
            if (Uri.TryCreate(filePath, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return await CreatePin(accountModel, boardModel, filePath, title, description, sourceLink, "scraped");
            }

            Uri baseUri = new Uri(Globals.PINTEREST_URL);
            using HttpClient client = new HttpClient(AccountHandler(accountModel));
            try
            {
                var image = new ByteArrayContent(await File.ReadAllBytesAsync(filePath));
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(baseUri, $"upload-image/?img={Uri.EscapeDataString(Path.GetFileName(filePath))}"))
                {
                    Content = new MultipartFormDataContent { { image, "img", Path.GetFileName(filePath) } }
                };
                request.Headers.Add("X-Csrftoken", accountModel.CsrfToken);
                request.Headers.Add("X-Requested-With", "XMLHttpRequest");
                var response = await client.SendAsync(request);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    accountModel.IsAuthorized = false;
                    _db.AccountMgr.UpdateAccount(accountModel);
                }
                var body = JObject.Parse(await response.Content.ReadAsStringAsync());
                if (!response.IsSuccessStatusCode || body["image_url"] == null)
                {
                    return (false, body["message"]?.ToString() ?? body["resource_response"]?["error"]?["message"]?.ToString() ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
                }
                return await CreatePin(accountModel, boardModel, body["image_url"].ToString(), title, description, sourceLink, "uploaded");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException or Newtonsoft.Json.JsonException)
            {
                return (false, ex.Message);
            }
        }

        private async Task<(bool Success, string RedirectLink)> CreatePin(AccountManager.Account account, Board board, string imageUrl, string title, string description, string link, string method)
        {
            var (ok, response, error) = await SendResourceAsync(account, HttpMethod.Post, "PinResource/create", "/pin-creation-tool/",
                new { options = new { board_id = board.BoardId, image_url = imageUrl, title, description, link, method }, context = new { } });
            return ok ? (true, $"https://www.pinterest.com/pin/{response["resource_response"]?["data"]?["id"]}/") : (false, error);
        }
        #endregion

        /// <summary>
        /// True when Pinterest's home page answers through the proxy ("ip:port" or
        /// "ip:port(user|pass)") within 30 seconds.
        /// </summary>
        public async Task<bool> ValidateProxy(string proxy)
        {
            using var handler = new HttpClientHandler { Proxy = Globals.GetProxy(proxy), UseProxy = true };
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            try
            {
                var response = await client.GetAsync(Globals.PINTEREST_URL);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                return false;
            }
        }
    }
}
