/*
 * Feeds AmdNVRamCpuAssistant UEFI variable files from a temp folder named by FENVORIX_EFIVARS,
 * then checks how it maps their value bytes to modes, what it writes back, and the codes it
 * returns when the variables are absent.
 */
using FenvoRix.BIOS.UEFI.CPU;

namespace FenvoRix.BIOS.Tests
{
    public class FirmwareModeTests
    {
        private const uint NON_VOLATILE_BOOTSERVICE = 0x03;
        private readonly string _efivars = Stubs.NewFolder();

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty variable folder.
        /// </summary>
        public FirmwareModeTests()
        {
            Stubs.SetEnvironment("FENVORIX_EFIVARS", _efivars);
        }

        private string VariablePath(string name)
        {
            // Files are named variable name, dash, lowercase GUID, as efivarfs names them.
            return Path.Combine(_efivars, $"{name}-{NVRamCpuVariables.VARIABLE_GUID_AIX3DTURBO2_MODE.ToLowerInvariant()}");
        }

        private void SetVariable(string name, byte value)
        {
            // The layout is a 4-byte attribute word, 03 00 00 00 on a little-endian machine,
            // followed by the one value byte.
            File.WriteAllBytes(VariablePath(name), [.. BitConverter.GetBytes(NON_VOLATILE_BOOTSERVICE), value]);
        }

        [Fact]
        public void ReadsFirmwareAndSoftwareControlModes()
        {
            SetVariable(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_MODE, 2);
            SetVariable(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_SWCTRL_MODE, 0x0F);
            var assistant = new AmdNVRamCpuAssistant();

            Assert.Equal(0u, assistant.ReadMode(out AmdX3DTurbo2Modes mode));
            Assert.Equal(AmdX3DTurbo2Modes.MaxPerformance, mode);
            Assert.Equal(0u, assistant.ReadSwCtrlMode(out AmdX3DTurbo2Modes swCtrlMode));
            Assert.Equal(AmdX3DTurbo2Modes.NotSet, swCtrlMode);

            // An unlisted byte such as 7 also reads as NotSet with code 0, not as an error.
            SetVariable(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_MODE, 7);
            Assert.Equal(0u, assistant.ReadMode(out mode));
            Assert.Equal(AmdX3DTurbo2Modes.NotSet, mode);
        }

        [Fact]
        public void WritesSoftwareControlModeWithItsAttributes()
        {
            SetVariable(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_MODE, 1);
            SetVariable(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_SWCTRL_MODE, 0x0F);
            string swCtrl = VariablePath(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_SWCTRL_MODE);
            var assistant = new AmdNVRamCpuAssistant();

            Assert.Equal(0u, assistant.WriteSwCtrlMode(AmdX3DTurbo2Modes.ExtremePerformance));
            // The write keeps the attribute word and puts ExtremePerformance's byte 3 after it.
            Assert.Equal(new byte[] { 0x03, 0, 0, 0, 3 }, File.ReadAllBytes(swCtrl));

            // NotSet is refused with 87 and the stored byte stays 3, unless the second argument is
            // true, which writes 0x0F.
            Assert.Equal(87u, assistant.WriteSwCtrlMode(AmdX3DTurbo2Modes.NotSet));
            Assert.Equal(3, File.ReadAllBytes(swCtrl)[4]);

            Assert.Equal(0u, assistant.WriteSwCtrlMode(AmdX3DTurbo2Modes.NotSet, true));
            Assert.Equal(0x0F, File.ReadAllBytes(swCtrl)[4]);
        }

        [Fact]
        public void MachineWithoutTheVariablesIsDenied()
        {
            var assistant = new AmdNVRamCpuAssistant();

            // With no files every table entry is missing, reads give 5 and NotSupported, and a
            // write gives 5 too.
            Assert.All(assistant.Table, item => Assert.False(item.Exist));
            Assert.Equal(5u, assistant.ReadMode(out AmdX3DTurbo2Modes mode));
            Assert.Equal(AmdX3DTurbo2Modes.NotSupported, mode);
            Assert.Equal(5u, assistant.ReadSwCtrlMode(out mode));
            Assert.Equal(AmdX3DTurbo2Modes.NotSupported, mode);
            Assert.Equal(5u, assistant.WriteSwCtrlMode(AmdX3DTurbo2Modes.Standard));
        }
    }
}
