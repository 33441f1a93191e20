// Stand-in for the Pinterest website (www.pinterest.com, setting PINTEREST_URL) as the app uses it
// for accounts, boards and pins: the login page its Playwright window fills in, the home page
// (MainLayout.Redirect's check), and the resources its Pinterest class calls (UserSettingsResource,
// BoardsResource, BoardResource, BoardFeedResource, the pin search, PinResource, RepinResource,
// the image upload) plus the pin pictures. Written from what those callers send and read; answers
// from PinterestStore. Every resource needs the _pinterest_sess cookie set by the login, else 401.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Servers.Pinterest;

namespace Servers
{
    public static class PinterestEndpoints
    {
        public static void MapPinterest(this WebApplication app)
        {
            var store = PinterestStore.Current = PinterestStore.Load(Path.Combine(AppContext.BaseDirectory, "Data", "pinterest.json"));

            app.MapGet("/", (HttpRequest req) =>
            {
                var user = store.UserOf(req);
                return Results.Content($"<!DOCTYPE html><html><head><title>Pinterest</title></head><body><h1>Home</h1><p>{(user == null ? "<a href=\"/login/\">Log in</a>" : $"Signed in as {user.Username}")}</p></body></html>", "text/html");
            });

            app.MapGet("/login/", () => LoginPage(""));

            // The form posts back here. A known email (or username) and password starts a session:
            // the cookies are set and the page moves on to home a few seconds later, as a script-driven
            // login does (the app's browser runs with SlowMo 1000 and waits for that navigation only
            // after its click returns).
            app.MapPost("/login/", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                string id = form["id"], password = form["password"];
                var user = store.Users.FirstOrDefault(u => (string.Equals(u.Email, id, StringComparison.OrdinalIgnoreCase) || u.Username == id) && u.Password == password);
                if (user == null)
                {
                    return LoginPage("The password you entered is incorrect.");
                }
                var session = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                store.Sessions[session] = user.Id;
                var options = new CookieOptions { Path = "/" };
                ctx.Response.Cookies.Append("csrftoken", Guid.NewGuid().ToString("N"), options);
                ctx.Response.Cookies.Append("_pinterest_sess", session, new CookieOptions { Path = "/", HttpOnly = true });
                ctx.Response.Cookies.Append("_b", Guid.NewGuid().ToString("N").ToUpperInvariant(), options);
                return Results.Content("<!DOCTYPE html><html><head><title>Pinterest</title><meta http-equiv=\"refresh\" content=\"6;url=/\"></head>"
                    + "<body><p>Logging in...</p><script>setTimeout(function () { location.href = '/'; }, 5000);</script></body></html>", "text/html");
            });

            app.MapGet("/resource/UserSettingsResource/get/", (HttpRequest req) =>
            {
                var user = store.UserOf(req);
                return user == null ? PinterestStore.Unauthorized() : PinterestStore.Ok(new
                {
                    id = user.Id, username = user.Username, email = user.Email, first_name = user.FirstName, last_name = user.LastName,
                    profile_image_url = $"{PinterestStore.BaseUrl(req)}images/75x75/u{user.Id}.png"
                });
            });

            // The boards of options.username (the signed-in user when absent), own and collaborating.
            app.MapGet("/resource/BoardsResource/get/", (HttpRequest req) => Resource(store, req, (user, o) =>
            {
                var owner = store.Users.FirstOrDefault(u => u.Username == (string)o["username"]) ?? user;
                var boards = store.Boards.Where(b => b.OwnerId == owner.Id || b.Collaborators.Contains(owner.Id)).ToList();
                var (page, next) = PinterestStore.Page(boards, (string)o["bookmarks"]?[0], (int?)o["page_size"] ?? 25);
                return PinterestStore.Ok(page.Select(store.BoardJson), next);
            }));

