/*
 * Animates a marquee. A timer invalidates the panel every 50 ms. Each paint fills the client area
 * black, draws a strip of three equal blocks at the current position (a fade from black, solid
 * gray, and a fade back to black), then moves the strip 2 pixels right. The block size follows the
 * client size, and once the strip has passed the right edge it restarts fully hidden left of the
 * visible area.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Lornevia.ApplicationManagement.LorneviaApplication
{
    public class ProgressBarMarquee : Panel
    {
        const int blockStep = 2;
        System.Windows.Forms.Timer progressTimer = new System.Windows.Forms.Timer();
        RectangleF blockRectangle;

        public ProgressBarMarquee()
            : base()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            // Starts at x 0, one pixel below the top; this width and height hold only until a
            // client size change recomputes them.
            this.blockRectangle = new System.Drawing.RectangleF(0, 1, 50, 5);
            this.progressTimer.Interval = 50;
            this.progressTimer.Tick +=new EventHandler(progressTimer_Tick);
            this.progressTimer.Start();
        }
        protected override void OnClientSizeChanged(EventArgs e)
        {
            // Integer division: a 305-pixel-wide client gives 305 / 6 = 50, so the strip spans 150
            // pixels; the minimums of 10 and 2 keep blocks visible on tiny panels.
            blockRectangle.Width = Math.Max(10f, ClientRectangle.Width / 6);
            blockRectangle.Height = Math.Max(2f, ClientRectangle.Height - 2);
            base.OnClientSizeChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                progressTimer.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only invalidates; the movement happens in OnPaint, so any paint, including one caused by
        /// resizing, also advances the strip.
        /// </summary>
        void progressTimer_Tick(object sender, EventArgs e)
        {
            this.Invalidate();
        }
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // The blocks sit edge to edge, so the strip runs from X to X plus three widths. With
            // width 50 on a 300-wide panel, a paint at X 300 moves it to 302, and the paint at 302
            // resets X to -150, where the strip's right edge touches 0.
            RectangleF leftRectangle = new RectangleF(blockRectangle.Location, blockRectangle.Size);
            RectangleF middleRectangle = new RectangleF(blockRectangle.Location, blockRectangle.Size);
            RectangleF rightRectangle = new RectangleF(blockRectangle.Location, blockRectangle.Size);

            middleRectangle.X = leftRectangle.X + leftRectangle.Width;
            rightRectangle.X = middleRectangle.X + middleRectangle.Width;

            LinearGradientBrush leftBrush = new LinearGradientBrush(leftRectangle, Color.FromArgb(0, 0, 0), Color.FromArgb(150, 150, 150), LinearGradientMode.Horizontal);
            LinearGradientBrush middleBrush = new LinearGradientBrush(middleRectangle, Color.FromArgb(150, 150, 150), Color.FromArgb(150, 150, 150), LinearGradientMode.Horizontal);
            LinearGradientBrush rightBrush = new LinearGradientBrush(rightRectangle, Color.FromArgb(150, 150, 150), Color.FromArgb(0, 0, 0), LinearGradientMode.Horizontal);

            leftBrush.WrapMode = WrapMode.TileFlipX;
            middleBrush.WrapMode = WrapMode.TileFlipX;
            rightBrush.WrapMode = WrapMode.TileFlipX;

            // Fill entire background
            using (SolidBrush background = new SolidBrush(Color.FromArgb(0, 0, 0)))
                e.Graphics.FillRectangle(background, this.ClientRectangle);

            // First fill side blocks
            e.Graphics.FillRectangle(leftBrush, leftRectangle);
            e.Graphics.FillRectangle(middleBrush, middleRectangle);
            e.Graphics.FillRectangle(rightBrush, rightRectangle);
            leftBrush.Dispose();
            middleBrush.Dispose();
            rightBrush.Dispose();

            // Update position
            if (blockRectangle.X > this.ClientRectangle.Width)
                blockRectangle.X = -blockRectangle.Width * 3;
            else
                blockRectangle.X += blockStep;
        }
    }
}
