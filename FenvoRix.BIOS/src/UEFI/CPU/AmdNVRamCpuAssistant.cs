/*
 * Reads and writes two one-byte UEFI variables holding an X3D turbo mode, a mode variable and a
 * software-control variable, through the Windows firmware environment variable API wrapped by
 * Vanara. The constructor enables the system environment privilege, probes both variables and
 * stores them in the inherited Table at fixed positions, recording whether each read succeeded.
 * ReadMode, ReadSwCtrlMode and WriteSwCtrlMode pick their entry by position, refuse entries whose
 * probe failed, and translate between the raw byte and AmdX3DTurbo2Modes. Results are Win32 error
 * codes, 0 meaning success.
 */
using Vanara.PInvoke;
using System.Runtime.InteropServices;

namespace FenvoRix.BIOS.UEFI.CPU
{
    public class AmdNVRamCpuAssistant : NVRamHelperBase
    {
        /// <summary>
        /// Positions in Table; they hold only because the constructor adds the mode entry first and
        /// the software-control entry second.
        /// </summary>
        private const int VAL_INDEX_BIOS_MODE = 0;
        private const int VAL_INDEX_SWCTRL_MODE = 1;
        /// <summary>
        /// Raw byte meaning no mode has been set; ModeToRawValue also returns it for modes with no
        /// raw value.
        /// </summary>
        private const byte VAL_RAW_NOT_SET = 0x0F;
        public AmdNVRamCpuAssistant()
        {
            UInt32 errorCode = 0;

            if (Table == null)
            {
                Table = new();
            }

            // Enable SeSystemEnvironmentPrivilege
            EnablePrivilege();

            // this test Supported

            NVRamVariableInfo item = new NVRamVariableInfo(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_MODE, NVRamCpuVariables.VARIABLE_GUID_AIX3DTURBO2_MODE, NVRamCpuVariables.VARIABLE_SIZE_AIX3DTURBO2_DATA, NVRamCpuVariables.VARIABLE_SIZE_AIX3DTURBO2_RESERVED, false);
            // The probe's decoded value is discarded; only whether the read returned 0 is kept in
            // Exist, which every later call checks before touching firmware.
            errorCode = ReadVariable(item, out AmdX3DTurbo2Data d);
            item.Exist = (errorCode == 0);
            Table.Add(item);

            // Same GUID as the first entry, with a different variable name and the same one-byte
            // size.
            item = new NVRamVariableInfo(NVRamCpuVariables.VARIABLE_NAME_AIX3DTURBO2_SWCTRL_MODE, NVRamCpuVariables.VARIABLE_GUID_AIX3DTURBO2_MODE, NVRamCpuVariables.VARIABLE_SIZE_AIX3DTURBO2_SWCTRL_DATA, NVRamCpuVariables.VARIABLE_SIZE_AIX3DTURBO2_SWCTRL_RESERVED, false);
            errorCode = ReadVariable(item, out d);
            item.Exist = (errorCode == 0);
            Table.Add(item);
        }

        /// <summary>
        /// Returns ERROR_INVALID_FUNCTION if the table is empty, access denied if the first probe
        /// failed, otherwise the read error or 0.
        /// </summary>
        public UInt32 ReadMode(out AmdX3DTurbo2Modes biosMode)
        {
            UInt32 errorCode = 0;
            int index = VAL_INDEX_BIOS_MODE;
            NVRamVariableInfo item = null;

            // Stays NotSupported on every failure path, so callers must check the returned code
            // rather than the mode alone.
            biosMode = AmdX3DTurbo2Modes.NotSupported;
            if (Table.Count == 0)
            {
                // Not initialized
                errorCode = (uint)Win32Error.ERROR_INVALID_FUNCTION;
                return errorCode;
            }

            // Index 0 is the mode entry; if its probe failed, the call reports access denied
            // without reading firmware again.
            item = Table[index];
            if (!item.Exist)
            {
                errorCode = (uint)Win32Error.ERROR_ACCESS_DENIED;
                return errorCode;
            }

            // Firmware is read again on each call, so the result reflects the variable's current
            // value, not the probe.
            errorCode = ReadVariable(item, out AmdX3DTurbo2Data biosConfig);
            if (errorCode != (uint)Win32Error.ERROR_SUCCESS)
            {
                return errorCode;
            }

            // For example a stored byte 2 becomes MaxPerformance, while 0x0F or any byte above 3
            // becomes NotSet.
            biosMode = RawValueToMode(biosConfig.Mode);
            return errorCode;
        }

