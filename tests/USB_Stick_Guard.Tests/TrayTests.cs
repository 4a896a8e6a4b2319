/*
 * Tests the tray program end to end: a simulated drive arrival that must neutralise an autorun and
 * list its threats, and settings defaults and persistence. Further tests cover the heuristic root
 * scan, drive detection, the popup's drive-list bookkeeping, file signatures and the
 * single-instance check. The last ones cover logging to a missing folder and the pipe server
 * handshake. Each test gets its own temp folder, a set-up global environment and an empty threats
 * list; teardown clears the threats again and deletes Settings.ini and the folder. Helpers build
 * WM_DEVICECHANGE messages, poll while pumping messages and run a handshake over loopback sockets.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using USTICK_GU;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TrayTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets a fresh, uniquely named folder.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "usgtray-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Backslashes become forward slashes so the settings path resolves on a host that separates
    /// folders with '/'.
    /// </summary>
    private readonly string settings = GlobalClass.ApplLoctn.Replace('\\', '/') + "Settings.ini";

    public TrayTests()
    {
        Directory.CreateDirectory(dir);
        GlobalClass.setGlobalEnviron();
        Threats.Reset();
    }

    public void Dispose()
    {
        Threats.Reset();
        // File.Delete does not throw for a missing file, so tests that never wrote settings tear
        // down the same way.
        File.Delete(settings);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// A WM_DEVICECHANGE message for a volume (device type 2), or another device type.
    /// </summary>
    static Message DeviceChange(int wParam, char drive, int deviceType = 2)
    {
        IntPtr volume = Marshal.AllocHGlobal(20);
        // dbcv_size matches the 20 bytes allocated; the unit mask has one bit per drive letter
        // from A, so 'E' sets bit 4, giving 16.
        Marshal.StructureToPtr(new DriveDetector.DEV_BROADCAST_VOLUME { dbcv_size = 20, dbcv_devicetype = deviceType, dbcv_unitmask = 1 << (drive - 'A') }, volume, false);
        // The arrival and removal tests pass 0x8000 and 0x8004 as wParam; the window handle is
        // left zero.
        return Message.Create(IntPtr.Zero, 0x0219, new IntPtr(wParam), volume);
    }

    /// <summary>
    /// Polls every 50 ms for up to seconds * 20 tries (200 for ten seconds), pumping messages so
    /// work queued to the UI thread can run, then asserts the condition once more.
    /// </summary>
    static void WaitFor(Func<bool> done, int seconds)
    {
        for (int i = 0; i < seconds * 20 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        Assert.True(done());
    }

    [Fact]
    public void ArrivingDriveGetsItsAutorunNeutralisedAndListed()
    {
        string previous = Environment.CurrentDirectory;
        // With the temp folder as the current directory, the relative "E:" folder and its files
        // are created inside it.
        Environment.CurrentDirectory = dir;
        Directory.CreateDirectory("E:");
        File.WriteAllText("E:/autorun.inf", "[autorun]\r\nopen=worm.exe -go\r\n");
        File.WriteAllText("E:/worm.exe", "worm");
        // The shield is switched on so the arrival is acted on.
        mUSBSeting_Static.RShield = true;
        UsbStick tray = new UsbStick();
        try
        {
            Message message = DeviceChange(0x8000, 'E');
            // WndProc is not public, so it is invoked through reflection with an arrival message
            // for drive E.
            typeof(UsbStick).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { message });
            // Two rows are expected: the renamed autorun file and the program its open= line
            // names.
            WaitFor(() => Threats.Rows().Count == 2, 10);
            // The autorun is renamed with the .vir[USTK] suffix rather than deleted.
            Assert.True(File.Exists("E:/autorun.inf.vir[USTK]"));
            Assert.False(File.Exists("E:/autorun.inf"));
            Assert.Equal(new[] { "E:\\autorun.inf.vir[USTK]", "Autorun", "High", "Blocked" }, Threats.Rows()[0]);
            // The launched program is listed by path alone; the "-go" argument is dropped.
            Assert.Equal(new[] { "E:\\worm.exe", "Autorun Launch", "High", "Blocked" }, Threats.Rows()[1]);
            GlobalClass.BNewFrmthret = false;
            // After the threats-window flag is cleared, the drive must leave the drive list within
            // ten seconds.
            WaitFor(() => !GlobalClass.isInArray("E:\\"), 10);
        }
        finally
        {
            tray.Dispose();
            Environment.CurrentDirectory = previous;
        }
    }

    [Fact]
    public void ShieldSettingIsKeptAcrossARestart()
    {
        mUSBSeting_Static.RShield = false;
        // A fresh instance stands for a restart, so its _Rsheld must follow the last value set.
        Assert.False(new mUSBSeting_Static()._Rsheld);
        mUSBSeting_Static.RShield = true;
        Assert.True(new mUSBSeting_Static()._Rsheld);
    }

    [Fact]
    public void HeuristicScanListsAnAutorunAndItsProgram()
    {
        // A random program name keeps the root-folder files from clashing with real ones.
        string program = "usgtest" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".exe";
        File.WriteAllText("/" + program, Guid.NewGuid().ToString());
        File.WriteAllText("/autorun.inf", "[autorun]\r\nopen=" + program + "\r\n");
        try
        {
            Threats.RunReleased(() => new USB_Stick_Guard.heuristic().heuristicScanThread());
        }
        finally
        {
            // The files are removed before the asserts, so the rows come from the scan alone.
            File.Delete("/autorun.inf");
            File.Delete("/" + program);
        }
        Assert.Contains(Threats.Rows(), r => r[0] == "/autorun.inf" && r[1] == "Autorun (Heuristic)");
        Assert.Contains(Threats.Rows(), r => r[0] == "/" + program && r[1] == "Autorun (Heuristic)");
    }

    [Fact]
    public void DetectorRaisesArrivalAndRemovalForVolumesOnly()
    {
        // A bare Control is enough as the window the detector is attached to.
        DriveDetector detector = new DriveDetector(new Control());
        string arrived = null, removed = null;
        detector.DeviceArrived += (s, e) => arrived = e.Drive;
        detector.DeviceRemoved += (s, e) => removed = e.Drive;
        Message message = DeviceChange(0x8000, 'E');
        detector.WndProc(ref message);
        // A removal message for G must raise DeviceRemoved with the drive written as "G:\".
        message = DeviceChange(0x8004, 'G');
        detector.WndProc(ref message);
        Assert.Equal("E:\\", arrived);
        Assert.Equal("G:\\", removed);

        // Device type 5 is not a volume, so no arrival is raised and arrived keeps "E:\".
        message = DeviceChange(0x8000, 'F', 5);
        detector.WndProc(ref message);
        Assert.Equal("E:\\", arrived);
    }

    [Fact]
    public void MissingSettingsMeanShieldOnAndFirstRun()
    {
        // Starts from no settings file, so every value comes from the defaults.
        File.Delete(settings);
        mUSBSeting_Static shield = new mUSBSeting_Static();
        Assert.True(shield._Rsheld && shield._DriveTypeCDRom && shield._DriveTypeUSB);
        mUSBSeting_Dyanam dynamic = new mUSBSeting_Dyanam();
        Assert.True(dynamic.m_FirstRun);
        Assert.False(dynamic.m_ScanStartup);
        // After ReadSetings, a new instance no longer sees a first run, so reading leaves a record
        // behind.
        dynamic.ReadSetings();
        Assert.False(new mUSBSeting_Dyanam().m_FirstRun);
    }

    [Fact]
    public void PopupTakesItsDriveOutOfTheListWhenItCloses()
    {
        // Captures the current slot count; the popup must hand back exactly the slot taken below.
        int slots = GlobalClass.CountAdz;
        Assert.True(GlobalClass.AddTrmp("Q:\\"));
        // Mimics the bookkeeping done before a popup is created: the drive is listed and a slot is
        // taken.
        GlobalClass.CountAdz++;
        Createpopup.Frmpopup popup = new Createpopup.Frmpopup("Q:\\", "[UD-Media]", "Free : 1 KB", 50, "") { IsetBounds = true, ABoundTopNum = slots };
        popup.Visible = true;
        // The lookup ignores case, so the lower-case drive matches.
        Assert.True(GlobalClass.isInArray("q:\\"));
        WaitFor(() => !GlobalClass.isInArray("Q:\\"), 10);
        // Closing the popup frees its slot, bringing the count back to its earlier value.
        Assert.Equal(slots, GlobalClass.CountAdz);
    }

    [Fact]
    public void SignatureIsEqualForCopiesOnly()
    {
        string a = Path.Combine(dir, "a.exe"), b = Path.Combine(dir, "b.exe"), c = Path.Combine(dir, "c.exe");
        File.WriteAllText(a, "same");
        File.WriteAllText(b, "same");
        File.WriteAllText(c, "other");
        Scanner.Scanner scanner = new Scanner.Scanner();
        // Files with equal bytes get equal signatures, and different bytes give different ones.
        Assert.Equal(scanner.getfileSig(a), scanner.getfileSig(b));
        Assert.NotEqual(scanner.getfileSig(a), scanner.getfileSig(c));
        // A missing file yields an empty signature instead of an exception.
        Assert.Equal("", scanner.getfileSig(Path.Combine(dir, "missing.exe")));
    }

    [Fact]
    public void WindowRestartedInThisProcessIsNoSecondInstance()
    {
        bool? again = null;
        Thread check = new Thread(() =>
        {
            // Both calls run on the same thread, so the second must not count the first as another
            // instance.
            new USB_Stick_Guard.InstancePreserve().Terminateif_LocalInstance();
            again = new USB_Stick_Guard.InstancePreserve().Terminateif_LocalInstance();
        }) { IsBackground = true };
        check.Start();
        Assert.True(check.Join(5000));
        Assert.False(again);
    }

    [Fact]
    public void LogThatCannotBeOpenedIsSkipped()
    {
        // The log's folder does not exist, so opening it fails.
        amLog log = new amLog(Path.Combine(dir, "missing", "x.log"));
        log.WriteLog("entry", "cause");
        log.CloseamLog();
        // Writing and closing must not throw, and the folder must not be created.
        Assert.False(Directory.Exists(Path.Combine(dir, "missing")));
    }

    [Fact]
    public void PipeServerHandshakeAcceptsOnlyTheRightHash()
    {
        // The right reply comes from the client's own token hash; the StreamString over
        // Stream.Null is only a way to reach that method, and echoing the token back must be
        // rejected.
        Assert.True(Handshake(token => new Pipe_Client.StreamString(Stream.Null).getpublickTokenHash(token)));
        Assert.False(Handshake(token => token));
    }

    /// <summary>
    /// Runs the server's handshake against a client over loopback sockets; answer turns the
    /// server's token into the client's reply.
    /// </summary>
    static bool Handshake(Func<string, string> answer)
    {
        // Port 0 lets the system pick a free loopback port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (TcpClient client = new TcpClient())
        {
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            using (TcpClient server = listener.AcceptTcpClient())
            {
                // Only one connection is needed, so the listener stops after the first accept.
                listener.Stop();
                Thread clientSide = new Thread(() =>
                {
                    try
                    {
                        Pipe_Client.StreamString stream = new Pipe_Client.StreamString(client.GetStream());
                        // The client writes "120", reads the server's token, sends answer's result
                        // and waits for one more message, in the order the server's Handshake
                        // expects.
                        stream.WriteString("120");
                        stream.WriteString(answer(stream.ReadString()));
                        stream.ReadString();
                    }
                    catch
                    {
                    }
                });
                clientSide.Start();
                bool accepted = new Pipe_Server.pipeServer().Handshake(server.GetStream());
                // Closing the server socket releases the client's final read so the thread can
                // finish within the join.
                server.Close();
                clientSide.Join(5000);
                return accepted;
            }
        }
    }
}
