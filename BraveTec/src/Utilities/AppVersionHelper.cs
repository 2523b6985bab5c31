namespace BraveTec.Utilities
{
    public static class AppVersionHelper
    {
        /// <summary>
        /// The program assembly's version as major.minor.build, such as 1.0.0.
        /// </summary>
        public static string GetDisplayVersion()
        {
            return typeof(AppVersionHelper).Assembly.GetName().Version.ToString(3);
        }
    }
}
