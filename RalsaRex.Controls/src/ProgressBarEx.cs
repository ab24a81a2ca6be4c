/*
 * Paints a horizontal level bar with a double-valued Value and up to three gradient segments: a
 * base bar from BackColor to ForeColor, a warning segment above the SetWarning threshold and an
 * overload segment above the SetOverload threshold. UserPaint is turned on so that OnPaint draws
 * everything into an offscreen bitmap and copies it to the screen in one call. OnPaintBackground
 * draws only the empty track when Value is at or below Minimum, and otherwise hands over to
 * OnPaint. Thresholds use the same units as Minimum and Maximum, and a threshold of 0 leaves its
 * segment off.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RalsaRex.Controls
{
    public class ProgressBarEx : System.Windows.Forms.ProgressBar
    {
        private Color[] colorOverload = new Color[] { Color.Red, Color.DarkRed };
        private Color[] colorWarning = new Color[] { Color.Yellow, Color.DarkGoldenrod };
        /// <summary>
        /// When true, an active overload stretches the base bar to the full proportional width of
        /// Value instead of computing a separate overload segment width.
        /// </summary>
        private bool fillOnOverload = false;
        private int minOverload = 0;
        private int minWarning = 0;

        public ProgressBarEx()
        {
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Hides the base integer Value; only this double is read when painting. Setting it neither
        /// moves the base ProgressBar value nor invalidates the control, so the caller has to
        /// request a repaint.
        /// </summary>
        public new double Value { get; set; } = 0;

        public void SetOverloadMode(bool fillBar)
        {
            fillOnOverload = fillBar;
        }

        public void SetOverload(Color top, Color bottom, int minValue)
        {
            colorOverload = new Color[] { top, bottom };
            minOverload = minValue;
        }

        public void SetWarning(Color top, Color bottom, int minValue)
        {
            colorWarning = new Color[] { top, bottom };
            minWarning = minValue;
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            if (this.Value <= this.Minimum)
            {
                using (Image offscreenImage = new Bitmap(this.Width, this.Height))
                {
                    using (Graphics offscreen = Graphics.FromImage(offscreenImage))
                    {
                        Rectangle rectangle = new Rectangle(0, 0, this.Width, this.Height);
                        // With visual styles available, the themed empty track is drawn. Otherwise
                        // a dark border and a light inner area are drawn, with the inner area kept
                        // at least 1 pixel in each dimension.
                        if (ProgressBarRenderer.IsSupported)
                            ProgressBarRenderer.DrawHorizontalBar(offscreen, rectangle);
                        else
                        { // do it ourselves

                            // Border
                            offscreen.FillRectangle(System.Drawing.SystemBrushes.ControlDarkDark, 0, 0, this.Width, this.Height);
                            // Inner Area
                            offscreen.FillRectangle(
                                System.Drawing.SystemBrushes.ControlLight, 1, 1, ((this.Width - 2 > 0) ? (this.Width - 2) : 1), ((this.Height - 2 > 0) ? (this.Height - 2) : 1));
                        }

                        e.Graphics.DrawImage(offscreenImage, 0, 0);
                    }
                }
            }
            else
            {
                OnPaint(e);
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            using (Image offscreenImage = new Bitmap(this.Width, this.Height))
            {
                using (Graphics offscreen = Graphics.FromImage(offscreenImage))
                {
                    Rectangle rectangle = new Rectangle(0, 0, this.Width, this.Height);
                    var rectangleWarn = new Rectangle(0, 0, this.Width, this.Height);
                    var rectangleOverload = new Rectangle(0, 0, this.Width, this.Height);

                    LinearGradientBrush brushBarTop = new LinearGradientBrush(rectangle, this.BackColor, this.ForeColor, LinearGradientMode.Vertical);

                    LinearGradientBrush brushBarTopWarn = new LinearGradientBrush(rectangleWarn, colorWarning[0], colorWarning[1], LinearGradientMode.Vertical);

                    LinearGradientBrush brushBarTopOverload = new LinearGradientBrush(rectangleOverload, colorOverload[0], colorOverload[1], LinearGradientMode.Vertical);

                    if (System.Windows.Forms.ProgressBarRenderer.IsSupported)
                        System.Windows.Forms.ProgressBarRenderer.DrawHorizontalBar(offscreen, rectangle);
                    else
                    { // do it ourselves

                        // Border
                        offscreen.FillRectangle(System.Drawing.SystemBrushes.ControlDarkDark, 0, 0, this.Width, this.Height);
                        // Inner Area
                        offscreen.FillRectangle(
                            System.Drawing.SystemBrushes.ControlLight, 1, 1, ((this.Width - 2 > 0) ? (this.Width - 2) : 1), ((this.Height - 2 > 0) ? (this.Height - 2) : 1));
                    }

                    // All three rectangles become the inner area (1, 1, Width - 2, Height - 2).
                    // The segment widths start at 0, so an inactive segment is skipped further
                    // down.
                    rectangle.Inflate(new Size(-1, -1));
                    rectangleWarn.Inflate(new Size(-1, -1));
                    rectangleOverload.Inflate(new Size(-1, -1));
                    rectangleWarn.Width = 0;
                    rectangleOverload.Width = 0;

                    // Base bar width is Value's proportion of Maximum times Width, minus 4,
                    // clamped at 0; e.g. Width 200, Maximum 100 and Value 50 give 100 - 4 = 96.
                    rectangle.Width = ((int)(this.Width * (Value / ((double)this.Maximum))) - 4) > 0 ? ((int)(this.Width * (Value / ((double)this.Maximum))) - 4) : 0;

                    int warningOffset = 0;
                    int overloadOffset = 0;

                    // Segments are drawn only when the control is enabled, the base bar has width
                    // and Value lies within Minimum..Maximum; otherwise only the empty track stays
                    // visible.
                    if (this.Enabled && rectangle.Width > 0 && Value >= this.Minimum && Value <= Maximum)
                    {
                        if (minWarning > 0 && Value > minWarning)
                        {
                            // The warning segment starts at the threshold's proportional x
                            // position and grows across the remaining width. E.g. Width 200,
                            // Maximum 100, minWarning 60 and Value 80 give offset 120 and (200 -
                            // 120 + 1) * 20 / 40 = 40.5. That truncates to 40, and minus 4 gives
                            // 36, with 1 as the floor.
                            warningOffset = (int)((double)this.Width * (double)minWarning / (double)this.Maximum); // start
                            rectangleWarn.Width = ((int)((this.Width - warningOffset + 1) * ((double)(Value - minWarning) / (double)(Maximum - minWarning))) - 4 > 0) ? (int)((this.Width - warningOffset + 1) * ((double)(Value - minWarning) / (double)(Maximum - minWarning))) - 4 : 1;
                        }
                        if (minOverload > 0 && Value > minOverload)
                        {
                            overloadOffset = (int)((double)this.Width * (double)minOverload / (double)this.Maximum); // start
                            // Once overload is active, the warning segment is cut to end where
                            // overload begins. With the numbers above plus minOverload 90 and
                            // Value 95, overloadOffset is 180 and the warning width becomes 60.
                            rectangleWarn.Width = overloadOffset - warningOffset;
                            if (fillOnOverload)
                            {
                                rectangle.Width = (int)(this.Width * (Value / ((double)this.Maximum)));
                            }
                            else
                            {
                                // Same formula as the warning segment: (200 - 180 + 1) * 5 / 10 =
                                // 10.5, truncated to 10, minus 4 gives 6.
                                rectangleOverload.Width = ((int)((this.Width - overloadOffset + 1) * ((double)(Value - minOverload) / (double)(Maximum - minOverload))) - 4 > 0) ? (int)((this.Width - overloadOffset + 1) * ((double)(Value - minOverload) / (double)(Maximum - minOverload))) - 4 : 1;
                            }
                        }

                        // Draw order matters here: warning and then overload are painted over the
                        // base bar, each shifted 2 pixels past its offset and widened by 1.
                        offscreen.FillRectangle(brushBarTop, 1, 1, rectangle.Width, rectangle.Height);

                        if (rectangleWarn.Width > 0)
                            offscreen.FillRectangle(brushBarTopWarn, warningOffset + 1 + 1, 1, rectangleWarn.Width + 1, rectangleWarn.Height);

                        if (rectangleOverload.Width > 0)
                        {
                            if (fillOnOverload)
                                offscreen.FillRectangle(brushBarTopOverload, 1, 1, rectangleOverload.Width, rectangleOverload.Height);
                            else
                                offscreen.FillRectangle(brushBarTopOverload, overloadOffset + 1 + 1, 1, rectangleOverload.Width + 1, rectangleOverload.Height);
                        }
                    }

                    // The finished bitmap is copied in a single call, so a partly drawn bar is
                    // never shown.
                    e.Graphics.DrawImageUnscaled(offscreenImage, 0, 0);
                }
            }
        }
    }
}
