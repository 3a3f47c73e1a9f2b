using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Sage.PL.JPK_V7.Viewer.Services
{
    public static class JPK_V7StartChecker
    {
        // ProcessBasicInformation (class 0) is six pointer-sized fields; the last is the parent's id.
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr process, int infoClass, IntPtr[] info, int length, out int returnLength);

        /// <summary>
        /// True only when the viewer was started by the vendor's system, told by the company name
        /// in the parent process's executable.
        /// </summary>
        public static bool Check()
        {
            try
            {
                var info = new IntPtr[6];
                int returnLength;
                if (NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, info, info.Length * IntPtr.Size, out returnLength) != 0)
                    return false;
                string parentPath = Process.GetProcessById(info[5].ToInt32()).MainModule.FileName;
                return Regex.IsMatch(FileVersionInfo.GetVersionInfo(parentPath).CompanyName, @"\bSage\b");
            }
            catch (Exception)
            {
                // A parent that has gone, cannot be opened or has no version info is not the vendor's.
                return false;
            }
        }
    }
}
