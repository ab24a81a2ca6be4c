/*
 * Handles the command traffic for one connection of the server. It reads a command in the chosen
 * version's framing, answers get and set commands against the radio, and writes the reply in the
 * same framing. Version 4 uses ASCII lines ended by a newline. Versions 5 and 6 use a packet whose
 * first four bytes give its total length, followed by fixed header bytes and a UTF-16
 * little-endian string. ProcessCommand is called after each read; it strips the context marker,
 * answers each tab-separated subcommand and joins the answers with tabs, while per-instance flags
 * link ky-command keying with the next TX button command.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Reflection;
using RalsaRex.RCF;

namespace RalsaRex.VSP
{
    public class VirtualHrdIpServerClient
    {
        #region Vars
        private char[] trimNewLines = new char[] { '\n', '\r', '\n' };
        private char[] trimBrackets = new char[] { '}', '{' };
        private VirtualHrdIpServer.EmulateVersion _version;
        /// <summary>
        /// Set when keying text or "@" arrives and cleared by "@$@"; while it is set, "@$@" forces
        /// the reply "1".
        /// </summary>
        private volatile bool kyBufferStoppedNotfier = false;
        /// <summary>
        /// Set when keying text is sent, so that the next TX button command whose value is not true
        /// is answered OK without reaching the radio.
        /// </summary>
        private volatile bool kyKeyingStartedIgnoreTxSetOnce = false;
        private DateTime kyBufferExpectedFinish = DateTime.Now;
        #endregion

        public VirtualHrdIpServerClient(VirtualHrdIpServer.EmulateVersion version)
        {
            _version = version;
        }      

        #region HRD v4
        /// <summary>
        /// Reads one byte at a time until a newline, the end of the stream, maxLength characters or
        /// a disconnect, then trims CR and LF from both ends. Each byte becomes one char, so only
        /// single-byte text comes through unchanged. Example: the bytes of "get id\r\n" give "get
        /// id". A 600-byte line with maxLength 512 returns its first 512 characters and leaves the
        /// rest for the next call.
        /// </summary>
        public string ReadLine(TcpClient client, int maxLength)
        {
            StringBuilder received = new StringBuilder();
            NetworkStream stream = client.GetStream();
            bool keepGoing = true;
            try
            {
                while ((!received.ToString().EndsWith("\n")) && keepGoing && client.Connected)
                {
                    if (received.Length >= maxLength)
                    {
                        return received.ToString().Trim(this.trimNewLines);
                    }

                    // A failing read is ignored, and the loop tries again while the client still
                    // reports connected.
                    try
                    {
                        int byt = stream.ReadByte();
                        if (byt > -1)
                        {
                            received.Append((char)byt);
                        }
                        else
                        {
                            keepGoing = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return received.ToString().Trim(this.trimNewLines);
        }
        #endregion

        #region HRD V5/V6
        /// <summary>
        /// Reads one packet: a four-byte length in the machine's byte order that counts the length
        /// field itself, then the rest in chunks of at most 4096 bytes. Returns "" when the header
        /// cannot be read in full or the length is under 4. A zero byte is appended before
        /// decoding, which adds one more zero to the run that GetLength_HRD5 looks for.
        /// </summary>
        public string ReadLine_HRD5(TcpClient client)
        {
            bool keepGoing = true;
            byte[] b = new byte[4];
            int len = 0;
            int received = 0;
            while (keepGoing && client.Connected)
            {
                received = 0;
                try
                {
                    received = client.Client.Receive(b, 4, SocketFlags.None);
                }
                catch (Exception)
                {
                    received = -1;
                }
                if (received == 4)
                {
                    // Example: a header value of 40 leaves 36 bytes to read after the four already
                    // taken.
                    len = BitConverter.ToInt32(b, 0) - 4;
                    if (len < 0)
                    {
                        return "";
                    }
                    using (MemoryStream payload = new MemoryStream())
                    {
                        Byte[] chunk = new Byte[4096];
                        int remaining = len;
                        while (remaining > 0)
                        {
                            received = client.Client.Receive(chunk, 0, Math.Min(chunk.Length, remaining), SocketFlags.None);
                            if (received <= 0)
                            {
                                // A receive that returns 0 stops the loop, and whatever arrived is
                                // still decoded; an exception here goes to the caller.
                                break;
                            }
                            payload.Write(chunk, 0, received);
                            remaining -= received;
                        }
                        payload.WriteByte(0);
                        return GetString_HRD5(payload.ToArray());
                    }
                }
                else
                {
                    keepGoing = false;
                }
            }
            return "";
        }

        /// <summary>
        /// Chooses the reply framing to match how the command was read; returns true when the
        /// socket accepted at least one byte.
        /// </summary>
        private bool Send(TcpClient client, string data)
        {
            switch (_version)
            {
                case VirtualHrdIpServer.EmulateVersion.v4:
                    return Send_HRD4(client, data);
                case VirtualHrdIpServer.EmulateVersion.v5:
                case VirtualHrdIpServer.EmulateVersion.v6:
                    return Send_HRD5(client, data);
            }
            return false;
        }
        private bool Send_HRD4(TcpClient client, string data)
        {
            return ((client.Client.Send(System.Text.Encoding.ASCII.GetBytes(data + "\n")) > 0) ? true : false);
        }
        private bool Send_HRD5(TcpClient client, string data)
        {
            return ((client.Client.Send(GetBytes_HRD5(data)) > 0) ? true : false);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Names travel inside space-separated commands with '~' in place of spaces; this method
        /// and the next convert between the two forms.
        /// </summary>
        public string EscapeSpaces(string data)
        {
            return data.Replace(" ", "~");
        }

        public string UnEscapeSpaces(string data)
        {
            return data.Replace("~", " ");
        }

        /// <summary>
        /// Counts bytes from index 13 until the current index and both its neighbours are zero,
        /// then returns that count. A run of three is needed because ASCII-range UTF-16 text has a
        /// zero byte after every character. Example: if bytes 12 to 17 are 'i',0,'d',0,0,0, indices
        /// 13, 14 and 15 are counted and the scan stops at 16, returning 3.
        /// </summary>
        public int GetLength_HRD5(byte[] buffer)
        {
            int index = 0;
            try
            {
                for (int I = 0; I < buffer.Length; I++)
                {
                    // The upper bound keeps buffer[I + 1] inside the array.
                    if (I > 12 && I < buffer.Length - 1)
                    {
                        if (buffer[I] == 0x00 && buffer[I + 1] == 0x00 && buffer[I - 1] == 0x00)
                        {
                            return index;
                        }
                        else
                        {
                            index++;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return index;
        }
        
        /// <summary>
        /// Skips the first 12 payload bytes, which match bytes 4 to 15 of a packet built by
        /// GetBytes_HRD5. It then decodes len + 1 bytes from index 12 as UTF-16 little-endian. With
        /// the example in GetLength_HRD5, len is 3, so bytes 12 to 15 decode to "id". Returns "" if
        /// anything throws.
        /// </summary>
        public string GetString_HRD5(byte[] buffer)
        {
            try
            {
                int index = 0;
                int len = GetLength_HRD5(buffer);
                byte[] newbyte = new byte[len + 1];
                for (int I = 0; I < buffer.Length; I++)
                {
                    if (I > 11 && index <= len)
                    {
                        newbyte[index] = buffer[I];
                        index++;
                    }
                }
                // Trims whitespace first, then any remaining CR or LF.
                return Encoding.Unicode.GetString(newbyte).Trim().Trim(this.trimNewLines);
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Builds a packet: four bytes of total length, eight fixed bytes, four zero bytes, the
        /// UTF-16 text from index 16, then zero padding. Example: "OK" is 4 bytes of text, so len =
        /// 15 + 4 + 6 = 25; bytes 16 to 19 hold the text and bytes 20 to 24 stay zero. Returns an
        /// empty array if anything throws.
        /// </summary>
        public byte[] GetBytes_HRD5(string command)
        {
            try
            {
                UnicodeEncoding enc = new UnicodeEncoding();
                byte[] buffer = new byte[enc.GetByteCount(command)];
                buffer = enc.GetBytes(command);
                // calculate length (address 0 - 3)
                int index = 0;
                // the len value is 15 + length of command string + 6 trailing bytes
                int len = 15 + enc.GetByteCount(command) + 6;
                byte[] bufferOut = new byte[len];
                // BitConverter writes len in the machine's byte order, the same order in which
                // ReadLine_HRD5 reads it.
                Array.Copy(BitConverter.GetBytes(len), 0, bufferOut, 0, 4);

                // now add the static bytes
                bufferOut[4] = 0xCD; // begin static packet
                bufferOut[5] = 0xAB;
                bufferOut[6] = 0x34;
                bufferOut[7] = 0x12;
                bufferOut[8] = 0x34;
                bufferOut[9] = 0x12;
                bufferOut[10] = 0xCD;
                bufferOut[11] = 0xAB; // end static packet
                bufferOut[12] = 0x00;
                bufferOut[13] = 0x00;
                bufferOut[14] = 0x00;
                bufferOut[15] = 0x00;

                index = 0;
                for (int I = 0; I < bufferOut.Length; I++)
                {
                    if (I > 15 && index < buffer.Length)
                    {
                        bufferOut[I] =  buffer[index];
                        index++;
                    }
                }
                return bufferOut;
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }
        #endregion

        /// <summary>
        /// Removes every "[context] " marker, so with context 1 "[1] get frequency" becomes "get
        /// frequency". It then routes by a case-insensitive "get " or "set " start and answers
        /// anything else with "UNKNOWN". message is non-empty only after a set button-select part.
        /// </summary>
        public void ProcessCommand(RalsaRex.RCF.IRadio radio, TcpClient client, int context, string data, out string message)
        {
            message = "";
            data = data.Replace("[" + context.ToString() + "] ", "");
            if (data.ToLower().StartsWith("get "))
            {
                Send(client, ProcessGetCommand(radio, client, data, out message));
                return;
            }
            if (data.ToLower().StartsWith("set "))
            {
                Send(client, ProcessSetCommand(radio, client, data, out message));
                return;
            }
            Send(client, "UNKNOWN");
        }

        /// <summary>
        /// Answers each tab-separated part in order; for example, "get id\tget radios" gives
        /// "RCForb", a tab, then "1:" and the radio name. Matching is by case-insensitive prefix,
        /// so a longer name must be tested before any name that is its prefix, as "get radios" is
        /// before "get radio".
        /// </summary>
        private string ProcessGetCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string command, out string message)
        {
            message = "";
            StringBuilder toSend = new StringBuilder();
            int index = 0;

            foreach (string data in command.Split(new char[] { '\t' }))
            {
                if (index > 0)
                {
                    toSend.Append("\t");
                }
                if (data.ToLower().StartsWith("get id"))
                {
                    toSend.Append("RCForb");
                }
                else if (data.ToLower().StartsWith("get version"))
                {
                    // Reports this assembly's version number.
                    toSend.Append(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                }
                else if (data.ToLower().StartsWith("get context"))
                {
                    toSend.Append("1");
                }
                else if (data.ToLower().StartsWith("get radios"))
                {
                    toSend.Append("1:" + _radio.GetName());
                }
                else if (data.ToLower().StartsWith("get radio"))
                {
                    toSend.Append(_radio.GetName());
                }
                else if (data.ToLower().StartsWith("get buttons"))
                {
                    toSend.Append(_radio.RadioState().GetButtons());
                }
                else if (data.ToLower().StartsWith("get dropdowns"))
                {
                    toSend.Append(_radio.RadioState().GetDropdowns());
                }
                else if (data.ToLower().StartsWith("get sliders"))
                {
                    toSend.Append(_radio.RadioState().GetSliders());
                }
                else if (data.ToLower().StartsWith("get frequency"))
                {
                    // A VFO A value that is empty or all zeros is answered "1000".
                    if (_radio.RadioState().GetFrequencyA().Trim('0').Length > 0)
                    {
                        toSend.Append(_radio.RadioState().GetFrequencyA());
                    }
                    else
                    {
                        toSend.Append("1000");
                    }
                }
                else if (data.ToLower().StartsWith("get frequencies"))
                {
                    // Answers "A-B" when VFO B holds a nonzero value, "A-0" when only A does, and
                    // otherwise "0-0".
                    if (!_radio.RadioState().GetFrequencyB().IsEmpty(false) && _radio.RadioState().GetFrequencyB().Trim('0').Length > 0)
                    {
                        toSend.Append(_radio.RadioState().GetFrequencyA() + "-" + _radio.RadioState().GetFrequencyB());
                    }
                    else if (_radio.RadioState().GetFrequencyA().Trim('0').Length > 0)
                    {
                        toSend.Append(_radio.RadioState().GetFrequencyA() + "-0");
                    }
                    else
                    {
                        toSend.Append("0-0");
                    }
                }
                else if (data.ToLower().StartsWith("get vfo-count"))
                {
                    // Reports two VFOs only when B holds a nonzero value; both other branches give
                    // 1.
                    if (!_radio.RadioState().GetFrequencyB().IsEmpty(false) && _radio.RadioState().GetFrequencyB().Trim('0').Length > 0)
                    {
                        toSend.Append("2");
                    }
                    else if (_radio.RadioState().GetFrequencyA().Trim('0').Length > 0)
                    {
                        toSend.Append("1");
                    }
                    else
                    {
                        toSend.Append("1");
                    }
                }
                else if (data.ToLower().StartsWith("get smeter-main"))
                {
                    toSend.Append(_radio.RadioState().GetMeter("smeter"));
                }
                else if (data.ToLower().StartsWith("get smeter-sub"))
                {
                    toSend.Append(_radio.RadioState().GetMeter("smeterb"));
                }
                else if (data.ToLower().StartsWith("get button-select "))
                {
                    // The name after the prefix has each '~' turned back into a space before the
                    // lookup.
                    toSend.Append(_radio.RadioState().GetButton(UnEscapeSpaces(data.Substring("get button-select ".Length))));
                }
                else if (data.ToLower().StartsWith("get dropdown-text "))
                {
                    // The name also has surrounding braces removed and is echoed in front of the
                    // value.
                    toSend.Append(UnEscapeSpaces(data.Substring("get dropdown-text ".Length).Trim(this.trimBrackets)) + ": " + _radio.RadioState().GetDropdown(UnEscapeSpaces(data.Substring("get dropdown-text ".Length).Trim(this.trimBrackets)))); // outputs in format -----> dropdownname: value
                }
                else if (data.ToLower().StartsWith("get dropdown-list "))
                {
                    toSend.Append(_radio.RadioState().GetList(UnEscapeSpaces(data.Substring("get dropdown-list ".Length).Trim(this.trimBrackets)))); // outputs in format -----> item1,item2,item3,item4 ------> ( optionally ----> *,item1,item2,item3,item4 )
                }
                else if (data.ToLower().StartsWith("get slider-pos "))
                {
                    string sliderName;
                    // Skips the prefix, the radio name and one separator character to reach the
                    // slider name. Example: with a four-character radio name, the slider name
                    // starts at 15 + 4 + 1 = 20, and a shorter command is answered "0,0".
                    int length = "get slider-pos ".Length + _radio.GetName().Length + 1;
                    if (data.Length >= length)
                    {
                        sliderName = UnEscapeSpaces(data.Substring(length).Trim(this.trimBrackets));
                        toSend.Append(_radio.RadioState().GetSlider(sliderName) + "," + _radio.RadioState().GetSlider(sliderName)); // first value will be position , second is described by HRD as CAT text whatever that means
                    }
                    else
                    {
                        toSend.Append("0,0");
                    }
                }
                else if (data.ToLower().StartsWith("get slider-range "))
                {
                    string sliderName;
                    // Uses the same offset rule as slider-pos; a command too short to hold a
                    // slider name is answered "0,1,0".
                    int length = "get slider-range ".Length + _radio.GetName().Length + 1;
                    if (data.Length >= length)
                    {
                        sliderName = UnEscapeSpaces(data.Substring(length).Trim(this.trimBrackets));
                        toSend.Append(_radio.RadioState().GetRange(sliderName)); // first value will be minimum value, second will be maximum value, third will be step amount between increments.
                    }
                    else
                    {
                        toSend.Append("0,1,0");
                    }
                }
                else if (data.ToLower().StartsWith("get logbookupdates"))
                {
                    // Always answered "0", as is user-active below.
                    toSend.Append("0");
                }
                else if (data.ToLower().StartsWith("get user-active"))
                {
                    toSend.Append("0");
                }
                else
                {
                    // Each unmatched part gets its own "UNKNOWN" field, so the other parts are
                    // still answered.
                    toSend.Append("UNKNOWN");
                }
                index++;
            }
            return toSend.ToString().TrimEnd(new char[] { '\t' });
        }

        /// <summary>
        /// Handles each tab-separated part. Unrecognised parts, and block, unblock and password,
        /// are all answered "OK". A frequency part that is invalid or equal to the current value
        /// appends nothing, which leaves an empty field.
        /// </summary>
        private string ProcessSetCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string command, out string message)
        {
            message = "";
            StringBuilder toSend = new StringBuilder();
            int index = 0;

            foreach (string data in command.Split(new char[] {'\t'}))
            {
                if (index > 0)
                {
                    toSend.Append("\t");
                }

                if (data.ToLower().StartsWith("set frequency-hz "))
                {
                    // 17 is the length of "set frequency-hz ", and only the first space-separated
                    // word is checked. Example: "set frequency-hz 7074000" sets A only if that
                    // value passes IsValidFrequency and differs from the current A.
                    string[] value = data.Substring(17).Trim().TrimEnd(new char[] { '\r' }).TrimEnd(new char[] { '\n' }).TrimEnd(new char[] { '\t' }).Split(new char[] { ' ' });
                    if (value[0].IsValidFrequency() && _radio.RadioState().GetFrequencyA() != value[0])
                    {
                        toSend.Append(ProcessSetFrequencyCommand(_radio, client, data));
                    }
                }
                else if (data.ToLower().StartsWith("set frequencies-hz "))
                {
                    // Offset 19 is the length of "set frequencies-hz "; value[1] is only read
                    // when a second value exists.
                    string[] value = data.Substring(19).Trim().TrimEnd(new char[] { '\r' }).TrimEnd(new char[] { '\n' }).TrimEnd(new char[] { '\t' }).Split(new char[] { ' ' });
                    if (value[0].IsValidFrequency() && _radio.RadioState().GetFrequencyA() != value[0])
                    {
                        toSend.Append(ProcessSetFrequencyCommand(_radio, client, "set frequency-hz " + value[0]));
                    }
                    // B changes only when the radio already reports a nonzero B, so a radio that
                    // reports an empty or zero B never gets SetFrequencyB here.
                    if (value.Length > 1 && value[1].IsValidFrequency() && _radio.RadioState().GetFrequencyB() != value[1] && !_radio.RadioState().GetFrequencyB().IsEmpty(false) && _radio.RadioState().GetFrequencyB().Trim('0').Length > 0)
                    {
                        toSend.Append(ProcessSetFrequencyBCommand(_radio, client, "set frequency-hz " + value[1]));
                    }
                }
                else if (data.ToLower().StartsWith("set button-select "))
                {
                    // Hands the raw command back as message, so the server raises every
                    // button-select command through its Error event.
                    message = data;
                    toSend.Append(ProcessSetButtonCommand(_radio, client, data));
                }
                else if (data.ToLower().StartsWith("set dropdown "))
                {
                    toSend.Append(ProcessSetDropdownCommand(_radio, client, data));
                }
                else if (data.ToLower().StartsWith("set slider-pos "))
                {
                    toSend.Append(ProcessSetSliderCommand(_radio, client, data));
                }
                else if (data.ToLower().StartsWith("set ky-command "))
                {
                    toSend.Append(ProcessSetKyCommand(_radio, client, data));
                }
                else if (data.ToLower().StartsWith("set block"))
                {
                    toSend.Append("OK");
                }
                else if (data.ToLower().StartsWith("set unblock"))
                {
                    toSend.Append("OK");
                }
                else if (data.ToLower().StartsWith("set password "))
                {
                    toSend.Append("OK");
                }
                else
                {
                    toSend.Append("OK");
                }
                index++;
            }
            return toSend.ToString().TrimEnd(new char[] { '\t' });
        }

        /// <summary>
        /// Takes the text between the first '{' and the first '}' as keying text and parses what
        /// follows that '}' as a timeout. Example: "set ky-command {CQ} 5" sends "CQ" as the CW
        /// message and, if the timeout parses to 5, replies "0". With no '}', nothing happens and
        /// the reply is "1".
        /// </summary>
        private string ProcessSetKyCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string data)
        {
            int newTimeout = 0;
            string[] words = data.Split(new char[] { '}' });
            if (words.Length > 1)
            {
                newTimeout = words[1].Trim().ToInt();

                int leftBr = data.IndexOf('{') + 1;
                int rightBr = data.IndexOf('}');
                int length = rightBr - leftBr;
                // leftBr > 0 means a '{' was found; length > 0 rejects "{}" and a '}' that comes
                // before the '{'.
                if (leftBr > 0 && rightBr > 0 && length > 0 && length < data.Length)
                {
                    data = data.Substring(leftBr, length);
                    // "@" presses Stop only when the radio reports a Stop button.
                    if (data == "@")
                    {
                        kyBufferStoppedNotfier = true;
                        if (_radio.RadioState().GetButton("Stop") != null)
                        {
                            _radio.SetButton("Stop", "1"); // First push stop button because in a CW_String it buffer messages.
                        }
                    }
                    else if (data == "@$@")
                    {
                        // "@$@" after keying text or "@" clears the flag and forces the reply "1"
                        // whatever the timeout.
                        if (kyBufferStoppedNotfier)
                        {
                            kyBufferStoppedNotfier = false;
                            newTimeout = 0;
                        }
                    }
                    else
                    {
                        kyBufferStoppedNotfier = true; // Turn on flag
                        kyKeyingStartedIgnoreTxSetOnce = true; // Dont respond to the usual

                        // The text is sent only when GetMessage("CW") returns a value.
                        if (_radio.RadioState().GetMessage("CW") != null)
                        {
                            _radio.SetMessage("CW", data);
                        }
                    }
                }
            }
            // Replies "0" for a positive timeout and "1" otherwise.
            return ((newTimeout > 0) ? "0" : "1");
        }

        /// <summary>
        /// Expects the "set frequency-hz " prefix, which ProcessSetCommand supplies. It sets VFO A
        /// to the rest as given and replies OK, or FAIL when nothing follows.
        /// </summary>
        private string ProcessSetFrequencyCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string data)
        {
            data = data.Substring("set frequency-hz ".Length);
            if (data.Length > 0)
            {
                string VFOA = data;
                _radio.SetFrequencyA(VFOA);
                return "OK";
            }
            else
            {
                // Data error
                return "FAIL";
            }
        }
         
        /// <summary>
        /// Works like the VFO A version; ProcessSetCommand rebuilds the B value with the
        /// frequency-hz prefix so that both use one offset.
        /// </summary>
        private string ProcessSetFrequencyBCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string data)
        {
            data = data.Substring("set frequency-hz ".Length);
            if (data.Length > 0)
            {
                string VFOB = data;
                _radio.SetFrequencyB(VFOB);
                return "OK";
            }
            else
            {
                // Data error
                return "FAIL";
            }
        }

        /// <summary>
        /// Expects "name value". The name, with '~' read as spaces, is matched case-insensitively
        /// against the radio's buttons and then set to the value. An unknown name is answered OK
        /// without any change, and a missing value gives FAIL.
        /// </summary>
        private string ProcessSetButtonCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string data)
        {
            data = data.Substring("set button-select ".Length);
            if (data.Length > 0)
            {
                string[] strings = data.Split(new char[] { ' ' });
                if (strings.Length > 1)
                {
                    string itemName;
                    if (GetButtonNameFromLowerString(_radio, UnEscapeSpaces(strings[0]), out itemName))
                    {
                        // A TX value that converts to true clears the ignore flag first, so the
                        // skip below applies only to a TX command that is not true, and only once
                        // after keying text. Example: after "{CQ}", "set button-select TX 0" is
                        // answered OK without reaching the radio, and the next such command is
                        // sent.
                        if (itemName == "TX" && RCF.Extensions.ToBool(strings[1]))
                        {
                            kyKeyingStartedIgnoreTxSetOnce = false;
                        }

                        if (itemName == "TX" && kyKeyingStartedIgnoreTxSetOnce)
                        {
                            // This is a return from a TXSet Off that will immediatly rekey on  HRD.
                            kyKeyingStartedIgnoreTxSetOnce = false;
                            return "OK";
                        }
                        _radio.SetButton(itemName, strings[1]);
                        return "OK";
                    }
                    else
                    {
                        return "OK";
                    }
                }
            }
            return "FAIL";
        }

        /// <summary>
        /// Has the same shape as the button handler, but the value also has each '~' turned back
        /// into a space before SetDropdown.
        /// </summary>
        private string ProcessSetDropdownCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string data)
        {
            data = data.Substring("set dropdown ".Length);
            if (data.Length > 0)
            {
                string[] strings = data.Split(new char[] { ' ' });
                if (strings.Length > 1)
                {
                    string itemName;
                    if (GetDropdownNameFromLowerString(_radio, UnEscapeSpaces(strings[0]), out itemName))
                    {
                        _radio.SetDropdown(itemName, UnEscapeSpaces(strings[1]));
                        return "OK";
                    }
                    else
                    {
                        return "OK";
                    }
                }
            }
            return "FAIL";
        }

        /// <summary>
        /// Expects at least three words: the second is the slider name and the third the value, and
        /// the first is ignored. It replies with the value whether or not the name is known, and
        /// with FAIL when there are fewer than three words.
        /// </summary>
        private string ProcessSetSliderCommand(RalsaRex.RCF.IRadio _radio, TcpClient client, string data)
        {
            data = data.Substring("set slider-pos ".Length);
            if (data.Length > 0)
            {
                string[] strings = data.Split(new char[] { ' ' });
                if (strings.Length > 2)
                {
                    string itemName;
                    if (GetSliderNameFromLowerString(_radio, UnEscapeSpaces(strings[1]), out itemName))
                    {
                        _radio.SetSlider(itemName, strings[2]);
                        return strings[2];
                    }
                    else
                    {
                        return strings[2];
                    }
                }
            }
            return "FAIL";
        }
        
        /// <summary>
        /// Maps a name to its exact spelling in the radio's comma-separated button list by
        /// case-insensitive comparison. The first match wins, and realName is "" when nothing
        /// matches.
        /// </summary>
        private bool GetButtonNameFromLowerString(RalsaRex.RCF.IRadio radio, string item, out string realName )
        {
            realName = "";
            foreach (string search in radio.RadioState().GetButtons().Split(new char[] {','}))
            {
                if (search.ToLower() == item.ToLower())
                {
                    realName = search;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same lookup to the dropdown list.
        /// </summary>
        private bool GetDropdownNameFromLowerString(RalsaRex.RCF.IRadio radio, string item, out string realName)
        {
            realName = "";
            foreach (string search in radio.RadioState().GetDropdowns().Split(new char[] { ',' }))
            {
                if (search.ToLower() == item.ToLower())
                {
                    realName = search;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same lookup to the slider list.
        /// </summary>
        private bool GetSliderNameFromLowerString(RalsaRex.RCF.IRadio radio, string item, out string realName)
        {
            realName = "";
            foreach (string search in radio.RadioState().GetSliders().Split(new char[] { ',' }))
            {
                if (search.ToLower() == item.ToLower())
                {
                    realName = search;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same lookup to the list returned by GetMessages.
        /// </summary>
        private bool GetMessageNameFromLowerString(RalsaRex.RCF.IRadio radio, string item, out string realName)
        {
            realName = "";
            foreach (string search in radio.RadioState().GetMessages().Split(new char[] { ',' }))
            {
                if (search.ToLower() == item.ToLower())
                {
                    realName = search;
                    return true;
                }
            }
            return false;
        }
    }
}
