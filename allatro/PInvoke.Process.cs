using System;
using System.Runtime.InteropServices;

namespace allatro
{
    public partial class PInvoke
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
    }

}
