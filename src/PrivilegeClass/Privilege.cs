/*
 * Switches one named privilege on in the current process token through the Win32 token calls, and
 * later restores it. Enable opens the token, looks up the privilege's LUID and adjusts it, keeping
 * the token handle and the previous state in fields. Revert uses those fields to undo the change
 * and close the handle. The two calls are meant to be used in that order on the same instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace PrivilegeClass
{
    /// <summary>
    /// Enables one Windows privilege (e.g. "SeTakeOwnershipPrivilege") in the process token and
    /// reverts it afterwards. Enable throws PrivilegeNotHeldException when the privilege can't be
    /// had: when the account does not hold it, or on a system without Windows tokens.
    /// </summary>
    public class Privilege
    {
        /// <summary>
        /// Mirrors a TOKEN_PRIVILEGES with exactly one entry. Pack 4 puts Luid at offset 4 and
        /// Attributes at 12, giving the native 16-byte size that is passed as the buffer length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        private const int SE_PRIVILEGE_ENABLED = 2;
        private const int ERROR_NOT_ALL_ASSIGNED = 1300;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, TokenAccessLevels access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState,
            int bufferLength, out TokenPrivileges previousState, out int returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The token stays open from Enable until Revert. previousState is filled by
        /// AdjustTokenPrivileges so that Revert can restore it.
        /// </summary>
        private readonly string privilegeName;
        private IntPtr token = IntPtr.Zero;
        private TokenPrivileges previousState;

        public Privilege(string privilegeName)
        {
            this.privilegeName = privilegeName;
        }

        public void Enable()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                throw new PrivilegeNotHeldException(privilegeName);

            TokenPrivileges newState = new TokenPrivileges { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
            int returnLength;
            // The checks short-circuit in order. AdjustTokenPrivileges reports success even when
            // the account lacks the privilege and only sets last error 1300, so the last error is
            // checked as well; SetLastError = true keeps that value readable.
            if (!OpenProcessToken(GetCurrentProcess(), TokenAccessLevels.AdjustPrivileges | TokenAccessLevels.Query, out token)
                || !LookupPrivilegeValue(null, privilegeName, out newState.Luid)
                || !AdjustTokenPrivileges(token, false, ref newState, Marshal.SizeOf(typeof(TokenPrivileges)), out previousState, out returnLength)
                || Marshal.GetLastWin32Error() == ERROR_NOT_ALL_ASSIGNED)
            {
                // Revert closes a token handle that OpenProcessToken may already have opened
                // before the exception is thrown.
                Revert();
                throw new PrivilegeNotHeldException(privilegeName);
            }
        }

        /// <summary>Gives the privilege back the state it had before Enable.</summary>
        public void Revert()
        {
            // With no open token there is nothing to undo, so a second Revert does nothing.
            if (token == IntPtr.Zero) return;
            TokenPrivileges ignoredState;
            int returnLength;
            // A count of zero means Enable recorded no change, so there is nothing to restore and
            // only the handle is closed.
            if (previousState.PrivilegeCount > 0)
                AdjustTokenPrivileges(token, false, ref previousState, Marshal.SizeOf(typeof(TokenPrivileges)), out ignoredState, out returnLength);
            CloseHandle(token);
            // Resetting the handle lets Enable run again later and makes repeated Revert calls
            // harmless.
            token = IntPtr.Zero;
        }
    }
}
