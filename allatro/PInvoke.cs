/*
 * Wraps native coredll.dll and BthUtil.dll calls for starting processes, opening files and
 * devices, resetting the idle timer, high-resolution timing, system metrics and Bluetooth radio
 * mode. invokeBrowser is the one managed method: it builds a browser command line, starts
 * iexplore.exe through CreateProcess with a ProcessInfo that the native call fills in, and then
 * releases the returned handles with CloseHandle. Handles obtained from CreateFile are released
 * through the same CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace allatro
{
    /// <summary>
    /// Reverences to coredll.dll methods
    /// </summary>
    public partial class PInvoke
    {
        // see http://www.pinvoke.net/


        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CreateProcess(
            string imageName, string cmdLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes, bool boolInheritHandles,
            int dwCreationFlags, IntPtr lpEnvironment,
            IntPtr lpszCurrentDir, byte[] si, ProcessInfo pi);

        /// <summary>
        /// Sequential layout keeps the field order the native call writes into; invokeBrowser reads
        /// hThread and hProcess from it afterwards, so the fields must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int ProcessId;
            public int ThreadId;
        }


        /// <summary>
        /// launch browse with given arguments
        /// </summary>
        /// <param name="docBase">browser home page</param>
        /// <param name="section">specific web page</param>
        /// <returns></returns>
        public static bool invokeBrowser(string docBase, string section)
        {
            string browser = "iexplore.exe";  //default browser don't need path

            // A null docBase falls back to \Index.htm and a section is appended as a fragment, so
            // docBase null with section "intro" gives "\Index.htm#intro", while a null section
            // adds nothing.
            string args = (docBase == null ? @"\Index.htm" : docBase);
            args += (section != null ? "#" + section : "");

            PInvoke.ProcessInfo ps = new PInvoke.ProcessInfo();
            byte[] si = new byte[128];

            // Creation flags are zero and no environment or current directory is passed, so the
            // browser starts with defaults; SetLastError lets a false result be explained through
            // Marshal.GetLastWin32Error.
            bool created = PInvoke.CreateProcess(browser,     //application
                                                 args,        //input parameters
                                                 IntPtr.Zero, //process attribute
                                                 IntPtr.Zero, //process thread
                                                 false,       //inherit handles
                                                 0x0, 
                                                 IntPtr.Zero, 
                                                 IntPtr.Zero, 
                                                 si, 
                                                 ps);
            // Only reports whether the process was created; the returned handles are not needed.
            if (created)
            {
                // Closing these handles only drops this process's references to the new process
                // and thread; the browser keeps running.
                CloseHandle(ps.hThread);
                CloseHandle(ps.hProcess);
            }
            return created;
        }

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateFile(
                                        string lpFileName,
                                        int dwDesiredAccess,
                                        int dwShareMode,
                                        IntPtr lpSecurityAttributes,
                                        int dwCreationDisposition,
                                        int dwFlagsAndAttributes,
                                        IntPtr hTemplateFile);


        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(
                                        IntPtr hDevice,
                                        int dwIoControlCode,
                                        Byte[] lpInBuffer,
                                        int nInBufferSize,
                                        Byte[] lpOutBuffer,
                                        int nOutBufferSize,
                                        out int lpBytesReturned,
                                        IntPtr lpOverlapped);


        /// <summary>
        /// reset system idle timeout
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void SystemIdleTimerReset();

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Elapsed seconds come from the difference of two counter readings divided by this
        /// frequency: with a frequency of 1,000,000 and readings of 500,000 and 3,000,000, the
        /// interval is 2.5 seconds.
        /// </summary>
        [DllImport("coredll")]
        public static extern bool QueryPerformanceFrequency(out Int64 lpFrequency);

        [DllImport("coredll")]
        public static extern bool QueryPerformanceCounter(out Int64 lpPerformanceCounter);


        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int GetSystemMetrics(int flag);


        /// <summary>
        /// The explicit values are what BthSetMode receives and BthGetMode writes back, so
        /// renumbering them changes what the radio is told.
        /// </summary>
        public enum BthRadioMode
        {
            Off = 0,
            On = 1,
            Discoverable = 2
        }

        [DllImport("BthUtil.dll", EntryPoint = "BthSetMode")]
        private static extern int BthSetMode(BthRadioMode dwMode);

        [DllImport("BthUtil.dll", EntryPoint = "BthGetMode")]
        private static extern int BthGetMode(ref BthRadioMode dwMode);
    }
}
