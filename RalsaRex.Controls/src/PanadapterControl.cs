/*
 * Draws a grayscale history of FFT frames. Producers push complex spectra through the static
 * AddComplexFFT or through AddFFT, which copy each frame into a list of at most 64 rows under a
 * lock and request a repaint on every third frame. The Paint handler rebuilds a bitmap with one
 * column per stored frame, newest on the left, and maps each bin's magnitude to a gray level
 * through GetColor. It then shows the bitmap in the docked PictureBox. The _addedFft flag couples
 * the two sides: AddFFT stops counting while it is set, and Paint redraws and clears it only when
 * it is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NAudio.Dsp;

namespace RalsaRex.Controls
{
    public class PanadapterControl : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Set by every constructor call, so the static AddComplexFFT feeds whichever instance was
        /// created last; before any instance exists, frames are dropped.
        /// </summary>
        private static PanadapterControl _control;
        private bool _addedFft = false;
        private const int rows = 64;
        private List<Complex[]> _history = new List<Complex[]>();
        private Bitmap _bufferBitmap;
        private const int bins = 512;
        private const int binsPerPoint = 2;
        private object fftLock = new object();
        private int tmpA = 0;

        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox1;

        public static void AddComplexFFT(Complex[] fft)
        {
            if (_control != null)
            {
                _control.AddFFT(fft);
            }
        }

        public PanadapterControl()
        {
            _control = this;
            InitializeComponent();
            this.Paint += new PaintEventHandler(PanadapterControl_Paint);
        }

        private void PanadapterControl_Paint(object sender, PaintEventArgs e)
        {
            if (_addedFft)
            {
                lock (fftLock)
                {
                    // Paint only gets here after AddFFT has inserted a frame, so his[0] exists.
                    // The bitmap is always 64 columns wide, even when fewer frames are stored, and
                    // only the first half of each frame's bins becomes pixels; e.g. a 512-bin
                    // frame gives 256 pixel rows.
                    var his = _history.ToArray();
                    var row = 0;


                    _bufferBitmap = new Bitmap(rows, his[0].Length / binsPerPoint);
                    foreach (var ff in his)
                    {
                        for (var i = 0; i < ff.Length / binsPerPoint; i++)
                        {
                            _bufferBitmap.SetPixel(row, i, GetColor(ff[i]));
                        }
                        row++;
                    }
                }

                pictureBox1.Image = _bufferBitmap;

                _addedFft = false;
            }
        }

        private Color GetColor(Complex c)
        {
            // Converts magnitude to 10*log10 and clamps it to the range -70 to 0, so the ratio
            // below stays between 0 and 1 for Convert.ToByte.
            var v = 10 * Math.Log10(Math.Sqrt((c.X * c.X + c.Y * c.Y)));
            var minv = -70;
            if (v < minv)
                v = minv;
            if (v > 0)
                v = 0;
            // 0 dB maps to 0 (black) and -70 dB maps to 255 (white); e.g. -35 dB gives 0.5 * 255 =
            // 127.5, which Convert.ToInt32 rounds to 128.
            var vis = Convert.ToByte(Convert.ToInt32((v / minv) * 255.0));

            return Color.FromArgb(vis, vis, vis);
        }

        public void AddFFT(Complex[] fft)
        {
            lock (fftLock)
            {
                // The frame is copied, so later writes to the caller's array do not change stored
                // history. Index 0 is always the newest, and the oldest is dropped once more than
                // 64 are held.
                var newFft = new Complex[fft.Length];

                fft.CopyTo(newFft, 0);

                _history.Insert(0, newFft);
                if (_history.Count > rows)
                {
                    _history.RemoveAt(_history.Count - 1);
                }
            }

            if (!_addedFft)
            {
                // Frames are counted only while no repaint is pending; the third such frame sets
                // the flag and invalidates the control.
                tmpA++;
                if (tmpA > 2)
                {
                    tmpA = 0;
                    _addedFft = true;
                    this.Invalidate();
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
            this.pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(150, 150);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // PanadapterControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Name = "PanadapterControl";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
