/*
 * Launches a program in the session of the user at the physical console instead of under the
 * installer's own account. StartProcessAsUser gets that session's user token, turns it into a
 * primary token, builds that user's environment from it and starts the process on the interactive
 * desktop. Any failure is logged and swallowed, and the finally block releases every handle and
 * block that was obtained.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Zenleren.BraraRio.Installer.Library.Support
{
    /// <summary>
    /// Starts a process with the signed-in user's token instead of the installer's elevated one.
    /// </summary>
    public static class Win32Utility
    {
        private const int TokenPrimary = 1;
        private const int SecurityImpersonation = 2;
        /// <summary>
        /// Asks for whatever access the caller is allowed on the duplicated token.
        /// </summary>
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll")]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public static void StartProcessAsUser(string path, string arguments)
        {
            IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, environment = IntPtr.Zero;
            try
            {
                // The three calls are chained with || so each runs only if the one before it
                // succeeded, because each needs the handle the previous one produced; the first
                // failure throws with that call's error code. CreateProcessAsUser needs a primary
                // token, so the session's token is duplicated as one.
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken)
                    || !DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken)
                    || !CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // cb must hold the struct's size, and lpDesktop puts the new window on the
                // interactive desktop of the user's window station.
                STARTUPINFO startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = "winsta0\\default" };
                PROCESS_INFORMATION processInfo;
                // The command line repeats the quoted path as its first word, so the new process
                // sees its own name before the arguments; CREATE_UNICODE_ENVIRONMENT matches the
                // block that CreateEnvironmentBlock returned.
                if (!CreateProcessAsUser(primaryToken, path, "\"" + path + "\" " + arguments, IntPtr.Zero, IntPtr.Zero, false, CREATE_UNICODE_ENVIRONMENT, environment, null, ref startupInfo, out processInfo))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // Closing these handles does not end the process, and the method returns without
                // waiting for it.
                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
            }
            catch (Exception ex)
            {
                // Callers get neither an exception nor a result, so a failed launch shows up only
                // in the log.
                Logger.GetInstance().Error("Win32Utility::StartProcessAsUser - " + path + ": " + ex.Message);
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
        }
    }
}