        /// <summary>
        /// Same steps as ReadMode, but on the software-control entry at index 1.
        /// </summary>
        public UInt32 ReadSwCtrlMode(out AmdX3DTurbo2Modes biosMode)
        {
            UInt32 errorCode = 0;
            int index = VAL_INDEX_SWCTRL_MODE;
            NVRamVariableInfo item = null;

            biosMode = AmdX3DTurbo2Modes.NotSupported;
            if (Table.Count == 0)
            {
                // Not initialized
                errorCode = (uint)Win32Error.ERROR_INVALID_FUNCTION;
                return errorCode;
            }

            item = Table[index];
            if (!item.Exist)
            {
                errorCode = (uint)Win32Error.ERROR_ACCESS_DENIED;
                return errorCode;
            }

            errorCode = ReadVariable(item, out AmdX3DTurbo2Data biosConfig);
            if (errorCode != (uint)Win32Error.ERROR_SUCCESS)
            {
                return errorCode;
            }

            biosMode = RawValueToMode(biosConfig.Mode);
            return errorCode;
        }

        public UInt32 WriteSwCtrlMode(AmdX3DTurbo2Modes newBiosMode, bool bIgnoreNotSetFlag = false)
        {
            int index = VAL_INDEX_SWCTRL_MODE;
            NVRamVariableInfo item = null;
            if (Table.Count == 0)
            {
                // Not initialized
                return (uint)Win32Error.ERROR_INVALID_FUNCTION;
            }

            item = Table[index];
            if (!item.Exist)
            {
                return (uint)Win32Error.ERROR_ACCESS_DENIED;
            }

            // AI, NotSet and NotSupported all map to 0x0F; by default that is rejected with
            // ERROR_INVALID_PARAMETER, while bIgnoreNotSetFlag true writes 0x0F to the variable.
            byte rawModeValue = ModeToRawValue(newBiosMode);
            if (rawModeValue == VAL_RAW_NOT_SET && !bIgnoreNotSetFlag)
            {
                return (uint)Win32Error.ERROR_INVALID_PARAMETER;
            }

            AmdX3DTurbo2Data configData = new AmdX3DTurbo2Data()
            {
                Mode = rawModeValue
            };

            return WriteVariable(item, configData);
        }

        /// <summary>
        /// Maps raw bytes 0 to 3 to the matching enum members; everything else, including 0x0F,
        /// becomes NotSet, never AI or NotSupported.
        /// </summary>
        private AmdX3DTurbo2Modes RawValueToMode(byte biosMode)
        {
            AmdX3DTurbo2Modes mode = AmdX3DTurbo2Modes.NotSet;

            switch (biosMode)
            {
                case 0:
                    mode = AmdX3DTurbo2Modes.Disabled;
                    break;

                case 1:
                    mode = AmdX3DTurbo2Modes.Standard;
                    break;

                case 2:
                    mode = AmdX3DTurbo2Modes.MaxPerformance;
                    break;

                case 3:
                    mode = AmdX3DTurbo2Modes.ExtremePerformance;
                    break;

                case VAL_RAW_NOT_SET:
                default:
                    mode = AmdX3DTurbo2Modes.NotSet;
                    break;
            }
            return mode;
        }

