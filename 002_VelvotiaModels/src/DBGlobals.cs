namespace VelvotiaModels
{
    public class DBGlobals
    {
        public static readonly string COMPANY_NAME = "Valtevia";

        public static readonly string APP_NAME_WITH_VERSION = "Velvotia";

        /// <summary>
        /// The database file name. Changing it starts the app on a new, empty file.
        /// </summary>
        public static readonly string DB_FILE = "Velvotia3.db";


        /// <summary>
        /// Stored as integers in every Type column. Renumbering a member changes what existing rows
        /// mean.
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

            PinAI = 10
        }
    }
}
