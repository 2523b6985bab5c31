/*
 * Queries WMI's Win32_Processor and maps the first instance into a CpuInfo. Any exception is
 * logged through LogHelper and turned into a null result, which is also returned when the query
 * yields nothing.
 */
using System.Management;

namespace FenvoRix.Utilities.Hardware
{
    /// <summary>
    /// Reads the first processor through WMI.
    /// </summary>
    public static class CpuInfoHelper
    {
        /// <summary>
        /// Returns null when WMI can't be read or lists no processor.
        /// </summary>
        public static CpuInfo GetCpuInfo()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT Name, Manufacturer, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");
                // The loop returns on the first instance, so any further processors are ignored.
                foreach (ManagementBaseObject processor in searcher.Get())
                {
                    return new CpuInfo
                    {
                        Name = processor["Name"]?.ToString()?.Trim(),
                        Manufacturer = processor["Manufacturer"]?.ToString(),
                        CoreCount = Convert.ToUInt32(processor["NumberOfCores"] ?? 0),
                        ThreadCount = Convert.ToUInt32(processor["NumberOfLogicalProcessors"] ?? 0)
                    };
                }
            }
            catch (Exception ex)
            {
                // This is written only if LogHelper was initialized with logging enabled.
                LogHelper.Error($"Failed to read Win32_Processor: {ex.Message}");
            }
            return null;
        }
    }
}
