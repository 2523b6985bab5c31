/*
 * Restarts Windows by launching external processes: the shutdown tool directly, the same tool
 * through PowerShell, or a batch file from the working directory. The firmware variants pass /fw
 * so the next boot opens the firmware setup screen, and RebootToBios runs the batch route before
 * the direct command. Each method blocks until the launched process exits and discards any
 * exception from starting it, so callers get no success or failure signal.
 */
using System.Diagnostics;

namespace FenvoRix.BIOS
{
    public class PowerShellHelper
    {
        public static void RebootToBios()
        {
            // The batch route returns at once when cmd1.bat is absent, so in that case only the
            // direct command below is launched.
            RebootToBiosByBat();
            RebootToBiosByCommand();
        }

        public static void RebootToBiosByCommand()
        {
            // /r restarts, /fw boots into firmware setup, /f closes running applications without
            // prompting, and /t 0 starts immediately.
            var psi = new ProcessStartInfo(
                "shutdown",
                "/r /fw /f /t 0"
            )
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            try
            {
                Process process = Process.Start(psi);
                if (process != null)
                {
                    process.WaitForExit();
                }
            }
            catch (Exception)
            { }
        }

        public static void RebootToBiosByPowershell()
        {
            // Unlike the direct command, this passes no /f and waits one second.
            const string cmd = "shutdown.exe /r /fw /t 1";
            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = $"-Command \"{cmd}\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using var process = new Process { StartInfo = psi };
                process.Start();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
            }
        }

        public static void RebootToBiosByBat()
        {
            // The relative name is resolved against the current working directory, not the
            // application folder.
            if (!System.IO.File.Exists("cmd1.bat"))
            {
                return;
            }

            var psi = new ProcessStartInfo("cmd1.bat")
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };

            try
            {
                Process process = Process.Start(psi);
                if (process != null)
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex) { }
        }

        public static void Reboot()
        {
            Reboot(0);
        }

        /// <summary>
        /// A call written as Reboot() binds to the parameterless overload, which passes 0; negative
        /// values are clamped to 0, so Reboot(-5) runs shutdown /r /f /t 0.
        /// </summary>
        public static void Reboot(int newTimeoutPeriod = 10)
        {
            if (newTimeoutPeriod < 0)
            {
                newTimeoutPeriod = 0;
            }

            var psi = new ProcessStartInfo(
                "shutdown",
                $"/r /f /t {newTimeoutPeriod}"
            )
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            try
            {
                Process process = Process.Start(psi);
                if (process != null)
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
