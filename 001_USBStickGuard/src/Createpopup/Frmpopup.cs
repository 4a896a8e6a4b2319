/*
 * Shows a small topmost notice for a newly arrived drive, with its title, volume label and used
 * space as text and as a bar. The caller sets IsetBounds and ABoundTopNum before the form loads,
 * because placement happens only in OnLoad. A thread timer posts Close to the form's own thread
 * 4000 ms after construction. Closing the form, whether by the timer or by hand, hands the drive
 * and its slot back through GlobalClass.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Createpopup
{
    /// <summary>
    /// The notice a new drive gets. It closes itself after a few seconds, then takes its drive out
    /// of the list and gives back its slot.
    /// </summary>
    public class Frmpopup : Form
    {
        public ProgressBar progressBar1;
        public Label label2;
        /// <summary>
        /// OnLoad only moves the form when this is true. Otherwise the form stays at whatever
        /// Location the caller gave it.
        /// </summary>
        public bool IsetBounds;
        /// <summary>
        /// This is the stack position counted up from the bottom, and values below 1 act as 1. With
        /// 1 the form sits flush on the working area's bottom edge. With 2 its top is two form
        /// heights up, directly above slot 1.
        /// </summary>
        public int ABoundTopNum;
        private Label label1;
        private Label label3;
        private System.Threading.Timer timerClose;
        private string mDrive;

        public Frmpopup(string drive, string title, string details, int usedPercent, string volumeLabel)
        {
            mDrive = drive;
            label1 = new Label { Location = new Point(8, 8), Size = new Size(264, 18), Font = new Font("Times New Roman", 9.75F, FontStyle.Bold), Text = title + " (" + drive + ") " + volumeLabel };
            label2 = new Label { Location = new Point(8, 32), Size = new Size(70, 18), Text = "Used :" };
            label3 = new Label { Location = new Point(80, 32), Size = new Size(192, 18), Text = details };
            // The value is clamped because ProgressBar throws outside its 0..100 range. For
            // example, 130 shows as 100 and -5 shows as 0.
            progressBar1 = new ProgressBar { Location = new Point(8, 56), Size = new Size(264, 16), Value = Math.Max(0, Math.Min(usedPercent, 100)) };
            Controls.AddRange(new Control[] { label1, label2, label3, progressBar1 });
            ClientSize = new Size(280, 82);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Text = "USB Stick Guard : New Media";
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            // A thread timer, since the thread that shows the notice pumps it only with DoEvents.
            timerClose = new System.Threading.Timer(state => BeginInvoke(new MethodInvoker(Close)), null, 4000, System.Threading.Timeout.Infinite);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (IsetBounds)
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                Location = new Point(area.Right - Width, area.Bottom - Height * Math.Max(ABoundTopNum, 1));
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Disposing the timer first stops a callback that has not fired yet from posting Close
            // to a form that is already closing.
            timerClose.Dispose();
            GlobalClass.RemTrmp(mDrive);
            // OnFormClosed runs once per form, so each notice gives back exactly one slot.
            GlobalClass.CountAdz--;
            base.OnFormClosed(e);
        }
    }
}
