// Stand-in for the tray's companion programs USBGUInterFace.exe and USBG_about.exe (not the real ones): a window with its own name and the arguments it got.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string name = Path.GetFileName(Application.ExecutablePath);
        Form form = new Form { Text = name, ClientSize = new Size(360, 80), StartPosition = FormStartPosition.CenterScreen };
        form.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = name + "\r\nArguments : \"" + string.Join(" ", args) + "\"" });
        Application.Run(form);
    }
}
