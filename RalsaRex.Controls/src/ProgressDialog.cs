/*
 * Shows a fixed-size dialog with a message label and a progress bar that other code drives through
 * Increment, SetValue, SetInfo or a self-advancing simulation timer. Thread-facing calls marshal
 * onto a UI thread with Invoke, and most only act once the Shown event has set the shown flag that
 * IsSafeToInvoke checks. The simulation timer is created unstarted in the constructor, runs only
 * between SimulateStart and SimulateStop, and is disposed and nulled on FormClosing, after which
 * both calls return without effect. SetInfo can queue messages that a separate threading timer
 * reveals one at a time.
 */
using System;
using System.Timers;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace RalsaRex.Controls
{
    public partial class ProgressDialog : Form
    {
        /// <summary>
        /// Created in every constructor call but not started; one-shot, so each Elapsed re-arms it.
        /// </summary>
        private System.Timers.Timer _simulateTimer = null;
        private bool _simulateEventAttached = false;
        /// <summary>
        /// Step added per simulation tick; may be negative.
        /// </summary>
        private int _simulateAmount = 1;
        /// <summary>
        /// Set by the Shown event and cleared in FormClosing; part of IsSafeToInvoke.
        /// </summary>
        private bool shown = false;

        public ProgressDialog(Form owner, FormStartPosition postition, string info = "Please wait...",
            string title = "Progress Dialog", int max = 100, double simulateIntervalMilliseconds = Double.MinValue)
        {
            if (owner != null)
            {
                this.Owner = owner;
            }

            InitializeComponent();
            this.StartPosition = postition;
            this.Text = title;
            this._label.Text = info;
            this._progressBar.Maximum = max;

            // Double.MinValue means no interval was given, so the timer falls back to 100 ms.
            if (simulateIntervalMilliseconds > Double.MinValue)
            {
                _simulateTimer = new System.Timers.Timer(simulateIntervalMilliseconds);
            }
            else
            {
                _simulateTimer = new System.Timers.Timer(100);
            }
            _simulateTimer.AutoReset = false;
            // Marked attached here so SimulateStart does not subscribe the handler a second time.
            _simulateEventAttached = true;
            _simulateTimer.Elapsed += new ElapsedEventHandler(_simulateTimer_Elapsed);

            // Event for when dialog shows and closes
            this.Load += new EventHandler(ProgressDialog_Load);
            this.Shown += new EventHandler(ProgressDialog_Shown);
            this.FormClosing += new FormClosingEventHandler(ProgressDialog_FormClosing);
        }

        private void ProgressDialog_Shown(object sender, System.EventArgs e)
        {
            shown = true;
            this.BringToFront();
        }

        private void ProgressDialog_Load(object sender, System.EventArgs e)
        {
            // Computes CenterParent by hand from the owner's bounds, e.g. owner at (100,100) sized
            // 800x600 and dialog 420x142 gives (290,329).
            if(this.StartPosition == FormStartPosition.CenterParent && this.Owner != null)
            {
                this.Location = new Point(this.Owner.Location.X + this.Owner.Width / 2 - this.Width / 2,
                    this.Owner.Location.Y + this.Owner.Height / 2 - this.Height / 2);
            }
        }

        private void ProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cleared first so IsSafeToInvoke turns false before the timer is torn down.
            shown = false;

            // cleanup
            if (_simulateTimer != null)
            {
                if (_simulateEventAttached)
                {
                    _simulateEventAttached = false;
                    _simulateTimer.Elapsed -= new ElapsedEventHandler(_simulateTimer_Elapsed);
                }

                _simulateTimer.Stop();
                _simulateTimer.Dispose();
            }

            // Once null, SimulateStart and SimulateStop return early and the Elapsed handler no
            // longer re-arms.
            _simulateTimer = null;
        }

        ~ProgressDialog()
        {
            // cleanup
            if (_simulateTimer != null)
            {
                if (_simulateEventAttached)
                {
                    _simulateEventAttached = false;
                    _simulateTimer.Elapsed -= new ElapsedEventHandler(_simulateTimer_Elapsed);
                }

                _simulateTimer.Stop();
                _simulateTimer.Dispose();
            }

            _simulateTimer = null;
        }

        // safe to invoke
        public bool IsSafeToInvoke
        {
            get { return !this.IsDisposed && this.IsHandleCreated && shown; }
        }

        /// <summary>
        /// Tries a synchronous Invoke when shown, a direct Close when already on the UI thread, and
        /// otherwise a queued BeginInvoke if a handle exists; with no handle on another thread it
        /// does nothing. The parameter is not read.
        /// </summary>
        public void CloseSafe(bool closingOnUnsafeToInvoke = false)
        {
            // if safe to call whole object
            if (this.IsSafeToInvoke)
            {
                this.Invoke(new BlankDelegate(delegate ()
                {
                    this.Close();
                }));
            }
            // if we are in the correct thread
            else if (!this.InvokeRequired)
            {
                this.Close();
            }
            // handle exists but the dialog is not shown yet, so queue the close on its thread
            else if (!this.IsDisposed && this.IsHandleCreated)
            {
                this.BeginInvoke(new BlankDelegate(delegate ()
                {
                    this.Close();
                }));
            }
        }

        /// <summary>
        /// Hides Form.Close with new, so this cleanup runs only when called through a
        /// ProgressDialog reference, as CloseSafe does.
        /// </summary>
        public new void Close()
        {
            if (infoTimer != null)
            {
                infoTimer.Dispose();
                infoTimer = null;
            }
            this.SimulateStop();
            base.Close();
        }

        private object updateValueLock = new object();

        /// <summary>
        /// Does nothing unless IsSafeToInvoke; the sum is clamped, e.g. value 95, amount 10,
        /// maximum 100 gives 100, and value 3, amount -5, minimum 0 gives 0.
        /// </summary>
        public void Increment(int _amount)
        {
            // if safe to call whole object
            if (this.IsSafeToInvoke)
            {
                this.Invoke(new BlankDelegate(delegate ()
                {
                    lock (updateValueLock)
                    {
                        if (_progressBar.Value + _amount < _progressBar.Minimum)
                        {
                            _progressBar.Value = _progressBar.Minimum;
                        }
                        else if (_progressBar.Value + _amount > _progressBar.Maximum)
                        {
                            _progressBar.Value = _progressBar.Maximum;
                        }
                        else
                        {
                            _progressBar.Value += _amount;
                        }
                    }
                    
                    // Forces an immediate repaint of the dialog and its children so the change
                    // shows before the caller continues.
                    this.Invalidate(true);
                    this.Update();
                }));
            }
        }

        /// <summary>
        /// Writes the bar directly on the calling thread, clamping val to the bar's range.
        /// </summary>
        public void SetValue(int val)
        {
            lock (updateValueLock)
            {
                if (val < _progressBar.Minimum)
                {
                    _progressBar.Value = _progressBar.Minimum;
                }
                else if (val > _progressBar.Maximum)
                {
                    _progressBar.Value = _progressBar.Maximum;
                }
                else
                {
                    _progressBar.Value = val;
                }
            }

            this.Invalidate(true);
            this.Update();
        }

        System.Threading.Timer infoTimer;
        private readonly object infoTimerLock = new object();
        string infoTimed = "";
        /// <summary>
        /// Delays above 1000 ms queue the text instead of showing it; both paths marshal through
        /// Owner, so an owner must have been passed to the constructor.
        /// </summary>
        public void SetInfo(string info, int delayed = 0)
        {
            if (delayed > 1000)
            {
                // The timer is created once, so the period of the first delayed call holds for
                // later ones.
                if (infoTimer == null)
                {
                    infoTimer = new System.Threading.Timer(obj =>
                    {
                        lock (infoTimerLock)
                        {
                            if (infoTimed.Length > 0)
                            {
                                // _label
                                Owner.Invoke(new BlankDelegate(delegate ()
                                {
                                    // Shows the first queued line and removes it; e.g. with 1500
                                    // ms, SetInfo("A") then SetInfo("B") gives "A\nB\n", showing A
                                    // after 1.5 s and B after 3 s.
                                    _label.Text = infoTimed.Split(new char[] { '\n' })[0];
                                    infoTimed = infoTimed.Replace((infoTimed.Split(new char[] { '\n' })[0]) + '\n', "");
                                }));
                            }
                        }
                    }, null, delayed, delayed);
                }

                lock (infoTimerLock)
                {
                    // Each message is stored with a trailing newline, which the timer uses to
                    // split lines.
                    infoTimed += info + '\n';
                }
            }
            else
            {

                Owner.Invoke(new BlankDelegate(delegate ()
                {
                    _label.Text = info;

                    if(shown)
                    {
                        this.Invalidate(true);
                        this.Update();
                    }
                    
                }));
            }
        }

        // timed
        public void Simulate(int _amount)
        {
            // Only sets the step; ticks start with SimulateStart.
            _simulateAmount = _amount;
        }

        public void SimulateStart()
        {
            if (_simulateTimer == null) return;
            // Re-subscribes after SimulateStop has detached the handler.
            if (!_simulateEventAttached)
            {
                _simulateTimer.Elapsed += new ElapsedEventHandler(_simulateTimer_Elapsed);
                _simulateEventAttached = true;
            }

            _simulateTimer.Start();
        }

        public void SimulateStop()
        {
            if (_simulateTimer == null) return;
            if (_simulateEventAttached)
            {
                _simulateEventAttached = false;
                _simulateTimer.Elapsed -= new ElapsedEventHandler(_simulateTimer_Elapsed);
            }

            _simulateTimer.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the update is marshalled through the owner, or through
        /// this form when there is none.
        /// </summary>
        protected void _simulateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (Owner ?? this).Invoke(new BlankDelegate(delegate ()
            {
                try
                {
                    lock (updateValueLock)
                    {
                        if (_progressBar.Value + _simulateAmount < _progressBar.Minimum)
                        {
                            _progressBar.Value = _progressBar.Minimum;
                        }
                        else if (_progressBar.Value + _simulateAmount > _progressBar.Maximum)
                        {
                            _progressBar.Value = _progressBar.Maximum;
                        }
                        else
                        {
                            _progressBar.Value += _simulateAmount;
                        }
                    }
                    
                    this.Invalidate(true);
                    this.Update();

                    // Restarts the one-shot timer only after the bar is updated, so ticks never
                    // overlap; it stays stopped once FormClosing has nulled it.
                    if (_simulateTimer != null)
                    {
                        _simulateTimer.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the update is written to the console and the timer is not
                    // re-armed.
                    Console.WriteLine(ex);
                }
            }));
        }

        // delegates 
        private delegate void IntDelegate(int value);
        private delegate void StringDelegate(string value);
        private delegate void TimerDelegate(object sender, ElapsedEventArgs e);
        /// <summary>
        /// Parameterless delegate type that gives the anonymous methods passed to Invoke and
        /// BeginInvoke a concrete type.
        /// </summary>
        private delegate void BlankDelegate();
    }
}
