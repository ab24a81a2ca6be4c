/*
 * Turns paddle and straight-key states, which are set from outside through DIT, DAH and KEY, into
 * a keyed sidetone and decoded Morse text, all on one background thread. On each pass the thread
 * loop plays any text queued by playCwString, then follows KEY as a straight key, and otherwise
 * runs iambic keying. For iambic keying it times each dit and dah itself, using element lengths
 * derived from WordsPerMinute and CwWeight. Each element sent is appended to _decodedElements and
 * raised through ElementDecoded; a short pause turns the collected elements into a character for
 * CharDecoded, and a longer one adds a word space. All timing uses a shared stopwatch started by
 * BeginPaddleDecodeThread, and StopPaddleDecodeThread ends the loop and clears the paddle states.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using RalsaRex.RCF;

namespace RalsaRex.VoIP
{
    public static class CwPaddleDecoder
    {
        /// <summary>
        /// These are set from outside the class, but only this class can read them; the decoder
        /// thread polls them instead of being signalled.
        /// </summary>
        public static bool DIT { private get; set; }
        public static bool DAH { private get; set; }
        public static bool KEY { private get; set; }

        /// <summary>
        /// The character values are what ElementDecoded reports, what _decodedElements collects and
        /// what playElement plays; Word ('0') marks an idle gap call in
        /// SleepAndMonitorForPaddleChanges and a word break in ElementDecoded.
        /// </summary>
        public enum CwElements
        {
            Dit = '.',
            Dah = '-',
            Space = ' ',
            Word = '0'
        }

        /// <summary>
        /// A latches any paddle press seen during an element or gap; B sets a hold when the
        /// opposite paddle is pressed early enough in an element, forcing the opposite element
        /// next; S gets no special case and uses the plain polled states.
        /// </summary>
        public enum IambicMode
        {
            A = 0,
            B = 1,
            S = 2
        }
        private static IambicMode _mode = IambicMode.A;
        public static IambicMode Mode
        {
            get => _mode;
            set => _mode = value;
        }

        private static float _cwWeight = 1.0f;
        public static float CwWeight
        {
            get => _cwWeight;
            set
            {
                // The weight is clamped to 0.9–1.25 and stretches only the dah: with 50 ms
                // elements, a weight of 1.1 gives round(50 × 3 × 1.1) = 165 ms.
                _cwWeight = Math.Min(Math.Max(value, 0.9f), 1.25f);
                _elementDahTime = Convert.ToInt32(Math.Round(_elementTime * 3 * _cwWeight, 0));
            }
        }

        /// <summary>
        /// The defaults match 24 WPM: ceil(1200 / 24) = 50 ms per dit and 3 × 50 = 150 ms per dah.
        /// </summary>
        private static int _elementTime = 50;
        private static int _elementDahTime = 150; // = Dah/Dit Time * Weight
        /// <summary>
        /// Static initializers run in textual order, so these start at 50 / 4 = 12 ms and 150 / 3 =
        /// 50 ms; in mode B, an opposite-paddle press counts as a hold only while at least this
        /// much of the element remains.
        /// </summary>
        private static int ditSanityWindow = _elementTime / 4; // 1/4 of Dit
        private static int dahSanityWindow = _elementDahTime / 3; // 1/3 of Dah

        private static int _wpm = 24;
        public static int WordsPerMinute
        {
            get => _wpm;
            set
            {
                _wpm = value;
                // The dit length is 1200 / WPM rounded up, so 20 WPM gives 60 ms and 13 WPM gives
                // ceil(92.3) = 93 ms; a value of 0 makes the quotient infinite, Convert.ToInt32
                // throws OverflowException, and _wpm stays changed.
                _elementTime = Convert.ToInt32(Math.Ceiling(1200f / _wpm));
                // The current weight is reapplied, and both sanity windows are rederived from the
                // new lengths.
                _elementDahTime = Convert.ToInt32(Math.Round(_elementTime * 3 * _cwWeight, 0));
                ditSanityWindow = _elementTime / 4;
                dahSanityWindow = _elementDahTime / 3;
            }
        }

        /// <summary>
        /// It is volatile so the decoder thread sees StopPaddleDecodeThread clear it on its next
        /// pass.
        /// </summary>
        private static volatile bool _isRunning = false;
        private static Thread _paddleDecodeThread = null;

        /// <summary>
        /// Each event passes its data as the sender with EventArgs.Empty: CharDecoded a string,
        /// ElementDecoded a CwElements char, and KeyOn and KeyOff a duration in milliseconds as a
        /// double.
        /// </summary>
        public static event EventHandler CharDecoded;
        public static event EventHandler ElementDecoded;
        public static event EventHandler KeyOn;
        public static event EventHandler KeyOff;
        /// <summary>
        /// Holds the dots and dashes of the character in progress; each is appended as its element
        /// starts, and the string is cleared once the character gap decodes it.
        /// </summary>
        public static string _decodedElements = "";

        private static Stopwatch stpw = new Stopwatch ();
        /// <summary>
        /// Stopwatch ticks per millisecond, used to turn millisecond delays into tick deadlines.
        /// </summary>
        private  static long OneMs = Stopwatch.Frequency / 1000;
        /// <summary>
        /// When set, Sleep spins without yielding during the last few milliseconds of a keyed wait,
        /// spending CPU for tighter timing.
        /// </summary>
        private static bool _makeCpuHurt = false;
        public static bool MakeCPUHurt
        {
            get => _makeCpuHurt;
            set => _makeCpuHurt = value;
        }

        /// <summary>
        /// Sleep reads this flag: while it is false, waits yield with Thread.Sleep(1) and are
        /// coarse.
        /// </summary>
        private static bool cwActive = false;
        public static bool EnableKeyboardSidetone = false;

        /// <summary>
        /// Guards playCw and the per-element read of doCwStringPlayback between callers and the
        /// decoder thread.
        /// </summary>
        private static object playCwLock = new object();
        private static string playCw = "";
        private static char lastElement = '\0';
        private static bool doCwStringPlayback = false;

        // This thread monitors the Paddle Statuses of the Radio
        // So after receiving True for the DIT and/or DAH bool,
        // We're generating our own Timing relative to the Element Length.
        // The Element Length is generated from the known WPM Parameter.
        //
        public static void BeginPaddleDecodeThread()
        {
            if (stpw == null)
            {
                stpw = new Stopwatch ();
            }
            // Sleep deadlines are taken from this stopwatch's ticks; it is started once and keeps
            // running across calls.
            stpw.Start ();
            // A repeated call while the thread exists creates no second thread.
            if (_paddleDecodeThread == null)
            {
                _isRunning = true;
                _paddleDecodeThread = new Thread(() => paddleDecodeThread ());
                _paddleDecodeThread.Name = "Paddle Decoder Thread";
                // Above-normal priority favours timing, and marking it background means the thread
                // does not keep the process alive.
                _paddleDecodeThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                _paddleDecodeThread.IsBackground = true ;
                _paddleDecodeThread.Start();
            }
        }

        public static void StopPaddleDecodeThread()
        {
            if (_paddleDecodeThread != null)
            {
                _isRunning = false;
                // Waits up to 100 ms for the loop to leave on its own; a loop still busy, for
                // example playing a long queued string, is aborted.
                if (_paddleDecodeThread.IsAlive && !_paddleDecodeThread.Join(100))
                {
                    _paddleDecodeThread.Abort();
                }
                _paddleDecodeThread = null;
                // The paddle states are cleared so a restarted thread does not act on presses left
                // over from this run.
                DIT = false;
                DAH = false;
                KEY = false;
            }
        }

        public static void playCwString(string playCwChars)
        {
            // Text is queued only while keyboard sidetone is enabled; text added during playback
            // is played after the current batch.
            if (CwPaddleDecoder.EnableKeyboardSidetone) {
                lock (playCwLock) {
                    playCw += playCwChars;
                }
            }
        }

        public static void stopCwString()
        {
            lock (playCwLock) {
                playCw = "";
            }
            // Clearing the flag makes playback stop before its next element, and the element
            // already sounding is finished.
            doCwStringPlayback = false;
        }

        /// <summary>
        /// Plays one element on the sidetone, then blocks for one more element of silence, so
        /// consecutive elements get the one-unit gap.
        /// </summary>
        private static void playElement(char element)
        {
            switch (element)
            {
                case (char)CwElements.Dah: // -
                    AudioManager.CwSideToneKey = true;
                    Sleep(_elementDahTime);
                    AudioManager.CwSideToneKey = false;
                    Sleep(_elementTime);
                    break;

                case (char)CwElements.Space:
                    // Only the difference is added, because the previous element already ended
                    // with one unit of silence: with 50 ms units and weight 1, 150 − 50 = 100 ms
                    // gives a 150 ms gap.
                    Sleep(_elementDahTime - _elementTime);
                    break;

                case (char)CwElements.Dit: // .
                    AudioManager.CwSideToneKey = true;
                    Sleep(_elementTime);
                    AudioManager.CwSideToneKey = false;
                    Sleep(_elementTime);
                    break;

                // Any other character, including Word ('0'), is skipped without delay.
                default:
                    break;
            }

            lastElement = element;
        }

        /// <summary>
        /// DITpaddleHeld, DAHpaddleHeld and the two completed-with flags persist across passes, so
        /// a press seen during one element shapes the choice of the next.
        /// </summary>
        private static void paddleDecodeThread()
        {
            bool sent = false;
            bool DITpaddleHeld = false;
            bool DAHpaddleHeld = false;
            bool radioDITState = false;
            bool lastDahCompletedWithDit = false;
            bool lastDitCompletedWithDah = false;

            bool cwChangedState = false;
            bool keyActive = false;

            DateTime ditClock = DateTime.Now;
            TimeSpan ditTime;

            // Set to Space once the current character has been decoded; the gap logic below tests
            // it.
            char lastElement = (char)CwElements.Space;

            DateTime morseClock = DateTime.Now;
            DateTime deCodeTimer = DateTime.Now;
            // Stays true until the first character is decoded and is set again after each word
            // space, so each pause yields only one word space and none comes before any keying.
            bool firstSpace = true;

            string charsToPlayCw = "";

            while (_isRunning)
            {
                // The length is read without the lock, while the lock covers taking and clearing
                // the queue; the text goes through SerialPortCW.TranslateCW and each resulting
                // character is passed to playElement.
                if (playCw.Length > 0)
                {
                    doCwStringPlayback = true; 
                    lock (playCwLock) 
                    {
                        charsToPlayCw = SerialPortCW.TranslateCW(playCw);
                        playCw = "";
                    }

                    // If stopCwString runs between setting the flag and this check, the batch is
                    // dropped.
                    if (doCwStringPlayback) 
                    {
                        cwActive = true;
                        foreach (char c in charsToPlayCw)
                        {
                            bool go = true;
                            // The flag is read again before every element so stopCwString can cut
                            // a long string short.
                            lock (playCwLock)
                            {
                                go = doCwStringPlayback;
                            }
                            if (!go)
                            {
                                break;
                            }

                            playElement(c);
                        }
                        cwActive = false;
                    }
                    charsToPlayCw = "";
                }

                // KEY edges drive the sidetone directly, and the paddle branch runs only while KEY
                // is up and was up on the previous pass.
                cwChangedState = KEY;

                if (cwChangedState && !keyActive) //Our Taste has changed
                {
                    cwActive = true;
                    keyActive = true;
                    // The time since the last key-up, which is the preceding gap, capped at 500
                    // ms; on the first press it is measured from thread start.
                    ditTime = DateTime.Now - ditClock;
                    if (ditTime.TotalMilliseconds > 500)
                    {
                        ditTime = TimeSpan.FromMilliseconds(500);
                    }
                    ditClock = DateTime.Now;
                    AudioManager.CwSideToneKey = true;
                    KeyOn?.Invoke(ditTime.TotalMilliseconds, EventArgs.Empty);
                }
                else if (!cwChangedState && keyActive)
                {
                    cwActive = false;
                    keyActive = false;
                    // The time since the matching key-down, that is, how long the key was held.
                    ditTime = DateTime.Now - ditClock;
                    ditClock = DateTime.Now;
                    AudioManager.CwSideToneKey = false;
                    KeyOff?.Invoke(ditTime.TotalMilliseconds, EventArgs.Empty);
                }
                else if (keyActive)
                {
                    ditTime = DateTime.Now - ditClock;
                    // After 5 s held, cwActive is cleared so waits stop tightening; the sidetone
                    // stays on until release.
                    if (ditTime.TotalSeconds > 5)
                    {
                        cwActive = false;
                    }
                    Sleep (1);
                }
                else
                {
                    sent = false;
                    // DIT is read fresh on every pass, while a dah latched during the previous
                    // dit's gap is kept; lastDitCompletedWithDah forces a dah after a mode B hold.
                    DITpaddleHeld = DIT;
                    if (!DAHpaddleHeld)
                    {
                        DAHpaddleHeld = DAH || lastDitCompletedWithDah;
                    }

                    if (DAHpaddleHeld) // Send Dah
                    {
                        cwActive = true;
                        AudioManager.CwSideToneKey = true;
                        lastElement = (char)CwElements.Dah;
                        // The dah is raised and recorded before its timing starts; radioDITState
                        // comes back true only in mode B, when DIT was pressed with at least
                        // dahSanityWindow left.
                        SleepAndMonitorForPaddleChanges(_elementDahTime, out DITpaddleHeld, out DAHpaddleHeld, out radioDITState, lastElement, SleepState.SendingDah);
                        AudioManager.CwSideToneKey = false;
                        
                        // Character and word gaps are measured from the end of the last tone,
                        // before the one-unit inter-element gap.
                        deCodeTimer = DateTime.Now;

                        if (radioDITState)
                        { 
                            lastDahCompletedWithDit = true; 
                        }
                        
                        // This is the one-unit gap after the dah, and its DIT result helps decide
                        // below whether a dit follows.
                        SleepAndMonitorForPaddleChanges(_elementTime, out DITpaddleHeld, out DAHpaddleHeld, out radioDITState, (char)CwElements.Word, SleepState.Idle);
                        lastDitCompletedWithDah = false;
                        sent = true;
                    }

                    // DAH is read fresh; a dit follows if DITpaddleHeld is already true, or
                    // failing that if DIT is down or a mode B hold came from the dah.
                    DAHpaddleHeld = DAH;
                    if (!DITpaddleHeld)
                    {
                        DITpaddleHeld = DIT || lastDahCompletedWithDit;
                    }

                    if (DITpaddleHeld) // send dit
                    {
                        cwActive = true;
                        AudioManager.CwSideToneKey = true;
                        lastElement = (char)CwElements.Dit;
                        // The dit mirrors the dah path, with DAH watched and ditSanityWindow as
                        // the hold window.
                        SleepAndMonitorForPaddleChanges(_elementTime, out DITpaddleHeld, out DAHpaddleHeld, out radioDITState, lastElement, SleepState.SendingDit);
                        AudioManager.CwSideToneKey = false;
                        
                        deCodeTimer = DateTime.Now;
                        
                        if (radioDITState)
                        {
                            lastDitCompletedWithDah = true; 
                        }

                        // DAHpaddleHeld from this gap carries into the next pass, where a dah is
                        // sent before DIT is considered.
                        SleepAndMonitorForPaddleChanges(_elementTime, out DITpaddleHeld, out DAHpaddleHeld, out radioDITState, (char)CwElements.Word, SleepState.Idle);
                        lastDahCompletedWithDit = false;
                        sent = true;
                    }

                    if (!sent)
                    {
                        DITpaddleHeld = DIT;
                        DAHpaddleHeld = DAH;

                        if (!DITpaddleHeld && !DAHpaddleHeld)
                        {
                            Sleep(1);
                            // 2.1 units of quiet after the last tone end a character, which is 105
                            // ms at 24 WPM.
                            if ((DateTime.Now - deCodeTimer).TotalMilliseconds >= _elementTime * 2.1d) 
                            {
                                if (lastElement != (char)CwElements.Space)
                                {
                                    firstSpace = false;
                                    deCodeTimer = DateTime.Now;
                                    morseClock = DateTime.Now;
                                    lastElement = (char)CwElements.Space;

                                    ElementDecoded?.Invoke((char)CwElements.Space, EventArgs.Empty);
                                    // The collected elements are translated as one character; an
                                    // empty result raises no CharDecoded.
                                    string decodedChar = SerialPortCW.TranslateElements(_decodedElements);
                                    _decodedElements = "";

                                    if (decodedChar.Length > 0)
                                    {
                                        CharDecoded?.Invoke(decodedChar, EventArgs.Empty);
                                    }
                                }
                                else if (!firstSpace)
                                {
                                    TimeSpan deCodeStamp2 = DateTime.Now - morseClock;
                                    // Five more units after the character was decoded mark a word,
                                    // so at 50 ms the word space comes about 355 ms after the last
                                    // tone.
                                    if (deCodeStamp2.TotalMilliseconds >= _elementTime * 5d) 
                                    {
                                        morseClock = DateTime.Now;
                                        lastElement = (char)CwElements.Space;
                                        firstSpace = true;
                                        ElementDecoded?.Invoke((char)CwElements.Word, EventArgs.Empty);
                                        CharDecoded?.Invoke(" ", EventArgs.Empty);
                                    }
                                }
                                else if (cwActive && lastElement == (char)CwElements.Space)
                                {
                                    cwActive = false;
                                }
                            }
                        }
                    }
                }
            }
            // A straight key still held at shutdown would otherwise leave the sidetone on; the
            // paddle paths release it after every element.
            if (keyActive)
            {
                AudioManager.CwSideToneKey = false;
            }
        }

        /// <summary>
        /// Waits until a stopwatch tick deadline: with more than 17 ms left, or nothing keyed, it
        /// yields via Thread.Sleep(1), otherwise via Thread.Sleep(0), and with MakeCPUHurt set the
        /// last 3 ms spin; the remaining time is truncated to whole milliseconds.
        /// </summary>
        private static void Sleep(int ms)
        {
            // A zero or negative ms gives a deadline already passed, so Sleep returns at once.
            long endTime = ms * OneMs + stpw.ElapsedTicks;
            while (stpw.ElapsedTicks < endTime)
            {
                long ms1 = (endTime - stpw.ElapsedTicks) / OneMs;
                if (ms1 > 17 || !cwActive)
                {
                    System.Threading.Thread.Sleep(1);
                }
                else if (ms1 > 3 || !_makeCpuHurt)
                {
                    System.Threading.Thread.Sleep(0);
                } 
            }
        }

        /// <summary>
        /// Selects which paddle SleepAndMonitorForPaddleChanges watches for a latch or hold.
        /// </summary>
        private enum SleepState
        {
            Idle, SendingDit, SendingDah
        }

        /// <summary>
        /// Returns after sleepMillisec with dit and dah from the last roughly 1 ms poll (latched in
        /// mode A), and hold set if mode B saw the opposite paddle early enough.
        /// </summary>
        private static bool SleepAndMonitorForPaddleChanges(int sleepMillisec, out bool dit, out bool dah, out bool hold, char elementSent = '0', SleepState state = SleepState.Idle)
        {
            /*
             * Sleep - but in the mean while, monitor the the Paddle status for changes.
             * This can be a change of the DIT or DAH Bools, after the start of sending an Element
             * This speeds up the iambic speed.
             *
             * While we sleep, we also make sure that the DIT/DAH bools don't get set to false,
             * because of monitoring conditions that say dit is pressed before dah and dah is
             * optional (and therefore can be false)... but dah is set...
             */
            bool keepWaiting = true; // Infinity Loop, we're breaking out whenever needed
            bool ditPaddleChanges = false; // To prevent reverting changes in the Bool DITvar
            bool dahPaddleChanges = false; // To prevent reverting changes in the Bool DAHvar
            long clockCorrection = 0; // Remaining time in ms

            long endTime = sleepMillisec * OneMs + stpw.ElapsedTicks;

            dit = DIT;
            dah = DAH;
            hold = false;

            // Word marks a gap call, so nothing is raised or recorded for it.
            if (elementSent != (char)CwElements.Word)
            {
                ElementDecoded?.Invoke(elementSent, EventArgs.Empty);
                _decodedElements += elementSent.ToString();
            }

            while (keepWaiting)
            {
                // Whole milliseconds left in this wait, compared against the sanity windows.
                clockCorrection = (endTime - stpw.ElapsedTicks) / OneMs;
                if (stpw.ElapsedTicks < endTime)
                {
                    dit = DIT;
                    dah = DAH;

                    if (!ditPaddleChanges)
                    {
                        ditPaddleChanges = dit;
                    }

                    if (!dahPaddleChanges)
                    {
                        dahPaddleChanges = dah;
                    }

                    switch(state)
                    {
                        case SleepState.SendingDah: // Send a Dah -> Monitor the Status of DIT, because we allow 
                            if (_mode == IambicMode.A) // changing to DIT while we send DAH
                            {
                                // In mode A, a dit pressed at any poll during the dah stays true
                                // even if released.
                                dit = ditPaddleChanges; // Detect any changes in Paddle Statuses
                            }
                            else if ( _mode == IambicMode.B && dit && clockCorrection >= dahSanityWindow ) 
                            {
                                // Once set, hold stays true for the rest of the call; at 24 WPM a
                                // 150 ms dah with a 50 ms window counts a dit pressed in its first
                                // 100 ms.
                                hold = true;
                            }
                            break;
                        case SleepState.SendingDit:
                            if (_mode == IambicMode.A)
                            {
                                dah = dahPaddleChanges;
                            }
                            else if (_mode == IambicMode.B && dah && clockCorrection >= ditSanityWindow)
                            {
                                hold = true;
                            }
                            break;
                        case SleepState.Idle:
                            if (_mode == IambicMode.A)
                            {
                                // During the gap, mode A latches both paddles.
                                dit = ditPaddleChanges;
                                dah = dahPaddleChanges;
                            }
                            break;
                    }
                    Sleep(1);
                }
                else 
                {
                    return dit || dah;
                }
            }
            return dit || dah;
        }
    }
}
