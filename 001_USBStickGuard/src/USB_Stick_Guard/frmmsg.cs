/*
 * Builds a borderless, centred, topmost wait form with one bold label filling it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace USB_Stick_Guard
{
    /// <summary>
    /// The small "Please wait ..." window shown while threats are handled.
    /// </summary>
    public class frmmsg : Form
    {
        private Label lblwait;

        /// <summary>
        /// This must be called before the form is shown, because the form has no constructor that
        /// adds controls; without it the form is empty.
        /// </summary>
        public void _create_wait()
        {
            lblwait = new Label { Text = "Please wait ...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Times New Roman", 11.25F, FontStyle.Bold) };
            Controls.Add(lblwait);
            ClientSize = new Size(220, 60);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
        }
    }
}
