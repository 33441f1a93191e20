// Stand-in for Pinterest's data: the users, boards, pins and follows that the Pinterest
// stand-in's endpoints read and change. Seeded from Data/pinterest.json; kept in memory.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers.Pinterest
{
    public class PUser
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public HashSet<string> Following { get; set; } = new();
        public HashSet<string> FollowingBoards { get; set; } = new();
    }

    public class PBoard
    {
        public string Id { get; set; }
        public string OwnerId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Slug { get; set; }
        public List<string> Collaborators { get; set; } = new();
        public List<string> Keywords { get; set; } = new();
    }

    public class PPin
    {
        public string Id { get; set; }
        public string BoardId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string Keyword { get; set; }
        /// <summary>Name of the pin's picture under /images/ (null: drawn from the pin id).</summary>
        public string Image { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public partial class PinterestStore
    {
        public static PinterestStore Current { get; set; } = new();

        public object Lock { get; } = new();
        public List<PUser> Users { get; set; } = new();
        public List<PBoard> Boards { get; set; } = new();
        public List<PPin> Pins { get; set; } = new();
        /// <summary>session value (_pinterest_sess cookie) -> user id</summary>
        public ConcurrentDictionary<string, string> Sessions { get; } = new();
        /// <summary>uploaded pictures by image name</summary>
        public ConcurrentDictionary<string, byte[]> Images { get; } = new();
        private long _lastId = 9000;

        public static PinterestStore Load(string path) =>
            JsonSerializer.Deserialize<PinterestStore>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        public string NewId() => Interlocked.Increment(ref _lastId).ToString();

        /// <summary>The signed-in user named by the request's _pinterest_sess cookie, or null.</summary>
        public PUser UserOf(HttpRequest req)
        {
            var session = req.Cookies["_pinterest_sess"]?.Trim('"', '\'');
            return session != null && Sessions.TryGetValue(session, out var id) ? Users.FirstOrDefault(u => u.Id == id) : null;
        }

        public PUser UserById(string id) => Users.FirstOrDefault(u => u.Id == id);

        /// <summary>The options object of the request's data value (query on GET, form field on POST); null when it isn't JSON.</summary>
        public static async Task<JsonNode> Options(HttpRequest req)
        {
            string data = req.HasFormContentType ? (await req.ReadFormAsync())["data"] : req.Query["data"];
            try
            {
                return JsonNode.Parse(string.IsNullOrEmpty(data) ? "{}" : data)?["options"] ?? new JsonObject();
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>A success answer; a bookmark (the next page's, or "-end-") goes where clients read it.</summary>
        public static IResult Ok(object data, string bookmark = null) => bookmark == null
            ? Results.Json(new { resource_response = new { status = "success", code = 0, message = "ok", data } })
            : Results.Json(new { resource_response = new { status = "success", code = 0, message = "ok", data, bookmark }, resource = new { options = new { bookmarks = new[] { bookmark } } } });

        public static IResult Error(int status, string message) =>
            Results.Json(new { resource_response = new { status = "failure", http_status = status, message, error = new { http_status = status, message } } }, statusCode: status);

        public static IResult Unauthorized() => Error(401, "Authorization failed.");

        /// <summary>One page of items from the bookmark on, and the next page's bookmark ("-end-" after the last).</summary>
        public static (List<T> Items, string Next) Page<T>(List<T> all, string bookmark, int size)
        {
            var from = bookmark == "-end-" ? all.Count : int.TryParse(bookmark == null ? "0" : Encoding.UTF8.GetString(Convert.FromBase64String(bookmark)).Replace("o:", ""), out var o) ? o : 0;
            var next = from + size < all.Count ? Convert.ToBase64String(Encoding.UTF8.GetBytes($"o:{from + size}")) : "-end-";
            return (all.Skip(from).Take(size).ToList(), next);
        }

        public static string BaseUrl(HttpRequest req) => $"{req.Scheme}://{req.Host}/";

        public object BoardJson(PBoard b)
        {
            var owner = UserById(b.OwnerId);
            return new
            {
                id = b.Id, name = b.Name, description = b.Description, url = $"/{owner.Username}/{b.Slug}/", privacy = "public",
                pin_count = Pins.Count(p => p.BoardId == b.Id), is_collaborative = b.Collaborators.Count > 0,
                collaborating_users = b.Collaborators.Select(id => new { id, username = UserById(id)?.Username }),
                owner = new { id = owner.Id, username = owner.Username, full_name = $"{owner.FirstName} {owner.LastName}" }
            };
        }

        public object PinJson(PPin p, string baseUrl)
        {
            var board = Boards.First(b => b.Id == p.BoardId);
            var owner = UserById(board.OwnerId);
            var image = p.Image ?? p.Id;
            return new
            {
                id = p.Id, title = p.Title, grid_title = p.Title, description = p.Description, link = p.Link, created_at = p.CreatedAt.ToString("R"),
                images = new Dictionary<string, object>
                {
                    ["236x"] = new { url = $"{baseUrl}images/236x/{image}.png", width = 236, height = 236 },
                    ["orig"] = new { url = $"{baseUrl}images/originals/{image}.png", width = 474, height = 474 }
                },
                board = new { id = board.Id, name = board.Name, url = $"/{owner.Username}/{board.Slug}/" },
                pinner = new { id = owner.Id, username = owner.Username, full_name = $"{owner.FirstName} {owner.LastName}" }
            };
        }
    }
}
