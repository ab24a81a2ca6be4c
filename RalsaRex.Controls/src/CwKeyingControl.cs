/*
 * Provides a CW keying panel. Typed letters in the TX editor are buffered and sent through
 * SendCWString, either on Enter or Space or after a pause in typing measured by a timer. Macro
 * buttons and F1 to F8 send stored macros with %call% replaced by the callsign, and decoded text
 * from the radio state is appended to the RX editor. Keyboard options and macros are static, so
 * every instance shares them; they are read from the registry in the constructor and saved when
 * the CONFIG or MACROS popup closes. InitControl must run first, because sending needs a connected
 * client.
 */
using DevExpress.Utils.Layout;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraRichEdit;
using Microsoft.Win32;
using NAudio.Wave;
using RalsaRex.Networking;
using RalsaRex.RCF;
using RalsaRex.VoIP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace RalsaRex.Controls
{
    public partial class CwKeyingControl : DevExpress.XtraEditors.XtraUserControl
    {
		/// <summary>
		/// Holds the most recently constructed instance; the static Init and Disable act only on it
		/// and do nothing before any instance exists.
		/// </summary>
		static CwKeyingControl _cwcontrol = null;

		/// <summary>
		/// These defaults are overwritten by ReadSettings for each value found in the registry.
		/// </summary>
		private static bool SendOnKeypress = false;
		private static int TypingDelay = 150;
		private static bool SendOnSpace = false;
		private static bool FollowRemoteCwSpeed = false;
		/// <summary>
		/// CwMacroSettings.ParseMacro yields a Label and a Value from each macro string; the labels
		/// become button captions and the Value is the text that gets sent.
		/// </summary>
		private static string MacroF1 = "CQ,CQ CQ %call% %call% ";
		private static string MacroF2 = "TU,TU ";
		private static string MacroF3 = "5NN,5NN ";
		private static string MacroF4 = "CALL,%call% ";
		private static string MacroF5 = "F5";
		private static string MacroF6 = "F6";
		private static string MacroF7 = "F7";
		private static string MacroF8 = "F8";

		public static void Init(string callsign, IRadio client)
        {
            if (_cwcontrol != null)
                _cwcontrol.InitControl(callsign, client);
        }

        public static void Disable()
        {
            if (_cwcontrol != null)
                _cwcontrol.DisableControl();
        }


        /// <summary>
        /// Set upper-cased by InitControl; while it is null, macros are sent with %call% left in
        /// place.
        /// </summary>
        string _username = null;
        IRadio _client = null;
        /// <summary>
        /// Created on the first letter typed in send-on-keypress mode and re-armed on every later
        /// letter; DisableControl disposes it and sets it to null.
        /// </summary>
        System.Threading.Timer sendOnKeyPressTimer;
        /// <summary>
        /// Each event carries its payload in the sender argument: SendCWString gets a string of
        /// text (or a single space char from Enter in keypress mode), BackCWString gets "}" and
        /// StopCWString gets "@".
        /// </summary>
        public event EventHandler SendCWString;
        public event EventHandler StopCWString;
        public event EventHandler BackCWString;


        public void InitControl(string callsign, IRadio client)
        {
            _client = client;
            _username = callsign.ToUpper();

            // DisableControl removes these handlers, so it must run against the same client before
            // another client is attached.
            _client.RadioState().MessageChanged += CwKeyingControl_MessageChanged;
            _client.RadioState().SliderChanged += CwKeyingControl_SliderChanged;


            // The enabling is marshalled through InvokeIfRequired, so it reaches the UI thread
            // whichever thread calls InitControl.
            this.InvokeIfRequired(() =>
            {
                buttonsControlMacros.Enabled = true;
				richEditControlTX.Enabled = true;
            });

        }

        /// <summary>
        /// Even if unsubscribing throws, _client still ends up null, so the connection check in
        /// SendBufferedKeys skips sending afterwards.
        /// </summary>
        public void DisableControl()
        {
            try
            {
                if (_client != null)
                {
                    _client.RadioState().SliderChanged -= CwKeyingControl_SliderChanged;
                    _client.RadioState().MessageChanged -= CwKeyingControl_MessageChanged;
                    _client = null;
                }
            }
            catch
            {
                _client = null;
            }
            if (sendOnKeyPressTimer != null)
            {
                // After the timer is disarmed and dropped, the next typed letter creates a fresh
                // one.
                sendOnKeyPressTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                sendOnKeyPressTimer.Dispose();
                sendOnKeyPressTimer = null;
            }

            this.InvokeIfRequired(() =>
            {
                buttonsControlMacros.Enabled = false;
				// The RX pane and its splitter stay hidden until AppendRecvChar receives non-blank
				// decoded text.
				richEditControlRX.Visible = false;
				richEditControlTX.Enabled = false;
				splitterControl2.Visible = false;
				richEditControlTX.Document.HtmlText = "";
			});
        }

		/// <summary>
		/// The radio state passes a key/value pair as the sender. With FollowRemoteCwSpeed on, a
		/// key starting with "cw speed" (in any case) sets the local sidetone speed; for example,
		/// ("CW Speed", "25") sets it to 25.
		/// </summary>
		private void CwKeyingControl_SliderChanged(object sender, EventArgs e)
		{
			if (sender is KeyValuePair<string, string>)
			{
				var pair = (KeyValuePair<string, string>)sender;
				if (FollowRemoteCwSpeed && pair.Key.ToLower().StartsWith("cw speed"))
					RalsaRex.VoIP.AudioManager.CwSideToneWPM = pair.Value.ToInt();
			}
		}
		/// <summary>
		/// Only keys starting with "decode" are taken. The text is appended through the RX editor's
		/// BeginInvokeIfRequired, because the event may arrive off the UI thread.
		/// </summary>
		private void CwKeyingControl_MessageChanged(object sender, EventArgs e)
        {
            if (sender is KeyValuePair<string, string>)
            {
                var pair = (KeyValuePair<string, string>)sender;
                if (pair.Key.ToLower().StartsWith("decode"))
                {
                    richEditControlRX.BeginInvokeIfRequired(() =>
                    {
                        AppendRecvChar(pair.Value);
                    });
                }
            }
        }

        /// <summary>
        /// Holds letters typed but not yet sent. In keypress mode, access to it is guarded by
        /// locking on the builder itself.
        /// </summary>
        StringBuilder txKeyBuffer = new StringBuilder();
        object txKeyBufferLock = new object();

        /// <summary>
        /// Settings are read before the buttons are built, so the button captions come from the
        /// saved macros.
        /// </summary>
        public CwKeyingControl()
        {
			_cwcontrol = this;
			InitializeComponent();
			ReadSettings();
			this.buttonsControlMacros.DisableAutoButtonToggle = true;
			this.buttonsControlMacros.CheckButtonClicked += ButtonsControlMacros_CheckButtonClicked;

			this.buttonsControlMacros.SetButtons(GetButtons());
        }

		/// <summary>
		/// Joins the eight macro labels in F1 to F8 order with commas, with no trailing comma, e.g.
		/// "L1,L2,...,L8".
		/// </summary>
		private string GetButtons()
        {

			StringBuilder sb = new StringBuilder();
			CwMacroSettings.ParseMacro(MacroF1, out string Label, out string Value);
			sb.Append(Label + ",");
			CwMacroSettings.ParseMacro(MacroF2, out Label, out Value);
			sb.Append(Label + ",");
			CwMacroSettings.ParseMacro(MacroF3, out Label, out Value);
			sb.Append(Label + ",");
			CwMacroSettings.ParseMacro(MacroF4, out Label, out Value);
			sb.Append(Label + ",");
			CwMacroSettings.ParseMacro(MacroF5, out Label, out Value);
			sb.Append(Label + ",");
			CwMacroSettings.ParseMacro(MacroF6, out Label, out Value);
			sb.Append(Label + ",");
			CwMacroSettings.ParseMacro(MacroF7, out Label, out Value);
			sb.Append(Label + ",");
			CwMacroSettings.ParseMacro(MacroF8, out Label, out Value);
			sb.Append(Label);
			return sb.ToString();
		}

		/// <summary>
		/// Returns the Value of the first macro, tested from F1 to F8, whose raw string starts with
		/// the given label, or null if none does. Because this is a prefix test, order matters:
		/// with the defaults, a label "C" would match F1's "CQ,..." before F4's "CALL,...".
		/// </summary>
		private string GetMacroValueFromButtonName(string name)
        {
			if (MacroF1.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF1, out string Label, out string Value);
				return Value;
			}
			if (MacroF2.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF2, out string Label, out string Value);
				return Value;
			}
			if (MacroF3.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF3, out string Label, out string Value);
				return Value;
			}
			if (MacroF4.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF4, out string Label, out string Value);
				return Value;
			}
			if (MacroF5.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF5, out string Label, out string Value);
				return Value;
			}
			if (MacroF6.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF6, out string Label, out string Value);
				return Value;
			}
			if (MacroF7.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF7, out string Label, out string Value);
				return Value;
			}
			if (MacroF8.StartsWith(name))
			{
				CwMacroSettings.ParseMacro(MacroF8, out string Label, out string Value);
				return Value;
			}
			return null;
		}

		/// <summary>
		/// The sender is a string array whose first item is the label; the function keys call this
		/// with the same shape. The macro is sent to listeners, echoed in the TX pane and played
		/// locally. Focus then goes back to the TX editor, so keyboard input continues there after
		/// a button click.
		/// </summary>
		private void ButtonsControlMacros_CheckButtonClicked(object sender, EventArgs e)
        {
			if (sender is string[])
			{
				string Label = ((string[])sender)[0];
				string Value = GetMacroValueFromButtonName(Label);

				if (Value != null)
                {
					if (_username != null)
                    {
						Value = Value.Replace("%call%", _username);
					}
					SendCWString?.Invoke(Value, EventArgs.Empty);
					AppendSentChar(Value);

					CwPaddleDecoder.playCwString(Value);
					richEditControlTX.Focus();
				}
			}
		}

        /// <summary>
        /// Moves the caret to the end of the document so that ScrollToCaret brings the newest text
        /// into view.
        /// </summary>
        public void ScrollToBottom(RichEditControl redit)
        {
			redit.Document.CaretPosition = redit.Document.Range.End;
			redit.ScrollToCaret();
		}
		/// <summary>
		/// Text that reduces to empty under TrimAndReduce is dropped; the first non-empty text
		/// reveals the RX pane and its splitter.
		/// </summary>
		private void AppendRecvChar(string chars)
        {
            if (chars.TrimAndReduce().Length > 0)
            {
                if (!richEditControlRX.Visible)
                {
                    richEditControlRX.Visible = true;
					splitterControl2.Visible = true;
				}

                // Spaces become &nbsp; because appended HTML would otherwise collapse runs of
                // spaces and drop word gaps.
                richEditControlRX.Document.AppendHtmlText(chars.Replace(" ", "&nbsp;"));                
                ScrollToBottom(richEditControlRX);
            }
        }

        public void AppendSentChar(string chars)
        {
            // Uses the same &nbsp; spacing rule as the RX append.
            richEditControlTX.Document.AppendHtmlText(chars.Replace(" ", "&nbsp;"));
            ScrollToBottom(richEditControlTX);
        }

		/// <summary>
		/// A new settings panel is built every time CONFIG opens, seeded from the current static,
		/// CwPaddleDecoder and AudioManager values. When the popup closes, every value is copied
		/// back and SaveSettings is called.
		/// </summary>
		private void popupContainerEdit1_QueryPopUp(object sender, CancelEventArgs e)
		{
			var rtb = new CwConfigSettings(SendOnKeypress, TypingDelay, SendOnSpace, CwPaddleDecoder.MakeCPUHurt, AudioManager.CwSideToneVolume, AudioManager.CwSideToneWPM, AudioManager.CwSideTonePitch, AudioManager.CwSideToneWeight, AudioManager.CwSideToneEnabled, CwPaddleDecoder.EnableKeyboardSidetone, AudioManager.CwPaddleMode, FollowRemoteCwSpeed);
			rtb.Dock = DockStyle.Fill;
			var pcc = new DevExpress.XtraEditors.PopupContainerControl();
			pcc.Controls.Add(rtb);
			var popupContainerEdit1 = (this.popupContainerEdit1.Properties as DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit);
			if (popupContainerEdit1 != null)
			{
				// The handler starts as null so the lambda can refer to itself and unsubscribe.
				// Without that, handlers from earlier popups would also run on later closes and
				// apply panels that are no longer shown.
				CloseUpEventHandler closeUpHandler = null;
				closeUpHandler = (object o, DevExpress.XtraEditors.Controls.CloseUpEventArgs ev) =>
				{
					popupContainerEdit1.CloseUp -= closeUpHandler;

					SendOnKeypress = rtb.SendOnKeyPress;
					TypingDelay = rtb.TypingDelay;
					SendOnSpace = rtb.SendOnSpace;
					CwPaddleDecoder.EnableKeyboardSidetone = rtb.EnableKeyboardSidetone;
					CwPaddleDecoder.MakeCPUHurt = rtb.MakeCpuHurt;
					AudioManager.CwSideToneEnabled = rtb.EnableSidetone;
					AudioManager.CwSideToneVolume = rtb.Volume;
					AudioManager.CwSideToneWPM = rtb.WPM;
					AudioManager.CwSideTonePitch = rtb.Pitch;
					AudioManager.CwSideToneWeight = rtb.Weight;
					AudioManager.CwPaddleMode = rtb.Mode;
					FollowRemoteCwSpeed = rtb.FollowRemoteCwSpeed;
					// SaveSettings writes only the four keyboard options and the macros; the
					// sidetone and paddle values set just above are not written by it.
					SaveSettings();
				};
				popupContainerEdit1.CloseUp += closeUpHandler;

				popupContainerEdit1.PopupFormAdjustedMinSize(rtb.MinimumSize);
				popupContainerEdit1.PopupControl = pcc;
			}
		}

		/// <summary>
		/// A key is buffered and echoed only if its upper-cased character passes
		/// SerialPortCW.IsValidCwChar. Every key press is marked handled, so the editor never
		/// inserts typed text itself; the echo comes from AppendSentChar.
		/// </summary>
		private void richEditControlTX_KeyPress(object sender, KeyPressEventArgs e)
		{
            string s = e.KeyChar.ToString().ToUpper();
            if (SerialPortCW.IsValidCwChar(s))
            {
                if (SendOnKeypress)
                {
                    {
                        if (sendOnKeyPressTimer == null)
                            sendOnKeyPressTimer = new System.Threading.Timer((object o) => SendBufferedKeys());
                        lock (txKeyBuffer)
                        {
                            txKeyBuffer.Append(s);
                            // A period of Infinite makes the timer one-shot, and re-arming it on
                            // each letter pushes the send back. With TypingDelay 150, quickly
                            // typing "TEST" sends "TEST" 150 ms after the final T.
                            sendOnKeyPressTimer.Change(TypingDelay, System.Threading.Timeout.Infinite);
                        }
                    }
                }
                else
                {
                    txKeyBuffer.Append(s);
                }
                AppendSentChar(s);
            }
			e.Handled = true;
		}

        /// <summary>
        /// Sends the letters waiting in send-on-keypress mode, from the timer on a thread-pool
        /// thread or from Enter.
        /// </summary>
        private void SendBufferedKeys()
        {
            // Disarming first prevents a second firing while sending.
            sendOnKeyPressTimer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            // Without a connected client, nothing is sent and the buffer is kept; the letters wait
            // for the next timer firing or for Enter.
            if (_client != null && _client.IsConnected())
            {
                lock (txKeyBuffer)
                {
                    // Sending, local playback and clearing all happen under the lock, so a letter
                    // typed on the UI thread cannot slip in between them.
                    SendCWString?.Invoke(txKeyBuffer.ToString(), EventArgs.Empty);
                    CwPaddleDecoder.playCwString(txKeyBuffer.ToString());
                    txKeyBuffer.Clear();
                }
            }
        }

        private void richEditControlTX_KeyDown(object sender, KeyEventArgs e)
		{

            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
                // In buffered mode, Enter sends the whole line. The event is raised only when the
                // buffer is non-empty, but local playback runs even when it is empty.
                if (!SendOnKeypress)
                {
                    if (SendCWString != null && txKeyBuffer.Length > 0)
                    {
                        SendCWString.Invoke(txKeyBuffer.ToString(), EventArgs.Empty);
                    }
                    CwPaddleDecoder.playCwString(txKeyBuffer.ToString());
                    txKeyBuffer.Clear();
                }
                else
                {
                    // In keypress mode any letters still waiting for the timer are flushed first,
                    // then a word gap is sent, as a char rather than a string.
                    lock (txKeyBuffer)
                    {
                        if (txKeyBuffer.Length > 0)
                        {
                            // The lock is re-entrant for the same thread, so SendBufferedKeys can
                            // take it again while this lock is held.
                            SendBufferedKeys();
                        }
                        SendCWString?.Invoke(' ', EventArgs.Empty);
                    }
                }
                // The word gap is echoed in both modes.
                AppendSentChar(" ");
            }
            else if(e.KeyCode == Keys.Space && SendOnSpace)
			{
				// Space sends the buffer plus a trailing word gap, e.g. "CQ" goes out as "CQ ".
				e.SuppressKeyPress = true;
				if (SendCWString != null && txKeyBuffer.Length > 0)
				{
					SendCWString.Invoke(txKeyBuffer.ToString()+" ", EventArgs.Empty);
				}
				CwPaddleDecoder.playCwString(txKeyBuffer.ToString() + " ");
				txKeyBuffer.Clear();
				AppendSentChar(" ");
			}
			else if (e.KeyCode == Keys.Back)
            {
                
                // If letters are still unsent, Backspace only drops the last one and is not
                // suppressed here. Once the buffer is empty, it is suppressed and BackCWString is
                // raised with "}".
                if (txKeyBuffer.Length > 0)
                {
					txKeyBuffer.Remove(txKeyBuffer.Length - 1, 1);
                }
				else
                {
                    e.SuppressKeyPress = true;
                    BackCWString?.Invoke("}", EventArgs.Empty);
				}
            }
            else if(e.KeyCode == Keys.Escape || e.KeyCode == Keys.End || e.KeyCode == Keys.Delete)
            {
                // Escape, End and Delete discard the unsent letters and raise StopCWString with
                // "@".
                e.SuppressKeyPress = true;
                txKeyBuffer.Clear();               
				StopCWString?.Invoke("@", EventArgs.Empty);
            }
			else if (e.KeyCode == Keys.F1)
			{
				// Each function key reuses the button path with its macro's parsed label; the
				// second array item is "True".
				e.SuppressKeyPress = true;
				CwMacroSettings.ParseMacro(MacroF1, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.F2)
			{
				e.SuppressKeyPress = true;
				CwMacroSettings.ParseMacro(MacroF2, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.F3)
			{
				e.SuppressKeyPress = true;
				CwMacroSettings.ParseMacro(MacroF3, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.F4)
			{
				e.SuppressKeyPress = true;
				CwMacroSettings.ParseMacro(MacroF4, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.F5)
			{
				e.SuppressKeyPress = true;
				CwMacroSettings.ParseMacro(MacroF5, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.F6)
			{
				e.SuppressKeyPress = true;
 				CwMacroSettings.ParseMacro(MacroF6, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.F7)
			{
				e.SuppressKeyPress = true;
				CwMacroSettings.ParseMacro(MacroF7, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.F8)
			{
				e.SuppressKeyPress = true;
				CwMacroSettings.ParseMacro(MacroF8, out string Label, out string Value);
				ButtonsControlMacros_CheckButtonClicked(new string[] { Label, true.ToString() }, EventArgs.Empty);
			}
		}



		/// <summary>
		/// Follows the same popup pattern as CONFIG. On close, the eight macros are copied back and
		/// saved, and the button bar is cleared and rebuilt from the new labels.
		/// </summary>
		private void popupContainerEdit2_QueryPopUp(object sender, CancelEventArgs e)
		{
			CwMacroSettings rtb = new CwMacroSettings(MacroF1, MacroF2, MacroF3, MacroF4, MacroF5, MacroF6, MacroF7, MacroF8);
			rtb.Dock = DockStyle.Fill;
			var pcc = new DevExpress.XtraEditors.PopupContainerControl();
			pcc.Controls.Add(rtb);
			var popupContainerEdit1 = (this.popupContainerEdit2.Properties as DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit);
			if (popupContainerEdit1 != null)
			{
				CloseUpEventHandler closeUpHandler = null;
				closeUpHandler = (object o, DevExpress.XtraEditors.Controls.CloseUpEventArgs ee) =>
				{
					popupContainerEdit1.CloseUp -= closeUpHandler;
					MacroF1 = rtb.MacroF1;
					MacroF2 = rtb.MacroF2;
					MacroF3 = rtb.MacroF3;
					MacroF4 = rtb.MacroF4;
					MacroF5 = rtb.MacroF5;
					MacroF6 = rtb.MacroF6;
					MacroF7 = rtb.MacroF7;
					MacroF8 = rtb.MacroF8;
					SaveSettings();

					this.buttonsControlMacros.Clear();
					this.buttonsControlMacros.SetButtons(GetButtons());
				};
				popupContainerEdit1.CloseUp += closeUpHandler;

				popupContainerEdit1.PopupFormAdjustedMinSize(rtb.MinimumSize);
				popupContainerEdit1.PopupControl = pcc;
			}
		}

		/// <summary>
		/// Opens HKCU\SOFTWARE\RalsaRex\CwMacros, creating the parent key and then the subkey when
		/// they are missing. Returns null on any exception, and callers then skip load or save.
		/// </summary>
		public static RegistryKey GetRegistryKey(bool writable = false)
		{
			// The key returned by CreateSubKey is writable whatever the argument was.
			RegistryKey rk;
			try
			{
				rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\RalsaRex", writable);
				if (rk == null)
					rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\RalsaRex");
				if (rk != null)
				{
					// The parent key is opened only to make sure it exists, then closed before the
					// subkey is opened.
					rk.Close();
					rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\RalsaRex\\CwMacros", writable);
					if (rk == null)
						rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\RalsaRex\\CwMacros");
				}
			}
			catch (Exception ex)
			{
				rk = null;
			}
			return rk;
		}

		/// <summary>
		/// Returns false instead of throwing, for example when the key was opened read-only or is
		/// null.
		/// </summary>
		public static bool RegSetValue(RegistryKey key, string name, object value)
		{
			try
			{
				key.SetValue(name, value);
				return true;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns null both when reading fails and when the name is absent, so callers keep their
		/// current value in either case.
		/// </summary>
		public static object RegGetValue(RegistryKey key, string name)
		{
			try
			{
				return key.GetValue(name);
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns true as soon as the key opens, even if some writes fail. The bool settings go
		/// through SetValue as strings ("True"/"False"), while TypingDelay is an int.
		/// </summary>
		public static bool SaveSettings()
		{
			RegistryKey rk = GetRegistryKey(true);
			if (rk != null)
			{
				RegSetValue(rk, "SendOnSpace", SendOnSpace);
				RegSetValue(rk, "SendOnKeypress", SendOnKeypress);
				RegSetValue(rk, "TypingDelay", TypingDelay);
				RegSetValue(rk, "FollowRemoteCwSpeed", FollowRemoteCwSpeed);

				RegSetValue(rk, "MacroF1", MacroF1);
				RegSetValue(rk, "MacroF2", MacroF2);
				RegSetValue(rk, "MacroF3", MacroF3);
				RegSetValue(rk, "MacroF4", MacroF4);
				RegSetValue(rk, "MacroF5", MacroF5);
				RegSetValue(rk, "MacroF6", MacroF6);
				RegSetValue(rk, "MacroF7", MacroF7);
				RegSetValue(rk, "MacroF8", MacroF8);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Each value is read on its own; a missing value leaves the static unchanged. Values are
		/// converted from their string form with ToBool and ToInt.
		/// </summary>
		public static bool ReadSettings()
		{
			RegistryKey rk = GetRegistryKey(false);
			if (rk != null)
			{
				object o;
				o = RegGetValue(rk, "SendOnSpace");
				if (o != null)
					SendOnSpace = o.ToString().ToBool();

				o = RegGetValue(rk, "SendOnKeypress");
				if (o != null)
					SendOnKeypress = o.ToString().ToBool();

				o = RegGetValue(rk, "TypingDelay");
				if (o != null)
					TypingDelay = o.ToString().ToInt();

				o = RegGetValue(rk, "FollowRemoteCwSpeed");
				if (o != null)
					FollowRemoteCwSpeed = o.ToString().ToBool();

				o = RegGetValue(rk, "MacroF1");
				if (o != null)
					MacroF1 = o.ToString();

				o = RegGetValue(rk, "MacroF2");
				if (o != null)
					MacroF2 = o.ToString();

				o = RegGetValue(rk, "MacroF3");
				if (o != null)
					MacroF3 = o.ToString();

				o = RegGetValue(rk, "MacroF4");
				if (o != null)
					MacroF4 = o.ToString();

				o = RegGetValue(rk, "MacroF5");
				if (o != null)
					MacroF5 = o.ToString();

				o = RegGetValue(rk, "MacroF6");
				if (o != null)
					MacroF6 = o.ToString();

				o = RegGetValue(rk, "MacroF7");
				if (o != null)
					MacroF7 = o.ToString();

				o = RegGetValue(rk, "MacroF8");
				if (o != null)
					MacroF8 = o.ToString();

				return true;
			}
			return false;
		}
	}
}
