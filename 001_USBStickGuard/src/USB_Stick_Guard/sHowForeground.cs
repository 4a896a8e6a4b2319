/*
 * Brings a window to the front: it restores it with SW_RESTORE, then activates it with
 * SetForegroundWindow.
 */
using System;
using System.Runtime.InteropServices;

namespace USB_Stick_Guard
{
    class sHowForeground
    {
        [DllImport("User32", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("User32.DLL", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_SHOW = 5;
        private const int SW_MINIMIZE = 6;
        private const int SW_RESTORE = 9;


        /// <summary>
        /// Restore comes first so a minimized window is visible before activation; both return
        /// values are ignored.
        /// </summary>
        public static void ShowForegroundWindow(IntPtr MainWindowHandle)
        {
            ShowWindow(MainWindowHandle, SW_RESTORE); // fenster wiederherstellen, in den ForegroundMode setzen
            SetForegroundWindow(MainWindowHandle);
        }



    }
}
