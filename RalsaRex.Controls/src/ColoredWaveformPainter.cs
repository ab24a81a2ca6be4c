/*
 * Draws a scrolling waveform in which each stored sample becomes a vertical line centred on the
 * control, in that sample's own colour. AddMax inserts each value at the front of two parallel
 * lists under a lock, trims them to the current limit and requests a repaint. OnPaint copies the
 * lists into reusable arrays under the same lock and draws from the copies, one pixel column per
 * sample, with the newest sample at the right edge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace RalsaRex.Controls
{
    public class ColoredWaveformPainter : XtraUserControl
    {
        /// <summary>
        /// Parallel to colours: index 0 holds the newest sample and each index pairs with the same
        /// index there.
        /// </summary>
        private List<float> samples = new List<float>(MAX_SAMPLES);
        private List<Color> colours = new List<Color>(MAX_SAMPLES);
        private Pen foregroundPen;
        private Pen coloredPen;
        private const int MAX_SAMPLES = 2048;
        /// <summary>
        /// Trim limit for AddMax; OnResize sets it to Width and OnPaint caps it at MAX_SAMPLES.
        /// </summary>
        private int maxSamples;
        private int _height;
        private int x;
        private float y1;
        private float lineHeight;
        private IContainer components;
        private object insertPosLock = new object();
        /// <summary>
        /// Snapshot buffers for painting; they grow to fit the lists but are never shrunk.
        /// </summary>
        private float[] _samples = new float[MAX_SAMPLES];
        private Color[] _colors = new Color[MAX_SAMPLES];

        public ColoredWaveformPainter()
        {
            InitializeComponent();

            base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            coloredPen = new Pen(Color.Black);
            // Both calls run before any sample arrives, so foregroundPen exists for AddMax(float)
            // and maxSamples follows the initial width.
            OnForeColorChanged(EventArgs.Empty);
            OnResize(EventArgs.Empty);
        }

        protected override void OnResize(EventArgs e)
        {
            this.maxSamples = this.Width;
            base.OnResize(e);
        }
        protected override void OnForeColorChanged(EventArgs e)
        {
            foregroundPen = new Pen(this.ForeColor);
            base.OnForeColorChanged(e);
        }

        public void AddMax(float maxSample)
        {
            AddMax(maxSample, foregroundPen.Color);
        }

        public void AddMax(float maxSample, Color color)
        {
            lock (insertPosLock)
            {
                this.samples.Insert(0, maxSample);
                this.colours.Insert(0, color);

                // Removing the last element drops the oldest sample; at width 100, the 101st
                // insert discards the one at index 100.
                if (this.samples.Count > this.maxSamples) this.samples.RemoveAt(this.samples.Count - 1);
                if (this.colours.Count > this.maxSamples) this.colours.RemoveAt(this.colours.Count - 1);
            }

            // Hidden controls skip repainting, but the sample is still stored.
            if (this.Visible)
            {
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            if (this.Visible)
            {
                lock (insertPosLock)
                {
                    if (_samples.Length < samples.Count)
                    {
                        _samples = new float[samples.Count];
                    }
                    samples.CopyTo(_samples);

                    if (_colors.Length < colours.Count)
                    {
                        _colors = new Color[colours.Count];
                    }
                    colours.CopyTo(_colors);
                }

                maxSamples = Math.Min(Width, MAX_SAMPLES);
                _height = base.Height;

                // Heights or widths of 4 pixels or less draw nothing beyond the base painting.
                if (_height <= 4 || maxSamples <= 4)
                    return;

                for (int n = 0; n < maxSamples; n++)
                {
                    x = Math.Min(Math.Max(0, maxSamples - n), maxSamples);
                    // Columns with no buffered sample get a minimal black tick.
                    if (n < _colors.Length && n < _samples.Length)
                    {
                        coloredPen.Color = _colors[n];
                        // Samples scale by height: at height 40, 0.5 gives a 20-pixel line from y
                        // 10 to 30. Anything under half a pixel is raised to 0.5 so the column
                        // stays visible.
                        lineHeight = _height * _samples[n];
                        if (lineHeight < 0.5f)
                        {
                            lineHeight = 0.5f;
                        }
                        y1 = (_height - lineHeight) / 2;
                        pe.Graphics.DrawLine(coloredPen, x, y1, x, y1 + lineHeight);
                    }
                    else
                    {
                        lineHeight = 0.5f;
                        coloredPen.Color = Color.Black;
                        y1 = (_height - lineHeight) / 2;
                        pe.Graphics.DrawLine(coloredPen, x, y1, x, y1 + lineHeight);
                    }
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
