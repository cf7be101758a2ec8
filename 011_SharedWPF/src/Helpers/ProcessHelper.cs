/*
 * Thin wrappers over System.Diagnostics.Process to find, start and close a process by name, plus a
 * WMI query on Win32_Process that lists the direct children of a process id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace Shared.WPF.Helpers
{
    public static class ProcessHelper
    {
        public static Process GetProcessIfRunning(string processName)
        {
            var process = Process.GetProcessesByName(processName);
            // Several processes can share a name; only the first in the returned array is used,
            // and no match gives null.
            return process.Length > 0 ? process[0] : null;
        }

        public static Process StartProcess(string exePath, string args)
        {
            var start = new ProcessStartInfo(exePath);
            start.Arguments = args;
            var proc = Process.Start(start);
            return proc;
        }

        public static bool CloseProcess(string processName)
        {
            var p = GetProcessIfRunning(processName);
            if (p == null) return false;
            // CloseMainWindow only posts a close request; true means a process was found, not that
            // it exited.
            p.CloseMainWindow();
            return true;
        }

        public static IList<Process> GetChildProcesses(int processId)
        {
            return new ManagementObjectSearcher($"Select * From Win32_Process Where ParentProcessID={processId}").Get()
                .Cast<ManagementObject>()
                .Select(mo => Process.GetProcessById(Convert.ToInt32(mo["ProcessID"])))
                .ToList();
        }
    }
}