            // One board by options.username and options.slug.
            app.MapGet("/resource/BoardResource/get/", (HttpRequest req) => Resource(store, req, (user, o) =>
            {
                var owner = store.Users.FirstOrDefault(u => u.Username == (string)o["username"]);
                var board = store.Boards.FirstOrDefault(b => b.OwnerId == owner?.Id && b.Slug == (string)o["slug"]);
                return board == null ? PinterestStore.Error(404, "Board not found.") : PinterestStore.Ok(store.BoardJson(board));
            }));

            app.MapPost("/resource/BoardResource/create/", (HttpRequest req) => Resource(store, req, (user, o) =>
            {
                var name = ((string)o["name"])?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    return PinterestStore.Error(400, "Board name is required.");
                }
                if (store.Boards.Any(b => b.OwnerId == user.Id && string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return PinterestStore.Error(400, "You already have a board with that name.");
                }
                var board = new PBoard
                {
                    Id = store.NewId(), OwnerId = user.Id, Name = name, Description = (string)o["description"] ?? "",
                    Slug = Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-')
                };
                store.Boards.Add(board);
                return PinterestStore.Ok(store.BoardJson(board));
            }));

            // A board's pins, newest first, a page at a time.
            app.MapPost("/resource/BoardFeedResource/get/", (HttpRequest req) => Resource(store, req, (user, o) =>
            {
                var board = store.Boards.FirstOrDefault(b => b.Id == (string)o["board_id"]);
                if (board == null)
                {
                    return PinterestStore.Error(404, "Board not found.");
                }
                var pins = store.Pins.Where(p => p.BoardId == board.Id).OrderByDescending(p => p.CreatedAt).ToList();
                var (page, next) = PinterestStore.Page(pins, (string)o["bookmarks"]?[0], (int?)o["page_size"] ?? 25);
                return PinterestStore.Ok(page.Select(p => store.PinJson(p, PinterestStore.BaseUrl(req))), next);
            }));

