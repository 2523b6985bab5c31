using System.Diagnostics;

namespace FenvoRix.Utilities
{
    /// <summary>
    /// Turns the Windows time service's automatic update on or off through the system's own
    /// commands; a command that can't be started throws to the caller.
    /// </summary>
    public static class W32TimeAutoUpdateHelper
    {
        public static void Enable()
        {
            Run("net", "start w32time");
            Run("w32tm", "/config /syncfromflags:manual /update");
        }

        public static void Disable()
        {
            Run("w32tm", "/config /syncfromflags:no /update");
            Run("net", "stop w32time");
        }

        /// <summary>
        /// Waits for the command to exit; its exit code is not checked.
        /// </summary>
        private static void Run(string fileName, string arguments)
        {
            var psi = new ProcessStartInfo(fileName, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };

            using Process process = Process.Start(psi);
            process?.WaitForExit();
        }
    }
}
