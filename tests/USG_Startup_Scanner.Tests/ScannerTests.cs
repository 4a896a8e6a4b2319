/*
 * Tests the startup scanner: run-key and heuristic scans and the threats window's remove and
 * quarantine. Further tests cover autorun parsing, hidden-executable scans, ProcVirus rules,
 * deleting read-only or locked files and the single-instance exit. The last ones cover database
 * decryption and the drive list. Each test runs with its own temp folder, a set-up global
 * environment and an empty threats list, and teardown clears the threats and deletes the folder.
 * Helpers make test files, click window buttons by reflection and encrypt list files in the layout
 * the scanner decrypts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using USG_Startup_Scanner;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScannerTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "usgscan-" + Guid.NewGuid().ToString("N"));

    public ScannerTests()
    {
        Directory.CreateDirectory(dir);
        GlobalClass.setGlobalEnviron();
        Threats.Reset();
    }

    public void Dispose()
    {
        Threats.Reset();
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Hidden files get a leading dot, and each file holds its own name, so any two test files
    /// differ in content.
    /// </summary>
    string Make(string name, bool hidden = false)
    {
        string file = Path.Combine(dir, hidden ? "." + name : name);
        File.WriteAllText(file, name);
        return file;
    }

    /// <summary>
    /// Calls a private click handler through reflection with a null sender and empty event args.
    /// </summary>
    static void Click(USB_Stick_Guard.frmthrts window, string handler)
    {
        typeof(USB_Stick_Guard.frmthrts).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
    }

    /// <summary>
    /// Output layout is 16-byte salt, 16-byte IV, then AES ciphertext under a 32-byte PBKDF2 key
    /// from 10000 iterations; with Aes's default block padding, a 10-byte text becomes 16 + 16 + 16
    /// = 48 bytes.
    /// </summary>
    static byte[] Encrypt(string text, string password)
    {
        byte[] salt = new byte[16], iv = new byte[16];
        RandomNumberGenerator.Create().GetBytes(salt);
        RandomNumberGenerator.Create().GetBytes(iv);
        using (Aes aes = Aes.Create())
        {
            aes.Key = new Rfc2898DeriveBytes(password, salt, 10000).GetBytes(32);
            aes.IV = iv;
            byte[] data = Encoding.UTF8.GetBytes(text);
            return salt.Concat(iv).Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray();
        }
    }

    [Fact]
    public void RunScanReportsTheHiddenProgramOnly()
    {
        string hidden = Make("worm.exe", true), plain = Make("tool.exe");
        RegistryKey run = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        // The hidden program is quoted and carries an argument; the plain one is a bare path.
        run.SetValue("TestHidden", "\"" + hidden + "\" -silent");
        run.SetValue("TestPlain", plain);
        List<string> seen = new List<string>();
        try
        {
            startupH scanner = new startupH();
            scanner.OnscanRE += (command, name) => seen.Add(name);
            scanner.scanStartupR();
        }
        finally
        {
            // The test values are removed before the asserts so a failure cannot leave them in the
            // registry.
            run.DeleteValue("TestHidden");
            run.DeleteValue("TestPlain");
        }
        // The event reports every run entry, hidden or not.
        Assert.Contains("TestHidden", seen);
        Assert.Contains("TestPlain", seen);
        List<string[]> rows = Threats.Rows();
        // Only the hidden program becomes a threat, named as the value name with the unquoted path
        // in brackets; the "-silent" argument is not part of it.
        Assert.Contains(rows, r => r[0] == "TestHidden [" + hidden + "]" && r[1] == "Start H-Attack" && r[2] == "Maybe High" && r[3] == "Not Blocked");
        Assert.DoesNotContain(rows, r => r[0].Contains(plain));
    }

    [Fact]
    public void HeuristicListsReportTheirFiles()
    {
        string db = startupH.GetCurrentDBDirectory() + "ETR\\HERU\\";
        Directory.CreateDirectory(db);
        string listed = Make("listed.exe");
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string inProfile = "usgtest-" + Guid.NewGuid().ToString("N") + ".exe";
        File.WriteAllText(Path.Combine(home, inProfile), "x");
        // The first list names one existing file and one absent file; the second uses
        // %USERPROFILE%, which must be expanded to find the file.
        File.WriteAllBytes(db + "heru.cm.pac", Encrypt(listed + "\r\n" + Path.Combine(dir, "absent.exe") + "\r\n", "DATABASE_KEY_PLACEHOLDER"));
        File.WriteAllBytes(db + "heru.cm2.pac", Encrypt("%USERPROFILE%\\" + inProfile + "\r\n", "DATABASE_KEY_PLACEHOLDER"));
        try
        {
            new startupH().heuristicscan();
        }
        finally
        {
            File.Delete(db + "heru.cm.pac");
            File.Delete(db + "heru.cm2.pac");
            File.Delete(Path.Combine(home, inProfile));
        }
        List<string[]> rows = Threats.Rows();
        Assert.Contains(rows, r => r[0] == "Heuristic [" + listed.ToLower() + "]");
        Assert.Contains(rows, r => r[0].StartsWith("Heuristic [") && r[0].Contains(inProfile));
        // Exactly two rows means the absent file produced none.
        Assert.Equal(2, rows.Count);
        // The scanner's temp folder under the profile must be left empty.
        Assert.Empty(Directory.GetFiles(home + "\\Local Settings\\Temp\\$ustiktemp\\"));
    }

    [Fact]
    public void RemoveAndQuarantineInTheThreatsWindow()
    {
        string removed = Make("remove.exe");
        // ProcVirus lists the file and opens the shared threats window.
        GlobalClass.ProcVirus(dir, removed, "", "Autorun", "", "High", "Not Blocked", null, true);
        USB_Stick_Guard.frmthrts window = GlobalClass.NewFrmthret;
        // Remove deletes the file, empties the list and clears the window flag.
        Click(window, "btnremv_Click");
        Assert.False(File.Exists(removed));
        Assert.Empty(Threats.Rows());
        Assert.False(GlobalClass.BNewFrmthret);

        string quarantined = Make("quarantine.exe");
        // A snapshot of the quarantine folder lets the new entry be found by difference.
        string[] before = Directory.GetFiles(GlobalClass.ApplQuardLoctn);
        GlobalClass.ProcVirus(dir, quarantined, "", "Autorun", "", "High", "Not Blocked", null, true);
        window = GlobalClass.NewFrmthret;
        Click(window, "btnquar_Click");
        Assert.False(File.Exists(quarantined));
        string stored = Directory.GetFiles(GlobalClass.ApplQuardLoctn).Except(before).Single();
        Assert.Contains("quarantine.exe", stored);
        // The stored file begins with a length-prefixed string ending in the original name.
        Assert.EndsWith("quarantine.exe", new BinaryReader(File.OpenRead(stored)).ReadString());

        // A row left unchecked stays on disk; the window still closes.
        string kept = Make("kept.exe"), taken = Make("taken.exe");
        GlobalClass.ProcVirus(dir, kept, "", "Autorun", "", "High", "Not Blocked", null, true);
        GlobalClass.ProcVirus(dir, taken, "", "Autorun", "", "High", "Not Blocked", null, true);
        window = GlobalClass.NewFrmthret;
        // The first row is kept.exe; unchecking it leaves that file out of the quarantine.
        window.lstvw1.Items[0].Checked = false;
        Click(window, "btnquar_Click");
        Assert.True(File.Exists(kept) && !File.Exists(taken));
        Assert.False(GlobalClass.BNewFrmthret);

        // Work done before the wait dialog is up still closes it.
        Thread wait = window.CreateInstThread();
        wait.Start();
        window._AbortInstThread();
        // The wait thread must end within five seconds, even though the abort came before its
        // dialog appeared.
        Assert.True(wait.Join(5000));

        // Clicks in a row: each one closes its wait dialog and returns.
        Thread clicks = new Thread(() =>
        {
            for (int i = 0; i < 50; i++)
            {
                GlobalClass.ProcVirus(dir, Make("again" + i + ".exe"), "", "Autorun", "", "High", "Not Blocked", null, true);
                Application.DoEvents();
                Click(GlobalClass.NewFrmthret, "btnremv_Click");
            }
        }) { IsBackground = true };
        clicks.Start();
        Assert.True(clicks.Join(60000));
    }

    [Fact]
    public void AutorunEntryIsReadAsWritten()
    {
        string inf = Path.Combine(dir, "autorun.inf");
        File.WriteAllText(inf, "[AutoRun]\r\nicon=x.ico\r\nshellexecute=other.exe\r\nopen=\"sub\\run me.exe\" /q\r\n");
        // Quotes and arguments are stripped from open=, and the section name matches regardless of
        // case.
        Assert.Equal("sub\\run me.exe", ustick_t.DoQuadrinScan(inf));
        File.WriteAllText(inf, "[other]\r\nopen=no.exe\r\n[autorun]\r\nshellexecute=go.exe -x\r\n");
        // An open= outside the autorun section is ignored, so shellexecute= is used, without its
        // argument.
        Assert.Equal("go.exe", ustick_t.DoQuadrinScan(inf));
        File.WriteAllText(inf, "[autorun]\r\nicon=x.ico\r\n");
        // No launch entry, like a missing file, yields an empty string.
        Assert.Equal("", ustick_t.DoQuadrinScan(inf));
        Assert.Equal("", ustick_t.DoQuadrinScan(Path.Combine(dir, "missing.inf")));
    }

    [Fact]
    public void HiddenExecutablesAreReportedAndAllWithAllExe()
    {
        // The folder is passed with a trailing separator.
        string folder = dir + Path.DirectorySeparatorChar;
        string hidden = Make("hid.exe", true), plain = Make("plain.scr"), text = Make("readme.txt", true);
        // With false only hidden executables count: plain.scr is not hidden, and readme.txt is not
        // an executable.
        Threats.RunReleased(() => ustick_t.DoMACQuadrinScan(folder, false));
        List<string[]> rows = Threats.Rows();
        Assert.Equal(new[] { hidden }, rows.Select(r => r[0]).ToArray());
        Assert.Equal("Hidden Executable", rows[0][1]);

        // The earlier threats window is disposed so the second run starts a fresh one.
        GlobalClass.NewFrmthret.Dispose();
        // With true every executable counts, hidden or not, and the hidden text file is still
        // excluded.
        Threats.RunReleased(() => ustick_t.DoMACQuadrinScan(folder, true));
        Assert.Equal(new[] { hidden, plain }.OrderBy(f => f), Threats.Rows().Select(r => r[0]).OrderBy(f => f));
    }

    [Fact]
    public void ProcVirusSkipsExceptionsAndResolvesRelativeTargets()
    {
        string drive = dir + Path.DirectorySeparatorChar;
        // NTDETECT.COM is on the exception list, so only its relative target is listed, resolved
        // against the drive.
        GlobalClass.ProcVirus(drive, drive + "NTDETECT.COM", "payload.exe", "Autorun", "Autorun Launch", "High", "Blocked", null, true);
        List<string[]> rows = Threats.Rows();
        Assert.Single(rows);
        Assert.Equal(new[] { drive + "payload.exe", "Autorun Launch", "High", "Blocked" }, rows[0]);
    }

    static void Chattr(string flag, string path)
    {
        // chattr sets or clears the immutable flag; the wait makes the change take effect before
        // the next step.
        Process.Start("chattr", flag + " " + path).WaitForExit();
    }

    [Fact]
    public void DeletingAReadOnlyOrLockedFile()
    {
        string file = Make("locked.exe");
        File.SetAttributes(file, FileAttributes.ReadOnly);
        // A read-only file is still deleted, and the result is 1.
        Assert.Equal(1, new DoDelete().DoDeleteFile(file));
        Assert.False(File.Exists(file));

        // The immutable flag is this host's lock: the unlock lifts it from a file, and a locked
        // folder leaves only the delete at the next boot, which this host cannot queue.
        GlobalClass.UstickService = (USB_Stick_Guard.ConnectService)FormatterServices.GetUninitializedObject(typeof(USB_Stick_Guard.ConnectService));
        file = Make("immutable.exe");
        Chattr("+i", file);
        Assert.Equal(1, new DoDelete().DoDeleteFile(file));
        Assert.False(File.Exists(file));

        file = Make("infolder.exe");
        // With the folder immutable, the file inside cannot be removed or unlocked.
        Chattr("+i", dir);
        try
        {
            Assert.Equal(0, new DoDelete().DoDeleteFile(file));
            Assert.True(File.Exists(file));
            // The log must end with the path and a details line saying the boot-time delete could
            // not be set.
            Assert.EndsWith(file + Environment.NewLine + "[Details]" + Environment.NewLine + "Cant SET  BOOT DELTE" + Environment.NewLine,
                File.ReadAllText(GlobalClass.ApplLogLoc.Replace('\\', '/') + "VIRLOG.log"));
        }
        finally
        {
            // The flag is lifted so teardown can delete the folder.
            Chattr("-i", dir);
        }
    }

    [Fact]
    public void SecondScannerEndsBeforeItsWindow()
    {
        // This process claims the instance first, so the scanner's entry point sees itself as a
        // second copy.
        new USB_Stick_Guard.InstancePreserve().Terminateif_LocalInstance();
        Thread second = new Thread(() => typeof(frmscanner).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
        second.Start();
        // Returning within five seconds shows the second scanner ends without opening its window.
        Assert.True(second.Join(5000));
    }

    [Fact]
    public void DatabaseFileDecrypts()
    {
        Assert.Equal("c:\\x.exe\r\n", Encoding.UTF8.GetString(Encryption.EncDec.Decrypt(Encrypt("c:\\x.exe\r\n", "pw"), "pw")));
        // A wrong password must fail with a cryptographic error; ThrowsAny also accepts derived
        // exception types.
        Assert.ThrowsAny<CryptographicException>(() => Encryption.EncDec.Decrypt(Encrypt("c:\\x.exe\r\n", "pw"), "other"));
    }

    [Fact]
    public void DriveListAddsOnceAndRemoves()
    {
        Assert.True(GlobalClass.AddTrmp("Q:\\"));
        // Drive entries ignore case, so a second add of the same drive in lower case is refused.
        Assert.False(GlobalClass.AddTrmp("q:\\"));
        Assert.True(GlobalClass.RemTrmp("Q:\\"));
        // Removing a drive that is no longer listed returns false.
        Assert.False(GlobalClass.RemTrmp("q:\\"));
        Assert.True(GlobalClass.AddTrmp("q:\\"));
        Assert.True(GlobalClass.RemTrmp("q:\\"));
    }
}
