using Microsoft.Win32;

namespace BraveTec.Utilities
{
    /// <summary>
    /// Per-user settings kept in the registry under HKCU\Software\BraveTec.
    /// </summary>
    public static class AppSettingsHelper
    {
        private const string SettingsKeyPath = @"Software\BraveTec";
        private const string UCWDoNotShowName = "UCWDoNotShow";

        /// <summary>
        /// The uninstall-confirm window's "do not show again" flag: 0 (show) when absent.
        /// </summary>
        public static int GetUCWDoNotShow()
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath);
            return key?.GetValue(UCWDoNotShowName) is int value ? value : 0;
        }

        public static void SetUCWDoNotShow(int value)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKeyPath);
            key.SetValue(UCWDoNotShowName, value, RegistryValueKind.DWord);
        }
    }
}
