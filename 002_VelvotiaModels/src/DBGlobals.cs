/*
 * Holds the folder and file names that DBManager combines into the database path, and the TaskType
 * values that the managers' Type columns store.
 */
namespace VelvotiaModels
{
    public class DBGlobals
    {
        public static readonly string COMPANY_NAME = "Valtevia";

        public static readonly string APP_NAME_WITH_VERSION = "Velvotia";

        public static readonly string DB_FILE = "Velvotia3.db";


        /// <summary>
        /// sqlite-net keeps enum properties as their integer value, so changing a number here
        /// changes which task existing rows belong to.
        /// </summary>
        public enum TaskType
        {
            Pin = 1,

            RePin = 2,

            ImageAI = 3,

            BoardFollow = 4,

            BoardUnfollow = 5,

            UserFollow = 6,

            UserUnfollow = 7,

            HardDriveImages = 8,

            UserBoard = 9,

            PinAI = 10,

            // Other names the app uses for the members above. Each is an alias, so a row written
            // under one name is found under the others and no new value is stored.
            PIN = Pin, Post = Pin, PostPin = Pin, SelectBoard = Pin, PinSearchBot = Pin, MULTI_URLS = Pin,

            RE_PIN = RePin, Repin = RePin, RepinPin = RePin, Repost = RePin,

            /// <summary>
            /// The AISettings alias equals PinAI (10), not ImageAI (3), which is the value
            /// AISettingsManager.GetAISettings and TurnOffAI filter on.
            /// </summary>
            PIN_AI = PinAI, PinAi = PinAI, PIN_PENDING = PinAI, AISettings = PinAI, AddPin = PinAI,
            AiImage = PinAI, AI_GENERATED_IMAGE_POST = PinAI,

            ImageGeneration = ImageAI, TaskAI = ImageAI,

            /// <summary>
            /// AutoPost here is HardDriveImages (8). It is not one of the follow/unfollow values 4
            /// to 7 that AutoPostManager's key rule singles out.
            /// </summary>
            UPLOAD = HardDriveImages, PICTURE_UPLOAD = HardDriveImages, UploadImage = HardDriveImages,
            Uploader = HardDriveImages, AutoPost = HardDriveImages, Harddrive = HardDriveImages,
            Schedule = HardDriveImages, PostImage = HardDriveImages,

            FOLLOW_BOARD = BoardFollow, FollowBoard = BoardFollow, Follow_Board = BoardFollow, Follow = BoardFollow,

            UNFOLLOW_BOARD = BoardUnfollow, UnFollowBoard = BoardUnfollow, UnfollowBoard = BoardUnfollow,
            Unfollow_Board = BoardUnfollow, UnfBoard = BoardUnfollow, Unfollow = BoardUnfollow,

            FOLLOW_USER = UserFollow, FollowUser = UserFollow, Follow_User = UserFollow,
            Search_Users = UserFollow, FollowUserFromFollowUser = UserFollow,

            UNFOLLOW_USER = UserUnfollow, UnFollowUser = UserUnfollow, UnfollowUser = UserUnfollow,
            Unfollow_User = UserUnfollow, UnfUser = UserUnfollow,

            Comment_Follow_Board = UserBoard
        }
    }
}
