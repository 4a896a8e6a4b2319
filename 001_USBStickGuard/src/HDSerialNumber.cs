/*
 * Opens a volume as a device and asks it for its standard storage device descriptor with
 * IOCTL_STORAGE_QUERY_PROPERTY. The descriptor holds, at the byte position the caller picks, the
 * offset of an ASCII string, and that string is returned. Every failure, including exceptions,
 * becomes an empty string. The handle is always closed once it opens.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Reads the vendor and product of a drive from its storage device descriptor.
/// </summary>
static class HDSerialNumber
{
    public enum OffsetType
    {
        /// <summary>
        /// These are byte positions inside the descriptor of the 32-bit fields. Each field holds a
        /// string's offset from the descriptor's start.
        /// </summary>
        VendorIdOffset = 12,
        ProductIdOffset = 16
    }

    private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x2D1400;
    private const uint FILE_SHARE_READ_WRITE = 3;
    private const uint OPEN_EXISTING = 3;

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern IntPtr CreateFile(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(IntPtr device, uint code, byte[] input, int inputSize, byte[] output, int outputSize, out int returned, IntPtr overlapped);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(IntPtr handle);

    /// <summary>
    /// The text at the descriptor's offset, trimmed and cut to maxLength when above 0; "" on any
    /// failure.
    /// </summary>
    public static string GetSerialNumber(string drive, OffsetType type, int maxLength)
    {
        try
        {
            // A drive such as "E:\" becomes "\\.\E:". Access 0 opens the device for queries
            // without read or write rights.
            IntPtr device = CreateFile(@"\\.\" + drive.TrimEnd('\\'), 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (device == IntPtr.Zero || device == new IntPtr(-1)) return "";
            try
            {
                // StorageDeviceProperty, PropertyStandardQuery.
                byte[] query = new byte[12];
                byte[] descriptor = new byte[1024];
                int returned;
                if (!DeviceIoControl(device, IOCTL_STORAGE_QUERY_PROPERTY, query, query.Length, descriptor, descriptor.Length, out returned, IntPtr.Zero))
                    return "";
                int offset = BitConverter.ToInt32(descriptor, (int)type);
                // An offset of 0 means the device reports no such string. An offset at or past the
                // returned byte count would read outside the data.
                if (offset <= 0 || offset >= returned) return "";
                // The string ends at its first zero byte, or at the end of the returned data when
                // no zero follows.
                int end = Array.IndexOf(descriptor, (byte)0, offset);
                string text = Encoding.ASCII.GetString(descriptor, offset, (end < 0 ? returned : end) - offset).Trim();
                // With maxLength 10, a 16-character result keeps its first 10 characters. A
                // maxLength of 0 or less keeps the text whole.
                return maxLength > 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
            }
            finally
            {
                CloseHandle(device);
            }
        }
        catch
        {
            return "";
        }
    }
}