            // Pin search (scope "pins"): the pins whose keyword, title or description holds the
            // query, a page at a time. Board search is the GET of this resource (FollowEndpoints.cs).
            app.MapPost("/resource/BaseSearchResource/get/", (HttpRequest req) => Resource(store, req, (user, o) =>
            {
                var query = ((string)o["query"])?.Trim() ?? "";
                if ((string)o["scope"] != "pins" || query.Length == 0)
                {
                    return PinterestStore.Error(400, "Invalid search.");
                }
                var pins = store.Pins.Where(p => string.Equals(p.Keyword, query, StringComparison.OrdinalIgnoreCase)
                        || (p.Title ?? "").Contains(query, StringComparison.OrdinalIgnoreCase)
                        || (p.Description ?? "").Contains(query, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => p.CreatedAt).ToList();
                var (page, next) = PinterestStore.Page(pins, (string)o["bookmarks"]?[0], (int?)o["page_size"] ?? 25);
                return PinterestStore.Ok(new { results = page.Select(p => store.PinJson(p, PinterestStore.BaseUrl(req))) }, next);
            }));

            // A new pin on one of the user's boards from options.image_url (a picture of this
            // site's /images/ keeps that picture).
            app.MapPost("/resource/PinResource/create/", (HttpRequest req) => Resource(store, req, (user, o) =>
            {
                var board = store.Boards.FirstOrDefault(b => b.Id == (string)o["board_id"]);
                if (board == null || (board.OwnerId != user.Id && !board.Collaborators.Contains(user.Id)))
                {
                    return PinterestStore.Error(404, "Board not found.");
                }
                if (!Uri.TryCreate((string)o["image_url"], UriKind.Absolute, out var imageUrl) || !imageUrl.Scheme.StartsWith("http"))
                {
                    return PinterestStore.Error(400, "Sorry, we couldn't find any images.");
                }
                var ownImage = imageUrl.Authority == req.Host.Value && imageUrl.AbsolutePath.StartsWith("/images/") ? Path.GetFileNameWithoutExtension(imageUrl.AbsolutePath) : null;
                return AddPin(store, req, board, o, ownImage);
            }));

            // A copy of options.pin_id on one of the user's boards, with the picture of the original.
            app.MapPost("/resource/RepinResource/create/", (HttpRequest req) => Resource(store, req, (user, o) =>
            {
                var board = store.Boards.FirstOrDefault(b => b.Id == (string)o["board_id"]);
                var source = store.Pins.FirstOrDefault(p => p.Id == (string)o["pin_id"]);
                if (board == null || (board.OwnerId != user.Id && !board.Collaborators.Contains(user.Id)))
                {
                    return PinterestStore.Error(404, "Board not found.");
                }
                if (source == null)
                {
                    return PinterestStore.Error(404, "Pin not found.");
                }
                o["title"] ??= source.Title;
                o["description"] ??= source.Description;
                o["link"] ??= source.Link;
                return AddPin(store, req, board, o, source.Image ?? source.Id);
            }));

            // The picture of a new pin, sent as the multipart file "img"; answers its image_url.
            app.MapPost("/upload-image/", async (HttpRequest req) =>
            {
                if (store.UserOf(req) == null)
                {
                    return PinterestStore.Unauthorized();
                }
                var file = req.HasFormContentType ? (await req.ReadFormAsync()).Files["img"] : null;
                if (file == null || file.Length == 0)
                {
                    return Results.Json(new { success = false, message = "No image was sent." }, statusCode: 400);
                }
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                var name = "up" + store.NewId();
                store.Images[name] = bytes.ToArray();
                return Results.Json(new { success = true, status = "success", image_url = $"{PinterestStore.BaseUrl(req)}images/originals/{name}.png" });
            });

            // Pin, upload and profile pictures: an uploaded one as sent, any other drawn from its name.
            app.MapGet("/images/{size}/{name}.png", (string size, string name) =>
            {
                var side = size == "originals" ? 474 : int.TryParse(size.Split('x')[0], out var s) ? Math.Clamp(s, 16, 736) : 236;
                return Results.File(store.Images.TryGetValue(name, out var bytes) ? bytes : Servers.Maker.Png.Draw(name, side, side), "image/png");
            });
        }

        private static IResult LoginPage(string error) => Results.Content(
            "<!DOCTYPE html><html><head><title>Log in | Pinterest</title></head><body><h1>Log in to see more</h1>"
            + $"<form method=\"post\" action=\"/login/\"><p style=\"color:red\">{error}</p>"
            + "<input name=\"id\" type=\"text\" placeholder=\"Email\"><input name=\"password\" type=\"password\" placeholder=\"Password\">"
            + "<button type=\"submit\">Log in</button></form></body></html>", "text/html");

        /// <summary>Runs a resource for the signed-in user with the request's options, under the store's lock.</summary>
        internal static async Task<IResult> Resource(PinterestStore store, HttpRequest req, Func<PUser, JsonNode, IResult> handle)
        {
            var user = store.UserOf(req);
            if (user == null)
            {
                return PinterestStore.Unauthorized();
            }
            var options = await PinterestStore.Options(req);
            if (options == null)
            {
                return PinterestStore.Error(400, "Invalid data.");
            }
            lock (store.Lock)
            {
                return handle(user, options);
            }
        }

        private static IResult AddPin(PinterestStore store, HttpRequest req, PBoard board, JsonNode o, string image)
        {
            var pin = new PPin
            {
                Id = store.NewId(), BoardId = board.Id, Title = (string)o["title"] ?? "", Description = (string)o["description"] ?? "",
                Link = (string)o["link"] ?? "", Image = image, CreatedAt = DateTime.UtcNow
            };
            store.Pins.Add(pin);
            return PinterestStore.Ok(store.PinJson(pin, PinterestStore.BaseUrl(req)));
        }
    }
}
