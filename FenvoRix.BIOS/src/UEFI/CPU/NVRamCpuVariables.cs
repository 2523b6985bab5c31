/*
 * Holds the names, GUID strings and byte sizes that identify the UEFI variables read and written
 * by AmdNVRamCpuAssistant; an instance carries no state.
 */
namespace FenvoRix.BIOS.UEFI.CPU
{
    public class NVRamCpuVariables
    {
        public const string VARIABLE_NAME_CPU_DATA_SAVE = "ProcMitCPUDataSave";
        public const string VARIABLE_GUID_CPU_DATA_SAVE = "78b70115-7758-44b9-af2e-cdad963b4d3c";

        public const string VARIABLE_GUID_AIX3DTURBO_MODE = "35814913-99F6-4A77-B005-43B0537B5EAB";
        /// <summary>
        /// The turbo-2 mode and software-control variables share this GUID and differ only by name.
        /// </summary>
        public const string VARIABLE_GUID_AIX3DTURBO2_MODE = VARIABLE_GUID_AIX3DTURBO_MODE;

        public const string VARIABLE_NAME_AIX3DTURBO_MODE = "AiX3DTurboMode";
        public const int VARIABLE_SIZE_AIX3DTURBO_DATA = 1;
        public const int VARIABLE_SIZE_AIX3DTURBO_RESERVED = 0;

        public const string VARIABLE_NAME_AIX3DTURBO2_MODE = "AiX3DTurboMode2";
        /// <summary>
        /// Sizes of 1 match the one-byte AmdX3DTurbo2Data; reserved sizes are 0.
        /// </summary>
        public const int VARIABLE_SIZE_AIX3DTURBO2_DATA = 1;
        public const int VARIABLE_SIZE_AIX3DTURBO2_RESERVED = 0;

        public const string VARIABLE_NAME_AIX3DTURBO2_SWCTRL_MODE = "AiX3DSWCtrl";
        public const int VARIABLE_SIZE_AIX3DTURBO2_SWCTRL_DATA = 1;
        public const int VARIABLE_SIZE_AIX3DTURBO2_SWCTRL_RESERVED = 0;
public NVRamCpuVariables() { }
    }
}