        /// <summary>
        /// Inverse of RawValueToMode for the four real modes, e.g. ExtremePerformance gives 3;
        /// every other member gives 0x0F.
        /// </summary>
        private byte ModeToRawValue(AmdX3DTurbo2Modes mode)
        {
            byte v;
            switch (mode)
            {
                case AmdX3DTurbo2Modes.Disabled:
                    v = 0;
                    break;

                case AmdX3DTurbo2Modes.Standard:
                    v = 1;
                    break;

                case AmdX3DTurbo2Modes.MaxPerformance:
                    v = 2;
                    break;

                case AmdX3DTurbo2Modes.ExtremePerformance:
                    v = 3;
                    break;

                case AmdX3DTurbo2Modes.NotSet:
                default:
                    v = VAL_RAW_NOT_SET;
                    break;
            }

            return v;
        }
        /// <summary>
        /// Leaves pCurrentValue holding the not-set byte on any failure. Returns
        /// ERROR_INVALID_PARAMETER for a null entry, otherwise the Win32 error of the firmware read.
        /// </summary>
        private uint ReadVariable(NVRamVariableInfo nvRamVariable, out AmdX3DTurbo2Data pCurrentValue)
        {
            UInt32 errorCode = 0;
            string? varName = null;
            string? varGuidString = null;
            Kernel32.VARIABLE_ATTRIBUTE pdwAttributes;
            int bufferLength = 0;
            IntPtr pVariableBuffer = IntPtr.Zero;

            uint returnSize;

            // Assigning the struct's only field definitely assigns the out parameter, so every
            // early return below leaves it as the not-set byte.
            pCurrentValue.Mode = VAL_RAW_NOT_SET;
            if (nvRamVariable == null)
            {
                // 无效的参数
                errorCode = (uint)Win32Error.ERROR_INVALID_PARAMETER;
                return errorCode;
            }

            varName = nvRamVariable.Name;
            // Guid.Parse runs outside the try, so a malformed ID throws to the caller; format B
            // adds the braces the firmware API expects.
            varGuidString = System.Guid.Parse(nvRamVariable.ID).ToString("B");
            returnSize = (uint)nvRamVariable.BufferSize;

            try
            {
                var cleanValue = new AmdX3DTurbo2Data();

                bufferLength = (int)returnSize;
                pVariableBuffer = Marshal.AllocHGlobal(bufferLength);
                Marshal.StructureToPtr(cleanValue, pVariableBuffer, true);
                returnSize = (uint)Kernel32.GetFirmwareEnvironmentVariableEx(varName, varGuidString, pVariableBuffer, (uint)bufferLength, out pdwAttributes);
                // The API returns the number of bytes read, so 0 marks failure and the reason
                // comes from the last Win32 error.
                if (returnSize == 0)
                {
                    errorCode = (uint)Marshal.GetLastPInvokeError();
                }
                else
                {
                    var newValue = Marshal.PtrToStructure(pVariableBuffer, typeof(AmdX3DTurbo2Data));
                    if (newValue != null)
                    {
                        pCurrentValue = (AmdX3DTurbo2Data)newValue;
                    }
                    else
                    {
                        pCurrentValue = new AmdX3DTurbo2Data();
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Free the memory
                if (pVariableBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pVariableBuffer);
                }
            }

            return errorCode;
        }

        private uint WriteVariable(NVRamVariableInfo nvRamVariable, AmdX3DTurbo2Data newValue)
        {
            if (nvRamVariable == null)
            {
                // 无效的参数
                return (uint)Win32Error.ERROR_INVALID_PARAMETER;
            }

            string varName = nvRamVariable.Name;
            string varGuid = System.Guid.Parse(nvRamVariable.ID).ToString("B");

            Kernel32.VARIABLE_ATTRIBUTE attributes = Kernel32.VARIABLE_ATTRIBUTE.VARIABLE_ATTRIBUTE_NON_VOLATILE | Kernel32.VARIABLE_ATTRIBUTE.VARIABLE_ATTRIBUTE_BOOTSERVICE_ACCESS | Kernel32.VARIABLE_ATTRIBUTE.VARIABLE_ATTRIBUTE_RUNTIME_ACCESS;
            int newValueSize;

            IntPtr buffer = IntPtr.Zero;
            uint errorCode = 0;

            try
            {
                // The size comes from the struct layout, one byte with Pack 1, rather than from
                // the entry's BufferSize.
                newValueSize = Marshal.SizeOf<AmdX3DTurbo2Data>();

                buffer = Marshal.AllocHGlobal(newValueSize);

                // Use the dll GetFirmwareEnvironmentVariableEx first to try to get the current value.
                uint readSize = (uint)Kernel32.GetFirmwareEnvironmentVariableEx(varName, varGuid, buffer, (uint)newValueSize, out attributes);
                // The read's out argument overwrites attributes, so the Set call passes the
                // attributes the firmware reports for the existing variable; a failed read with a
                // nonzero error returns before anything is written.
                if (readSize == 0)
                {
                    errorCode = (uint)Marshal.GetLastPInvokeError();
                    if (errorCode != 0)
                    {
                        return errorCode;
                    }
                }

                // Replaces the bytes just read with the new value; false skips freeing old
                // contents, which are raw firmware bytes rather than a marshaled structure.
                Marshal.StructureToPtr(newValue, buffer, false);
                // Set returns false on failure, and only then is the last Win32 error recorded;
                // success leaves errorCode at 0.
                if (!Kernel32.SetFirmwareEnvironmentVariableEx(varName, varGuid, buffer, (uint)newValueSize, attributes))
                {
                    errorCode = (uint)Marshal.GetLastPInvokeError();
                }
            }
            catch(Exception) { 
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            return errorCode;
        }
    }
}
