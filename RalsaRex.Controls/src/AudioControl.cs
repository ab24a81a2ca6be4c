/*
 * Shows live audio levels and the current playback delay for a stream. Callers push data in
 * through AddAmplitude, which feeds a waveform strip and a volume meter, and through UpdateDelay,
 * which smooths the delay, holds its peaks and then invalidates the delay label. The label's Paint
 * handler later reads the stored delay under the same lock and picks the text to show. Clicking
 * the waveform or the meter swaps which of the two is visible, clicking the label raises a request
 * to clear the buffer, and the button toggles the global mute.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;
using System.Media;
using NAudio.Wave;
using DevExpress.XtraGauges.Core.Base;
using RalsaRex.RCF;
using RalsaRex.VoIP;
using RalsaRex.Controls;

namespace RalsaRex.Controls
{
    public partial class AudioControl : XtraUserControl
    {
        /// <summary>
        /// Static, so a click on the delay label of any instance raises this one shared event, with
        /// the label as sender.
        /// </summary>
        public static event EventHandler ClearBufferRequest;

        /// <summary>
        /// The volume meter starts hidden and the waveform starts visible, so only one of them
        /// fills the panel at a time.
        /// </summary>
        public AudioControl()
        {
            InitializeComponent();
            volumeMeter1.Visible = false;
            volumeMeter1.Orientation = Orientation.Horizontal;
            volumeMeter1.Click += VolumeMeter1_Click;
            coloredWaveformPainter1.Visible = true;
            coloredWaveformPainter1.Click += ColoredWaveformPainter1_Click;
            labelControlDelay.Click += LabelControlDelay_Click;
            labelControlDelay.Paint += LabelControlDelay_Paint;
        }

        private void LabelControlDelay_Click(object sender, EventArgs e)
        {
            ClearBufferRequest?.Invoke(sender, e);
        }

        private void ColoredWaveformPainter1_Click(object sender, EventArgs e)
        {
            volumeMeter1.Visible = true;
            coloredWaveformPainter1.Visible = false;
        }

        private void VolumeMeter1_Click(object sender, EventArgs e)
        {
            volumeMeter1.Visible = false;
            coloredWaveformPainter1.Visible = true;
        }

        

        /// <summary>
        /// Both views get every sample, so the one that a click makes visible is already up to
        /// date; while the control is hidden, samples are dropped.
        /// </summary>
        public void AddAmplitude(float max, bool tx = false)
        {
            if (Visible)
            {

                coloredWaveformPainter1.AddMax(max, GetWaveFormColorFromAmplitude(max, tx));
                volumeMeter1.Amplitude = max;


            }
        }

        /// <summary>
        /// Each channel is the amplitude times a fixed weight, capped at 255. A receive peak of 1.0
        /// passes the 0.97 threshold and gives (255,165,0), while a receive value of 0.5 gives
        /// (69,83,94). Transmit uses its own weights and a 0.99 threshold.
        /// </summary>
        private Color GetWaveFormColorFromAmplitude(float max, bool tx)
        {
            if (!tx)
            {
                if (max > 0.97)
                {
                    return Color.FromArgb(Math.Min(255, Convert.ToInt32(max * 255)), Math.Min(255, Convert.ToInt32(max * 165)), Math.Min(255, Convert.ToInt32(max * 00)));
                }
                return Color.FromArgb(Math.Min(255, Convert.ToInt32(max * 138)), Math.Min(255, Convert.ToInt32(max * 166)), Math.Min(255, Convert.ToInt32(max * 187)));
            }
            if (max > 0.99)
            {
                return Color.FromArgb(Math.Min(255, Convert.ToInt32(max * 255)), Math.Min(255, Convert.ToInt32(max * 48)), Math.Min(255, Convert.ToInt32(max * 48)));
            }
            return Color.FromArgb(Math.Min(255, Convert.ToInt32(max * 0)), Math.Min(255, Convert.ToInt32(max * 255)), Math.Min(255, Convert.ToInt32(max * 127)));
        }

        private double _delay;
        /// <summary>
        /// Set by UpdateDelay and cleared by the Paint handler, so the label text is rebuilt only
        /// after the delay has really changed.
        /// </summary>
        private volatile bool labelInvalidated = false;
        private object _delayLock = new object();

        private DateTime _lastPeakTime = DateTime.Now;
        private int _lastPeakHoldTimeMs = 400;

        private double _lastPeak = 0;
        private bool _muted;
        /// <summary>
        /// Zero or negative values are status codes that get stored as they are, and they also take
        /// a snapshot of the global mute. A positive value is averaged with the previous shown
        /// delay and rounded to two places, then run through a peak hold. For example, with the
        /// shown delay at 0.40 and an input of 0.60, the average is 0.50; because that is above the
        /// peak, it is shown at once. A lower average replaces the peak only after 400 ms have
        /// passed.
        /// </summary>
        public void UpdateDelay(double delaySeconds)
        {
            if(this.Visible)
            {
                bool labelUpdated = false;

                lock (_delayLock)
                {
                    if(delaySeconds <= 0)
                    {
                        if(_delay != delaySeconds)
                        {
                            _muted = AudioManager.Mute;
                            _delay = delaySeconds;
                            labelUpdated = true;
                        }
                    }
                    else
                    {
                        _muted = false;

                        var newDelay = Math.Round((delaySeconds + _delay) / 2, 2);

                        if(newDelay > _lastPeak)
                        {
                            _lastPeak = newDelay;
                            _lastPeakTime= DateTime.Now;
                        }
                        else if((DateTime.Now - _lastPeakTime).TotalMilliseconds > _lastPeakHoldTimeMs)
                        {
                            _lastPeak = newDelay;
                            _lastPeakTime = DateTime.Now;
                        }


                        if(_delay != _lastPeak)
                        {
                            _delay = _lastPeak;
                            labelUpdated = true;
                        }
                    }
                }
                // Done outside the lock so the repaint request doesn't hold _delayLock.
                if (labelUpdated)
                {
                    labelInvalidated = true;
                    labelControlDelay.Invalidate();
                }
            }
            
        }

        private void LabelControlDelay_Paint(object sender, PaintEventArgs e)
        {
            if (labelInvalidated)
            {
                // Cleared before the delay is read, so a change that arrives during this paint
                // sets the flag again and causes another rebuild.
                labelInvalidated = false;
                
                double delay;

                lock (_delayLock)
                {
                    delay = _delay;
                }

                string text = "";

                // Mute wins over everything else; below -0.1 means drop out, from -0.1 up to 0
                // means cleared, and anything else shows the delay to two decimals.
                if (_muted)
                {
                    text = "<b>Muted</b>";
                }
                else if(delay < -0.1)
                {
                    text = $"<b>Drop Out</b>";
                }
                else if (delay < 0)
                {
                    text = $"<b>Cleared</b>";
                }
                else if (delay == 0)
                {
                    text = $"<b>Delay: {_delay:N2}s</b>";
                }
                else
                {
                    text = $"<b>Delay: {_delay:N2}s</b>";
                }

                // The text is assigned only when it differs, which avoids a needless relayout of
                // the label.
                if (labelControlDelay.Text != text)
                {
                    labelControlDelay.Text = text;
                }
            }
        }

        /// <summary>
        /// The button caption follows the global flag right away, but the label shows "Muted" only
        /// after the next non-positive UpdateDelay.
        /// </summary>
        private void simpleButton1_Click(object sender, EventArgs e)
        {
            AudioManager.Mute = !AudioManager.Mute;

            simpleButton1.Text = AudioManager.Mute ? "Unmute" : "Mute" ;
        }
    }
}
