/*
 * Checks AmdBramHelper against a bank file named by FENVORIX_BRAM: the start and close marks land
 * at one byte offset, and a helper whose setup failed never writes.
 */
using FenvoRix.BIOS.UEFI.CPU;

namespace FenvoRix.BIOS.Tests
{
    public class BramMarkerTests
    {
        private const int BOOT_CHECK_OFFSET = 0x5F;
        /// <summary>
        /// Each test instance gets a new empty folder, so the bank file doesn't exist until the
        /// helper writes it.
        /// </summary>
        private readonly string _bank = Path.Combine(Stubs.NewFolder(), "bram.bin");

        [Fact]
        public void MarksAppStartAndClose()
        {
            Stubs.SetEnvironment("FENVORIX_BRAM", _bank);
            var helper = new AmdBramHelper();
            Assert.True(helper.IsSupported);

            helper.SetAppStart();
            Assert.Equal(0x22, File.ReadAllBytes(_bank)[BOOT_CHECK_OFFSET]);
            Assert.Equal(0x22, helper.ReadBootCheckFlag());

            helper.SetAppClose();
            Assert.Equal(0x55, File.ReadAllBytes(_bank)[BOOT_CHECK_OFFSET]);
        }

        [Fact]
        public void FailedInitWritesNothing()
        {
            // The folder under _bank is never created, so the helper can't set up its bank.
            Stubs.SetEnvironment("FENVORIX_BRAM", Path.Combine(_bank, "missing-folder", "bram.bin"));
            var helper = new AmdBramHelper();
            Assert.False(helper.IsSupported);

            // The helper keeps the failed state from construction even once the path is valid.
            Stubs.SetEnvironment("FENVORIX_BRAM", _bank);
            helper.SetAppStart();
            Assert.False(File.Exists(_bank));
        }
    }
}
