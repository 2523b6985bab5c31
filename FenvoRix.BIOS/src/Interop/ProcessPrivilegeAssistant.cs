/*
 * Wraps the Win32 token calls that turn one named privilege on or off for the running process.
 * Enable opens the process token, resolves the privilege name to a LUID, and hands a one-entry
 * privilege set to AdjustTokenPrivileges. Each step's boolean result flows straight back, so false
 * comes from the first call that failed or from any exception.
 */
using System.Runtime.InteropServices;

namespace FenvoRix.BIOS.Interop
{
    /// <summary>
    /// Enables or disables one named privilege in the current process token.
    /// </summary>
    class ProcessPrivilegeAssistant
    {
        /// <summary>
        /// Names meant to be passed to Enable as privilegeText.
        /// </summary>
        public const String TXT_SE_DEBUG_NAME = "SeDebugPrivilege";
        public const String TXT_SE_SYSTEM_ENVIRONMENT_NAME = "SeSystemEnvironmentPrivilege";

        // resolution: Need to enable SeSystemEnvironmentPrivilege

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            /// <summary>
            /// Mirrors a TOKEN_PRIVILEGES holding exactly one LUID_AND_ATTRIBUTES, so Count must
            /// stay 1. Pack = 1 stops the runtime from padding 4 bytes after Count to align the
            /// Int64 Luid, keeping Luid at offset 4 and Attr at offset 12.
            /// </summary>
            public Int32 Count;
            public Int64 Luid;
            public Int32 Attr;
        }

        internal const Int32 SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const Int32 TOKEN_QUERY = 0x00000008;
        internal const Int32 TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const String SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const Int32 EWX_LOGOFF = 0;
        internal const Int32 EWX_SHUTDOWN = 1;
        internal const Int32 EWX_REBOOT = 2;
        internal const Int32 EWX_FORCE = 4;
        internal const Int32 EWX_POWEROFF = 8;
        internal const Int32 EWX_FORCEIFHUNG = 16;


        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern Boolean OpenProcessToken(IntPtr h,
            Int32 acc, ref IntPtr phtok);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern Boolean CloseHandle(IntPtr hObject);


        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern Boolean LookupPrivilegeValue(String host,
            String name, ref Int64 pluid);


        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern Boolean AdjustTokenPrivileges(IntPtr htok,
            Boolean disall, ref TokPriv1Luid newst, Int32 len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern Boolean ExitWindowsEx(Int32 flg, Int32 rea);

        /// <summary>
        /// AdjustTokenPrivileges can return true while not assigning the privilege; that case is
        /// not checked here.
        /// </summary>
        public bool Enable(string privilegeText, bool bEnable)
        {
            bool retVal = false;
            IntPtr hToken = IntPtr.Zero;

            try
            {
                TokPriv1Luid tkpr;
                tkpr.Count = 1;
                tkpr.Luid = 0;
                // An Attr of 0 clears the enabled flag, which disables the privilege while leaving
                // it in the token.
                tkpr.Attr = bEnable ? SE_PRIVILEGE_ENABLED : 0;

                // AdjustTokenPrivileges needs TOKEN_ADJUST_PRIVILEGES on the handle; combined with
                // TOKEN_QUERY the requested access mask is 0x28.
                retVal = OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref hToken);
                if (!retVal)
                {
                    return retVal;
                }

                // A null host looks the privilege up on the local system.
                retVal = LookupPrivilegeValue(null, privilegeText, ref tkpr.Luid);
                if (!retVal)
                {
                    return retVal;
                }

                // disall false means only the one listed privilege changes. A zero length and null
                // pointers mean the previous state is not returned.
                retVal = AdjustTokenPrivileges(hToken, false, ref tkpr, 0, IntPtr.Zero, IntPtr.Zero);
            }
            catch(Exception)
            {
                // Exceptions are turned into a false result, so callers only ever see a boolean.
                retVal = false;
            }
            finally
            {
                // The token handle is closed on every path, including early returns.
                if (hToken != IntPtr.Zero) 
                    CloseHandle(hToken);
            }

            // On the full path this is AdjustTokenPrivileges' own result.
            return retVal;
        }
    }
}
