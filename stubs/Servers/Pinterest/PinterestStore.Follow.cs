// Stand-in for Pinterest's follow data: follower counts come from the users' Following sets, board
// followers from FollowingBoards; the user and board answers of the follow endpoints (FollowEndpoints.cs).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers.Pinterest
{
    public partial class PinterestStore
    {
        public int FollowerCount(string userId) => Users.Count(u => u.Following.Contains(userId));

        public object UserJson(PUser u, string baseUrl) => new
        {
            id = u.Id, username = u.Username, first_name = u.FirstName, last_name = u.LastName, full_name = $"{u.FirstName} {u.LastName}",
            image_small_url = $"{baseUrl}images/30x30/u{u.Id}.png", image_medium_url = $"{baseUrl}images/75x75/u{u.Id}.png",
            image_large_url = $"{baseUrl}images/140x140/u{u.Id}.png", image_xlarge_url = $"{baseUrl}images/280x280/u{u.Id}.png",
            follower_count = FollowerCount(u.Id), following_count = u.Following.Count,
            board_count = Boards.Count(b => b.OwnerId == u.Id), pin_count = Pins.Count(p => Boards.Any(b => b.Id == p.BoardId && b.OwnerId == u.Id))
        };

        /// <summary>A board as the board search answers it: BoardJson with its cover, its followers and its owner's followers.</summary>
        public JsonNode BoardSearchJson(PBoard b, string baseUrl)
        {
            var node = JsonSerializer.SerializeToNode(BoardJson(b));
            var cover = Pins.Where(p => p.BoardId == b.Id).OrderByDescending(p => p.CreatedAt).FirstOrDefault();
            node["image_thumbnail_url"] = $"{baseUrl}images/236x/{(cover == null ? "b" + b.Id : cover.Image ?? cover.Id)}.png";
            node["follower_count"] = Users.Count(u => u.FollowingBoards.Contains(b.Id));
            node["owner"]["follower_count"] = FollowerCount(b.OwnerId);
            return node;
        }
    }
}
