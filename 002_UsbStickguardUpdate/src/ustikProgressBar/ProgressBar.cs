/*
 * Paints the gradient bar used by the updater: setting Value or either colour invalidates the
 * control, and OnPaint clamps Value to 0–100 and fills that share of the width.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UsbStickguard_Update.ustikProgressBar
{
    /// <summary>
    /// Draws Value (0 to 100) as a bar shaded from StartColor to EndColor.
    /// </summary>
    public class ProgressBar : Control
    {
        private int _value;
        private Color _startColor = Color.White;
        private Color _endColor = Color.Red;

        public ProgressBar()
        {
            // Allows the transparent back colour the updater sets, double-buffers repaints and
            // redraws fully on resize so the filled width is recomputed.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public int Value
        {
            get { return _value; }
            // Value is stored unclamped; the 0–100 range is enforced only when painting.
            set { _value = value; Invalidate(); }
        }

        public Color StartColor
        {
            get { return _startColor; }
            set { _startColor = value; Invalidate(); }
        }

        public Color EndColor
        {
            get { return _endColor; }
            set { _endColor = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Integer share of the width: with Width 169 and Value 10, 169 * 10 / 100 gives 16
            // pixels; values above 100 fill the whole width, and values below 0 fill nothing.
            int width = Width * System.Math.Max(0, System.Math.Min(_value, 100)) / 100;
            if (width > 0 && Height > 0)
            {
                // The gradient spans the whole control, so a short bar shows only the StartColor
                // end of the range.
                using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), _startColor, _endColor, LinearGradientMode.Horizontal))
                {
                    e.Graphics.FillRectangle(brush, 0, 0, width, Height);
                }
            }
            // Width - 1 and Height - 1 keep the right and bottom edges of the border inside the
            // control.
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
        }
    }
}
