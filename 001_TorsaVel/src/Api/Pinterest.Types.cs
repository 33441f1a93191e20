using System.Collections.Generic;
using static VelvotiaModels.FollowUserManager;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        /// <summary>
        /// The signed-in Pinterest user as UserSettingsResource returns it; LogIn_Click copies it
        /// into an Account.
        /// </summary>
        public class User
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string ID { get; set; }
            public string Url { get; set; }
            public string UName { get; set; }
            public string ProfileImage { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// One page of a user search and the cursor of the next page (null on the last one).
        /// </summary>
        private class UserPageResult
        {
            public List<FollowUser> Users { get; set; }
            public string NextCursor { get; set; }
        }

        /// <summary>
        /// A collaborative board found by a group-board search.
        /// </summary>
        public class GroupBoard
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public string Url { get; set; }
            public string Collaborators { get; set; }
            public int Followers { get; set; }
            public int Pins { get; set; }
            public string OwnerName { get; set; }
        }
    }
}
