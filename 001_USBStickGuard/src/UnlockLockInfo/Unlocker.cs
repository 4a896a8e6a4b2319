using System;
using System.Diagnostics;
using System.IO;

namespace UnlockLockInfo
{
    class Unlocker
    {
        /// <summary>
        /// Ends the processes whose program file is path; true when the file can then be opened
        /// for exclusive read and write.
        /// </summary>
        public bool UnLockingFile(string path)
        {
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (process.Modules[0].FileName.Replace(@"\??\", "").Equals(path, StringComparison.OrdinalIgnoreCase))
                    {
                        process.Kill();
                        process.WaitForExit(1000);
                    }
                }
                catch
                {
                }
            }
            try
            {
                File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
