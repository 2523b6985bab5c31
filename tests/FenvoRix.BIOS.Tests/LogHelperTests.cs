/*
 * Checks that LogHelper writes nothing while disabled and, once enabled, writes one .log file in a
 * Logs folder under the local application data folder.
 */
using FenvoRix.Utilities;

namespace FenvoRix.BIOS.Tests
{
    public class LogHelperTests
    {
        [Fact]
        public void WritesOnlyOnceEnabled()
        {
            // On Linux the local application data folder lies under XDG_DATA_HOME.
            string dataHome = Stubs.NewFolder();
            Stubs.SetEnvironment("XDG_DATA_HOME", dataHome);
            try
            {
                LogHelper.InitializeLogging(false);
                LogHelper.Information("not written");
                Assert.Empty(Directory.GetFiles(dataHome, "*", SearchOption.AllDirectories));

                LogHelper.InitializeLogging(true);
                LogHelper.Warning("written");
                // Exactly one file must exist, so the disabled call before left none behind.
                string log = Assert.Single(Directory.GetFiles(dataHome, "*.log", SearchOption.AllDirectories));
                Assert.Equal("Logs", Path.GetFileName(Path.GetDirectoryName(log)));
                Assert.EndsWith("[WRN] written", Assert.Single(File.ReadAllLines(log)));
            }
            finally
            {
                // Logging is switched off again so later tests don't write into this folder.
                LogHelper.InitializeLogging(false);
            }
        }
    }
}
