using System.Globalization;
using System.Threading;

namespace BraveTec.Utilities
{
    public static class LanguageHelper
    {
        /// <summary>
        /// The UI culture follows the OS's UI language, on this thread and on every new one.
        /// </summary>
        public static void SetAppCultureFromOS()
        {
            CultureInfo culture = CultureInfo.InstalledUICulture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
