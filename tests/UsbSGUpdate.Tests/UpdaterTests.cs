/*
 * Runs the updater against real I/O: a loopback server for downloads and connectivity, temporary
 * config files for parsing and hash checks, the local-machine registry for version and install
 * path, reflection into the list control for wheel scrolling, and a memory stream for pipe string
 * framing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using UsbStickguard_Update;
using UsbStickguard_Update.fenroroListUserControl;
using UsbStickguard_Update.Net;
using Xunit;

public class UpdaterTests
{
    static string Md5(byte[] data)
    {
        // Two lowercase hex digits per byte turn the 16-byte MD5 into 32 characters, the
        // lowercased form the config parser keeps.
        return string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2")));
    }

    static string WriteConfig(params string[] lines)
    {
        // A GUID name gives every call a fresh file in the temp folder.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
        File.WriteAllLines(file, lines);
        return file;
    }

    [Fact]
    public void DownloadListFetchesEveryFileAndCompletesOnce()
    {
        using (LoopbackServer server = new LoopbackServer())
        {
            // One large file and one tiny file check that both sizes arrive intact.
            server.Files["/files/a.dll"] = new byte[200000];
            server.Files["/files/b.txt"] = new byte[] { 1, 2, 3 };
            string tmp = globalclass.UpdateTEMP();
            fenroroList list = new fenroroList();
            int completed = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            list.DownloadListCompleted += () => { Interlocked.Increment(ref completed); done.Set(); };
            list.AddItem(server.Url + "files/a.dll", tmp + "t_a.dll");
            list.AddItem(server.Url + "files/b.txt", tmp + "t_b.txt");
            list.startDownload();

            Assert.True(done.WaitOne(20000));
            // The pause gives a second DownloadListCompleted call time to fire, so a double
            // completion would fail the count check.
            Thread.Sleep(500);
            Assert.Equal(1, completed);
            Assert.Equal(200000, new FileInfo(tmp + "t_a.dll").Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(tmp + "t_b.txt"));
        }
    }

    [Fact]
    public void ConfigParsingFollowsItsRules()
    {
        utUpdater updater = new utUpdater();
        // Comment and blank lines are skipped, and the first real line becomes the base URL,
        // lowercased with a slash appended. After the {update config} marker, each name|hash|path
        // line is split, with the name and hash lowercased and the path placed under UpdateTEMP.
        Assert.True(updater.parseUpdaterConfig(WriteConfig("// comment", "", "HTTP://Host/Files", "{update config}", "// skipped", "A.dll|ABC|sub/a.dll")));
        Assert.Equal("http://host/files/", updater.get_baseUrl);
        Assert.Equal(new[] { "a.dll" }, updater.getUpdaterInfo._updaterFiles);
        Assert.Equal(new[] { "abc" }, updater.getUpdaterInfo._updaterHash);
        Assert.Equal(Path.Combine(globalclass.UpdateTEMP(), "sub/a.dll"), updater.getUpdaterInfo._updaterFiles_absolPath[0]);

        // Without the marker line, parsing fails.
        Assert.False(new utUpdater().parseUpdaterConfig(WriteConfig("http://host/", "a.dll|abc|a.dll")));
        // A target path that climbs out of the temp folder with ".." is rejected.
        Assert.False(new utUpdater().parseUpdaterConfig(WriteConfig("http://host/", "{update config}", "a.dll|abc|../../evil.dll")));
    }

    [Fact]
    public void HashCheckPassesOnlyForUntouchedFiles()
    {
        string tmp = globalclass.UpdateTEMP();
        byte[] data = { 5, 6, 7 };
        File.WriteAllBytes(tmp + "h.bin", data);
        string config = WriteConfig("http://host/", "{update config}", "h.bin|" + Md5(data) + "|h.bin");
        utUpdater updater = new utUpdater();
        Assert.True(updater.parseUpdaterConfig(config));
        Assert.True(updater.isValidUpdaterHash(config));
        // A fresh updater also passes, so the check reads the config itself.
        Assert.True(new utUpdater().isValidUpdaterHash(config));

        // Changing one byte changes the MD5, so the check must fail.
        File.WriteAllBytes(tmp + "h.bin", new byte[] { 5, 6, 8 });
        Assert.False(updater.isValidUpdaterHash(config));
    }

    [Fact]
    public void NewVersionIsComparedAsVersionNumbers()
    {
        // Against the stored 1.9, "1.10" counts as newer only if parts compare as numbers (10 >
        // 9), not as text.
        Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ralsarel\Security\APPS\USB Stick Guard\").SetValue("Version", "1.9");
        UsbStickguard_Update.Version version = new UsbStickguard_Update.Version();
        Assert.True(version.isNewVersion("1.10"));
        Assert.False(version.isNewVersion("1.9"));
        Assert.False(version.isNewVersion("1.8.5"));
    }

    [Fact]
    public void InstallPathComesFromTheInstallKey()
    {
        const string key = @"SOFTWARE\Ralsarel\Security\APPS\USB Stick Guard\";
        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key, false);
        // With the key deleted, the path falls back to a lone separator; once Install is set, the
        // value comes back with a trailing slash.
        Assert.Equal(Path.DirectorySeparatorChar.ToString(), globalclass._SetupInstallPath);
        Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key).SetValue("Install", "/opt/usg");
        Assert.Equal("/opt/usg/", globalclass._SetupInstallPath);
    }

    [Fact]
    public void WheelScrollsTheListOneStepAfterResizes()
    {
        fenroroList list = new fenroroList();
        list.Size = new Size(600, 190);
        list.Size = new Size(610, 200);
        // The pane and scroll bar are private fields, reached by reflection; a Maximum of 1000
        // leaves room to scroll.
        PictureBox pane = (PictureBox)typeof(fenroroList).GetField("pictlst", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
        ((VScrollBar)typeof(fenroroList).GetField("pictlstScrollBar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list)).Maximum = 1000;
        // A delta of -120 is one notch down, which should move the pane up 120 pixels.
        typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pane, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120) });
        Assert.Equal(-120, pane.Top);
    }

    [Fact]
    public void ConnectedOnlyWhenAServerAnswers()
    {
        string url;
        using (LoopbackServer server = new LoopbackServer())
        {
            url = server.Url;
            Assert.True(fenroroNET.isConnected(url));
        }
        // The disposed server has stopped listening, so the same URL must now count as
        // unreachable.
        Assert.False(fenroroNET.isConnected(url));
    }

    [Fact]
    public void StreamStringRoundTripAndHandshakeHash()
    {
        MemoryStream stream = new MemoryStream();
        Pipe_Client.StreamString writer = new Pipe_Client.StreamString(stream);
        Assert.True(writer.WriteString("120") > 0);
        // Non-ASCII text checks the encoding, and two writes check that the framing separates
        // strings read back in order.
        writer.WriteString("Grüße|token");
        stream.Position = 0;
        Pipe_Client.StreamString reader = new Pipe_Client.StreamString(stream);
        Assert.Equal("120", reader.ReadString());
        Assert.Equal("Grüße|token", reader.ReadString());

        // The hash must be the same across instances, change with one character, and differ from
        // its input.
        Assert.Equal(reader.getpublickTokenHash("abc"), writer.getpublickTokenHash("abc"));
        Assert.NotEqual(reader.getpublickTokenHash("abc"), reader.getpublickTokenHash("abd"));
        Assert.NotEqual("abc", reader.getpublickTokenHash("abc"));
    }
}
