// Stand-in for Pinterest's follow part as the app's Pinterest class calls it (Pinterest.3-.6 and .8.cs):
// the user search (GraphQL UserSearchQuery), the board search (GET BaseSearchResource, scope boards; the
// pin search is its POST in PinterestEndpoints.cs), UserResource (a profile and its counts),
// UserFollowResource and BoardFollowResource (follow and unfollow), UserFollowingResource (whom a user
// follows). Written from what those callers send and read; answers from PinterestStore. Every call
// needs the _pinterest_sess cookie of a login, else 401.
using System.Text.Json.Nodes;
using Servers.Pinterest;

namespace Servers
{
    public static class PinterestFollowEndpoints
    {
        public static void MapPinterestFollow(this WebApplication app)
        {
            var store = PinterestStore.Current;

            // Users whose name, or one of whose boards, holds variables.query, a page at a time
            // (variables.count, first page 10) from variables.cursor on; endCursor is null after the last page.
            app.MapPost("/_/graphql/", async (HttpRequest req) =>
            {
                var user = store.UserOf(req);
                if (user == null)
                {
                    return PinterestStore.Unauthorized();
                }
                var v = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync())?["variables"];
                var query = ((string)v?["query"])?.Trim() ?? "";
                lock (store.Lock)
                {
                    var users = store.Users.Where(u => u.Id != user.Id && query.Length > 0 && (u.Username.Contains(query, StringComparison.OrdinalIgnoreCase)
                        || $"{u.FirstName} {u.LastName}".Contains(query, StringComparison.OrdinalIgnoreCase)
                        || store.Boards.Any(b => b.OwnerId == u.Id && (b.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || b.Keywords.Contains(query, StringComparer.OrdinalIgnoreCase))))).ToList();
                    var (page, next) = PinterestStore.Page(users, (string)v?["cursor"], (int?)v?["count"] ?? 10);
                    var edges = page.Select(u => new { node = new
                    {
                        entityId = u.Id, username = u.Username, fullName = $"{u.FirstName} {u.LastName}",
                        followerCount = store.FollowerCount(u.Id), imageMediumUrl = $"{PinterestStore.BaseUrl(req)}images/75x75/u{u.Id}.png"
                    } });
                    var endCursor = next == "-end-" ? null : next;
                    return Results.Json(new { data = new { v3SearchUsersWithStoriesQuery = new { data = new { connection = new
                    {
                        edges, pageInfo = new { endCursor, hasNextPage = endCursor != null }
                    } } } } });
                }
            });

            // Board search (scope "boards"): boards whose name, description or keywords hold the query,
            // a page at a time; asked past the end ("-end-") it answers no boards and no bookmark.
            app.MapGet("/resource/BaseSearchResource/get/", (HttpRequest req) => PinterestEndpoints.Resource(store, req, (user, o) =>
            {
                var query = ((string)o["query"])?.Trim() ?? "";
                if ((string)o["scope"] != "boards" || query.Length == 0)
                {
                    return PinterestStore.Error(400, "Invalid search.");
                }
                var boards = store.Boards.Where(b => b.Name.Contains(query, StringComparison.OrdinalIgnoreCase)
                    || (b.Description ?? "").Contains(query, StringComparison.OrdinalIgnoreCase)
                    || b.Keywords.Contains(query, StringComparer.OrdinalIgnoreCase)).ToList();
                var bookmark = (string)o["bookmarks"]?[0];
                var (page, next) = PinterestStore.Page(boards, bookmark, (int?)o["page_size"] ?? 25);
                return PinterestStore.Ok(new { results = page.Select(b => store.BoardSearchJson(b, PinterestStore.BaseUrl(req))) }, bookmark == "-end-" ? null : next);
            }));

            // The profile of options.username with its counts.
            app.MapGet("/resource/UserResource/get/", (HttpRequest req) => PinterestEndpoints.Resource(store, req, (user, o) =>
            {
                var profile = store.Users.FirstOrDefault(u => u.Username == (string)o["username"]);
                return profile == null ? PinterestStore.Error(404, "User not found.") : PinterestStore.Ok(store.UserJson(profile, PinterestStore.BaseUrl(req)));
            }));

            // Follow options.username; unfollow options.user_id. Both answer the user.
            app.MapPost("/resource/UserFollowResource/create/", (HttpRequest req) => PinterestEndpoints.Resource(store, req, (user, o) =>
            {
                var other = store.Users.FirstOrDefault(u => u.Username == (string)o["username"]);
                if (other == null || other == user)
                {
                    return PinterestStore.Error(404, "User not found.");
                }
                user.Following.Add(other.Id);
                return PinterestStore.Ok(store.UserJson(other, PinterestStore.BaseUrl(req)));
            }));

            app.MapPost("/resource/UserFollowResource/delete/", (HttpRequest req) => PinterestEndpoints.Resource(store, req, (user, o) =>
            {
                var other = store.UserById((string)o["user_id"]);
                if (other == null)
                {
                    return PinterestStore.Error(404, "User not found.");
                }
                user.Following.Remove(other.Id);
                return PinterestStore.Ok(store.UserJson(other, PinterestStore.BaseUrl(req)));
            }));

            // Follow and unfollow options.board_id. Both answer the board.
            app.MapPost("/resource/BoardFollowResource/{action}/", (HttpRequest req, string action) => PinterestEndpoints.Resource(store, req, (user, o) =>
            {
                var board = store.Boards.FirstOrDefault(b => b.Id == (string)o["board_id"]);
                if (board == null || action is not ("create" or "delete"))
                {
                    return PinterestStore.Error(404, "Board not found.");
                }
                _ = action == "create" ? user.FollowingBoards.Add(board.Id) : user.FollowingBoards.Remove(board.Id);
                return PinterestStore.Ok(store.BoardSearchJson(board, PinterestStore.BaseUrl(req)));
            }));

            // The users options.username follows, a page at a time.
            app.MapGet("/resource/UserFollowingResource/get/", (HttpRequest req) => PinterestEndpoints.Resource(store, req, (user, o) =>
            {
                var owner = store.Users.FirstOrDefault(u => u.Username == (string)o["username"]);
                if (owner == null)
                {
                    return PinterestStore.Error(404, "User not found.");
                }
                var following = owner.Following.Select(store.UserById).Where(u => u != null).ToList();
                var (page, next) = PinterestStore.Page(following, (string)o["bookmarks"]?[0], (int?)o["page_size"] ?? 25);
                return PinterestStore.Ok(page.Select(u => store.UserJson(u, PinterestStore.BaseUrl(req))), next);
            }));
        }
    }
}
