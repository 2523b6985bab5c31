/*
 * Runs the restart and time-service helpers with stubs/bin at the head of PATH and compares the
 * logged command lines, in call order.
 */
using FenvoRix.Utilities;

namespace FenvoRix.BIOS.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// A new log per test instance, so each test sees only its own commands.
        /// </summary>
        private readonly string _log = Stubs.UseCommandStubs();

        [Fact]
        public void RestartsRunShutdown()
        {
            Assert.False(File.Exists("cmd1.bat"));

            PowerShellHelper.RebootToBios();
            PowerShellHelper.RebootToBiosByPowershell();
            // A negative delay comes out as /t 0 in the logged line.
            PowerShellHelper.Reboot(-5);

            Assert.Equal(new[]
            {
                "shutdown /r /fw /f /t 0",
                "powershell.exe -Command shutdown.exe /r /fw /t 1",
                "shutdown /r /f /t 0"
            }, File.ReadAllLines(_log));
        }

        [Fact]
        public void TimeServiceCommandsRunInOrder()
        {
            W32TimeAutoUpdateHelper.Enable();
            W32TimeAutoUpdateHelper.Disable();

            Assert.Equal(new[]
            {
                "net start w32time",
                "w32tm /config /syncfromflags:manual /update",
                "w32tm /config /syncfromflags:no /update",
                "net stop w32time"
            }, File.ReadAllLines(_log));
        }
    }
}
