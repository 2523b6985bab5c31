using System.Runtime.InteropServices;

// Every test points the stand-ins at its own files through the same environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenvoRix.BIOS.Tests
{
    /// <summary>
    /// Points the stand-ins under stubs/ at fresh files.
    /// </summary>
    internal static class Stubs
    {
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int NativeSetEnv(string name, string value, int overwrite);

        /// <summary>
        /// The native stand-ins read the process environment, which Environment alone doesn't
        /// change on Linux.
        /// </summary>
        public static void SetEnvironment(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
            NativeSetEnv(name, value, 1);
        }

        public static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("fenvorix-").FullName;
        }

        /// <summary>
        /// Puts stubs/bin at the head of PATH, so that no real shutdown, net or w32tm is reached,
        /// and returns the file the stand-ins log their command lines to.
        /// </summary>
        public static string UseCommandStubs()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "bin", "shutdown")))
            {
                folder = Path.GetDirectoryName(folder) ?? throw new DirectoryNotFoundException("stubs/bin not found.");
            }
            string log = Path.Combine(NewFolder(), "commands.log");
            SetEnvironment("PATH", Path.Combine(folder, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            SetEnvironment("FENVORIX_COMMANDS_LOG", log);
            return log;
        }
    }
}
