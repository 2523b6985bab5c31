/*
 * Holds the processor fields read from WMI and checks the vendor string for AMD.
 */
namespace FenvoRix.Utilities.Hardware
{
    /// <summary>
    /// The processor as WMI's Win32_Processor describes it.
    /// </summary>
    public class CpuInfo
    {
        private const string AMD_MANUFACTURER = "AuthenticAMD";

        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public uint CoreCount { get; set; }
        public uint ThreadCount { get; set; }

        public bool IsAmdCpu()
        {
            // Trims whitespace, then compares exactly and case-sensitively; a null Manufacturer
            // gives false.
            return string.Equals(Manufacturer?.Trim(), AMD_MANUFACTURER, StringComparison.Ordinal);
        }
    }
}
