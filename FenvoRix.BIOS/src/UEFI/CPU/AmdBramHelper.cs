/*
 * Reads and writes one byte through the native exports BRAMInit, BRAMReadByte and BRAMWriteByte of
 * IxreLia.dll, using it to flag whether the application is running. The constructor checks that
 * both native libraries sit beside the executable and calls BRAMInit, setting IsSupported only
 * when it returns 0. The instance methods do nothing, or read back 0, unless that flag is set,
 * while the static wrappers skip the check and call the native functions directly.
 */
using System.IO;
using System.Runtime.InteropServices;
using FenvoRix.Utilities;

namespace FenvoRix.BIOS.UEFI.CPU
{
    public class AmdBramHelper
    {
        private const string DllName = "IxreLia.dll";
        private const string DllNameYccDrv = "YccDrvv3.dll";

        /// <summary>
        /// Offset of the byte that SetAppStart, SetAppClose and ReadBootCheckFlag all share.
        /// </summary>
        private const byte IT8790_CPUOC_BOOTCHK = 0x5F;
        private const UInt16 ITE8790_BRAM_BANK0_ADDRESS = 0xA68;    // BRAM的起始地址
        private const byte APP_START_VALUE = 0x22;                  // 标记应用启动的值
        private const byte APP_CLOSE_VALUE = 0x55;                  // 标记应用关闭的值

        [DllImport("IxreLia.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 BRAMInit();

        [DllImport("IxreLia.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BRAMReadByte(byte offset);

        [DllImport("IxreLia.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 BRAMWriteByte(byte offset, byte newValue);

        public bool IsSupported { get; set; }
        public AmdBramHelper()
        {
            IsSupported = false;
            // The DllImport entries name only IxreLia.dll, but support also requires YccDrvv3.dll
            // to be present.
            if (!System.IO.File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DllName)))
            {
                IsSupported = false;
                LogHelper.Error("DLL file 'IxreLia.dll' not found in the application directory.");
                return;
            }

            if (!System.IO.File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DllNameYccDrv)))
            {
                IsSupported = false;
                LogHelper.Error("DLL file 'YccDrvv3.dll' not found in the application directory.");
                return;
            }

            try
            {
                LogHelper.Information("Initializing BRAM with DLL: IxreLia.dll");

                // A load failure or missing export throws here and is caught below, leaving
                // IsSupported false.
                UInt32 initializeErrorCode = BRAMInit();
                LogHelper.Information($"BRAMInit returned: {initializeErrorCode}");

                IsSupported = (initializeErrorCode == 0);

                if (!IsSupported)
                {
                    LogHelper.Error($"BRAM initialization failed with error code: {initializeErrorCode}");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Error initializing BRAM: {ex.Message}");
                IsSupported = false;
            }
        }

        /// <summary>
        /// Calls BRAMInit again without updating IsSupported.
        /// </summary>
        public static UInt32 Initialize()
        {
            return BRAMInit();
        }

        public static byte ReadByte(byte offset)
        {
            return BRAMReadByte(offset);
        }

        /// <summary>
        /// Returns the native status unchanged; SetAppStart and SetAppClose treat any nonzero value
        /// as failure.
        /// </summary>
        public static UInt32 WriteByte(byte offset, byte value)
        {
            return BRAMWriteByte(offset, value);
        }

        public void SetAppStart()
        {
            if (!IsSupported)
            {
                return;
            }
            byte offset = IT8790_CPUOC_BOOTCHK;
            // A nonzero native result is raised as an exception, unlike the unsupported case,
            // which returns silently.
            if( WriteByte(offset, APP_START_VALUE) != 0)
            {
                throw new InvalidOperationException("Failed to write APP_START_VALUE to BRAM.");
            }
       }

        public void SetAppClose()
        {
            if( !IsSupported)
            {
                return;
            }

            byte offset = IT8790_CPUOC_BOOTCHK;
            if( WriteByte(offset, APP_CLOSE_VALUE) != 0)
            {
                throw new InvalidOperationException("Failed to write APP_CLOSE_VALUE to BRAM.");
            }
        }

        public byte ReadBootCheckFlag()
        {
            // Returns 0 when unsupported, which cannot be told apart from a stored 0 byte.
            byte value = 0;
            if (!IsSupported)
            {
                return value;
            }

            byte offset = IT8790_CPUOC_BOOTCHK;
            value = BRAMReadByte(offset);

            return value;
        }
    }
}
