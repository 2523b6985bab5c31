/*
 * Reads AppConfig.json from the application's base directory into an AppConfig. It falls back to a
 * fresh default instance when the file can't be read or parsed, or deserializes to null.
 */
using BraveTec.Models;
using System;
using System.IO;
using System.Text.Json;

namespace BraveTec.Utilities
{
    public static class AppConfigManager
    {
        private const string ConfigFileName = "AppConfig.json";

        /// <summary>
        /// A missing or unreadable file gives the default settings.
        /// </summary>
        public static AppConfig Load()
        {
            try
            {
                string path = Path.Combine(AppContext.BaseDirectory, ConfigFileName);
                // A file holding the JSON literal null deserializes to null, so the ?? also yields
                // defaults.
                return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(path)) ?? new AppConfig();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                return new AppConfig();
            }
        }
    }
}
