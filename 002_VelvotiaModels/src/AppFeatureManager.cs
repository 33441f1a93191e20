namespace VelvotiaModels
{
    /// <summary>
    /// Names of the features that Globals.IsFeatureAllowed counts per day for FREE users.
    /// </summary>
    public class AppFeatureManager
    {
        public enum AppFeature
        {
            followUser
        }
    }
}
