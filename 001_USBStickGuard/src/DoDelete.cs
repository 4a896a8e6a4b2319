/*
 * Deletes a file reported as a virus by trying stronger steps in turn, and returns as soon as a
 * check finds the file gone. The steps are a plain delete, killing processes that run the file, an
 * attribute reset and retry, a delete request to the service held in GlobalClass.UstickService, a
 * handle unlock with a rename, and finally a delete scheduled for the next boot. DoDeleteFile
 * returns 1 when the file no longer exists, 2 when only a boot-time delete could be registered,
 * and 0 otherwise. IniFile is a separate thin wrapper for reading and writing Windows profile
 * files.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public class DoDelete
{
    /// <summary>
    /// This is the Win32 flag for MoveFileEx; with a null target name it registers the file for
    /// deletion at the next restart instead of deleting it now.
    /// </summary>
    private const int MOVEFILE_DELAY_UNTIL_REBOOT = 4;

    /// <summary>
    /// This is the native unlock entry point, which takes an ANSI path; UnlockEx counts a return
    /// value of exactly 1 as success.
    /// </summary>
    [DllImport("AmUstkUn.dll", EntryPoint = "_tunlock", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = false,
        CallingConvention = CallingConvention.Cdecl)]
    static extern int Unlock([MarshalAs(UnmanagedType.LPStr)] string path);

    [DllImport("kernel32.dll")]
    internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);

    /// <summary>
    /// The managed unlocker is tried first, and the native export is called only when it returns
    /// false, because || short-circuits.
    /// </summary>
    private bool UnlockEx(string path)
    {
        UnlockLockInfo.Unlocker unlocker = new UnlockLockInfo.Unlocker();
        return unlocker.UnLockingFile(path) || Unlock(path) == 1;
    }


    public int DoDeleteFile(string path)
    {

        // The path is lowercased so it can be compared with the lowercased process image paths
        // below; Windows path lookups ignore case, so the file calls still find the file.
        path = path.ToLower();



        amLog Log = new amLog(GlobalClass.ApplLogLoc + "VIRLOG.log");
        Log.WriteLog(path, "Virus Detected");

        try
        {
            // In the first attempt, clearing the attributes lets a read-only or system file be
            // deleted; any exception moves on to killing processes.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                System.IO.File.Delete(path);
            }
            if (!System.IO.File.Exists(path))
            {
                if (System.IO.File.Exists(path)) return 0;
                return 1;
            }
        }
        catch (Exception)
        {

        }

        try
        {
            string imagePath = "";
            // A running copy can keep the file open, so matching processes are killed first. Three
            // names count as a match: the path itself, the path without ".vir" and the path with
            // ".vir" added. For "e:\a.exe.vir" that includes "e:\a.exe".
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process process in processes)
            {
                try
                {
                    // Reading Modules throws for a process that cannot be inspected, and the empty
                    // catch skips that process. The "\??\" prefix is stripped so the result
                    // compares with a plain drive path.
                    imagePath = process.Modules[0].FileName;
                    imagePath = imagePath.Replace(@"\??\", "");
                    imagePath = imagePath.ToLower();
                    if (imagePath.Equals(path.Replace(".vir", "")))
                    {
                        process.Kill();
                        if (System.IO.File.Exists(path))
                        {
                            System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                        }
                    }

                    if (imagePath.Equals(path))
                    {
                        process.Kill();
                        if (System.IO.File.Exists(path))
                        {
                            System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                        }
                    }

                    if (imagePath.Equals(path + ".vir"))
                    {
                        process.Kill();
                        if (System.IO.File.Exists(path + ".vir"))
                        {
                            System.IO.File.SetAttributes(path + ".vir", System.IO.FileAttributes.Normal);
                        }
                    }
                }
                catch
                {
                }
            }

            // After the kills, the ".vir" variant, the path itself and the name without ".vir" are
            // each deleted if present.
            if (System.IO.File.Exists(path + ".vir"))
            {
                System.IO.File.Delete(path + ".vir");
            }
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
                  if (System.IO.File.Exists(path.Replace(".vir", "")))
            {
                System.IO.File.SetAttributes(path.Replace(".vir", ""), System.IO.FileAttributes.Normal);

                System.IO.File.SetAttributes(path.Replace(".vir", ""), System.IO.FileAttributes.Normal);
            }
            if (System.IO.File.Exists(path.Replace(".vir", "")))
            {
                System.IO.File.Delete(path.Replace(".vir", ""));
            }
        }
        catch
        {
            // When a delete above threw but the file is gone anyway, the method still reports
            // success.
            if (!System.IO.File.Exists(path))
            {
                if (System.IO.File.Exists(path)) return 0;
                return 1;
            }
        }
        // In the third attempt, an UnauthorizedAccessException passes the delete to the service
        // instead of failing.
        try
        {

            if (System.IO.File.Exists(path))
            {
                System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
            }
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            if (!System.IO.File.Exists(path))
            {
                if (System.IO.File.Exists(path)) return 0;
                return 1;
            }
        }
        catch (UnauthorizedAccessException)
        {
            // The service connection is created once and shared through GlobalClass; its
            // constructor retries the pipe and shows an error box when both tries fail.
            if (GlobalClass.UstickService == null)
            {
                GlobalClass.UstickService = new USB_Stick_Guard.ConnectService();
            }
            if (GlobalClass.UstickService != null)
            {
                if (System.IO.File.Exists(path)) GlobalClass.UstickService.Delete(path);
                // This blocks the current thread for about 100 ms so the service can act before
                // the file is checked again.
                System.Threading.Thread.CurrentThread.Join(100);
                if (!System.IO.File.Exists(path))
                {
                    if (System.IO.File.Exists(path)) return 0;
                    return 1;
                }
            }

        }
        catch (Exception) { }

        try
        {
            // A file still there is deleted once more, so a lock throws into the unlock path below.
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            if (!System.IO.File.Exists(path))
            {
                if (System.IO.File.Exists(path)) return 0;
                return 1;
            }
        }
        catch (Exception ex)
        {
            // Only an exception of exactly this type, not a derived one, goes to the service; any
            // other failure, or a file the service did not remove, falls through to the unlock
            // path.
            if (typeof(UnauthorizedAccessException).Equals(ex.GetType()))
            {
                if (GlobalClass.UstickService == null)
                {
                    GlobalClass.UstickService = new USB_Stick_Guard.ConnectService();
                }
                if (GlobalClass.UstickService != null)
                {
                    GlobalClass.UstickService.Delete(path);
                    System.Threading.Thread.CurrentThread.Join(100);
                    if (!System.IO.File.Exists(path))
                    {
                        if (System.IO.File.Exists(path)) return 0;
                        return 1;
                    }
                }
            }
            Log.WriteLog(@"TRYING UNLOCK", ex.Message);

            // islocked opens the file exclusively, so a direct delete is retried only after the
            // unlock frees every handle. A file that has vanished also counts as locked; it skips
            // this branch, and the last check returns 1.
            if (UnlockEx(path))
            {
                if (!islocked(path))
                {
                    try
                    {
                        try
                        {
                            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
                            if (!System.IO.File.Exists(path))
                            {
                                if (System.IO.File.Exists(path)) return 0;
                                return 1;
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            if (GlobalClass.UstickService == null)
                            {
                                GlobalClass.UstickService = new USB_Stick_Guard.ConnectService();
                            }
                            if (GlobalClass.UstickService != null)
                            {
                                GlobalClass.UstickService.Delete(path);
                                System.Threading.Thread.CurrentThread.Join(100);
                                if (!System.IO.File.Exists(path))
                                {
                                    if (System.IO.File.Exists(path)) return 0;
                                    return 1;
                                }
                            }

                        }
                        catch (Exception) { }

                        // If deletes still fail, the file is renamed to ".BXTEMP" and the copy
                        // deleted. Once the rename succeeds the original path is gone, so even if
                        // deleting the copy throws, the final check returns 1.
                        UnlockEx(path);
                        if (System.IO.File.Exists(path))
                        {
                            System.IO.File.Move(path, path + ".BXTEMP");
                        }
                        System.IO.File.Delete(path + ".BXTEMP");
                        Log.WriteLog(@"Deleted", path);
                        if (!System.IO.File.Exists(path))
                        {
                            if (System.IO.File.Exists(path)) return 0;
                            return 1;
                        }
                    }
                    catch (Exception exBoot)
                    {
                        Log.WriteLog(@"TRYING BOOT DELTE", exBoot.Message);
                    }
                }
            }
            try
            {
                // The last delete; when it throws, only a delete at the next boot is left.
                if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
                if (!System.IO.File.Exists(path))
                {
                    if (System.IO.File.Exists(path)) return 0;
                    return 1;
                }
            }
            catch (Exception)
            {
                // MoveFileEx only registers the delete, so the file is still present when this
                // call returns.
                bool bootDelete = MoveFileEx(path, null, MOVEFILE_DELAY_UNTIL_REBOOT);
                if (!bootDelete)
                {
                    Log.WriteLog("Cant SET  BOOT DELTE", path);
                }
                Log.CloseamLog();
                try
                {
                    // Reading and resetting the attributes tests access: access denied gives the
                    // service one more try, and any other error returns 1 if the file has gone.
                    System.IO.File.GetAttributes(path);
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                    }
                }
                catch (UnauthorizedAccessException)
                {

                    if (GlobalClass.UstickService == null)
                    {
                        GlobalClass.UstickService = new USB_Stick_Guard.ConnectService();
                    }
                    if (GlobalClass.UstickService != null)
                    {
                        GlobalClass.UstickService.Delete(path);
                        System.Threading.Thread.CurrentThread.Join(100);
                        if (!System.IO.File.Exists(path))
                        {
                            if (System.IO.File.Exists(path)) return 0;
                            return 1;
                        }
                    }

                }
                catch
                {
                    if (!System.IO.File.Exists(path))
                    {
                        if (System.IO.File.Exists(path)) return 0;
                        return 1;
                    }
                }
                // Only a boot-time delete was scheduled, so the file is still present for now; when
                // even that failed, the file stays.
                return bootDelete ? 2 : 0;
            }
        }
        // This is reached when a delete finished without error but the file still exists, or when
        // the unlock path ended without returning; the result is then whether the path exists.
        if (!System.IO.File.Exists(path))
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The file is opened for read and write with no sharing, so any other open handle makes the
    /// open fail. Every exception, including a missing file or denied access, counts as locked, and
    /// the stream is closed at once.
    /// </summary>
    bool islocked(string fileName)
    {
        try
        {
            System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open,
                System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);

            stream.Close();
            return false;
        }
        catch (Exception)
        {
            return true;
        }
    }
}

/// <summary>
/// Wraps the Win32 profile-string functions for the file named in path, which is used exactly as
/// given.
/// </summary>
public class IniFile
{
    public string path;

    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    public IniFile(string INIPath)
    {
        path = INIPath;
    }
    public void IniWriteValue(string Section, string Key, string Value)
    {
        WritePrivateProfileString(Section, Key, Value, path);
    }
    public string IniReadValue(string Section, string Key)
    {
        // Values longer than 254 characters come back cut to fit the 255-character buffer; a
        // missing section or key returns the empty default.
        StringBuilder temp = new StringBuilder(255);
        GetPrivateProfileString(Section, Key, "", temp, 255, path);
        return temp.ToString();

    }
}
