/*
 * Reads the Windows version through GetVersionExW and uses its suite mask to tell whether the
 * machine runs terminal services in multi-user mode. Kernel32 makes the raw call and throws a
 * Win32Exception when it fails. Kernel32Wrapper catches any exception, logs it and returns an
 * all-zero struct. TerminalServerDetection treats a zero major version as unknown and otherwise
 * tests two suite-mask bits.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using NLog;

namespace taldario.PDFCreator.Setup.Shared.Utilities.WindowsApi
{
    /// <summary>OSVERSIONINFOEX of the Windows API.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OsVersionInfoEx
    {
        /// <summary>
        /// Must hold the struct's size before the call; the API uses it to tell the extended
        /// OSVERSIONINFOEX layout from the shorter one.
        /// </summary>
        public uint dwOSVersionInfoSize;
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;
        /// <summary>
        /// An inline buffer of 128 characters, matching WCHAR szCSDVersion[128] in the native
        /// struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public ushort wServicePackMajor;
        public ushort wServicePackMinor;
        public ushort wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }

    /// <summary>The kernel32 calls of the setup. Outside Windows they throw (DllNotFound/EntryPointNotFound).</summary>
    public class Kernel32
    {
        [DllImport("kernel32.dll", EntryPoint = "GetVersionExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool NativeGetVersionEx(ref OsVersionInfoEx versionInfo);

        public OsVersionInfoEx GetVersionEx()
        {
            var info = new OsVersionInfoEx { dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OsVersionInfoEx)) };
            if (!NativeGetVersionEx(ref info))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return info;
        }
    }

    public interface IKernel32Wrapper
    {
        OsVersionInfoEx GetVersionEx();
    }

    /// <summary>Kernel32 that never throws: a failed call gives an empty OsVersionInfoEx (all zero = unknown).</summary>
    public class Kernel32Wrapper : IKernel32Wrapper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly Kernel32 _kernel32 = new Kernel32();

        public OsVersionInfoEx GetVersionEx()
        {
            try
            {
                return _kernel32.GetVersionEx();
            }
            catch (Exception ex)
            {
                Logger.Warn("GetVersionEx failed: " + ex.Message);
                return new OsVersionInfoEx();
            }
        }
    }

    public enum TerminalServerMode
    {
        Unknown,
        NoTerminalServer,
        TerminalServer
    }

    public class TerminalServerDetection
    {
        private const ushort VerSuiteTerminal = 0x0010;
        private const ushort VerSuiteSingleUserTs = 0x0100;
        private readonly IKernel32Wrapper _kernel32;

        public TerminalServerDetection(IKernel32Wrapper kernel32)
        {
            _kernel32 = kernel32;
        }

        /// <summary>Terminal services in multi-user mode (not the single remote desktop session of a workstation).</summary>
        public TerminalServerMode GetTerminalServerMode()
        {
            var info = _kernel32.GetVersionEx();
            // A zero major version is the empty struct that the wrapper returns on failure, so the
            // mode cannot be told.
            if (info.dwMajorVersion == 0)
                return TerminalServerMode.Unknown;

            // Example: a mask of 0x0010 gives TerminalServer; 0x0110 (terminal services plus the
            // single-user bit of a workstation remote session) gives NoTerminalServer, and so does
            // 0x0000.
            return (info.wSuiteMask & VerSuiteTerminal) != 0 && (info.wSuiteMask & VerSuiteSingleUserTs) == 0
                ? TerminalServerMode.TerminalServer
                : TerminalServerMode.NoTerminalServer;
        }
    }
}
