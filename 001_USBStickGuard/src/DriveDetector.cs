/*
 * Filters the messages that the owning window forwards to WndProc, keeping only volume arrivals
 * and completed removals. For each one it raises DeviceArrived or DeviceRemoved with the drive
 * root, such as "E:\". The window has to pass every message into WndProc for this to see them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

/// <summary>
/// Turns the window's WM_DEVICECHANGE messages for volumes into DeviceArrived and DeviceRemoved.
/// </summary>
public class DriveDetector
{
    private const int WM_DEVICECHANGE = 0x0219;
    private const int DBT_DEVICEARRIVAL = 0x8000;
    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    private const int DBT_DEVTYP_VOLUME = 2;

    public event DriveDetectorEventHandler DeviceArrived;
    public event DriveDetectorEventHandler DeviceRemoved;

    private Control mControl;

    [StructLayout(LayoutKind.Sequential)]
    public struct DEV_BROADCAST_VOLUME
    {
        public int dbcv_size;
        public int dbcv_devicetype;
        public int dbcv_reserved;
        public int dbcv_unitmask;
        public short dbcv_flags;
    }

    public DriveDetector(Control control)
    {
        mControl = control;
    }

    public void WndProc(ref Message m)
    {
        int wParam = m.WParam.ToInt32();
        // LParam is tested for zero before marshalling because the broadcast header is read from
        // it. Other device-change events return untouched.
        if (m.Msg != WM_DEVICECHANGE || m.LParam == IntPtr.Zero || (wParam != DBT_DEVICEARRIVAL && wParam != DBT_DEVICEREMOVECOMPLETE))
            return;
        DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
        if (volume.dbcv_devicetype != DBT_DEVTYP_VOLUME)
            return;
        DriveDetectorEventArgs e = new DriveDetectorEventArgs();
        // When the unit mask names several volumes, only the lowest letter is reported.
        e.Drive = DriveMaskToLetter(volume.dbcv_unitmask) + ":\\";
        // The handler is copied into a local so an unsubscribe between the null test and the call
        // cannot leave it null.
        DriveDetectorEventHandler handler = wParam == DBT_DEVICEARRIVAL ? DeviceArrived : DeviceRemoved;
        if (handler != null)
            handler(this, e);
    }

    /// <summary>
    /// The lowest set bit of the unit mask: bit 0 is A, bit 4 is E.
    /// </summary>
    private static char DriveMaskToLetter(int mask)
    {
        char letter = 'A';
        // The mask > 1 test stops the loop at 0 or at the last remaining bit. Mask 0x10 shifts
        // four times and gives 'E', while a mask of 0 returns 'A'.
        while (mask > 1 && (mask & 1) == 0)
        {
            mask >>= 1;
            letter++;
        }
        return letter;
    }
}
