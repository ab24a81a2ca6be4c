/*
 * Keys a transmitter in Morse code by switching the DTR or RTS line of the IComPort passed to
 * Setup, keeping all state in static fields. SendString translates text through the letterToCode
 * table into '.', '-' and ' ' elements and appends them to a locked queue. A background thread,
 * started on demand, pops one element at a time, times it with SleepHiRes and raises CharSent and
 * ElementSent as characters complete. KeyOn and KeyOff feed a second queue of timed on/off
 * changes, which a separate thread drains. Each worker ends after 1.5 s without work, raises
 * KeyingEnd and is recreated by the next queuing call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace RalsaRex.RCF
{
    public class SerialPortCW
    {
        public enum PinOutput
        {
            None,
            DTR,
            RTS
        }

        /// <summary>
        /// Weight applies to dashes only: the dash becomes three element units times this factor,
        /// while dots and gaps stay at one unit.
        /// </summary>
        private static double _cwWeight = 1.0;
        private static int _wordsPerMinute = 24;
        /// <summary>
        /// Dot length and inter-element gap in ms; _elementDahTime is the dash length. Only the two
        /// setters below rewrite them, and the starting values equal what WordsPerMinute = 24 with
        /// weight 1.0 computes.
        /// </summary>
        private static int _elementTime = 50;
        private static int _elementDahTime = 150;

        public static double CwWeight
        {
            get => _cwWeight;
            set
            {
                _cwWeight = value;
                // Recomputes only the dash from the current element time, for example 50 ms × 3 ×
                // 1.2 = 180 ms. Both setters recompute the dash from the other's current value, so
                // they can be set in either order.
                SerialPortCW._elementDahTime = (Convert.ToInt32(Math.Round(SerialPortCW._elementTime * 3 * SerialPortCW._cwWeight, 0)));
            }
        }

        public static int WordsPerMinute
        {
            get { return _wordsPerMinute; }

            set
            {
                _wordsPerMinute = value;
                // A dot lasts 1200/wpm ms, rounded to whole ms: 24 wpm gives 50 ms and 13 wpm
                // gives 92 ms. A value of 0 gives infinity, and Convert.ToInt32 throws after
                // _wordsPerMinute has already been stored.
                SerialPortCW._elementTime = Convert.ToInt32(Math.Round(1200.0 / value, 0));
                SerialPortCW._elementDahTime = (Convert.ToInt32(Math.Round(SerialPortCW._elementTime * 3 * _cwWeight, 0)));
            }
        }
        /// <summary>
        /// Pending elements. The string is replaced rather than changed in place, and every
        /// read-modify-write of it happens under _cwStringLock.
        /// </summary>
        private static volatile String _cwElementsToSend = "";
        private static Object _cwStringLock = new Object();
        private static Thread _cwThread;
        /// <summary>
        /// Wakes the element thread; the maximum count is 1, so a pending signal is never counted
        /// twice.
        /// </summary>
        private static SemaphoreSlim _cwElementWait = new SemaphoreSlim(0, 1);

        /// <summary>
        /// Key changes in arrival order: Key is the line state to set, and Value is the ms to wait,
        /// counted from the previous change, before setting it.
        /// </summary>
        private static List<KeyValuePair<bool, double>> _keyToSend = new List<KeyValuePair<bool, double>>();
        private static Object _keyDictionaryLock = new Object();
        private static Thread _keyThread;
        private static SemaphoreSlim _cwKeyEventWait = new SemaphoreSlim(0, 1);

        private static DateTime lastKeyOn = DateTime.Now - TimeSpan.FromSeconds(1.0);
        private static DateTime lastKeyOff = DateTime.Now;

        public static event EventHandler CharSent;
        public static event EventHandler CharBackspaced;
        public static event EventHandler ElementSent;
        public static event EventHandler KeyingEnd;

        private static Dictionary<String, String> letterToCode = new Dictionary<String, String>();

        /// <summary>
        /// Set only by Setup. While cwPort is null or cwPin is None, KeyRadio does nothing, so
        /// queued CW is still timed and reported but no line moves.
        /// </summary>
        private static IComPort cwPort = null;
        private static PinOutput cwPin = PinOutput.None;
        private static bool reverse = false;

        private static Stopwatch stpw = new Stopwatch();

        /// <summary>
        /// Integer division, so any fraction of a tick per ms is dropped.
        /// </summary>
        private static Int64 OneMs = (Stopwatch.Frequency) / 1000;   // How many ticks is 1ms?

        /// <summary>
        /// Shared by both worker threads; each sets it true when it starts and false when it exits.
        /// </summary>
        public static bool IsKeying { get; private set; }

        private static bool _makeCpuHurt = false;



        /// <summary>
        /// Ignores the call when neither flag is set, leaving any earlier port and pin in place.
        /// With both flags set DTR wins, because it is assigned last.
        /// </summary>
        public static void Setup(IComPort port, bool useRTS, bool useDTR, bool reversed = false)
        {
            if (useDTR | useRTS)
            {
                cwPort = port;

                if (useRTS)
                {
                    cwPin = PinOutput.RTS;
                }
                if (useDTR)
                {
                    cwPin = PinOutput.DTR;
                }

                reverse = reversed;
            }
        }

        public static bool IsValidCwChar(String s)
        {
            // An empty string is not valid; otherwise every character must be in the table.
            if (s.IsEmpty()) return false;

            foreach (char c in s)
            {
                if (!IsValidCwChar(c)) return false;
            }

            return true;
        }


        public static bool IsValidCwChar(char c)
        {
            // The table is filled lazily; the presence of "A" marks it as filled.
            if (!letterToCode.ContainsKey("A"))
            {
                PopulateCodes();
            }

            // Lookup uses the upper-cased character, so 'a' and 'A' are both valid.
            return letterToCode.ContainsKey(c.ToString().ToUpper());
        }

        /// <summary>
        /// Builds the element string the sender thread consumes: each known character becomes its
        /// code plus one space, a space stays one space, and an unknown character becomes two
        /// spaces. "AB C" gives ".- -...  -.-. ". When sent, a letter is followed by one unit off
        /// from its last element plus two units from the space, three in all, and each extra space
        /// adds two more.
        /// </summary>
        public static String TranslateCW(String chars)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in chars)
            {
                if (IsValidCwChar(c))
                {
                    if (c != ' ') sb.Append(letterToCode[c.ToString().ToUpper()] + " ");
                    else sb.Append(" ");
                }
                else
                {
                    sb.Append("  ");
                }
            }
            return sb.ToString();
        }

        public static String TranslateElements(String elements)
        {
            if (!letterToCode.ContainsKey("A"))
            {
                PopulateCodes();
            }
            StringBuilder sb = new StringBuilder();
            // Splits on single spaces and finds each code by value with a linear scan of the
            // table; empty tokens from runs of spaces and unknown codes add nothing. ".- -... "
            // gives "AB". When several keys share a code, the first one the scan meets is
            // returned.
            foreach (var l in elements.Split(' '))
            {
                foreach (KeyValuePair<String, String> pair in letterToCode)
                {
                    if (pair.Value == l)
                    {
                        sb.Append(pair.Key);
                        break;
                    }
                }
            }

            return sb.ToString();
        }

        private static void PopulateCodes()
        {
            if (!letterToCode.ContainsKey("A"))
            {
                // This entry makes ' ' pass IsValidCwChar.
                letterToCode.Add(" ", " ");
                letterToCode.Add("A", ".-");
                letterToCode.Add("B", "-...");
                letterToCode.Add("C", "-.-.");
                letterToCode.Add("D", "-..");
                letterToCode.Add("E", ".");
                letterToCode.Add("F", "..-.");
                letterToCode.Add("G", "--.");
                letterToCode.Add("H", "....");
                letterToCode.Add("I", "..");
                letterToCode.Add("J", ".---");
                letterToCode.Add("K", "-.-");
                letterToCode.Add("L", ".-..");
                letterToCode.Add("M", "--");
                letterToCode.Add("N", "-.");
                letterToCode.Add("O", "---");
                letterToCode.Add("P", ".--.");
                letterToCode.Add("Q", "--.-");
                letterToCode.Add("R", ".-.");
                letterToCode.Add("S", "...");
                letterToCode.Add("T", "-");
                letterToCode.Add("U", "..-");
                letterToCode.Add("V", "...-");
                letterToCode.Add("W", ".--");
                letterToCode.Add("X", "-..-");
                letterToCode.Add("Y", "-.--");
                letterToCode.Add("Z", "--..");
                letterToCode.Add("0", "-----");
                letterToCode.Add("1", ".----");
                letterToCode.Add("2", "..---");
                letterToCode.Add("3", "...--");
                letterToCode.Add("4", "....-");
                letterToCode.Add("5", ".....");
                letterToCode.Add("6", "-....");
                letterToCode.Add("7", "--...");
                letterToCode.Add("8", "---..");
                letterToCode.Add("9", "----.");
                letterToCode.Add("Å", ".--.-");
                letterToCode.Add("Ä", ".-.-");
                letterToCode.Add("Ö", "---.");
                letterToCode.Add("Ü", "..--");
                letterToCode.Add("É", "..-..");
                letterToCode.Add("Ñ", "--.--");
                letterToCode.Add("Ç", "----");
                letterToCode.Add("`", ".-.-");
                letterToCode.Add(".", ".-.-.-");
                letterToCode.Add(",", "--..--");
                letterToCode.Add("?", "..--..");
                letterToCode.Add("'", ".----.");
                letterToCode.Add("!", "-.-.--");
                letterToCode.Add("/", "-..-.");
                letterToCode.Add("(", "-.--.");
                letterToCode.Add(")", ".-.--.-");
                letterToCode.Add("&", ".-...");
                letterToCode.Add(":", "---...");
                letterToCode.Add(";", "-.-.-.");
                letterToCode.Add("=", "-...-");
                letterToCode.Add("+", ".-.-.");
                letterToCode.Add("-", "-....-");
                letterToCode.Add("_", "..--.-");
                letterToCode.Add("\"", ".-..-.");
                letterToCode.Add("$", "...-..-");
                letterToCode.Add("@", ".--.-.");
                letterToCode.Add("*", "...-.-");
                letterToCode.Add("#", "-...");
                letterToCode.Add("%", ".-...");
            }
        }

        /// <summary>
        /// Checking and starting _cwThread under the same lock as SendElements keeps two callers
        /// from both starting a thread.
        /// </summary>
        public static void SendString(String data)
        {
            lock (_cwStringLock)
            {
                _cwElementsToSend += TranslateCW(data.ToUpper());

                if (_cwThread == null)
                {
                    _cwThread = new Thread(ProcessSendElementsThread);
                    _cwThread.Name = "SendCwElementsThread";
                    _cwThread.IsBackground = true;
                    _cwThread.Priority = ThreadPriority.Highest;
                    _cwThread.Start();
                }

                // Release only when the count is 0: the semaphore's maximum is 1, and a second
                // Release would throw.
                if (_cwElementWait.CurrentCount == 0)
                {
                    _cwElementWait.Release();
                }
            }
        }

        /// <summary>
        /// Queues raw elements without translation. Characters other than '.', '-' and ' ' reach
        /// the thread, which skips them in SendCwElement but still adds them to the text passed to
        /// CharSent and ElementSent.
        /// </summary>
        public static void SendElements(String data)
        {
            lock (_cwStringLock)
            {
                _cwElementsToSend += data.ToUpper();

                if (_cwThread == null)
                {
                    _cwThread = new Thread(ProcessSendElementsThread);
                    _cwThread.Name = "SendCwElementsThread";
                    _cwThread.IsBackground = true;
                    _cwThread.Priority = ThreadPriority.Highest;
                    _cwThread.Start();
                }

                if (_cwElementWait.CurrentCount == 0)
                {
                    _cwElementWait.Release();
                }
            }
        }

        /// <summary>
        /// Empties both queues and wakes both workers so they find nothing and fall back to
        /// waiting, then forces the line off. An element already being sent finishes its own timing
        /// first.
        /// </summary>
        public static void StopSendingCW()
        {
            lock (_cwStringLock)
            {
                _cwElementsToSend = "";
            }

            lock (_keyDictionaryLock)
            {
                _keyToSend.Clear();
            }

            if (_cwElementWait.CurrentCount == 0)
            {
                _cwElementWait.Release();
            }
            if (_cwKeyEventWait.CurrentCount == 0)
            {
                _cwKeyEventWait.Release();
            }

            KeyRadio(false);
        }

        public static void Backspace()
        {
            lock (_cwStringLock)
            {
                if (_cwElementsToSend.Length > 0)
                {
                    // Drops the last queued character: trailing spaces are ignored, then
                    // everything after the last remaining space is cut, so ".- -... " becomes ".-
                    // ". With only one character queued there is no such space and nothing is
                    // removed. Elements the thread has already popped are not affected.
                    int pos = _cwElementsToSend.TrimEnd(' ').LastIndexOf(' ');
                    if (pos >= 0 && (pos + 1 <= _cwElementsToSend.Length))
                    {
                        try
                        {
                            _cwElementsToSend = _cwElementsToSend.Substring(0, pos+1);
                        }
                        catch (Exception) { }

                        // CharBackspaced is raised on the thread pool with true as the sender.
                        QueueCharBackspacedEvent(true);
                    }
                }
            }
        }

        private static void QueueCharBackspacedEvent(Object c)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (CharBackspaced != null && bool.Parse(c.ToString()))
                {
                    CharBackspaced(c, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Queues turning the key on once the line has been off for offHoldMs, counted from the
        /// previous change the key thread made, then starts or wakes that thread.
        /// </summary>
        public static void KeyOn(double offHoldMs)
        {
            lock (_keyDictionaryLock)
            {
                _keyToSend.Add(new KeyValuePair<bool, double>(true, offHoldMs));
            }

            if (_keyThread == null)
            {
                _keyThread = new Thread(ProcessSendKeyEventsThread);
                _keyThread.Name = "SendKeyProcessThread";
                _keyThread.IsBackground = true;
                _keyThread.Priority = ThreadPriority.Highest;
                _keyThread.Start();
            }

            if (_cwKeyEventWait.CurrentCount == 0)
            {
                _cwKeyEventWait.Release();
            }
        }

        /// <summary>
        /// Mirror of KeyOn: onHoldMs is how long the preceding on state lasts before the line is
        /// turned off.
        /// </summary>
        public static void KeyOff(double onHoldMs)
        {
            lock (_keyDictionaryLock)
            {
                _keyToSend.Add(new KeyValuePair<bool, double>(false, onHoldMs));
            }

            if (_keyThread == null)
            {
                _keyThread = new Thread(ProcessSendKeyEventsThread);
                _keyThread.Name = "SendKeyProcessThread";
                _keyThread.IsBackground = true;
                _keyThread.Priority = ThreadPriority.Highest;
                _keyThread.Start();
            }

            if (_cwKeyEventWait.CurrentCount == 0)
            {
                _cwKeyEventWait.Release();
            }
        }

        public static bool MakeCPUHurt
        {
            get => _makeCpuHurt;
            set { _makeCpuHurt = value; }
        }

        /// <summary>
        /// Plays one element using the static stopwatch. A dash holds the line on for
        /// _elementDahTime and a dot for _elementTime, each followed by one element of silence; a
        /// space adds two elements of silence. Any other character is skipped with no delay.
        /// </summary>
        private static void SendCwElement(char e)
        {
            Int64 elapsedTime = 0;
            switch (e)
            {
                case '-':
                    stpw.Restart();
                    KeyRadio(true);
                    // stpw is not restarted after KeyRadio(true), so the wait ends _elementDahTime
                    // minus the call's duration after the restart. If the call took longer than
                    // the dash, the negative value makes SleepHiRes return at once.
                    elapsedTime = stpw.ElapsedMilliseconds;
                    SleepHiRes(_elementDahTime - elapsedTime);
                    KeyRadio(false);
                    stpw.Restart();
                    SleepHiRes(_elementTime);
                    break;
                case ' ':
                    stpw.Restart();
                    SleepHiRes(_elementTime * 2);
                    break;
                case '.':
                    stpw.Restart();
                    KeyRadio(true);
                    elapsedTime = stpw.ElapsedMilliseconds;
                    SleepHiRes(_elementTime - elapsedTime);
                    KeyRadio(false);
                    stpw.Restart();
                    SleepHiRes(_elementTime);
                    break;
            }
        }

        /// <summary>
        /// Drives the chosen pin, inverting the level when Setup was given reversed.
        /// </summary>
        private static void KeyRadio(bool onOff)
        {
            if (cwPort != null)
            {
                switch (cwPin)
                {
                    case SerialPortCW.PinOutput.DTR:
                        cwPort.SetDTR((reverse ? !onOff : onOff));
                        break;
                    case SerialPortCW.PinOutput.RTS:
                        cwPort.SetRTS((reverse ? !onOff : onOff));
                        break;
                }
            }
        }

        /// <summary>
        /// Drains _keyToSend, holding each change back until its Value in ms has passed since the
        /// previous change. The timing uses a local stopwatch that shadows the static one.
        /// </summary>
        private static void ProcessSendKeyEventsThread()
        {
            bool unexpectedTermination = true;
            KeyValuePair<bool, double> keyEvent;
            Stopwatch stpw = new Stopwatch();
            double adjustTo = 0;
            long lastAdjust = 0;
            IsKeying = true;

            // Changes queued during these first 100 ms are already waiting when the loop starts.
            Thread.Sleep(100);

            while (unexpectedTermination)
            {
                if (_keyToSend.Count > 0)
                {
                    lock (_keyDictionaryLock)
                    {
                        // Count was read without the lock, so it is checked again inside; continue
                        // leaves the lock and loops.
                        if (_keyToSend.Count == 0) continue;
                        keyEvent = _keyToSend[0];
                        _keyToSend.RemoveAt(0);
                    }

                    // Wait for specified period
                    adjustTo = keyEvent.Value - stpw.ElapsedMilliseconds;
                    // Only the part of the hold not yet elapsed is waited, less lastAdjust: a
                    // Value of 60 with 10 ms elapsed and lastAdjust 2 waits 48 ms. The first event
                    // finds the stopwatch never started, at 0, so it waits the full value.
                    if (adjustTo > 0)
                    {
                        stpw.Restart();
                        SleepHiRes(stpw, adjustTo - lastAdjust);
                    }

                    // Restarting here lets the stopwatch time the KeyRadio call and also serve as
                    // the reference for the next hold. Half of the call's duration, rounded (4 ms
                    // gives 2), becomes lastAdjust.
                    stpw.Restart();
                    KeyRadio(keyEvent.Key);

                    // We had a small delay above already ...
                    lastAdjust = Convert.ToInt64(Math.Round(stpw.ElapsedMilliseconds * .5, 0));
                }
                else
                {
                    // Wait returns false after 1.5 s without a signal, which ends the loop.
                    unexpectedTermination = _cwKeyEventWait.Wait(1500);
                }
            }

            // On exit the line is forced off, IsKeying is cleared, and KeyingEnd is raised on the
            // thread pool with a null sender. Nulling _keyThread lets the next KeyOn or KeyOff
            // start a new thread.
            KeyRadio(false);
            IsKeying = false;
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (KeyingEnd != null)
                {
                    KeyingEnd(null, EventArgs.Empty);
                }
            });

            _keyThread = null;
        }

        /// <summary>
        /// Pops one element under the lock and sends it outside the lock, so producers are not
        /// blocked during its timing.
        /// </summary>
        private static void ProcessSendElementsThread()
        {
            bool unexpectedTermination = true;
            bool foundElement = false;
            char element = ' ';
            // Elements sent since the last character report, spaces included.
            String sent = "";
            bool lastWasSpace = false;

            IsKeying = true;

            while (unexpectedTermination)
            {
                lock (_cwStringLock)
                {
                    if (_cwElementsToSend.Length > 0)
                    {
                        element = _cwElementsToSend[0];
                        _cwElementsToSend = _cwElementsToSend.Substring(1);
                        foundElement = true;
                    }
                }

                if (foundElement)
                {
                    foundElement = false;
                    SendCwElement(element);
                    sent += element;
                    // Two spaces in a row mark a word gap: CharSent is raised with " " and the
                    // flag is reset, so a third space starts a new pair.
                    if ((element == ' ') && lastWasSpace)
                    {
                        lastWasSpace = false;
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            if (CharSent != null)
                            {
                                CharSent(" ", EventArgs.Empty);
                            }
                        });
                    }
                    if ((element == ' ') && !lastWasSpace)
                    {
                        lastWasSpace = true;
                    }
                    if (element != ' ')
                    {
                        lastWasSpace = false;
                    }
                    // A space that ends a run containing dots or dashes completes a character:
                    // CharSent gets its decoded text and ElementSent gets the raw elements. For
                    // ".- ", after '.', '-' and ' ' the value of sent is ".- ", CharSent receives
                    // "A" and sent is cleared. A leading space left in sent by a word gap is
                    // dropped later by TranslateElements.
                    if (sent.Trim(' ').Length > 0 && element == ' ')
                    {
                        // Copied to a local before sent is reset, so the queued callback reads its
                        // own value.
                        String sentElements = sent;
                        sent = "";
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            if (CharSent != null)
                            {
                                CharSent(TranslateElements(sentElements), EventArgs.Empty);
                            }
                            if (ElementSent != null)
                            {
                                ElementSent(sentElements, EventArgs.Empty);
                            }
                        });
                    }
                }
                else
                {
                    // Same 1.5 s idle exit as the key thread.
                    unexpectedTermination = _cwElementWait.Wait(1500);
                }
            }

            // Same shutdown as the key thread; nulling _cwThread lets the next SendString or
            // SendElements start a new one.
            KeyRadio(false);
            IsKeying = false;
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                if (KeyingEnd != null)
                {
                    KeyingEnd(null, EventArgs.Empty);
                }
            });

            _cwThread = null;
        }



        /// <summary>
        /// Spins on the given stopwatch, so callers must Restart it at the right reference point.
        /// Fractional milliseconds are truncated. It sleeps 1 ms while more than 17 ms remain,
        /// otherwise it yields.
        /// </summary>
        private static void SleepHiRes(Stopwatch sw, double timeOutMs)
        {
            long elapse;
            // A zero or negative time makes toWait not positive, so the loop is skipped.
            long toWait = ((long) timeOutMs) * OneMs;
            while (sw.ElapsedTicks < toWait)
            {
                elapse = ((toWait - sw.ElapsedTicks) / OneMs);
                if (elapse > 17)
                {
                    Thread.Sleep(1);
                }
                else if ((elapse > 3) || (!MakeCPUHurt))
                {
                    Thread.Sleep(0);
                }
            }
        }

        /// <summary>
        /// Measures against the static stopwatch, which SendCwElement restarts first; for any other
        /// caller the wait ends relative to the last restart, not to the call.
        /// </summary>
        public static void SleepHiRes(double timeOutMs)
        {
            SleepHiRes(stpw, timeOutMs);
        }

    }
}
