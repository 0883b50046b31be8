using System;
using System.Runtime.InteropServices;

namespace allatro
{
    static class PInvoke
    {
        const int SW_SHOW = 5;

        [DllImport("coredll.dll", EntryPoint = "CreateProcess", SetLastError = true)]
        static extern bool CreateProcess(
           string lpApplicationName, // pointer to name of executable module
           string lpCommandLine, // pointer to command line string
           IntPtr lpProcessAttributes, // process security attributes
           IntPtr lpThreadAttributes, // thread security attributes
           bool bInheritHandles, // handle inheritance flag
           int dwCreationFlags, // creation flags
           IntPtr lpEnvironment, // pointer to new environment block
           IntPtr lpCurrentDirectory, // pointer to current directory name
           IntPtr lpStartupInfo, // pointer to STARTUPINFO
           ref PInvoke.PROCESS_INFORMATION lpProcessInformation // pointer to PROCESS_INFORMATION

        );

        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint ProcessId;
            public uint ThreadId;
        }

        [DllImport("coredll.dll", EntryPoint = "ShowWindow", SetLastError = true)]
        private static extern int ShowWindow(
                IntPtr hWnd,
                int nCmdShow
                );

        /// <summary>
        /// Starts the browser with the given address as its command line. Returns 0 if the process
        /// could not be created; otherwise returns ShowWindow's result. The title argument is not
        /// used.
        /// </summary>
        public static int invokeBrowser( string url,  string title)
        {
            PROCESS_INFORMATION processInfo = new PROCESS_INFORMATION();
            if (!CreateProcess(@"\Windows\iexplore.exe", url,
                IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref processInfo))
            {
                return 0;
            }
            // ShowWindow is given the process handle, not a window handle.
            return ShowWindow(processInfo.hProcess, SW_SHOW);
        }
    }

}
