using System.Runtime.InteropServices;

namespace FenvoRix.BIOS.UEFI.CPU
{
    /// <summary>
    /// Pack = 1 keeps the struct exactly one byte so it matches the firmware variable size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AmdX3DTurbo2Data
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte Mode;
    }

    /// <summary>
    /// Values 0 to 3 equal the raw firmware bytes; AI has no raw value; NotSet is read-only and
    /// NotSupported is internal.
    /// </summary>
    public enum AmdX3DTurbo2Modes
    {
        Disabled,           // 设置为0     X3D不生效
        Standard,           // 设置为1
        MaxPerformance,     // 设置为2
        ExtremePerformance, // 设置为3
        AI,                 // no raw value maps to it
        NotSet = 0x0F,      // 设置为F但只能读取
        NotSupported = 0xFF // 设置NotSupported但只供程序内部读取
    };
}
