/*
 * Gives UEFI variable helpers a shared Table of variable descriptions and a way to enable the
 * system environment privilege through ProcessPrivilegeAssistant.
 */
using FenvoRix.BIOS.Interop;
using FenvoRix.BIOS.UEFI.CPU;
using Vanara.PInvoke;

namespace FenvoRix.BIOS.UEFI
{
    public abstract class NVRamHelperBase
    {
        public List<NVRamVariableInfo> Table { get; set; } = new List<NVRamVariableInfo>();
        protected bool EnablePrivilege()
        {
            ProcessPrivilegeAssistant assistant = new();
            return assistant.Enable(ProcessPrivilegeAssistant.TXT_SE_SYSTEM_ENVIRONMENT_NAME, true);
        }
    }
}
