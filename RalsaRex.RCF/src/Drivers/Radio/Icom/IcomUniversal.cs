/*
 * Controls an Icom transceiver over the CI-V serial protocol and mirrors its settings into a
 * shared RadioState. The constructor reads the CI-V address and line settings from the
 * configuration. Connect then checks power, reads the frequency, band limits and model, and starts
 * SerialDataThread. That thread first runs DiscoverControls, which registers only the controls the
 * radio answers. It then alternates between draining incoming frames through ProcessCommand and
 * ParseSerialData and sending one Poll step when the line is idle. Client calls such as SetButton,
 * SetDropdown and SetSlider build frames and send them through SafeSend, which parks the serial
 * thread first.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using RalsaRex.RCF;

namespace RalsaRex.RCF.Drivers.Radio.Icom
{
    /// <summary>
    /// Every frame built here follows the CI-V layout: FE FE, radio address, controller address E0,
    /// command, optional sub-command and data, then FD, as the Ic-735 layout in ParseFreq shows.
    /// Replies come back with the two addresses swapped. Because the bus is shared, the radio also
    /// echoes each request before answering, which is why several reads count or skip a leading
    /// echo of the request's own length.
    /// </summary>
    public class IcomUniversal : IRadioDriver
    {
        /// <summary>
        /// All serial traffic passes through this one port object. After connection, unsolicited
        /// data is read by SerialDataThread. Other threads write through SafeSend or
        /// SafeSendAndRead, which make the two sides take turns on the port.
        /// </summary>
        private IComPort _port;
        /// <summary>
        /// Shared between client calls and the serial thread. Throughout the driver, a button,
        /// dropdown, list or slider whose value is empty means a control the radio does not have.
        /// That is how the results of discovery decide what polling, parsing and the lock, power
        /// and VFO checks touch later.
        /// </summary>
        private RadioState get_state;

        /// <summary>
        /// Volatile because SerialDataThread reads it as its loop condition while Connect and
        /// Disconnect write it from the caller's thread. Clearing it is the only way the loop is
        /// told to end.
        /// </summary>
        private volatile bool _isConnected;
        /// <summary>
        /// Reported through IsDataFlowing. It is set by Connect and whenever frames arrive, and
        /// cleared by the serial loop after a data-flow timeout or by Disconnect.
        /// </summary>
        private volatile bool _isDataFlow;


        //Serial Data Thread
        private Thread serialThread;
        /// <summary>
        /// All four semaphores have a maximum count of one and act as wake-up signals. Every
        /// Release is guarded by CurrentCount == 0, because releasing a full SemaphoreSlim throws.
        /// This one wakes the serial loop early. It is released by the DataAvailable handler and by
        /// PauseSerialDataThread, and the loop waits on it for 10 ms or 2 s depending on its state.
        /// </summary>
        private SemaphoreSlim serialDataWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Released by the serial loop after each drain of incoming frames and by
        /// ResumeSerialDataThread, in both cases only when its count is zero.
        /// </summary>
        private SemaphoreSlim serialReadWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Handshake from the serial thread to a writer. PauseSerialDataThread waits on it, and the
        /// loop releases it once it reaches the paused branch, so the writer only uses the port
        /// while the loop is parked.
        /// </summary>
        private SemaphoreSlim serialPollWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// The loop waits on this while paused. ResumeSerialDataThread releases it so the loop goes
        /// back to reading and polling.
        /// </summary>
        private SemaphoreSlim serialSendWait = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Set by PauseSerialDataThread and cleared by ResumeSerialDataThread. The loop checks it
        /// only after finding no data waiting, so incoming frames are drained before a writer gets
        /// the port.
        /// </summary>
        private volatile bool pauseSerialDataThread;

        //Dynamic Polling
        private int iPoll = 0;
        /// <summary>
        /// Frequency limits in Hz, used by IsSafeFrequency for both outgoing and parsed
        /// frequencies, inclusive at both ends. The wide constructor values are replaced by
        /// GetFrequencyLimits during Connect, and then possibly again by GetRadioModel for models
        /// with fixed ranges.
        /// </summary>
        private int maxFreq = 0;
        private int minFreq = 0;
        /// <summary>
        /// Kept from Connect so TurnRadioOn can choose its FE preamble length from the link speed.
        /// </summary>
        private int ConnectedBaudRate;

        //Commands
        public class Commands
        {
            /// <summary>
            /// Asks for the radio's ID. With the 7-byte echo and the 8-byte reply, a full answer is
            /// 15 bytes. Index 11 holds the reply's command byte, which is FA when the radio
            /// refuses. Index 13 holds the model byte that is compared against the Model constants.
            /// </summary>
            public static byte[] getModel = { 0xFE, 0xFE, 0x6E, 0xE0, 0x19, 0x00, 0xFD };

            public static byte[] turnOffCivXcv = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x42, 0x00, 0xFD };
            public static byte[] SendCollision = { 0xFC, 0xFC, 0xFC, 0xFC, 0xFC };
            /// <summary>
            /// Band-edge query read by GetFrequencyLimits. A 23-byte answer is the 6-byte echo, a
            /// 5-byte reply header, two 5-byte BCD frequencies joined by 2D, and a closing FD.
            /// </summary>
            public static byte[] getBandEdges = { 0xFE, 0xFE, 0x6E, 0xE0, 0x02, 0xFD };

            //VFO
            public static byte[] setVFOMode = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xFD };
            public static byte[] setEqlMainSub = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xB1, 0xFD };
            public static byte[] setExchgVfo = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xB0, 0xFD };
            public static byte[] setSelectMain = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xD0, 0xFD };
            public static byte[] setSelectSub = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xD1, 0xFD };
            public static byte[] setEqlVfo = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xA0, 0xFD };
            /// <summary>
            /// setVfoA and setVfoB select a VFO on radios with an A/B pair. setSelectMain and
            /// setSelectSub do the same on main/sub radios. Which pair is sent depends on whether
            /// discovery created a Main button.
            /// </summary>
            public static byte[] setVfoA = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0x00, 0xFD };
            public static byte[] setVfoB = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0x01, 0xFD };

            /// <summary>
            /// Frequency read. The reply carries the frequency as BCD after the command byte, least
            /// significant byte first. ParseFreq decodes it during polling, and ReadFrequency
            /// decodes it during connection and power-on.
            /// </summary>
            public static byte[] getFreq = { 0xFE, 0xFE, 0x6E, 0xE0, 0x03, 0xFD };

            //Meters
            public static byte[] getSmeterA = { 0xFE, 0xFE, 0x6E, 0xE0, 0x15, 0x02, 0xFD };
            /// <summary>
            /// Meter queries under command 15. DiscoverControls probes each of them. The answers
            /// set the Has...Meter flags and decide which entries appear in the Tx Meter list, and
            /// PollMeters only sends the ones whose flag is set.
            /// </summary>
            public static byte[] getALCmeter = { 0xFE, 0xFE, 0x6E, 0xE0, 0x15, 0x13, 0xFD };
            public static byte[] getSWRmeter = { 0xFE, 0xFE, 0x6E, 0xE0, 0x15, 0x12, 0xFD };
            public static byte[] getPOmeter = { 0xFE, 0xFE, 0x6E, 0xE0, 0x15, 0x11, 0xFD };
            public static byte[] getCOMPmeter = { 0xFE, 0xFE, 0x6E, 0xE0, 0x15, 0x14, 0xFD };

            //Icom Sliders
            public static byte[] getSldrNB = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x12, 0xFD };
            /// <summary>
            /// Level queries under command 14, one per slider sub-command. SetHex14Slider writes
            /// the same sub-command bytes, and ParseSerialData routes the replies to sliders by
            /// them.
            /// </summary>
            public static byte[] getSldrNR = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x06, 0xFD };
            public static byte[] getSldrMNF = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x0D, 0xFD };
            public static byte[] getSldrPBTOutside = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x08, 0xFD };
            public static byte[] getSldrPBTInside = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x07, 0xFD };
            public static byte[] getSldrAFGain = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x01, 0xFD };
            public static byte[] getSldrRFPwr = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x0A, 0xFD };
            public static byte[] getSldrRFGain = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x02, 0xFD };
            public static byte[] getSldrBal = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x10, 0xFD };
            public static byte[] getSldrMicGain = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x0B, 0xFD };
            public static byte[] getSldrSQL = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x03, 0xFD };
            public static byte[] getSldrComp = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x0E, 0xFD };
            public static byte[] getSldrBKDly = { 0xFE, 0xFE, 0x6E, 0xE0, 0x14, 0x0F, 0xFD };

            //Buttons
            public static byte[] setButnTXOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1C, 0x00, 0x01, 0xFD };
            /// <summary>
            /// Transmit control under 1C 00. Data byte 01 keys and 00 unkeys. The form without
            /// data, getButnTX, is the TX-state query that ends most poll steps.
            /// </summary>
            public static byte[] setButnTXOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1C, 0x00, 0x00, 0xFD };
            public static byte[] getButnTX = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1C, 0x00, 0xFD };

            public static byte[] setButnNBOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x22, 0x01, 0xFD };
            public static byte[] setButnNBOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x22, 0x00, 0xFD };
            public static byte[] getButnNB = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x22, 0xFD };

            public static byte[] setButnNROn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x40, 0x01, 0xFD };
            public static byte[] setButnNROff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x40, 0x00, 0xFD };
            public static byte[] getButnNR = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x40, 0xFD };

            public static byte[] getButnQSK = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x47, 0xFD };

            /// <summary>
            /// Data byte 02 starts a tuning cycle. ParseButnTune reads the same value 02 back as
            /// tuning in progress, and ParseButnAntTuner reads it as tuner on.
            /// </summary>
            public static byte[] setButnTune = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1C, 0x01, 0x02, 0xFD };
            public static byte[] getButnTuner = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1C, 0x01, 0xFD };

            public static byte[] setButnATUon = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1C, 0x01, 0x01, 0xFD };
            public static byte[] setButnATUoff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1C, 0x01, 0x00, 0xFD };

            public static byte[] setButnANFOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x41, 0x01, 0xFD };
            public static byte[] setButnANFOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x41, 0x00, 0xFD };
            public static byte[] getButnANF = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x41, 0xFD };

            public static byte[] setButnMNFOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x48, 0x01, 0xFD };
            public static byte[] setButnMNFOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x48, 0x00, 0xFD };
            public static byte[] getButnMNF = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x48, 0xFD };

            public static byte[] setButnMonOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x45, 0x01, 0xFD };
            public static byte[] setButnMonOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x45, 0x00, 0xFD };
            public static byte[] getButnMon = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x45, 0xFD };

            /// <summary>
            /// Dual watch is switched through the VFO command 07, with C1 for on and C0 for off.
            /// </summary>
            public static byte[] setButnDWOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xC0, 0xFD };
            public static byte[] setButnDWOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x07, 0xC1, 0xFD };

            /// <summary>
            /// Split uses command 0F with 01 for on and 00 for off. The form without data,
            /// getButnSplit, queries it.
            /// </summary>
            public static byte[] setButnSplitOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x0F, 0x00, 0xFD };
            public static byte[] setButnSplitOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x0F, 0x01, 0xFD };

            public static byte[] setButnCompOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x44, 0x01, 0xFD };
            public static byte[] setButnCompOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x44, 0x00, 0xFD };
            public static byte[] getButnComp = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x44, 0xFD };

            public static byte[] getButnTone = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x42, 0xFD };

            public static byte[] getButnTSQL = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x43, 0xFD };

            public static byte[] getButnLock = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x50, 0xFD };
            public static byte[] SetButnLocKOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x42, 0x01, 0xFD };
            public static byte[] SetButnLocKOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x42, 0x00, 0xFD };

            public static byte[] getButnSplit = { 0xFE, 0xFE, 0x6E, 0xE0, 0x0F, 0xFD };

            /// <summary>
            /// USB audio routing commands for the models handled in SetUSBMicrophone and
            /// SetFrontMicrophone. Each model's setting lives at a different 1A 05 address, and the
            /// on and off forms of each pair differ only in the last data byte.
            /// </summary>
            public static byte[] Set7100UsbOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x90, 0x03, 0xFD };
            public static byte[] Set7100UsbOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x90, 0x00, 0xFD };

            public static byte[] Set7200UsbOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x03, 0x23, 0x03, 0xFD };
            public static byte[] Set7200UsbOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x03, 0x23, 0x00, 0xFD };

            public static byte[] Set7300UsbOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x66, 0x03, 0xFD };
            public static byte[] Set7300UsbOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x66, 0x00, 0xFD };

            public static byte[] Set7410UsbOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x38, 0x03, 0xFD };
            public static byte[] Set7410UsbOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x38, 0x00, 0xFD };

            public static byte[] Set7600UsbOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x30, 0x03, 0xFD };
            public static byte[] Set7600UsbOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x30, 0x00, 0xFD };

            public static byte[] Set7850UsbOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x63, 0x08, 0xFD };
            public static byte[] Set7850UsbOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x63, 0x00, 0xFD };

            public static byte[] Set9100UsbOn = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x56, 0x03, 0xFD };
            public static byte[] Set9100UsbOff = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x56, 0x00, 0xFD };

            /// <summary>
            /// Power commands. SetPWROn7100 is also sent to the Ic-7300 by TurnRadioOn.
            /// SetPWROff7100 is the off command SetButnPWR sends to every model other than the
            /// Ic-7600 and Ic-7850.
            /// </summary>
            public static byte[] SetPWROff7100 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x18, 0x00, 0xFD };
            public static byte[] SetPWROn7100 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x18, 0x01, 0xFD };
            public static byte[] GetPWROn7100 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x18, 0xFD };

            public static byte[] SetPWROff7600 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x01, 0x77, 0x00, 0xFD };
            public static byte[] SetPWROn7600 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x01, 0x77, 0x01, 0xFD };

            public static byte[] SetPWROff7850 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x01, 0x54, 0x00, 0xFD };
            public static byte[] SetPWROn7850 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x01, 0x54, 0x01, 0xFD };

            //Dropdownlist
            public static byte[] getDpdwMode = { 0xFE, 0xFE, 0x6E, 0xE0, 0x04, 0xFD };

            /// <summary>
            /// Antenna select for radios with a plain two-entry Antenna list. Radios whose list
            /// includes RX-input choices get a two-byte frame built in SetDpdwAntenna instead.
            /// </summary>
            public static byte[] setDpdwAntOne = { 0xFE, 0xFE, 0x6E, 0xE0, 0x12, 0x00, 0xFD };
            public static byte[] setDpdwAntTwo = { 0xFE, 0xFE, 0x6E, 0xE0, 0x12, 0x01, 0xFD };
            public static byte[] setDpdwAntThree = { 0xFE, 0xFE, 0x6E, 0xE0, 0x12, 0x02, 0xFD };
            public static byte[] setDpdwAntFour = { 0xFE, 0xFE, 0x6E, 0xE0, 0x12, 0x03, 0xFD };
            public static byte[] getDpdwAnt = { 0xFE, 0xFE, 0x6E, 0xE0, 0x12, 0xFD };

            public static byte[] getDpdwAGC = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x12, 0xFD };

            public static byte[] getDpdwPreAmp = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x02, 0xFD };

            public static byte[] getDpdwAtt = { 0xFE, 0xFE, 0x6E, 0xE0, 0x11, 0xFD };

            /// <summary>
            /// Three TX-width query variants. DiscoverControls, SetDpdwTxWidth and poll step 9 pick
            /// the same variant for each model.
            /// </summary>
            public static byte[] getDpdwTxWidth = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x07, 0xFD };
            public static byte[] getDpdwTxWidth7000 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x06, 0xFD };
            public static byte[] getDpdwTxWidth7100 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x58, 0xFD };

            public static byte[] getDpdwRoofFltr = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x09, 0xFD };
            public static byte[] getDpdwRoofFltr7850 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x55, 0xFD };

            public static byte[] getDpdwAPF = { 0xFE, 0xFE, 0x6E, 0xE0, 0x16, 0x32, 0xFD };

            //TEN TONE
            public static byte[] getDpdwTENTone = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1B, 0x00, 0xFD };
            /// <summary>
            /// Tone queries under 1B: 00 is the repeater tone and 01 the tone squelch tone.
            /// ParseSerialData decodes both with ParseDpdwTENTone.
            /// </summary>
            public static byte[] getDpdwTSQLTone = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1B, 0x01, 0xFD };

            //Repeater Shift
            public static byte[] setDpdwPlusOffset = { 0xFE, 0xFE, 0x6E, 0xE0, 0x0F, 0x12, 0xFD };
            public static byte[] setDpdwMinusOffset = { 0xFE, 0xFE, 0x6E, 0xE0, 0x0F, 0x11, 0xFD };
            public static byte[] setDpdwSimplex = { 0xFE, 0xFE, 0x6E, 0xE0, 0x0F, 0x10, 0xFD };

            //Repeater Offset
            public static byte[] getHFOffset756Pro = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x25, 0xFD };
            public static byte[] get6MtrOffset756Pro = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x26, 0xFD };
            public static byte[] getHFOffset7410 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x12, 0xFD };
            public static byte[] get6MtrOffset7410 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x13, 0xFD };
            public static byte[] getHFOffset7000 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x55, 0xFD };
            public static byte[] get6MtrOffset7000 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x56, 0xFD };
            public static byte[] get2MtrOffset7000 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x57, 0xFD };
            public static byte[] get440Offset7000 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x58, 0xFD };
            public static byte[] getHFOffset7600 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x65, 0xFD };
            public static byte[] get6MtrOffset7600 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x66, 0xFD };
            public static byte[] getHFOffset7700 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x68, 0xFD };
            public static byte[] get6MtrOffset7700 = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x00, 0x69, 0xFD };
            public static byte[] getHFOffset746Pro = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x14, 0xFD };
            public static byte[] get6MtrOffset746Pro = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x15, 0xFD };
            public static byte[] get2MtrOffset746Pro = { 0xFE, 0xFE, 0x6E, 0xE0, 0x1A, 0x05, 0x16, 0xFD };
        }

        /// <summary>
        /// Model ID bytes as returned by the getModel query. RadioModel is compared against these
        /// in every per-model switch. Several of them are also the radios' CI-V addresses, which is
        /// why Connect and TurnRadioOn test CIV against the same values before the model is known.
        /// </summary>
        public static class Model
        {
            public const byte IcomR75 = 0x5A;
            public const byte Icom78 = 0x62;
            public const byte Icom703 = 0x68;
            public const byte Icom706MkIIG = 0x58;
            public const byte Icom718 = 0x5E;
            public const byte Icom735 = 0x04;
            public const byte Icom737 = 0x3C;
            public const byte Icom738 = 0x44;
            public const byte Icom746 = 0x56;
            public const byte Icom746Pro = 0x66;
            public const byte Icom751A = 0x1C;
            public const byte Icom756 = 0x50;
            public const byte Icom756Pro = 0x5C;
            public const byte Icom756ProII = 0x64;
            public const byte Icom756ProIII = 0x6E;
            public const byte Icom761 = 0x1E;
            public const byte Icom765 = 0x2C;
            public const byte Icom775 = 0x46;
            public const byte Icom781 = 0x26;
            public const byte Icom910 = 0x60;
            public const byte Icom7000 = 0x70;
            public const byte Icom7100 = 0x88;
            public const byte Icom7200 = 0x76;
            public const byte Icom7300 = 0x94;
            public const byte Icom7410 = 0x80;
            public const byte Icom7600 = 0x7A;
            public const byte Icom7700 = 0x74;
            public const byte Icom7800 = 0x6A;
            public const byte Icom7850 = 0x8E;
            public const byte Icom9100 = 0x7C;
        }

        /// <summary>
        /// The CI-V address written into every outgoing frame. Only the first two hex characters of
        /// the configured value are used. Invalid text falls back to 0x6E.
        /// </summary>
        private volatile byte CIV = 0x6E;
        /// <summary>
        /// The VFO the driver believes is selected: "A" for VFO A or Main and "B" for VFO B or Sub.
        /// Incoming frequency frames are stored in the matching display field, and
        /// GetCurrentFrequency reads from it, so every VFO switch must update it.
        /// </summary>
        public string CurrentVFO { get; private set; }
        /// <summary>
        /// Model byte from GetRadioModel, or the configured CIV address when the radio gives no ID.
        /// The 706 variants are all stored as Icom706MkIIG so that later switches handle them the
        /// same way.
        /// </summary>
        public byte RadioModel { get; private set; }

        /// <summary>
        /// Milliseconds of silence after which the serial loop sends the next poll step. Connect
        /// sets it from the baud rate, and a third of it becomes the gap between requests within a
        /// step.
        /// </summary>
        private int pollWait = 100;

        /// <summary>
        /// Last real frequencies of each VFO. Error messages overwrite the display fields for a
        /// while, and split transmit swaps them, so these values are what gets restored afterwards.
        /// </summary>
        private string _origFrequencyA = "";
        private string _origFrequencyB = "";

        /// <summary>
        /// Key is the CI-V mode byte. The order sets the order of the Mode list, and lookups by
        /// name take the first match.
        /// </summary>
        private List<KeyValuePair<byte, string>> Modes = new List<KeyValuePair<byte, string>>()
        {
            new KeyValuePair<byte, string>(0x00, "LSB"),
            new KeyValuePair<byte, string>(0x01, "USB"),
            new KeyValuePair<byte, string>(0x02, "AM"),
            new KeyValuePair<byte, string>(0x03, "CW"),
            new KeyValuePair<byte, string>(0x04, "RTTY"),
            new KeyValuePair<byte, string>(0x05, "FM"),
            new KeyValuePair<byte, string>(0x06, "WFM"),
            new KeyValuePair<byte, string>(0x07, "CW-R"),
            new KeyValuePair<byte, string>(0x08, "RTTY-R"),
            new KeyValuePair<byte, string>(0x12, "PSK"),
            new KeyValuePair<byte, string>(0x13, "PSK-R"),
            new KeyValuePair<byte, string>(0x17, "DV")
        };
        /// <summary>
        /// Saved by manual tune before it forces 20% power and RTTY, and put back when tuning
        /// stops.
        /// </summary>
        private string _orgPower = "";
        private string _orgMode = "";
        private string _orgMeter = "";
        /// <summary>
        /// Manual tune timing. _startMTune limits the whole attempt to 30 s. _lastHighSwr records
        /// the last reading above 1.7, so that a run of 3 s of good readings can be detected.
        /// </summary>
        private DateTime _startMTune = DateTime.Now;
        private DateTime _lastHighSwr = DateTime.Now;
        /// <summary>
        /// While set, high SWR does not abort the transmit, because manual tune transmits into a
        /// mismatch on purpose while the operator adjusts.
        /// </summary>
        private volatile bool _isMTuning;
        /// <summary>
        /// Set while the radio's tuner is running. It suppresses the high-SWR abort and adds the
        /// tuner query to transmit polling. SetButnTune sets it, and ParseButnTune keeps it in step
        /// with the radio's replies.
        /// </summary>
        private bool _isTuning;
        /// <summary>
        /// Record the last on/off value the client sent through SetButnDW and SetButnSplit.
        /// </summary>
        private bool DualWatchOn;
        private bool SplitOn;
        /// <summary>
        /// Marks a split that SetSldrRepeaterOffset turned on, so ParseSerialData can turn it off
        /// again once the mode leaves FM.
        /// </summary>
        private volatile bool SplitSetByRepeater;
        /// <summary>
        /// Previous decoded mode. The repeater offset is reapplied only when the mode changes into
        /// an FM mode, not on every repeated mode reply.
        /// </summary>
        private string _lastRadioMode = "";
        /// <summary>
        /// Serialises manual power switching in SetButnPWR with the serial thread's power-on probe,
        /// since both talk to the port directly.
        /// </summary>
        private object _powerLock = new object();
        /// <summary>
        /// Taken while the A and B display fields are swapped or restored, so an exchange in
        /// SetButnExchVfo and a restore in ParseSerialData do not interleave.
        /// </summary>
        private volatile object FreqLock = new object();
        /// <summary>
        /// Starts at MaxValue, so the silence checks cannot fire until the radio has been heard or
        /// powered on.
        /// </summary>
        private DateTime LastHeardRadio = DateTime.MaxValue;
        /// <summary>
        /// Frequency frames with command 0x00 update this time, and polling and data-flow warnings
        /// wait 250 ms after it.
        /// </summary>
        private DateTime RadioSettingFreq = DateTime.Now; // When the radio sets it's own frequency, we need to ignore it if we just asked it to change.

        private bool IsRadioLocked()
        {
            // An empty Lock button means discovery found no lock control, so the radio is treated
            // as unlocked.
            return (!(get_state.GetButton("Lock")).IsEmpty() && get_state.GetButton("Lock").ToBool());
        }

        private bool IsRadioTx()
        {
            // Reads the displayed TX state, which both SetButnTX and polled TX replies update.
            // Meter routing, frequency handling and the split swap all depend on it.
            return get_state.GetButton("TX").ToBool();
        }

        private bool IsRadioPowerOff()
        {
            // Only a PWR button that exists and reads off counts as powered off. Models without a
            // PWR button are never treated as off here.
            return !(get_state.GetButton("PWR")).IsEmpty() && !get_state.GetButton("PWR").ToBool();
        }

        /// <summary>
        /// Non-null while ShowMessage is displaying text in the frequency fields. Frequency frames,
        /// the split display swap and manual tune check it so they do not overwrite or interrupt
        /// the message.
        /// </summary>
        private Thread ErrMessageThread;
        /// <summary>
        /// Set once by DiscoverControls from whether the radio answers each probe. Polling and
        /// meter parsing skip whatever is not supported.
        /// </summary>
        private volatile bool HasTxCommand;
        private volatile bool HasSmeter;
        private volatile bool HasAlcMeter;
        private volatile bool HasSWRMeter;
        private volatile bool HasPowerMeter;
        private volatile bool HasCompMeter;
        /// <summary>
        /// True when the configured PTT mode is USB data. In that case SetButnTX switches the
        /// radio's audio source to USB before each transmit and back afterwards.
        /// </summary>
        private volatile bool IsUsingUSB;
        /// <summary>
        /// Set when a high SWR aborts a transmit and cleared by every new TX request.
        /// </summary>
        private bool TxError;
        /// <summary>
        /// True between a client TX-on and TX-off. The high-SWR abort in ParseMeterSWR applies only
        /// while it is set, so it covers transmits the client started and not ones keyed at the
        /// radio.
        /// </summary>
        private bool TxFromClient;

        public bool CanSetMemory()
        {
            return true;
        }

        /// <summary>
        /// Raised by ParseMeterSWR when SWR is too high during a client transmit, with a text
        /// reason passed as the sender.
        /// </summary>
        public event EventHandler KillTx;

        public IcomUniversal(IComPort port, RadioState state)
        {
            _port = port;
            // Line settings are fixed at 8 data bits, no parity, one stop bit and no handshake.
            // Only the baud rate comes later, from Connect.
            _port.SetupComport(Handshake.None, Parity.None, 8, StopBits.One, false);
            _isConnected = false;
            _isDataFlow = false;
            // Wide limits until GetFrequencyLimits and GetRadioModel narrow them during Connect.
            minFreq = 30000;
            maxFreq = 470000000;
            CurrentVFO = "A";

            get_state = state;
            RadioConfig rConfig = get_state.GetConfig();
            IsUsingUSB = rConfig.PttMode == RadioState.PTTMode.UsbData;
            if (!rConfig.CIV.IsEmpty())
            {
                string civTemp = rConfig.CIV;
                // Only the first two characters are parsed as hex. Example: "7600" is cut to "76"
                // and gives 0x76, and a single "7" is parsed as 0x07.
                if (civTemp.Length > 2)
                {
                    civTemp = civTemp.Substring(0, 2);
                }
                try
                {
                    CIV = Convert.ToByte(civTemp, 16);
                }
                catch (Exception)
                {
                    CIV = 0x6E;
                }
            }

            // RTS and DTR are driven from the configured values before any traffic is sent.
            _port.SetRTS(rConfig.RTS.ToBool());
            _port.SetDTR(rConfig.DTR.ToBool());
            // The name set here is replaced by the detected model name once Connect succeeds.
            get_state.SetName("Icom");
            get_state.SetFullName("Icom Universal");
            get_state.SetVersion("0.7");
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public bool IsDataFlowing()
        {
            return _isDataFlow;
        }

        /// <summary>
        /// Connecting to the radio runs in this order: clear the port, check that the radio is
        /// powered (only for models with a serial power-on command), read a frequency, read limits
        /// and model, then start the serial thread. _isConnected must be true before the thread
        /// loops, or its while condition ends it at once. It is set right after Start, while
        /// discovery is still blocking the thread.
        /// </summary>
        public bool Connect(string comport, int baud, out Exception ex)
        {
            ex = null;
            // Remembered for TurnRadioOn, which chooses its wake-up preamble length from it.
            ConnectedBaudRate = baud;
            // Slower links get a longer idle interval before each poll. Example: 4800 baud gives
            // 400 ms, and the poll spacing is then 132 ms.
            if (baud < 2400)
            {
                pollWait = 800;
            }
            else if (baud <= 4800)
            {
                pollWait = 400;
            }
            else if (baud <= 9600)
            {
                pollWait = 200;
            }
            else
            {
                pollWait = 100;
            }

            // A port that is already open is reused. If opening fails, ex holds the reason and
            // nothing else is attempted.
            if (!_port.IsOpen() && !_port.Open(comport, baud, out ex))
            {
                return false;
            }

            if (_port.IsOpen())
            {
                // Bytes left over from before the connection are cleared, so the first reply read
                // is the radio's answer to this driver.
                _port.DiscardBuffers();
                _port.Read();

                // These cases are the CIV addresses of the Ic-7600, Ic-7100, Ic-7850 and Ic-7300.
                // The check is done on the configured address because RadioModel is not known yet.
                // A model reply shorter than 15 bytes is taken to mean the radio is off.
                switch (CIV)
                {
                    case 0x7A:
                    case 0x88:
                    case 0x8E:
                    case 0x94:
                        // The model query doubles as a power check. A powered radio returns the
                        // full 15 bytes of echo plus reply within one second, and anything shorter
                        // leads to a power-on attempt.
                        _port.Send(SetAddress(Commands.getModel));
                        if (_port.Read(15, 1000).Length < 15)
                        {
                            get_state.SetInfo("Detected Radio off. Attempting to turn on.");
                            if (!TurnRadioOn(true))
                            {
                                get_state.SetWarn("Unable to turn radio on.");
                                _port.Close();
                                return false;
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Messages are suppressed here, so up to five silent attempts about a second apart
                // decide whether a radio is present at all.
                if (ReadFrequency(true))
                {
                    // Limits are read before the model because GetRadioModel may overwrite them
                    // for some models.
                    GetFrequencyLimits();
                    get_state.SetName(GetRadioModel());
                    get_state.SetInfo("Connected to " + get_state.GetName());

                    serialThread = new Thread(SerialDataThread);
                    serialThread.Name = "IcomSerialDataThread";
                    serialThread.IsBackground = true;
                    // Data flow is marked healthy from the start, and the serial loop clears it
                    // later if the radio goes silent.
                    _isDataFlow = true;
                    _isConnected = true;
                    serialThread.Start();
                    return true;
                }
                else
                {
                    get_state.SetWarn("Unable to read frequency of radio.");
                }
            }
            return false;
        }

        /// <summary>
        /// Clearing _isConnected ends the serial loop. A thread that does not stop within one
        /// second is aborted before the port closes.
        /// </summary>
        public void Disconnect()
        {
            _isConnected = false;

            if (serialThread != null && serialThread.IsAlive)
            {
                if (!serialThread.Join(1000))
                {
                    serialThread.Abort();
                }
            }

            if (_port.IsOpen())
            {
                _port.Close();
            }
            _isDataFlow = false;
        }

        public void SendRaw(string data)
        {
        }

        public void SetBand(string band)
        {
        }

        public void SetFrequencyA(string value)
        {
            // A locked radio shows "Locked" in the frequency fields for a few seconds instead of
            // changing. A powered-off radio ignores the request without any message.
            if (!IsRadioLocked())
            {
                if (!IsRadioPowerOff())
                {
                    if (CurrentVFO != "A")
                    {
                        // The radio's VFO is switched first because the frequency frame carries no
                        // VFO, so it lands on whichever VFO is selected.
                        SetButnMainVfo(true);
                        CurrentVFO = "A";
                    }

                    // The display and _origFrequencyA change only when SetFreq accepted the value.
                    // SetFreq sends without waiting for confirmation, so the radio's next
                    // frequency frame is the real check.
                    if (SetFreq(value))
                    {
                        get_state.SetFrequencyA(value);
                        _origFrequencyA = value;
                    }
                }
            }
            else
            {
                ShowErrorMessage("Locked");
                get_state.SetInfo("Lock On. Set Frequency ignored.");
            }
        }

        public void SetFrequencyB(string value)
        {
            if (!IsRadioLocked())
            {
                if (!IsRadioPowerOff())
                {
                    // Same sequence as SetFrequencyA but selecting B or Sub. The radio stays on
                    // that VFO afterwards, which is why SetMemory and SetSldrRepeaterOffset select
                    // A again when they finish.
                    if (CurrentVFO != "B")
                    {
                        SetButnSubVfo(true);
                        CurrentVFO = "B";
                    }

                    if (SetFreq(value))
                    {
                        get_state.SetFrequencyB(value);
                        _origFrequencyB = value;
                    }
                }
            }
            else
            {
                ShowErrorMessage("Locked");
                get_state.SetInfo("Lock On. Set Frequency ignored.");
            }
        }

        /// <summary>
        /// Sends the model-specific power-on command, then waits 7 s for the radio to boot before
        /// checking that it answers a frequency read. The Ic-7100 and Ic-7300 first get a run of FE
        /// preamble bytes, with the count scaled to the baud rate so it covers roughly the same
        /// time. Example: 19200 baud uses 25 bytes.
        /// </summary>
        bool TurnRadioOn(bool SurpressMessage = true)
        {
            // Number of FE preamble bytes. It stays 0 for models other than the Ic-7100 and
            // Ic-7300, which get no preamble at all.
            int i = 0;
            if (CIV == 0x88 || CIV == 0x94)
            {
                switch (ConnectedBaudRate)
                {
                    case 300:
                        i = 2;
                        break;
                    case 1200:
                        i = 3;
                        break;
                    case 4800:
                        i = 7;
                        break;
                    case 9600:
                        i = 13;
                        break;
                    case 19200:
                        i = 25;
                        break;
                    case 38400:
                        i = 50;
                        break;
                    case 57600:
                        i = 75;
                        break;
                    case 115200:
                        i = 150;
                        break;
                    default:
                        i = 25;
                        break;
                }

                // The preamble goes out right before the power-on command. Example: at 9600 baud
                // 13 FE bytes are sent, and at an unlisted rate 25.
                byte[] turnOn = Enumerable.Repeat((byte)0xFE, i).ToArray();
                // The port is drained twice with a pause between, so bytes arriving during the
                // first drain are also gone before the wake-up is sent.
                _port.Read();
                Thread.Sleep(100);
                _port.Read();
                _port.Send(turnOn);
                _port.Send(SetAddress(Commands.SetPWROn7100));
            }
            else if (CIV == 0x7A)
            {
                _port.Send(SetAddress(Commands.SetPWROn7600));
            }
            else if (CIV == 0x8E)
            {
                _port.Send(SetAddress(Commands.SetPWROn7850));
            }

            // The same 7 s wait also applies to models that were sent no power-on command. For
            // those this call only waits and then checks for a frequency.
            Thread.Sleep(7000);
            _port.Read();
            // Success means the radio answered a frequency read within the current limits, which
            // can take up to five more attempts about a second apart.
            return ReadFrequency(SurpressMessage);
        }

        /// <summary>
        /// Packs decimal digit pairs into bytes, for example "1425" becomes 0x14 0x25. A string of
        /// odd length returns an empty array, so callers must pad to an even length first. A
        /// non-digit character makes byte.Parse throw.
        /// </summary>
        private byte[] StringToBCD(string str)
        {
            // Odd lengths are rejected rather than padded, so SetFreq, SetHex14Slider and the tone
            // setters pad to 12, 8 or 4 digits before calling.
            if (str.Length % 2 != 0)
            {
                return new byte[0];
            }

            byte[] packedBCD = null;
            char[] chars = str.ToCharArray();
            int len = chars.Length / 2;
            packedBCD = new byte[len];
            for (int i = 0; i < len; i++)
            {
                byte nibble1 = byte.Parse(chars[2 * i].ToString());
                byte nibble2 = byte.Parse(chars[2 * i + 1].ToString());
                // The first digit becomes the high nibble. Example: characters '2' and '5' give
                // 0x20 | 0x05 = 0x25.
                packedBCD[i] = (byte)((byte)(nibble1 << 4) | nibble2);
            }
            return packedBCD;
        }

        /// <summary>
        /// Tries up to five times, about a second apart, to read a frequency within minFreq and
        /// maxFreq. 17-byte replies are parsed as including the 6-byte echo, and 16-byte ones are
        /// taken as having a shorter payload. It is used to decide whether a radio is present and
        /// powered.
        /// </summary>
        private bool ReadFrequency(bool SurpressMessage = true)
        {
            string freqCheck = "";
            int loopCount = 0;
            while (loopCount < 5)
            {
                // Each attempt clears leftovers first, so a late reply from the previous attempt
                // is not mistaken for this one.
                _port.Read();
                _port.Send(SetAddress(Commands.getFreq));
                // Up to 17 bytes: 6 bytes of echo plus an 11-byte reply holding five BCD frequency
                // bytes and FD.
                byte[] data = _port.Read(17, 800);
                try
                {
                    freqCheck = "";
                    if (data.Length == 17 && data[16] == 0xFD)
                    {
                        // Bytes 15 down to 11 are read, most significant first. Example: reply
                        // bytes 00 00 25 14 00 at indexes 11 to 15 become "0014250000".
                        for (int i = 0x0F; i >= 0x0B; i--)
                        {
                            freqCheck += data[i].ToString("X2");
                        }
                    }
                    else if (data.Length == 16 && data[15] == 0xFD)
                    {
                        // The 16-byte form has four frequency bytes at indexes 11 to 14, giving
                        // eight digits.
                        for (int x = 0x0E; x >= 0x0B; x--)
                        {
                            freqCheck += data[x].ToString("X2");
                        }
                    }

                    if (freqCheck != "")
                    {
                        // Leading zeros are removed so the text matches what IsSafeFrequency and
                        // the display use: "0014250000" becomes "14250000".
                        freqCheck = freqCheck.TrimStart('0');
                        if (IsSafeFrequency(freqCheck))
                        {
                            return true;
                        }
                    }
                }
                catch {}
                // Failed attempts, including unparsable and out-of-range replies, wait a second
                // before trying again.
                loopCount++;
                if (!SurpressMessage)
                {
                    get_state.SetInfo("Attempting to read frequency. Attempt number: " + loopCount.ToString());
                }
                Thread.Sleep(1000);
            }
            return false;
        }

        /// <summary>
        /// Reads the band edges as two BCD frequencies separated by 0x2D, in either a 5-byte or
        /// 4-byte form, each least significant byte first. Any FA in the reply, or any other
        /// length, falls back to 0.5 to 30 MHz.
        /// </summary>
        private void GetFrequencyLimits()
        {
            // Clears leftovers so the 23 bytes read next are this query's echo and reply.
            _port.Read();
            byte[] data = SendAndRead(SetAddress(Commands.getBandEdges), 23);
            string rx = "";
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0xFA)
                {
                    minFreq = 500000;
                    maxFreq = 30000000;
                    get_state.SetInfo("Unable to determine radio frequency limits. Defaulting to .5 Mhz to 30 Mhz");
                    return;
                }
            }
            // Layout of the 23-byte answer: 6 echo bytes, reply header to index 10, lower edge in
            // 11 to 15, separator 2D at 16, upper edge in 17 to 21 and FD at 22. Each edge is read
            // from its top byte down. Example: 00 00 03 00 00 at indexes 11 to 15 gives
            // "0000030000", which is 30000 Hz.
            if (data.Length == 23 && data[16] == 0x2D && data[22] == 0xFD)
            {
                for (int x = 0x0F; x > 0x0A; x--)
                {
                    rx += data[x].ToString("X2");
                }
                minFreq = rx.ToInt();
                rx = "";
                for (int x = 0x15; x > 0x10; x--)
                {
                    rx += data[x].ToString("X2");
                }
                maxFreq = rx.ToInt();
            }
            else if (data.Length == 21 && data[15] == 0x2D && data[20] == 0xFD)
            {
                // The 21-byte form carries four bytes per edge: lower edge in 11 to 14, separator
                // at 15, upper edge in 16 to 19, FD at 20.
                for (int x = 0x0E; x > 0x0A; x--)
                {
                    rx += data[x].ToString("X2");
                }
                minFreq = rx.ToInt();
                rx = "";
                for (int x = 0x13; x > 0x0F; x--)
                {
                    rx += data[x].ToString("X2");
                }
                maxFreq = rx.ToInt();
            }
            else
            {
                // Any other length, including no reply at all, falls back to the same 0.5 to 30
                // MHz range as an FA answer.
                minFreq = 500000;
                maxFreq = 30000000;
                get_state.SetInfo("Error reading frequency limits. Defaulting to .5 Mhz to 30 Mhz");
            }
        }

        /// <summary>
        /// Must run after GetFrequencyLimits, because several models override minFreq and maxFreq
        /// here. If the radio gives no usable ID, the configured CIV address is used as the model
        /// byte.
        /// </summary>
        private string GetRadioModel()
        {
            // A full answer is 15 bytes. With fewer bytes, a zero model byte at index 13, or FA as
            // the reply command at index 11, the configured address stands in for the model.
            byte[] answer = SendAndRead(SetAddress(Commands.getModel), 15);
            if (answer.Length != 15 || answer[0x0D] == 0x00 || answer[0x0B] == 0xFA)
            {
                RadioModel = CIV;
                get_state.SetInfo("No ID from radio, using CIV address from user to identify radio");
            }
            else
            {
                RadioModel = answer[0x0D];
            }

            // Models whose case sets no limits keep the band edges the radio reported, and so does
            // the default case.
            switch (RadioModel)
            {
                case Model.Icom746:
                    minFreq = 30000;
                    maxFreq = 174000000;
                    return "Ic-746";
                case Model.Icom746Pro:
                    //Allow only accessible frequencies
                    minFreq = 30000;
                    maxFreq = 174000000;
                    return "Ic-746 Pro";
                case Model.Icom756:
                    return "Ic-756";
                case Model.Icom756Pro:
                    return "Ic-756 Pro";
                case Model.Icom756ProII:
                    return "Ic-756 Pro II";
                case Model.Icom756ProIII:
                    return "Ic-756 Pro III";
                case Model.Icom7000:
                    // Allow all frequencies
                    minFreq = 30000;
                    maxFreq = 470000000;
                    return "Ic-7000";
                case Model.Icom7700:
                    return "Ic-7700";
                case Model.Icom7800:
                    return "Ic-7800";
                case Model.Icom718:
                    return "Ic-718";
                case Model.Icom7850:
                    return "Ic-7850";
                case Model.Icom78:
                    return "Ic-78";
                case Model.Icom7100:
                    // Allow all frequencies
                    minFreq = 30000;
                    maxFreq = 470000000;
                    return "Ic-7100";
                case Model.Icom7300:
                    return "Ic-7300";
                case Model.Icom910:
                    minFreq = 144000000;
                    maxFreq = 1300000000;
                    return "Ic-910";
                case Model.Icom7200:
                    return "Ic-7200";
                case Model.Icom7600:
                    return "Ic-7600";
                case Model.Icom7410:
                    return "Ic-7410";
                case Model.Icom9100:
                    // Allow all frequencies
                    minFreq = 30000;
                    maxFreq = 1300000000;
                    return "Ic-9100";
                case Model.IcomR75:
                    return "Ic-R75";
                case Model.Icom703:
                    return "Ic-703";
                case Model.Icom775:
                    return "Ic-775";
                case Model.Icom761:
                    return "Ic-761";
                case Model.Icom765:
                    return "Ic-765";
                case Model.Icom781:
                    return "Ic-781";
                case Model.Icom751A:
                    return "Ic-751A";
                case Model.Icom737:
                    return "Ic-737";
                case Model.Icom738:
                    return "Ic-738";
                case Model.Icom735:
                    return "Ic-735";
                case Model.Icom706MkIIG:
                    RadioModel = Model.Icom706MkIIG;
                    // Allow all frequencies
                    minFreq = 30000;
                    maxFreq = 470000000;
                    return "Ic-706MkIIG";
                // These two IDs are the MkIIG ID minus 16 and minus 10, and they are handled as
                // the MkIIG so later per-model switches treat them the same.
                case Model.Icom706MkIIG - 16: //Model.Icom706:
                    RadioModel = Model.Icom706MkIIG;
                    // Allow all frequencies
                    minFreq = 30000;
                    maxFreq = 470000000;
                    return "Ic-706";
                case Model.Icom706MkIIG - 10: //Model.Icom706MkII:
                    RadioModel = Model.Icom706MkIIG;
                    // Allow all frequencies
                    minFreq = 30000;
                    maxFreq = 470000000;
                    return "Ic-706MkII";
                // 0x3A has no Model constant and is only named here. Later per-model switches fall
                // to their defaults for it.
                case 0x3A:
                    return "Ic-729";
                default:
                    return "Icom Generic";
            }
        }

        /// <summary>
        /// Shows a short message in both frequency fields for about 4 s (20 × 200 ms) on a
        /// background thread, then restores the last real frequencies. ErrMessageThread stays
        /// non-null while the message is shown, and that blocks frequency updates and manual tune.
        /// </summary>
        private void ShowErrorMessage(string _message)
        {
            // Each call starts its own background thread, so the caller returns at once while the
            // text stays up.
            ErrMessageThread = new Thread(ShowMessage);
            ErrMessageThread.Name = "ShowMessage";
            ErrMessageThread.IsBackground = true;
            ErrMessageThread.Start(_message);
        }

        private void ShowMessage(object sender)
        {
            get_state.SetFrequencyA(sender.ToString());
            get_state.SetFrequencyB(sender.ToString());

            int count = 0;
            // The wait ends early if the driver disconnects.
            while (IsConnected() && count < 20)
            {
                count++;
                Thread.Sleep(200);
            }

            // The fields are restored from _origFrequencyA and _origFrequencyB, the last values
            // accepted from the radio or set by the client.
            get_state.SetFrequencyA(_origFrequencyA);
            get_state.SetFrequencyB(_origFrequencyB);
            // When the message ends, the displayed TX state is also cleared, because messages are
            // often raised after a transmit abort.
            if (get_state.GetButton("TX") == "1")
            {
                get_state.SetButton("TX", "0");
            }

            // Clearing this re-enables frequency updates, the split display swap and manual tune.
            ErrMessageThread = null;
        }

        private int GetCurrentFrequency()
        {
            // Returns the displayed frequency of the selected VFO in Hz. It is used for
            // band-dependent decisions such as the 60 MHz tuner limit and the per-band power
            // scale.
            string dataIn = "";
            if (CurrentVFO == "A")
            {
                dataIn = get_state.GetFrequencyA();
            }
            else
            {
                dataIn = get_state.GetFrequencyB();
            }
            return dataIn.ToInt();
        }

        /// <summary>
        /// Packs the frequency as BCD least significant byte first, five bytes for ten digits, or
        /// four bytes for eight on the Ic-735. Example: "14250000" is padded to "000014250000",
        /// packed as 00 00 14 25 00 00, reversed, and its first five bytes 00 00 25 14 00 are
        /// copied after command 0x00. This is sent without waiting for a reply.
        /// </summary>
        private bool SetFreq(string data)
        {
            // Frequencies outside the current limits are refused with a message and nothing is
            // sent.
            if (IsSafeFrequency(data))
            {
                if (RadioModel == Model.Icom735)
                {
                    // The Ic-735 takes eight digits in four bytes. Example: "14250000" is packed
                    // as 14 25 00 00, reversed to 00 00 25 14, and sent in a 10-byte frame.
                    byte[] bcdFreq = StringToBCD(data.PadLeft(8, '0'));
                    Array.Reverse(bcdFreq);

                    byte[] newData = new byte[10];
                    newData[0] = 0xFE;
                    newData[1] = 0xFE;
                    newData[2] = CIV;
                    newData[3] = 0xE0;
                    newData[4] = 0x00;

                    Array.Copy(bcdFreq, 0, newData, 5, 4);
                    newData[9] = 0xFD;
                    _port.Send(newData);

                }
                else
                {
                    // Twelve digits give six BCD bytes. After reversal the sixth byte is the top
                    // digit pair, which is not copied, so only the lower ten digits reach the
                    // radio.
                    byte[] bcdFreq = StringToBCD(data.PadLeft(12, '0'));
                    Array.Reverse(bcdFreq);

                    byte[] newData = new byte[11];
                    newData[0] = 0xFE;
                    newData[1] = 0xFE;
                    newData[2] = CIV;
                    newData[3] = 0xE0;
                    newData[4] = 0x00;
                    Array.Copy(bcdFreq, 0, newData, 5, 5);
                    newData[10] = 0xFD;
                    _port.Send(newData);
                }

                return true;
            }
            else
            {
                get_state.SetInfo("Invalid frequency (" + data + ") ignored by radio driver.");
                ShowErrorMessage("Freq N/A");
                return false;
            }
        }

        /// <summary>
        /// Treats any FA byte in the reply as the radio's NG answer. An empty reply also counts as
        /// found, because the loop never runs.
        /// </summary>
        private bool ControlFound(byte[] _data)
        {
            for (int i = 0; i < _data.Length; i++)
            {
                if (_data[i] == 0xFA)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs once on its own thread from InitRadioState, which blocks on ControlsDiscovered
        /// until the Set call at the end. Each control is registered only if its query is answered
        /// without an FA (NG) byte. Other parts of the driver then treat a non-empty button,
        /// dropdown or slider as proof that the radio supports that control.
        /// </summary>
        private void DiscoverControls()
        {
            // Progress shown to the user. It is replaced by the ready message from poll step 0.
            get_state.SetInfo("Discovering Controls...");

            switch (RadioModel)
            {
                case Model.Icom7100:
                case Model.Icom7300:
                    // A PWR button is created only for models that can be switched on over CI-V.
                    // Its presence enables the power-off detection and the power-on probing in the
                    // serial loop.
                    get_state.SetButton("PWR", "1");
                    break;
                case Model.Icom7600:
                case Model.Icom7850:
                    get_state.SetButton("PWR", "1");
                    get_state.SetInfo("Ic-7600 & Ic-7850 responds to PWR button ONLY on remote jack!");
                    break;
                default:
                    break;
            }

            // TX and Test exist for every model. While Test is on, SetButnTX changes only the
            // display.
            get_state.SetButton("TX", "0");
            get_state.SetButton("Test", "0");

            switch (RadioModel)
            {
                case Model.Icom756:
                case Model.Icom756Pro:
                case Model.Icom756ProII:
                case Model.Icom7800:
                case Model.Icom756ProIII:
                case Model.Icom7600:
                case Model.Icom7850:
                    // Main/sub radios get Main, Sub and their copy and swap buttons. The presence
                    // of Main later decides which VFO select commands are used and how the split
                    // display is swapped.
                    get_state.SetButton("Main", "0");
                    get_state.SetButton("Sub", "0");
                    get_state.SetButton("S=M", "0");
                    get_state.SetButton("M><S", "0");
                    get_state.SetButton("DW", "0");
                    get_state.SetButton("Split", "0");
                    get_state.SetStatus("Dual Watch", "0");
                    get_state.SetStatus("Split", "0");
                    break;
                default:
                    // Other radios get VFO A. Except on the Ic-751A and Ic-761 they also get VFO B
                    // and A=B, and Split and A><B are left out for further older models.
                    get_state.SetButton("VFO A", "0");
                    if (RadioModel != Model.Icom751A && RadioModel != Model.Icom761)
                    {
                        get_state.SetButton("VFO B", "0");
                        get_state.SetButton("A=B", "0");
                    }

                    if (RadioModel != Model.Icom735 && RadioModel != Model.Icom751A && RadioModel != Model.Icom761)
                    {
                        get_state.SetButton("Split", "0");
                        get_state.SetStatus("Split", "0");
                    }
                    switch (RadioModel)
                    {
                        case Model.Icom735:
                        case Model.Icom751A:
                        case Model.Icom761:
                        case Model.Icom765:
                        case Model.Icom737:
                        case Model.Icom738:
                            break;
                        default:
                            get_state.SetButton("A><B", "0");
                            break;
                    }
                    break;
            }
            // Queries here go straight to the port, not through SafeSend, because SerialDataThread
            // is waiting inside InitRadioState and is not reading the port yet.
            _port.Read();
            Thread.Sleep(50);
            // Without a TX command, polling ends each step with a frequency query instead of a
            // TX-state query, and keying must come from serial PTT.
            HasTxCommand = ControlFound(PortSendAndRead(SetAddress(Commands.getButnTX)));
            if (!HasTxCommand)
            {
                get_state.SetWarn("Please setup Serial PTT.");
            }

            // One query decides both ATU and Tune, since both use command 1C 01.
            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnTuner))))
            {
                get_state.SetButton("ATU", "0");
                get_state.SetButton("Tune", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnLock))))
            {
                get_state.SetButton("Lock", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnANF))))
            {
                get_state.SetButton("ANF", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnNR))))
            {
                get_state.SetButton("NR", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnNB))))
            {
                get_state.SetButton("NB", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnMNF))))
            {
                get_state.SetButton("MNF", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnMon))))
            {
                get_state.SetButton("Mon", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnTone))))
            {
                get_state.SetButton("Tone", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnTSQL))))
            {
                get_state.SetButton("TSQL", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnComp))))
            {
                get_state.SetButton("Comp", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getButnQSK))))
            {
                get_state.SetButton("QSK", "0");
            }

            switch (RadioModel)
            {
                case Model.Icom735:
                case Model.Icom751A:
                case Model.Icom761:
                case Model.Icom765:
                case Model.Icom737:
                case Model.Icom775:
                    break;
                default:
                    // Scan is registered by model list, without a probe.
                    get_state.SetButton("Scan", "0");
                    get_state.SetStatus("Scanning", "0");
                    break;
            }

            // The TX meters are probed only when an S-meter answers. Without one, no meter flag is
            // set and polling sends only the closing TX or frequency query.
            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSmeterA))))
            {
                string meterList = "";
                HasSmeter = true;
                if (ControlFound(PortSendAndRead(SetAddress(Commands.getALCmeter))))
                {
                    HasAlcMeter = true;
                    meterList += "ALC,";
                }

                if (ControlFound(PortSendAndRead(SetAddress(Commands.getSWRmeter))))
                {
                    HasSWRMeter = true;
                    meterList += "SWR,";
                    get_state.SetButton("M-Tune", "0");
                    // SWR support also adds M-Tune and the secondary meter, which shows SWR during
                    // every transmit.
                    get_state.SetMeter("smeterb", "SWR,0,0");
                }

                if (ControlFound(PortSendAndRead(SetAddress(Commands.getPOmeter))))
                {
                    HasPowerMeter = true;
                    meterList += "Power,";
                }

                if (ControlFound(PortSendAndRead(SetAddress(Commands.getCOMPmeter))))
                {
                    HasCompMeter = true;
                    meterList += "Comp,";
                }

                meterList = meterList.TrimEnd(',');
                if (meterList != "")
                {
                    get_state.SetList("Tx Meter", meterList);
                    // The first supported meter becomes the default. Example: with ALC and SWR
                    // both answering, ALC is selected.
                    get_state.SetDropdown("Tx Meter", meterList.Split(',')[0]);
                }
            }
            else
            {
                get_state.SetMeter("smeter", "No Meter,0,0");
            }

            //LIST AVAILABLE MODES
            byte[] result = PortSendAndRead(SetAddress(Commands.getDpdwMode));
            // Byte 5 is replaced with each mode byte in turn. The 0xFF placeholder is never sent
            // as a mode.
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x06, 0xFF, 0xFD };
            // Each mode is probed by actually switching the radio to it, so the radio ends on the
            // last accepted mode. result, read before the probes, holds the original mode in byte
            // 5 and filter in byte 6 for the restore below.
            string list = "";
            foreach (KeyValuePair<byte, string> KVP in Modes)
            {
                command[5] = KVP.Key;
                // Modes the radio refuses with FA are left out of the Mode list.
                if (ControlFound(PortSendAndRead(SetAddress(command))))
                {
                    list += KVP.Value.ToString() + ",";
                }
            }
            //MUST RESET RADIO, WILL LOCK UP
            _port.Read();
            Thread.Sleep(200);
            // Mode and filter are restored only if the earlier reply was long enough to hold them.
            if (result.Length > 6)
                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x06, result[5], result[6], 0xFD });
            Thread.Sleep(200);
            _port.Read();

            get_state.SetList("Mode", list.TrimEnd(','));
            // LSB is only a placeholder. The first mode reply from polling replaces it.
            get_state.SetDropdown("Mode", "LSB");

            switch (RadioModel)
            {
                case Model.Icom756Pro:
                case Model.Icom756ProII:
                case Model.Icom746Pro:
                case Model.Icom7800:
                case Model.Icom756ProIII:
                case Model.Icom7000:
                case Model.Icom7700:
                case Model.Icom7200:
                case Model.Icom7600:
                case Model.Icom7410:
                case Model.Icom7100:
                case Model.Icom7850:
                case Model.Icom7300:
                    // The number of entries, three or two, is what SetDpdwFilter, SetDpdwMode and
                    // ParseDpdwFilter use to map filter names to numbers.
                    get_state.SetList("Filter", "Narrow,Medium,Wide");
                    break;
                default:
                    get_state.SetList("Filter", "Narrow,Wide");
                    break;
            }
            get_state.SetDropdown("Filter", "Narrow");

            switch (RadioModel)
            {
                case Model.Icom7800:
                case Model.Icom7700:
                case Model.Icom7600:
                    // Roofing filter lists are set by model without a probe. Poll step 9 queries
                    // them only for these models.
                    get_state.SetList("Roof Fltr", "15 kHz,6 kHz,3 kHz");
                    get_state.SetDropdown("Roof Fltr", "15 kHz");
                    break;
                case Model.Icom7850:
                    get_state.SetList("Roof Fltr", "15 kHz,6 kHz,3 kHz,1.2 kHz");
                    get_state.SetDropdown("Roof Fltr", "15 kHz");
                    break;
                default:
                    break;
            }

            // AGC labels must match the cases in SetDpdwAGC and ParseDpdwAGC for the same model
            // group.
            if (ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwAGC))))
            {
                switch (RadioModel)
                {
                    case Model.Icom746:
                    case Model.Icom706MkIIG:
                    case Model.Icom910:
                    case Model.Icom703:
                    case Model.Icom7200:
                        get_state.SetList("AGC", "Fast,Slow");
                        get_state.SetDropdown("AGC", "Fast");
                        break;
                    case Model.IcomR75:
                        get_state.SetList("AGC", "Off,S-Fast,Fast,Slow");
                        get_state.SetDropdown("AGC", "Fast");
                        break;
                    default:
                        get_state.SetList("AGC", "Fast,Mid,Slow");
                        get_state.SetDropdown("AGC", "Fast");
                        break;
                }
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwPreAmp))))
            {
                switch (RadioModel)
                {
                    case Model.Icom706MkIIG:
                    case Model.Icom718:
                    case Model.Icom910:
                    case Model.Icom78:
                    case Model.Icom703:
                    case Model.Icom7000:
                    case Model.Icom7200:
                        // A two-entry list selects the Off/On encoding in SetDpdwPreAmp and
                        // ParseDpdwPreAmp.
                        get_state.SetList("Pre Amp", "Off,On");
                        break;
                    default:
                        get_state.SetList("Pre Amp", "Off,One,Two");
                        break;
                }
                get_state.SetDropdown("Pre Amp", "Off");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwAtt))))
            {
                switch (RadioModel)
                {
                    case Model.Icom756:
                    case Model.Icom756Pro:
                    case Model.Icom756ProII:
                    case Model.Icom756ProIII:
                    case Model.Icom7700:
                    case Model.Icom7600:
                        // SetDpdwATT turns the labels into BCD dB values. Example: "18 dB" is sent
                        // as 0x18.
                        get_state.SetList("ATT", "Off,6 dB,12 dB,18 dB");
                        break;
                    case Model.Icom7000:
                    case Model.Icom7100:
                        get_state.SetList("ATT", "Off,12 dB");
                        break;
                    case Model.Icom7800:
                    case Model.Icom7850:
                        get_state.SetList("ATT", "Off,3 dB,6 dB,9 dB,12 dB,15 dB,18 dB,21 dB");
                        break;
                    case Model.Icom910:
                        get_state.SetList("ATT", "Off,10 dB,20 dB,30 dB");
                        break;
                    case Model.Icom746:
                    case Model.Icom706MkIIG:
                    case Model.IcomR75:
                    case Model.Icom718:
                    case Model.Icom78:
                    case Model.Icom746Pro:
                    case Model.Icom703:
                    case Model.Icom7200:
                    case Model.Icom9100:
                    case Model.Icom7410:
                    case Model.Icom7300:
                        get_state.SetList("ATT", "Off,20 dB");
                        break;
                    default:
                        get_state.SetList("ATT", "Off,20 db");
                        break;
                }
                get_state.SetDropdown("ATT", "Off");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwAnt))))
            {
                switch (RadioModel)
                {
                    case Model.Icom756Pro:
                    case Model.Icom756ProII:
                    case Model.Icom756ProIII:
                    case Model.Icom7600:
                        // A list with four or eight entries switches SetDpdwAntenna and
                        // ParseDpdwAntenna to the two-byte antenna and RX-input form.
                        get_state.SetList("Antenna", "One,One/RX,Two,Two/RX");
                        break;
                    case Model.Icom7800:
                    case Model.Icom7700:
                    case Model.Icom7850:
                        get_state.SetList("Antenna", "One,One/RX,Two,Two/RX,Three,Three/RX,Four,Four/RX");
                        break;
                    default:
                        get_state.SetList("Antenna", "One,Two");
                        break;
                }
                get_state.SetDropdown("Antenna", "One");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwTENTone))))
            {
                // The tone entries use the same "NN.N Hz" form that ParseDpdwTENTone produces, so
                // parsed replies match an entry.
                get_state.SetList("TEN", "67.0 Hz,69.3 Hz,71.9 Hz,74.4 Hz,77.0 Hz,79.7 Hz,82.5 Hz,85.4 Hz,88.5 Hz,91.5 Hz,94.8 Hz,97.4 Hz,100.0 Hz,103.5 Hz,107.2 Hz,110.9 Hz,114.8 Hz,118.8 Hz,123.0 Hz,127.3 Hz,131.8 Hz,136.5 Hz,141.3 Hz,146.2 Hz,151.4 Hz,156.7 Hz,159.8 Hz,162.2 Hz,165.5 Hz,167.9 Hz,171.3 Hz,173.8 Hz,177.3 Hz,179.9 Hz,183.5 Hz,186.2 Hz,189.9 Hz,192.8 Hz,196.6 Hz,199.5 Hz,203.5 Hz,206.5 Hz,210.7 Hz,218.1 Hz,225.7 Hz,229.1 Hz,233.6 Hz,241.8 Hz,250.3 Hz,254.1 Hz");
                get_state.SetDropdown("TEN", "67.0 Hz");
            }
            if (ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwTSQLTone))))
            {
                get_state.SetList("TSQL", "67.0 Hz,69.3 Hz,71.9 Hz,74.4 Hz,77.0 Hz,79.7 Hz,82.5 Hz,85.4 Hz,88.5 Hz,91.5 Hz,94.8 Hz,97.4 Hz,100.0 Hz,103.5 Hz,107.2 Hz,110.9 Hz,114.8 Hz,118.8 Hz,123.0 Hz,127.3 Hz,131.8 Hz,136.5 Hz,141.3 Hz,146.2 Hz,151.4 Hz,156.7 Hz,159.8 Hz,162.2 Hz,165.5 Hz,167.9 Hz,171.3 Hz,173.8 Hz,177.3 Hz,179.9 Hz,183.5 Hz,186.2 Hz,189.9 Hz,192.8 Hz,196.6 Hz,199.5 Hz,203.5 Hz,206.5 Hz,210.7 Hz,218.1 Hz,225.7 Hz,229.1 Hz,233.6 Hz,241.8 Hz,250.3 Hz,254.1 Hz");
                get_state.SetDropdown("TSQL", "67.0 Hz");
            }

            // Repeater shift and offset are registered for every model. SetSldrRepeaterOffset
            // refuses them outside FM.
            get_state.SetList("Repeater Shift", "Plus,Simplex,Minus");
            get_state.SetDropdown("Repeater Shift", "Simplex");

            if (RadioModel == Model.Icom7100 || RadioModel == Model.Icom7600)
            {
                // Memory Bank exists only for these two models. Its presence also makes poll step
                // 0 select bank A.
                get_state.SetList("Memory Bank", "Bank A,Bank B,Bank C,Bank D,Bank E");
                get_state.SetDropdown("Memory Bank", "Bank A");
            }
            if (RadioModel == Model.Icom7600 || RadioModel == Model.Icom7800 || RadioModel == Model.Icom7850)
            {
                get_state.SetList("APF", "Off,Wide,Mid,Nar");
                get_state.SetDropdown("APF", "Off");
            }

            // The TX width query differs by model in the same way as in SetDpdwTxWidth and poll
            // step 9.
            bool hasTxWidth = false;
            switch (RadioModel)
            {
                case Model.Icom9100:
                case Model.Icom7100:
                case Model.Icom7300:
                    hasTxWidth = ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwTxWidth7100)));
                    break;
                case Model.Icom7000:
                    hasTxWidth = ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwTxWidth7000)));
                    break;
                default:
                    hasTxWidth = ControlFound(PortSendAndRead(SetAddress(Commands.getDpdwTxWidth)));
                    break;
            }
            if (hasTxWidth)
            {
                get_state.SetList("Tx Width", "Nar,Mid,Wide");
                get_state.SetDropdown("Tx Width", "Nar");
            }

            // Some controls only answer in SSB, so a mode other than LSB or USB is switched to LSB
            // before the passband probe. Afterwards the mode saved in result is restored.
            result = PortSendAndRead(SetAddress(Commands.getDpdwMode));
            if (result.Length > 6 && result[5] != 0x00 && result[5] != 0x01)
            {
                // LSB is set without a filter byte. The wait and drain that follow keep this
                // command's reply from being read as the probe's answer.
                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x06, 0x00, 0xFD });
                Thread.Sleep(200);
                _port.Read();
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrPBTInside))))
            {
                // The PBT sliders are centred at 50, which matches SetButnPBTClear and keeps PB
                // Clr off until either slider moves.
                get_state.SetRange("PBT Inside", "0,100,S50 ");
                get_state.SetRange("PBT Outside", "0,100,S50 ");
                get_state.SetSlider("PBT Inside", "50");
                get_state.SetSlider("PBT Outside", "50");
                get_state.SetButton("PB Clr", "0");
            }
            // The drain and pauses before and after the restore keep its echo and reply out of the
            // next probe's read.
            _port.Read();
            Thread.Sleep(200);
            if (result.Length > 6)
                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x06, result[5], result[6], 0xFD });
            Thread.Sleep(200);
            _port.Read();

            // The remaining sliders use the 0 to 100 scale that SetHex14Slider converts to the
            // radio's 0 to 255.
            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrNR))))
            {
                get_state.SetRange("NR Level", "0,100,0");
                get_state.SetSlider("NR Level", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrNB))))
            {
                get_state.SetRange("NB Level", "0,100,0");
                get_state.SetSlider("NB Level", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrComp))))
            {
                get_state.SetRange("Comp Level", "0,100,0");
                get_state.SetSlider("Comp Level", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrBal))))
            {
                get_state.SetRange("Bal", "0,100,0");
                get_state.SetSlider("Bal", "50");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrMNF))))
            {
                get_state.SetRange("Notch", "0,100,0");
                get_state.SetSlider("Notch", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrBKDly))))
            {
                get_state.SetRange("BK-IN Delay", "0,100,0");
                get_state.SetSlider("BK-IN Delay", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrRFGain))))
            {
                get_state.SetRange("RF Gain", "0,100,0");
                get_state.SetSlider("RF Gain", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrRFPwr))))
            {
                get_state.SetRange("RF Power", "0,100, %");
                get_state.SetSlider("RF Power", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrSQL))))
            {
                get_state.SetRange("SQL", "0,100,0");
                get_state.SetSlider("SQL", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrAFGain))))
            {
                get_state.SetRange("AF Gain", "0,100,0");
                get_state.SetSlider("AF Gain", "0");
            }

            if (ControlFound(PortSendAndRead(SetAddress(Commands.getSldrMicGain))))
            {
                get_state.SetRange("Mic Gain", "0,100,0");
                get_state.SetSlider("Mic Gain", "0");
            }

            switch (RadioModel)
            {
                case Model.Icom756ProII:
                case Model.Icom746Pro:
                case Model.Icom7800:
                case Model.Icom756ProIII:
                case Model.Icom7000:
                case Model.Icom7700:
                case Model.Icom7200:
                case Model.Icom7600:
                case Model.Icom7410:
                case Model.Icom7100:
                case Model.Icom7850:
                case Model.Icom7300:
                    // Sidetone is offered by model only, because its address differs per model as
                    // in SetSldrSideTone.
                    get_state.SetRange("Sidetone", "0,100,0");
                    get_state.SetSlider("Sidetone", "0");
                    break;
                default:
                    break;
            }

            // Range format is min, max and display hint. The offset is in Hz, up to 12 MHz.
            get_state.SetRange("Repeater Offset", "0,12000000,D1000000 MHz");
            get_state.SetSlider("Repeater Offset", "0");

            // Must stay the last step. Anything added after it can run at the same time as
            // polling, and if this line is skipped, InitRadioState blocks forever.
            ControlsDiscovered.Set();
        }

        public void SetButton(string name, string value)
        {
            // Most cases send the command and then echo the value into get_state. TX, VFO
            // selection, PB Clr, M-Tune and PWR update the state inside their own methods instead.
            // S=M/A=B and the swap buttons update only the frequencies.
            bool dataState = value.ToBool();
            switch (name)
            {
                case "SM":
                    // SM stores a fixed memory through SetMemory: 14.2 MHz USB, wide filter,
                    // simplex, 100 Hz tones and a 1 MHz offset.
                    RadioState.Memory memory = new RadioState.Memory();
                    memory.freq = "14200000";
                    memory.mode = "USB";
                    memory.filter = "Wide";
                    memory.shift = "Simplex";
                    memory.ten = "100.0 Hz";
                    memory.tsql = "100.0 Hz";
                    memory.offset = "1000000";
                    SetMemory(memory);
                    break;
                case "TX":
                    SetButnTX(dataState);
                    break;
                case "Tune":
                    // Turning Tune on or off also sets ATU to the same value in the display.
                    SetButnTune(dataState);
                    get_state.SetButton(name, value);
                    get_state.SetButton("ATU", value);
                    break;
                case "ATU":
                    SetButnATU(dataState);
                    get_state.SetButton(name, value);
                    break;
                case "NB":
                    SetHex16Buttton(dataState, 0x22);
                    get_state.SetButton(name, value);
                    break;
                case "NR":
                    SetHex16Buttton(dataState, 0x40);
                    get_state.SetButton(name, value);
                    break;
                case "ANF":
                    SetHex16Buttton(dataState, 0x41);
                    get_state.SetButton(name, value);
                    break;
                case "MNF":
                    SetHex16Buttton(dataState, 0x48);
                    get_state.SetButton(name, value);
                    break;
                case "Mon":
                    SetHex16Buttton(dataState, 0x45);
                    get_state.SetButton(name, value);
                    break;
                case "Tone":
                    SetHex16Buttton(dataState, 0x42);
                    get_state.SetButton(name, value);
                    break;
                case "TSQL":
                    SetHex16Buttton(dataState, 0x43);
                    get_state.SetButton(name, value);
                    break;
                case "QSK":
                    SetHex16Buttton(dataState, 0x47);
                    get_state.SetButton(name, value);
                    break;
                case "PB Clr":
                    SetButnPBTClear(dataState);
                    break;
                case "DW":
                    SetButnDW(dataState);
                    get_state.SetButton(name, value);
                    get_state.SetStatus("Dual Watch", value);
                    break;
                case "Split":
                    SetButnSplit(dataState);
                    get_state.SetButton(name, value);
                    get_state.SetStatus("Split", value);
                    break;
                case "S=M":
                case "A=B":
                    SetButnEqlVfo(dataState);
                    break;
                case "M><S":
                case "A><B":
                    SetButnExchVfo(dataState);
                    break;
                case "Main":
                    SetButnMainVfo(dataState);
                    break;
                case "VFO A":
                    SetButnMainVfo(dataState);
                    break;
                case "Sub":
                    SetButnSubVfo(dataState);
                    break;
                case "VFO B":
                    SetButnSubVfo(dataState);
                    break;
                case "Comp":
                    SetHex16Buttton(dataState, 0x44);
                    get_state.SetButton(name, value);
                    break;
                case "Lock":
                    SetHex16Buttton(dataState, 0x50);
                    get_state.SetButton(name, value);
                    break;
                case "Test":
                    get_state.SetButton(name, value);
                    break;
                case "M-Tune":
                    SetButnMTune(dataState);
                    break;
                case "Scan":
                    SetButnScan(dataState);
                    get_state.SetButton(name, value);
                    get_state.SetStatus("Scanning", value);
                    break;
                case "Stop":
                    // Stop unkeys through the normal TX-off path, including the USB audio
                    // switch-back.
                    SetButnTX(false);
                    break;
                case "PWR":
                    // PWR updates its own button inside SetButnPWR, once the radio has responded
                    // or the off command is sent.
                    SetButnPWR(dataState);
                    break;
                default:
                    get_state.SetInfo("Invalid button (" + name + ") ignored by radio driver.");
                    break;
            }
        }

        /// <summary>
        /// Sets a 0x16 on/off function using 1 for on and 0 for off. The exception is QSK (0x47),
        /// which uses 2 for on and 1 for off, matching ParseButnQSK.
        /// </summary>
        private void SetHex16Buttton(bool data, byte command)
        {
            // Byte 6 starts as FF and is overwritten below in every branch before sending.
            byte[] commandOn = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x16, command, 0xFF, 0xFD };
            if (command == 0x47) //FOR QSK Button when returning 2 indicates it engaged
            {
                if (data)
                {
                    commandOn[6] = 0x02;
                }
                else
                {
                    commandOn[6] = 0x01;
                }
            }
            else if (data)
            {
                commandOn[6] = 0x01;
            }
            else
            {
                commandOn[6] = 0x00;
            }
            SafeSend(SetAddress(commandOn));
        }

        /// <summary>
        /// A TX request ends scanning first. In Test mode only the displayed state changes and no
        /// TX command is sent. With USB PTT, the audio source is switched to USB before keying and
        /// back to the front microphone after unkeying, so the order of these calls matters.
        /// </summary>
        private void SetButnTX(bool data)
        {
            TxError = false;
            // Scanning is stopped before keying. An empty Scan button means there is no scan
            // support, and the check is skipped.
            if ((!(get_state.GetButton("Scan")).IsEmpty() && get_state.GetButton("Scan").ToBool()) && data)
            {
                SetButnScan(false);
                get_state.SetButton("Scan", "0");
                get_state.SetStatus("Scanning", "0");
            }

            if (!(get_state.GetButton("Test")).ToBool())
            {
                if (data)
                {
                    TxFromClient = true;
                    if (IsUsingUSB)
                    {
                        // With USB PTT the audio source is switched before the TX-on command, so
                        // the transmit starts on USB audio.
                        SetUSBMicrophone();
                    }
                    SafeSend(SetAddress(Commands.setButnTXOn));
                }
                else
                {
                    TxFromClient = false;
                    SafeSend(SetAddress(Commands.setButnTXOff));
                    if (IsUsingUSB)
                    {
                        SetFrontMicrophone();
                    }
                }
            }

            // In Test mode this is the only effect. ParseSerialData ignores TX replies while Test
            // is on, so the display keeps the requested state.
            get_state.SetButton("TX", data ? "1" : "0");
        }

        private void SetButnPBTClear(bool data)
        {
            // Writes raw 0x0128, which is 128, to PBT Inside (07) and then to PBT Outside (08).
            // ParseHex14Slider reads 128 back as 50, the centre.
            byte[] clear = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x14, 0x07, 0x01, 0x28, 0xFD };
            SafeSend(SetAddress(clear));
            // Only the sub-command byte changes between the two sends.
            clear[5] = 0x08;
            SafeSend(SetAddress(clear));
            get_state.SetSlider("PBT Inside", "50");
            get_state.SetSlider("PBT Outside", "50");
        }

        /// <summary>
        /// Runs on the thread pool because it sends several commands and sleeps. On start it saves
        /// the RF power and mode, then transmits RTTY at 20% power while ParseMeterSWR watches the
        /// SWR. On stop it unkeys before restoring the mode and power.
        /// </summary>
        private void SetButnMTune(bool data)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (!IsRadioLocked())
                {
                    // A start request in Test mode, or while a message is showing, falls through
                    // to the stop branch.
                    if (data && (get_state.GetButton("Test") == "0" && ErrMessageThread == null))
                    {
                        get_state.SetInfo("Manual Tune started");
                        //Setup Conditions
                        _orgPower = get_state.GetSlider("RF Power");
                        _orgMode = get_state.GetDropdown("Mode");

                        // RF power 20 is sent as 20 × 2.55 = 51, which is BCD 00 51.
                        SetHex14Slider(20, 0x0A);
                        SetDpdwMode("RTTY");

                        _isMTuning = true;
                        // Both times start now, so the 3 s MATCH window in ParseMeterSWR counts
                        // from the start of tuning.
                        _lastHighSwr = DateTime.Now;
                        _startMTune = DateTime.Now;

                        SetButnTX(true);
                        get_state.SetButton("TX", "1");
                        get_state.SetButton("M-Tune", "1");
                    }
                    else
                    {
                        // The radio is unkeyed first, and 100 ms pass before the mode and power
                        // are restored.
                        SetButnTX(false);
                        get_state.SetButton("TX", "0");
                        Thread.Sleep(100);
                        SetDpdwMode(_orgMode);
                        // _orgPower holds the slider text from before tuning, on the 0 to 100
                        // scale, and is sent back through the same scaling.
                        SetHex14Slider(_orgPower.ToInt(), 0x0A);

                        get_state.SetButton("M-Tune", "0");
                        get_state.SetInfo("Manual Tune finished.");
                        _isMTuning = false;
                    }
                }
                else
                {
                    ShowErrorMessage("LOCKED");
                }
            });
        }

        private void SetUSBMicrophone()
        {
            // Models not listed here get no audio-source command.
            switch (RadioModel)
            {
                case Model.Icom7100:
                    SafeSend(SetAddress(Commands.Set7100UsbOn));
                    break;
                case Model.Icom7200:
                    SafeSend(SetAddress(Commands.Set7200UsbOn));
                    break;
                case Model.Icom7300:
                    SafeSend(SetAddress(Commands.Set7300UsbOn));
                    break;
                case Model.Icom7600:
                    SafeSend(SetAddress(Commands.Set7600UsbOn));
                    break;
                case Model.Icom7410:
                    SafeSend(SetAddress(Commands.Set7410UsbOn));
                    break;
                case Model.Icom7850:
                    SafeSend(SetAddress(Commands.Set7850UsbOn));
                    break;
                case Model.Icom9100:
                    SafeSend(SetAddress(Commands.Set9100UsbOn));
                    break;
                default:
                    break;
            }
        }

        private void SetFrontMicrophone()
        {
            switch (RadioModel)
            {
                case Model.Icom7100:
                    SafeSend(SetAddress(Commands.Set7100UsbOff));
                    break;
                case Model.Icom7200:
                    SafeSend(SetAddress(Commands.Set7200UsbOff));
                    break;
                case Model.Icom7300:
                    SafeSend(SetAddress(Commands.Set7300UsbOff));
                    break;
                case Model.Icom7600:
                    SafeSend(SetAddress(Commands.Set7600UsbOff));
                    break;
                case Model.Icom7410:
                    SafeSend(SetAddress(Commands.Set7410UsbOff));
                    break;
                case Model.Icom7850:
                    SafeSend(SetAddress(Commands.Set7850UsbOff));
                    break;
                case Model.Icom9100:
                    SafeSend(SetAddress(Commands.Set9100UsbOff));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Guarded by _powerLock, the same lock the serial thread takes while probing for power-on,
        /// so a manual power change and that probe cannot both use the port at once. Both paths
        /// leave the lock on every return.
        /// </summary>
        private void SetButnPWR(bool data)
        {
            Monitor.Enter(_powerLock);
            // Power-on runs only when PWR currently reads "0". A request that matches the current
            // state does nothing.
            if (data && get_state.GetButton("PWR") == "0")
            {
                get_state.SetInfo("Turning Radio On.");
                // The frequency field shows power-on progress while TurnRadioOn waits about 7 s.
                get_state.SetFrequencyA("PWR ON");
                Thread.Sleep(200);
                // TurnRadioOn talks to the port directly. Holding the lock keeps the serial
                // thread's power-on probe from using the port at the same time.
                if (!TurnRadioOn(false))
                {
                    get_state.SetInfo("Unable to Parse Frequency after power on.");
                    get_state.SetButton("PWR", "0");
                    get_state.SetFrequencyA("PWROFF");
                    Monitor.Exit(_powerLock);
                    return;
                }
                else
                {
                    get_state.SetInfo("Done.");
                    get_state.SetButton("PWR", "1");
                    // Marks the radio as heard, so the 3 s silence check does not switch PWR back
                    // off before the first reply.
                    LastHeardRadio = DateTime.Now;
                    // Requests a frequency right away so the display updates without waiting for
                    // the next poll.
                    _port.Send(SetAddress(Commands.getFreq));
                }
            }
            else if (!data && get_state.GetButton("PWR") == "1")
            {
                get_state.SetInfo("Turning Radio Off");
                _port.Read();
                // The off command is chosen by model: dedicated forms for the Ic-7600 and Ic-7850,
                // and the 18 00 form for the rest.
                if (RadioModel == Model.Icom7600)
                {
                    SafeSend(SetAddress(Commands.SetPWROff7600));
                }
                else if (RadioModel == Model.Icom7850)
                {
                    SafeSend(SetAddress(Commands.SetPWROff7850));
                }
                else
                {
                    SafeSend(SetAddress(Commands.SetPWROff7100));
                }

                get_state.SetButton("PWR", "0");
                // The display is set to off right away, without waiting for the radio.
                get_state.SetFrequencyA("PWROFF");
                _port.Read();
            }
            Monitor.Exit(_powerLock);
        }

        private void SetButnTune(bool data)
        {
            if (!IsRadioLocked())
            {
                // A Tune request ends scanning first, as a TX request does.
                if (get_state.GetButton("Scan").ToBool() && data) //Disable Scan automatically
                {
                    SetButnScan(false);
                    get_state.SetButton("Scan", "0");
                    get_state.SetStatus("Scanning", "0");
                }

                // Turning Tune off sends nothing here, and in Test mode nothing is sent either.
                // The tuner reply later updates Tune through ParseButnTune.
                if (data && !get_state.GetButton("Test").ToBool())
                {
                    // The tuner is started only below 60 MHz. Above that a message is shown and
                    // the tuning flag is cleared so high SWR still aborts a transmit.
                    if (GetCurrentFrequency() < 60000000)
                    {
                        SafeSend(SetAddress(Commands.setButnTune));
                        _isTuning = true;
                    }
                    else
                    {
                        _isTuning = false;
                        ShowErrorMessage("NA>60 mHz");
                    }
                }
            }
            else
            {
                ShowErrorMessage("LOCKED");
            }
        }

        private void SetButnATU(bool data)
        {
            if (data)
            {
                SafeSend(SetAddress(Commands.setButnATUon));
            }
            else
            {
                SafeSend(SetAddress(Commands.setButnATUoff));
            }
            GetCurrentFrequency();
        }

        private void SetButnDW(bool data)
        {
            if (data)
            {
                SafeSend(SetAddress(Commands.setButnDWOn));
            }
            else
            {
                SafeSend(SetAddress(Commands.setButnDWOff));
            }
            DualWatchOn = data;
        }

        private void SetButnSplit(bool data)
        {
            if (data)
            {
                SafeSend(SetAddress(Commands.setButnSplitOn));
            }
            else
            {
                SafeSend(SetAddress(Commands.setButnSplitOff));
            }
            SplitOn = data;
        }

        private void SetButnEqlVfo(bool data)
        {
            if (!IsRadioLocked())
            {
                // This condition is true whenever a "Main" button exists, so main/sub radios copy
                // Main into Sub, and other radios copy the current VFO into the other one.
                if ((!(get_state.GetButton("Main")).IsEmpty() && (get_state.GetButton("Sub")).IsEmpty()) || (!(get_state.GetButton("Main")).IsEmpty() && !(get_state.GetButton("Sub")).IsEmpty()))
                {
                    // Main is copied into Sub, and the display copies A into B to match.
                    SafeSend(SetAddress(Commands.setEqlMainSub));
                    _origFrequencyB = _origFrequencyA;
                    get_state.SetFrequencyB(get_state.GetFrequencyA());
                }
                else
                {
                    // The equal command copies the selected VFO into the other one, so the display
                    // copies in the same direction, chosen by CurrentVFO.
                    SafeSend(SetAddress(Commands.setEqlVfo));
                    if (CurrentVFO == "A")
                    {
                        get_state.SetFrequencyB(get_state.GetFrequencyA());
                        _origFrequencyB = _origFrequencyA;
                    }
                    else
                    {
                        get_state.SetFrequencyA(get_state.GetFrequencyB());
                        _origFrequencyA = _origFrequencyB;
                    }
                }
            }
            else
            {
                ShowErrorMessage("LOCKED");
            }
        }

        private void SetButnExchVfo(bool data)
        {
            if (!IsRadioLocked())
            {
                // The exchange command is sent before the display swap. The swap runs under
                // FreqLock so that ParseSerialData cannot restore the fields midway.
                SafeSend(SetAddress(Commands.setExchgVfo));

                lock (FreqLock)
                {
                    string temp = get_state.GetFrequencyA();
                    get_state.SetFrequencyA(get_state.GetFrequencyB());
                    get_state.SetFrequencyB(temp);

                    _origFrequencyA = get_state.GetFrequencyB();
                    _origFrequencyB = get_state.GetFrequencyA();
                }
            }
            else
            {
                ShowErrorMessage("LOCKED");
            }
        }

        private void SetButnMainVfo(bool data)
        {
            if (!IsRadioLocked())
            {
                // The Main button exists only on main/sub radios, so its presence picks the
                // select-main command over the VFO A command.
                if (!(get_state.GetButton("Main")).IsEmpty())
                {
                    SafeSend(SetAddress(Commands.setSelectMain));
                    // CurrentVFO is updated so the next frequency frame is stored as A.
                    CurrentVFO = "A";
                    get_state.SetButton("Main", "1");
                    get_state.SetButton("Sub", "0");
                }
                else
                {
                    SafeSend(SetAddress(Commands.setVfoA));
                    CurrentVFO = "A";
                    get_state.SetButton("VFO A", "1");
                    get_state.SetButton("VFO B", "0");
                }
            }
            else
            {
                ShowErrorMessage("LOCKED");
            }
        }

        private void SetButnSubVfo(bool data)
        {
            if (!IsRadioLocked())
            {
                if (!(get_state.GetButton("Main")).IsEmpty())
                {
                    SafeSend(SetAddress(Commands.setSelectSub));
                    CurrentVFO = "B";
                    get_state.SetButton("Main", "0");
                    get_state.SetButton("Sub", "1");
                }
                else
                {
                    SafeSend(SetAddress(Commands.setVfoB));
                    CurrentVFO = "B";
                    get_state.SetButton("VFO A", "0");
                    get_state.SetButton("VFO B", "1");
                }
            }
            else
            {
                ShowErrorMessage("LOCKED");
            }
        }

        private void SetButnScan(bool data)
        {
            byte[] startScanning = { 0xFE, 0xFE, CIV, 0xE0, 0x08, 0xFD };
            byte[] stopScanning = { 0xFE, 0xFE, CIV, 0xE0, 0x07, 0xFD };
            byte[] setProgramScan = { 0xFE, 0xFE, CIV, 0xE0, 0x0E, 0x22, 0xFD };
            byte[] setScanTypeOff = { 0xFE, 0xFE, CIV, 0xE0, 0x0E, 0x00, 0xFD };
            byte[] deltaScan = { 0xFE, 0xFE, CIV, 0xE0, 0x0A, 0xFD };
            if (data)
            {
                // Scanning runs on VFO A. The driver switches there first so the frequency frames
                // from the scan are shown as A.
                if (CurrentVFO != "A")
                {
                    SetButnMainVfo(true);
                }
                // Start is sent before the program-scan type.
                SafeSend(SetAddress(startScanning));
                SafeSend(SetAddress(setProgramScan));
            }
            else
            {
                // Stopping sends three frames in order: scan type off, then 0A, then the plain VFO
                // command.
                SafeSend(SetAddress(setScanTypeOff));
                SafeSend(SetAddress(deltaScan));
                SafeSend(SetAddress(stopScanning));
            }
        }

        public void SetDropdown(string name, string value)
        {
            // Most cases store the new value after sending. APF, TEN, TSQL and Memory Bank leave
            // the dropdown unchanged here, so what shows for them depends on polled replies.
            switch (name)
            {
                case "Mode":
                    SetDpdwMode(value);
                    get_state.SetDropdown(name, value);
                    break;
                case "Antenna":
                    SetDpdwAntenna(value);
                    get_state.SetDropdown("Antenna", value);
                    break;
                case "APF":
                    SetDpdwAPF(value);
                    break;
                case "Filter":
                    SetDpdwFilter(value);
                    get_state.SetDropdown(name, value);
                    break;
                case "Pre Amp":
                    SetDpdwPreAmp(value);
                    get_state.SetDropdown(name, value);
                    break;
                case "ATT":
                    SetDpdwATT(value);
                    get_state.SetDropdown(name, value);
                    break;
                case "AGC":
                    SetDpdwAGC(value);
                    get_state.SetDropdown(name, value);
                    break;
                case "Roof Fltr":
                    SetDpdwRoofFltr(value);
                    get_state.SetDropdown(name, value);
                    break;
                case "Tx Width":
                    SetDpdwTxWidth(value);
                    get_state.SetDropdown(name, value);
                    break;
                case "TEN":
                    SetDpdwTEN(value);
                    break;
                case "TSQL":
                    SetDpdwTSQL(value);
                    break;
                case "Repeater Shift":
                    // The shift is stored first because SetSldrRepeaterOffset reads it back from
                    // the state.
                    get_state.SetDropdown("Repeater Shift", value);
                    SetSldrRepeaterOffset(get_state.GetSlider("Repeater Offset").ToInt());
                    break;
                case "Tx Meter":
                    // Tx Meter is local only. It selects which meter PollMeters queries and
                    // ParseSerialData displays during transmit.
                    get_state.SetDropdown("Tx Meter", value);
                    break;
                case "Memory Bank":
                    SetDpdwMemoryBank(value);
                    break;
                default:
                    get_state.SetWarn("Invalid dropdown (" + name + ") ignored by radio driver.");
                    break;
            }
        }

        /// <summary>
        /// The filter is sent together with the current mode, because the Icom mode command carries
        /// both values. Filter numbers run from 1 = Wide upwards, so with three filters Narrow is
        /// 3. If the current mode is not in the Modes table, nothing is sent.
        /// </summary>
        private void SetDpdwFilter(string data)
        {
            string temp = "";
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x06, 0xFF, 0xFF, 0xFD };

            try
            {
                // If the mode cannot be read, there is no mode to send with the filter, so the
                // call ends quietly.
                temp = get_state.GetDropdown("Mode");
            }
            catch (Exception)
            {
                return;
            }

            // The number of filter choices is taken from the list set during discovery, so the
            // Filter list must exist before any filter or mode change.
            if (get_state.GetList("Filter").Split(',').Length == 3)
            {
                // Example with three filters: Narrow is 3, Medium 2, and Wide or anything else 1.
                if (data == "Narrow")
                {
                    command[6] = 0x03;
                }
                else if (data == "Medium")
                {
                    command[6] = 0x02;
                }
                else if (data == "Wide")
                {
                    command[6] = 0x01;
                }
                else
                {
                    command[6] = 0x01;
                }
            }
            else
            {
                if (data == "Narrow")
                {
                    command[6] = 0x02;
                }
                else if (data == "Wide")
                {
                    command[6] = 0x01;
                }
                else
                {
                    command[6] = 0x01;
                }
            }

            // The current mode's byte is looked up by name. 0xFF left in byte 5 means no match.
            foreach (KeyValuePair<byte, string> KVP in Modes)
            {
                if (KVP.Value.ToString() == temp)
                {
                    command[5] = KVP.Key;
                    break;
                }
            }

            if (command[5] != 0xFF)
            {
                SafeSend(SetAddress(command));
            }
            else
            {
                get_state.SetWarn("Invalid set filter (" + data + ") ignored by radio driver.");
            }
        }

        /// <summary>
        /// Sends the mode with the currently selected filter. An unknown filter value leaves FD in
        /// byte 6, which ends the frame early so the radio keeps its filter. If the radio answers
        /// NG, the mode is sent again with filter 1 (Wide). Index 12 checks the reply byte after
        /// the 6-byte echo.
        /// </summary>
        private void SetDpdwMode(string data)
        {
            if (IsRadioLocked())
            {
                get_state.SetInfo("Mode Lock is on. Set Mode ignored by radio driver.");
                ShowMessage("LOCKED");
                return;
            }

            // Bytes 5 and 6 start as FF placeholders for mode and filter.
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x06, 0xFF, 0xFF, 0xFD };
            foreach (KeyValuePair<byte, string> KVP in Modes)
            {
                if (KVP.Value.ToString() == data)
                {
                    command[5] = KVP.Key;
                    break;
                }
            }

            //SPECIAL COMMAND FOR 735
            if (RadioModel == Model.Icom735)
            {
                // The Ic-735 frame carries the mode only. It is sent without a filter and without
                // a reply check.
                byte[] command735 = { 0xFE, 0xFE, CIV, 0xE0, 0x06, command[5], 0xFD };
                SafeSend(command735);
                return;
            }

            string temp = "";

            try
            {
                temp = get_state.GetDropdown("Filter");
            }
            catch { }
            // Filter encoding follows the same list-length rule as SetDpdwFilter and uses the
            // currently displayed Filter dropdown.
            if (get_state.GetList("Filter").Split(',').Length == 3)
            {
                if (temp == "Wide")
                {
                    command[6] = 0x01;
                }
                else if (temp == "Medium")
                {
                    command[6] = 0x02;
                }
                else if (temp == "Narrow")
                {
                    command[6] = 0x03;
                }
                else
                {
                    command[6] = 0xFD;
                }
            }
            else
            {
                if (temp == "Wide")
                {
                    command[6] = 0x01;
                }
                else if (temp == "Narrow")
                {
                    command[6] = 0x02;
                }
                else
                {
                    command[6] = 0xFD;
                }
            }

            if (command[5] != 0xFF)
            {
                // Reads the 8-byte echo and the 6-byte OK/NG reply, 14 bytes in all.
                byte[] check = SafeSendAndRead(command, 14);
                if (check[12] == 0xFA)
                {
                    command[6] = 0x01;
                    check = SafeSendAndRead(command, 14);
                    if (check[12] != 0xFA)
                    {
                        // After a successful Wide retry, the display moves to Wide so it matches
                        // the radio.
                        get_state.SetDropdown("Filter", "Wide");
                    }
                }
                return;
            }
            else
            {
                get_state.SetWarn("Invalid set mode (" + data + ") ignored by radio driver.");
            }
        }

        private void SetDpdwAntenna(string data)
        {
            // Four- and eight-entry lists mean antennas with an RX-input flag in byte 6. Two
            // entries use the single-byte command.
            if (get_state.GetList("Antenna").Split(',').Length == 4 || get_state.GetList("Antenna").Split(',').Length == 8)
            {
                // Byte 5 is the antenna number counted from 0, and byte 6 is the RX-input flag.
                // Example: "Three/RX" sends 02 01.
                byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x12, 0x00, 0x00, 0xFD };
                switch (data)
                {
                    case "One":
                        command[5] = 0x00;
                        command[6] = 0x00;
                        break;
                    case "One/RX":
                        command[5] = 0x00;
                        command[6] = 0x01;
                        break;
                    case "Two":
                        command[5] = 0x01;
                        command[6] = 0x00;
                        break;
                    case "Two/RX":
                        command[5] = 0x01;
                        command[6] = 0x01;
                        break;
                    case "Three":
                        command[5] = 0x02;
                        command[6] = 0x00;
                        break;
                    case "Three/RX":
                        command[5] = 0x02;
                        command[6] = 0x01;
                        break;
                    case "Four":
                        command[5] = 0x03;
                        command[6] = 0x00;
                        break;
                    case "Four/RX":
                        command[5] = 0x03;
                        command[6] = 0x01;
                        break;
                    default:
                        get_state.SetWarn("Invalid set antenna (" + data + ") ignored by radio driver.");
                        return;
                }
                // This frame already holds CIV, so it is sent without SetAddress.
                SafeSend(command);
            }
            else
            {
                switch (data)
                {
                    case "One":
                        SafeSend(SetAddress(Commands.setDpdwAntOne));
                        break;
                    case "Two":
                        SafeSend(SetAddress(Commands.setDpdwAntTwo));
                        break;
                    default:
                        get_state.SetWarn("Invalid set antenna (" + data + ") ignored by radio driver.");
                        break;
                }
            }
        }

        private void SetDpdwAPF(string data)
        {
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x16, 0x32, 0xFF, 0xFD };
            // Byte 6 is 0 to 3 for Off, Wide, Med and Nar. A value without a case sends nothing.
            switch (data)
            {
                case "Off":
                    command[6] = 0x00;
                    break;
                case "Wide":
                    command[6] = 0x01;
                    break;
                case "Med":
                    command[6] = 0x02;
                    break;
                case "Nar":
                    command[6] = 0x03;
                    break;
                default:
                    return;
            }
            SafeSend(command);
        }

        private void SetDpdwPreAmp(string data)
        {
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x16, 0x02, 0xFF, 0xFD };

            // Encoding follows the list built in discovery. A two-entry list maps On to 1, and a
            // three-entry list maps One and Two to 1 and 2. Anything unknown is sent as off.
            if (get_state.GetList("Pre Amp").Split(',').Length == 2)
            {
                if (data == "Off")
                {
                    command[6] = 0x00;
                }
                else if (data == "On")
                {
                    command[6] = 0x01;
                }
                else
                {
                    command[6] = 0x00;
                }
            }
            else
            {
                if (data == "Off")
                {
                    command[6] = 0x00;
                }
                else if (data == "One")
                {
                    command[6] = 0x01;
                }
                else if (data == "Two")
                {
                    command[6] = 0x02;
                }
                else
                {
                    command[6] = 0x00;
                }
            }
            SafeSend(command);
        }

        private void SetDpdwATT(string data)
        {
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x11, 0xFF, 0xFD };
            // The label's dB number is written as a BCD byte, so "12 dB" becomes 0x12 and "21 dB"
            // 0x21. A label without a case is sent as off.
            switch (data)
            {
                case "Off":
                    command[5] = 0x00;
                    break;
                case "3 dB":
                    command[5] = 0x03;
                    break;
                case "6 dB":
                    command[5] = 0x06;
                    break;
                case "12 dB":
                    command[5] = 0x12;
                    break;
                case "15 dB":
                    command[5] = 0x15;
                    break;
                case "18 dB":
                    command[5] = 0x18;
                    break;
                case "20 dB":
                    command[5] = 0x20;
                    break;
                case "21 dB":
                    command[5] = 0x21;
                    break;
                default:
                    command[5] = 0x00;
                    break;
            }
            SafeSend(command);
        }

        private void SetDpdwAGC(string data)
        {
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x16, 0x12, 0xFF, 0xFD };
            // Byte values per model group match ParseDpdwAGC. For most radios Fast is 1, Mid 2 and
            // Slow 3, and unknown labels are sent as 2.
            switch (RadioModel)
            {
                case Model.Icom746:
                case Model.Icom706MkIIG:
                case Model.Icom703:
                case Model.Icom7200:
                    if (data == "Fast")
                    {
                        command[6] = 0x01;
                    }
                    else if (data == "Slow")
                    {
                        command[6] = 0x02;
                    }
                    else
                    {
                        command[6] = 0x02;
                    }
                    break;
                // The Ic-910 uses 1 for Fast and 0 for Slow.
                case Model.Icom910:
                    if (data == "Fast")
                    {
                        command[6] = 0x01;
                    }
                    else if (data == "Slow")
                    {
                        command[6] = 0x00;
                    }
                    else
                    {
                        command[6] = 0x00;
                    }
                    break;
                case Model.IcomR75:
                    if (data == "Off")
                    {
                        command[6] = 0x00;
                    }
                    else if (data == "S-Fast")
                    {
                        command[6] = 0x01;
                    }
                    else if (data == "Fast")
                    {
                        command[6] = 0x02;
                    }
                    else if (data == "Slow")
                    {
                        command[6] = 0x03;
                    }
                    else
                    {
                        command[6] = 0x02;
                    }
                    break;
                default:
                    if (data == "Fast")
                    {
                        command[6] = 0x01;
                    }
                    else if (data == "Mid")
                    {
                        command[6] = 0x02;
                    }
                    else if (data == "Slow")
                    {
                        command[6] = 0x03;
                    }
                    else
                    {
                        command[6] = 0x02;
                    }
                    break;
            }
            SafeSend(command);
        }

        /// <summary>
        /// Reverses ParseDpdwTENTone: "88.5 Hz" becomes "885", padded to "0885", packed as 08 85.
        /// Setting a tone also switches the Tone function on. SetDpdwTSQL does the same for TSQL.
        /// </summary>
        private void SetDpdwTEN(string data)
        {
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x1B, 0x00, 0xFF, 0xFF, 0xFD };
            // TrimEnd removes every trailing 'H' and 'z' in any order, and then the space, leaving
            // only the digits and the point.
            data = data.TrimEnd('H', 'z');
            data = data.Replace(".", "");
            data = data.TrimEnd(' ');

            // Four digits assume one decimal place. Example: "100.0 Hz" becomes "1000", packed as
            // 10 00.
            byte[] t = StringToBCD(data.PadLeft(4, '0'));
            command[6] = t[0];
            command[7] = t[1];
            SafeSend(command);

            // Setting a tone also switches the Tone function on and updates its button.
            SetHex16Buttton(true, 0x42);
            get_state.SetButton("Tone", "1");
        }

        private void SetDpdwTSQL(string data)
        {
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x1B, 0x01, 0xFF, 0xFF, 0xFD };
            data = data.TrimEnd('H', 'z');
            data = data.Replace(".", "");
            data = data.TrimEnd(' ');

            byte[] t = StringToBCD(data.PadLeft(4, '0'));
            command[6] = t[0];
            command[7] = t[1];
            SafeSend(command);

            SetHex16Buttton(true, 0x43);
            get_state.SetButton("TSQL", "1");
        }

        private void SetDpdwTxWidth(string data)
        {
            byte[] command;
            switch (RadioModel)
            {
                case Model.Icom9100:
                case Model.Icom7100:
                case Model.Icom7300:
                    command = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x16, 0x58, 0xFF, 0xFD };
                    break;
                case Model.Icom7000:
                    command = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x06, 0xFF, 0xFD };
                    break;
                default:
                    command = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x07, 0xFF, 0xFD };
                    break;
            }
            // Width values 0, 1 and 2 stand for Wide, Mid and Nar, matching ParseDpdwTxWidth.
            // Unknown names are sent as Wide.
            switch (data)
            {
                case "Wide":
                    command[6] = 0x00;
                    break;
                case "Mid":
                    command[6] = 0x01;
                    break;
                case "Nar":
                    command[6] = 0x02;
                    break;
                default:
                    command[6] = 0x00;
                    break;
            }
            SafeSend(command);
        }

        private void SetDpdwRoofFltr(string data)
        {
            byte[] command;
            // The Ic-7850 numbers its roofing filters from 15 kHz down, with 0 = 15 kHz. The other
            // models number them from 3 kHz up, with 0 = 3 kHz.
            if (RadioModel == Model.Icom7850)
            {
                command = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x16, 0x55, 0xFF, 0xFD };
                switch (data)
                {
                    case "1.2 kHz":
                        command[6] = 0x03;
                        break;
                    case "3 kHz":
                        command[6] = 0x02;
                        break;
                    case "6 kHz":
                        command[6] = 0x01;
                        break;
                    case "15 kHz":
                        command[6] = 0x00;
                        break;
                    default:
                        command[6] = 0x00;
                        break;
                }
                SafeSend(command);
            }
            else
            {
                command = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x09, 0xFF, 0xFD };
                switch (data)
                {
                    case "3 kHz":
                        command[6] = 0x00;
                        break;
                    case "6 kHz":
                        command[6] = 0x01;
                        break;
                    case "15 kHz":
                        command[6] = 0x02;
                        break;
                    default:
                        command[6] = 0x00;
                        break;
                }
                SafeSend(command);
            }
        }

        private void SetDpdwMemoryBank(string data)
        {
            // Command 08 A0 with bank number 1 to 5 in byte 6. Unknown names select bank A.
            byte[] command = { 0xFE, 0xFE, CIV, 0xE0, 0x08, 0xA0, 0xFF, 0xFD };
            switch (data)
            {
                case "Bank A":
                    command[6] = 0x01;
                    break;
                case "Bank B":
                    command[6] = 0x02;
                    break;
                case "Bank C":
                    command[6] = 0x03;
                    break;
                case "Bank D":
                    command[6] = 0x04;
                    break;
                case "Bank E":
                    command[6] = 0x05;
                    break;
                default:
                    command[6] = 0x01;
                    break;
            }
            SafeSend(command);
        }

        public void SetSlider(string name, string value)
        {
            // Every named case ends by storing the value. An unknown name returns without storing
            // anything.
            switch (name)
            {
                case "NB Level":
                    SetHex14Slider(value.ToInt(), 0x12);
                    break;
                case "NR Level":
                    SetHex14Slider(value.ToInt(), 0x06);
                    break;
                case "Notch":
                    SetHex14Slider(value.ToInt(), 0x0D);
                    break;
                case "PBT Outside":
                    SetHex14Slider(value.ToInt(), 0x08);

                    // PB Clr lights whenever either PBT slider is away from the centre value 50.
                    if (value != "50" || get_state.GetSlider("PBT Inside") != "50")
                    {
                        get_state.SetButton("PB Clr", "1");
                    }
                    else
                    {
                        get_state.SetButton("PB Clr", "0");
                    }
                    break;
                case "PBT Inside":
                    SetHex14Slider(value.ToInt(), 0x07);

                    if (value != "50" || get_state.GetSlider("PBT Outside") != "50")
                    {
                        get_state.SetButton("PB Clr", "1");
                    }
                    else
                    {
                        get_state.SetButton("PB Clr", "0");
                    }
                    break;
                case "AF Gain":
                    SetHex14Slider(value.ToInt(), 0x01);
                    break;
                case "RF Gain":
                    SetHex14Slider(value.ToInt(), 0x02);
                    break;
                case "RF Power":
                    SetHex14Slider(value.ToInt(), 0x0A);
                    break;
                case "Bal":
                    SetHex14Slider(value.ToInt(), 0x10);
                    break;
                case "Mic Gain":
                    SetHex14Slider(value.ToInt(), 0x0B);
                    break;
                case "SQL":
                    SetHex14Slider(value.ToInt(), 0x03);
                    break;
                case "Comp Level":
                    SetHex14Slider(value.ToInt(), 0x0E);
                    break;
                case "BK-IN Delay":
                    SetHex14Slider(value.ToInt(), 0x0F);
                    break;
                case "Sidetone":
                    SetSldrSideTone(value.ToInt());
                    break;
                case "Repeater Offset":
                    SetSldrRepeaterOffset(value.ToInt());
                    break;
                default:
                    return;
            }
            get_state.SetSlider(name, value);
        }

        /// <summary>
        /// Scales a 0 to 100 slider to the radio's 0 to 255 range and sends it as four BCD digits.
        /// Example: 50 becomes 127.5, which Convert.ToInt32 rounds to even, giving 128 and bytes 01
        /// 28. ParseHex14Slider reverses this: 128 / 2.55 ≈ 50.2, which rounds to 50.
        /// </summary>
        private void SetHex14Slider(int data, byte command)
        {
            try
            {
                // Example: 100 becomes 255, sent as BCD 02 55.
                data = Convert.ToInt32(data * 2.55);
                byte[] bcd = StringToBCD(data.ToString().PadLeft(4, '0'));
                byte[] send = { 0xFE, 0xFE, CIV, 0xE0, 0x14, command, bcd[0], bcd[1], 0xFD };
                SafeSend(send);
            }
            catch (Exception ex)
            {
                get_state.SetWarn("Exception SetHex14Slider " + ex.Message);
            }
        }

        private void SetSldrSideTone(int data)
        {
            // Same scaling and BCD packing as SetHex14Slider. Only the address bytes before the
            // value differ by model.
            data = Convert.ToInt32(data * 2.55);
            byte[] bcd = StringToBCD(data.ToString().PadLeft(4, '0'));
            byte[] send;
            switch (RadioModel)
            {
                case Model.Icom746Pro:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x54, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom756ProII:
                case Model.Icom756ProIII:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x04, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7000:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x15, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7100:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x01, 0x33, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7200:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x03, 0x05, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7300:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x01, 0x58, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7410:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x68, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7600:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x24, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7700:
                case Model.Icom7850:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x23, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom7800:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x17, bcd[0], bcd[1], 0xFD };
                    break;
                case Model.Icom9100:
                    send = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x95, bcd[0], bcd[1], 0xFD };
                    break;
                // Models not listed send nothing.
                default:
                    return;
            }
            SafeSend(send);
        }

        /// <summary>
        /// Runs on the thread pool because it sets frequencies and buttons in sequence. In FM with
        /// a shift other than Simplex, VFO B is set to A plus or minus the offset, then VFO A is
        /// selected again and split is turned on. Outside FM the shift is reset to Simplex.
        /// </summary>
        private void SetSldrRepeaterOffset(int data)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Any mode whose name contains "FM" counts, so both FM and WFM qualify.
                if (get_state.GetDropdown("Mode").Contains("FM"))
                {
                    if (get_state.GetDropdown("Repeater Shift") != "Simplex")
                    {
                        SetButnSubVfo(true);                        
                        if (get_state.GetDropdown("Repeater Shift") == "Plus")
                        {
                            // Example: with A at 146940000, Plus and an offset of 600000, B is set
                            // to 147540000. Minus would give 146340000.
                            SetFrequencyB((get_state.GetFrequencyA().ToInt() + data).ToString());
                        }
                        else if (get_state.GetDropdown("Repeater Shift") == "Minus")
                        {
                            SetFrequencyB((get_state.GetFrequencyA().ToInt() - data).ToString());
                        }
                        SetButnMainVfo(true);
                        // Split is set through SetButton so that the Split button and status
                        // change with it.
                        SetButton("Split", "1");
                        SplitSetByRepeater = true;
                    }
                    else
                    {
                        SetButton("Split", "0");
                    }
                }
                else
                {
                    // Outside FM the shift is forced back to Simplex, and the current mode is
                    // shown as not applicable.
                    get_state.SetDropdown("Repeater Shift", "Simplex");
                    ShowErrorMessage("N/A " + get_state.GetDropdown("Mode"));
                }
            });
        }

        public void SetMessage(string name, string value)
        {
        }

        /// <summary>
        /// Only starts if the frequency is in range. A split memory is programmed as receive on
        /// Main or A and transmit on Sub or B. Mode and filter are set on both VFOs, and Main is
        /// selected again at the end so polling continues on VFO A.
        /// </summary>
        public void SetMemory(RadioState.Memory mem)
        {
            // Validation happens on the caller's thread. The programming sequence runs later on
            // the thread pool.
            if (IsSafeFrequency(mem.freq))
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    SetButnMainVfo(true);
                    SetFrequencyA(mem.freq);
                    SetDropdown("Mode", mem.mode);
                    // A tone is set only if the memory has one and the radio has a TEN dropdown.
                    // "0" counts as no tone.
                    if (mem.ten != null && mem.ten != "" && mem.ten != "0" && !(get_state.GetDropdown("TEN")).IsEmpty())
                    {
                        SetDropdown("TEN", mem.ten);
                    }
                    if (mem.filter != null && mem.filter != "" && !(get_state.GetDropdown("Filter")).IsEmpty())
                    {
                        SetDropdown("Filter", mem.filter);
                    }
                    // An empty shift is handled as simplex and stored as the shift value.
                    if (mem.shift == "Simplex" || mem.shift == "")//simplex
                    {
                        get_state.SetDropdown("Repeater Shift", mem.shift);
                        SetButton("Split", "0");
                    }
                    else
                    {
                        // Single-character shifts are turned into the Plus and Minus names used by
                        // the dropdown.
                        if (mem.shift == "+")
                        {
                            mem.shift = "Plus";
                        }
                        if (mem.shift == "-")
                        {
                            mem.shift = "Minus";
                        }

                        get_state.SetDropdown("Repeater Shift", mem.shift);

                        if (mem.offset != null && mem.offset != "" && !(get_state.GetSlider("Repeater Offset")).IsEmpty())
                        {
                            SetSlider("Repeater Offset", mem.offset);
                        }

                        if (mem.shift == "Plus" || mem.shift == "+")
                        {
                            // Example: 146940000 with a 600000 offset and shift "Minus" gives a
                            // transmit frequency of 146340000.
                            mem.freqb = (mem.freq.ToInt() + mem.offset.ToInt()).ToString();
                        }
                        else
                        {
                            mem.freqb = (mem.freq.ToInt() - mem.offset.ToInt()).ToString();
                        }

                        // The transmit side is programmed on Sub or B with the same mode, tone
                        // squelch and filter.
                        SetButnSubVfo(true);
                        SetFrequencyB(mem.freqb);
                        SetDropdown("Mode", mem.mode);

                        if (mem.tsql != null && mem.tsql != "" && mem.tsql != "0" && !(get_state.GetDropdown("TSQL")).IsEmpty())
                        {
                            SetDropdown("TSQL", mem.tsql);
                        }
                        if (mem.filter != null && mem.filter != "" && !(get_state.GetDropdown("Filter")).IsEmpty())
                        {
                            SetDropdown("Filter", mem.filter);
                        }

                        // Main is selected before split is enabled, so the radio receives on A and
                        // transmits on B.
                        SetButnMainVfo(true);
                        SetButnSplit(true);
                        get_state.SetButton("Split", "1");
                    }
                });
            }
            else
            {
                ShowMessage("FREQ N/A");
            }
        }

        // Receiver Thread

        private ManualResetEvent ControlsDiscovered;
        /// <summary>
        /// Discovery runs on this separate thread while InitRadioState blocks on
        /// ControlsDiscovered.
        /// </summary>
        private Thread discoverControls;

        /// <summary>
        /// Runs on the serial thread, so discovery has finished before polling starts. The 10 MHz
        /// placeholders are replaced by the real frequencies from poll step 0.
        /// </summary>
        private void InitRadioState()
        {
            // A new, unset event is made per call, so the wait below lasts until DiscoverControls
            // signals it.
            ControlsDiscovered = new ManualResetEvent(false);
            discoverControls = new Thread(DiscoverControls);
            discoverControls.Name = "IcomDiscoverControlsThread";
            discoverControls.IsBackground = true;
            discoverControls.Start();

            ControlsDiscovered.WaitOne();
            get_state.SetButton("Stop", "0");
            // Placeholder frequencies until poll step 0 reads both VFOs.
            get_state.SetFrequencyA("10000000");
            get_state.SetFrequencyB("10000000");

            // The state is marked ready for clients only after discovery has created the controls.
            get_state.SetStateReady();
        }

        /// <summary>
        /// This is the only thread that reads unsolicited serial data once the driver is connected.
        /// It first runs control discovery through InitRadioState, which blocks until discovery
        /// finishes. It then loops, draining incoming frames, giving way to SafeSend callers, and
        /// sending one poll step each time pollWait elapses with no traffic.
        /// </summary>
        private void SerialDataThread()
        {
            byte[] data;
            // Passed to Read as the frame terminator, so each read returns one frame ending in FD,
            // or nothing after 500 ms.
            byte nextPoll = 0xFD;
            // The gap between individual poll requests is one third of the idle poll interval.
            // Example: at 9600 baud pollWait is 200, so delayPoll is 66 ms.
            int delayPoll = Convert.ToInt32(pollWait * .33);
            // Starts true so the first poll waits a full pollWait after discovery.
            bool pollRecentlyExecuted = true;
            // Set when the loop has waited 2 s with no data. The next idle pass then clears
            // _isDataFlow once and may warn.
            bool assumeCTSfailure = false;
            Stopwatch sendPollTimer = new Stopwatch();
            Stopwatch serialDataDetectedTimer = new Stopwatch();

            InitRadioState();

            sendPollTimer.Start();
            serialDataDetectedTimer.Start();

            // Discovery leftovers are drained before the handler is attached, so only new data
            // wakes the loop.
            _port.Read();
            _port.DataAvailable += SerialDataAvailable;

            while (IsConnected())
            {
                // When data arrives after an idle period, the poll timer is restarted so the next
                // poll waits a full pollWait after the last received frame.
                if (_port.IsDataAvailable())
                {
                    _isDataFlow = true;
                    if (!pollRecentlyExecuted)
                    {
                        sendPollTimer.Restart(); // Make sure there is a delay when data stops coming in.
                        pollRecentlyExecuted = true; // we'll cut it short if a few cycles pass with no action.
                    }

                    serialDataDetectedTimer.Restart();
                    while (_port.IsDataAvailable())
                    {
                        // Looping here removes 10ms latency from instructing the RCF to wait for data that timed out.                    
                        data = _port.Read(nextPoll, 500);
                        // Each complete frame is processed at once. A parse exception is reported
                        // together with the current poll step, and the loop keeps going.
                        if (!data.IsEmpty())
                        {
                            try
                            {
                                ProcessCommand(data);
                            }
                            catch (Exception ex)
                            {
                                get_state.SetError("Polling Exception: " + ex.Message + " Poll Case: " + iPoll.ToString());
                                Console.WriteLine("Parse Exception: " + ex.Message);
                            }
                        }
                        else
                        {
                            // RCF was asked to wait for next poll but timed out.
                            // This indicates a collision so reset the poll clock to give time for stray data to drain.
                            break;
                        }
                    }

                    // synchronization point for another thread to use the serial port while data is being read.
                    if (serialReadWait.CurrentCount == 0)
                    {
                        serialReadWait.Release();
                    }
                }
                else if (pauseSerialDataThread)
                {
                    //we stopped because we hear a request to write or read in another thread
                    //assume safe for the request to go through
                    if (serialPollWait.CurrentCount == 0)
                    {
                        serialPollWait.Release();
                    }
                    // Parks here until ResumeSerialDataThread releases it, so the writer has the
                    // port to itself.
                    serialSendWait.Wait();
                }
                else if (pollRecentlyExecuted)
                {
                    // We have been context switched out enough times, we assume there is no data
                    if (sendPollTimer.ElapsedMilliseconds > pollWait)
                    {
                        // Cleared so this branch runs once per idle period. It is set again when
                        // data arrives or while a frequency change is still settling.
                        pollRecentlyExecuted = false;
                        // If a PWR button exists, silence longer than 3 s is read as the radio
                        // being switched off. Without a PWR button, after 5 s only a connection
                        // warning is shown, and LastHeardRadio is reset so the warning repeats at
                        // most every 5 s.
                        if (!(get_state.GetButton("PWR")).IsEmpty())
                        {
                            if (DateTime.Now - LastHeardRadio > TimeSpan.FromSeconds(3.0))
                            {
                                get_state.SetWarn("No data from radio for 3 seconds.");
                                get_state.SetWarn("Assuming radio is turned off");
                                get_state.SetButton("PWR", "0");
                                get_state.SetFrequencyA("PWROFF");
                            }
                        }
                        else
                        {
                            if (DateTime.Now - LastHeardRadio > TimeSpan.FromSeconds(5.0))
                            {
                                get_state.SetWarn("No data from radio for 5 seconds.");
                                get_state.SetWarn("Check serial port connection.");
                                get_state.SetFrequencyA("PWROFF");
                                LastHeardRadio = DateTime.Now;
                            }
                            else if (get_state.GetFrequencyA() == "PWROFF")
                            {
                                get_state.SetFrequencyA(_origFrequencyA);
                            }
                        }

                        // With PWR off on an Ic-7100 or Ic-7300, this thread stays in this loop,
                        // probing the model once per second until a valid reply arrives or the
                        // driver disconnects. No normal polling happens during that time.
                        if (!(get_state.GetButton("PWR")).IsEmpty() && get_state.GetButton("PWR") == "0")//make sure radio is turned on if PWR is supported
                        {
                            switch (RadioModel)
                            {
                                // 7100 And 7300 set off PWR by radio turn off
                                case Model.Icom7100:
                                case Model.Icom7300:
                                    while (get_state.GetButton("PWR") == "0"
                                        && IsConnected())
                                    {
                                        lock (_powerLock)
                                        {
                                            _port.Read();
                                            _port.Send(SetAddress(Commands.getModel));
                                            byte[] answer = _port.Read(15, 2000);
                                            // A 15-byte answer whose reply command is not FA means
                                            // the radio is back on, and the saved frequencies are
                                            // shown again.
                                            if (answer.Length == 15 && answer[0x0B] != 0xFA)
                                            {
                                                get_state.SetInfo("Detected radio being turned on.");
                                                get_state.SetButton("PWR", "1");
                                                get_state.SetFrequencyA(_origFrequencyA);
                                                get_state.SetFrequencyB(_origFrequencyB);
                                                break;
                                            }
                                        }
                                        // The lock is released during the one-second sleep, so
                                        // SetButnPWR can run between probes.
                                        Thread.Sleep(1000);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (DateTime.Now - RadioSettingFreq > TimeSpan.FromMilliseconds(250))
                        {
                            // One poll step is sent, with delayPoll milliseconds after each
                            // request.
                            Poll(delayPoll);
                        }
                        else
                        {
                            pollRecentlyExecuted = true; //Still waiting for radio to change frequency.
                        }
                        // The idle interval restarts after every attempt here, whether it polled,
                        // probed for power or waited on a frequency change.
                        sendPollTimer.Restart();
                    }
                    else
                    {
                        // Wait 10ms for context switch to see if data is available.  Try again.
                        serialDataWait.Wait(10);
                    }
                }
                else // We have assumed no data available, but that may be wrong...
                {
                    //First time through this logic.  Check to see if data has stopped coming in. 
                    if (assumeCTSfailure && _isDataFlow)
                    {
                        _isDataFlow = false;  // Assume failure.
                        assumeCTSfailure = false; // Only print out the failure notice one time.
                        // RS-232 being really simple, there is no fail-over mechanism when CTS fails for more than a second.
                        // Normal operation is to cease all serial data send requests.
                        // This logic is needed to detect failure in CTS and continue to blindly send as required to perform client requests.
                        // Note: the first time this logic is executed after failure, no serial data is sent to avoid adding to collision.  It instead uses the assumeCTSfailure flag.
                        if (DateTime.Now - RadioSettingFreq > TimeSpan.FromMilliseconds(250))
                        {
                            // On successful device command (frequency, mode, filter changes) serial data is flowing but CTS may drop.
                            get_state.SetWarn("Dataflow timeout.");
                        }
                    }
                    else if (!serialDataWait.Wait(2000)) // Wait for data available.
                    {
                        // Some calls never return data for relatively long periods of time. (S-Meter).
                        // Some requests never return data (mode change on Icom 735).
                        // assume CTS fail
                        assumeCTSfailure = true;
                        // Setting this sends the loop back to the normal idle-and-poll branch
                        // after this pass.
                        pollRecentlyExecuted = true;
                    }
                }
            }
            // Clearing this makes SendAndRead use the port directly again after disconnect.
            serialThread = null;
        }

        private void SerialDataAvailable(object o, System.EventArgs e)
        {
            // Only signals the loop. All reading stays on SerialDataThread.
            if (serialDataWait.CurrentCount == 0)
            {
                serialDataWait.Release();
            }
        }

        //whenever we are trying to send stuff to the rig we need to pause the serialdata thread, especially when we are polling, but in general we want to pause for everything
        private void PauseSerialDataThread()
        {
            // Must not be called on SerialDataThread itself. It waits for that thread to release
            // serialPollWait, which it would not do while blocked here.
            pauseSerialDataThread = true;
            if (serialDataWait.CurrentCount == 0)
            {
                // Wakes the loop if it is sleeping in a data wait, so it notices the flag without
                // delay.
                serialDataWait.Release();
            }
            // Returns once the loop has reached the paused branch. If data is arriving, the loop
            // drains it first, so this wait lasts as long as the burst. A call made during
            // discovery waits until the loop starts.
            serialPollWait.Wait();
        }

        private void ResumeSerialDataThread()
        {
            // The flag is cleared before the release, so the loop does not park again when it
            // wakes.
            pauseSerialDataThread = false;
            if (serialSendWait.CurrentCount == 0)
            {
                serialSendWait.Release();
            }
            if (serialReadWait.CurrentCount == 0)
            {
                serialReadWait.Release();
            }
        }

        /// <summary>
        /// Reads twice because the first frame on the bus is the radio echoing our own request back
        /// on the shared CI-V line. The second read is the actual reply. If the echo is missing,
        /// the second read waits for up to 2000 ms and can return another frame or nothing at all.
        /// </summary>
        private byte[] PortSendAndRead(byte[] data)
        {
            _port.Send(data);
            _port.Read((byte)0xFD, 2000);
            return _port.Read((byte)0xFD, 2000);
        }

        /// <summary>
        /// Before the serial thread exists, which covers Connect and model detection, the port is
        /// used directly. Afterwards the call goes through the pause handshake so the two readers
        /// do not compete for the same reply.
        /// </summary>
        private byte[] SendAndRead(byte[] data, int length)
        {
            if (serialThread != null && serialThread.IsAlive)
            {
                return SafeSendAndRead(data, length);
            }
            else
            {
                _port.Send(data);
                return _port.Read(length, 2000);
            }
        }

        //Send and read while ignoring the PAUSE flag
        private byte[] SafeSendAndRead(byte[] data, int length)
        {
            byte[] answer;
            // The lock lets only one caller pause the loop at a time, so sends and reads from
            // different client threads cannot interleave.
            lock (this)
            {
                PauseSerialDataThread();
                _port.Send(data);
                // The reply length must include the echo of the request, as in the 14 bytes
                // SetDpdwMode asks for.
                answer = _port.Read(length, 2000);
                ResumeSerialDataThread();
            }
            return answer;
        }

        //Send ignoring the PAUSE flag
        private void SafeSend(byte[] data)
        {
            // Same lock and pause as SafeSendAndRead, but nothing is read. Any reply arrives later
            // through the serial loop and ProcessCommand.
            lock (this)
            {
                PauseSerialDataThread();
                _port.Send(data);
                ResumeSerialDataThread();
            }
        }

        /// <summary>
        /// While receiving, polls the S-meter, plus frequency when scanning. While transmitting, it
        /// polls only the TX meter chosen in the "Tx Meter" dropdown, plus SWR and tuner state.
        /// Every branch ends with a TX-state query, or a frequency query if the radio has no TX
        /// command, which also keeps LastHeardRadio fresh.
        /// </summary>
        private void PollMeters(int sleepTime)
        {
            // These sends run on SerialDataThread and go straight to the port without pausing
            // anything. Their replies are handled on later passes of the loop.
            if (HasSmeter)
            {
                // The S-meter is requested only while receiving, and ParseSerialData also ignores
                // S-meter replies during transmit.
                if (!IsRadioTx())
                {
                    if (HasSmeter)
                    {
                        _port.Send(Commands.getSmeterA);
                        Thread.Sleep(sleepTime);
                    }

                    if (HasSWRMeter)
                    {
                        // Resets the secondary SWR meter to zero on receive so the last transmit
                        // reading is not left on display.
                        get_state.SetMeter("smeterb", "SWR,0,0");
                    }

                    if (!(get_state.GetButton("Scan")).IsEmpty() && get_state.GetButton("Scan").ToBool())
                    {
                        // We are scanning, so must frequently check freq.
                        _port.Send(Commands.getFreq);
                        Thread.Sleep(sleepTime);
                    }

                    if (HasTxCommand)
                    {
                        _port.Send(Commands.getButnTX);
                    }
                    else
                    {
                        _port.Send(Commands.getFreq);
                    }
                    Thread.Sleep(sleepTime);
                }
                else
                {
                    // Only the meter selected in Tx Meter is queried here. Nothing is sent here if
                    // that meter is SWR or unsupported, because SWR is queried separately below.
                    if (HasAlcMeter && get_state.GetDropdown("Tx Meter") == "ALC")
                    {
                        _port.Send(Commands.getALCmeter);
                    }
                    else if (HasCompMeter && get_state.GetDropdown("Tx Meter") == "Comp")
                    {
                        _port.Send(Commands.getCOMPmeter);
                    }
                    else if (HasPowerMeter && get_state.GetDropdown("Tx Meter") == "Power")
                    {
                        _port.Send(Commands.getPOmeter);
                    }
                    Thread.Sleep(sleepTime);

                    if (HasSWRMeter)
                    {
                        _port.Send(Commands.getSWRmeter);
                        Thread.Sleep(sleepTime);
                    }

                    // The tuner state is queried during transmit only while a tuning cycle is
                    // believed to be running.
                    if (!(get_state.GetButton("ATU")).IsEmpty() && _isTuning)
                    {
                        _port.Send(Commands.getButnTuner);
                        Thread.Sleep(sleepTime);
                    }

                    if (HasTxCommand)
                    {
                        _port.Send(Commands.getButnTX);
                    }
                    else
                    {
                        _port.Send(Commands.getFreq);
                    }
                    Thread.Sleep(sleepTime);
                }
            }
            else
            {
                if (HasTxCommand)
                {
                    _port.Send(Commands.getButnTX);
                }
                else
                {
                    _port.Send(Commands.getFreq);
                }
            }
            // A final delay follows every path, so the next request or poll step is spaced from
            // the last one.
            Thread.Sleep(sleepTime);
        }

        /// <summary>
        /// Sends one group of status queries per call, chosen by iPoll, and cycles through steps 0
        /// to 9. The default case resets to 0, then the increment at the end makes the next step 1.
        /// Step 0 therefore runs only once, as the startup read of both VFOs. The replies are
        /// handled by ProcessCommand on this same thread, not here.
        /// </summary>
        private void Poll(int _sleepTime)
        {
            switch (iPoll)
            {
                // Clears frequency B, switches to the B/Sub VFO and tries up to three times (500
                // ms apart) to read it directly. Its echo is skipped in the same way as in
                // PortSendAndRead. Then A/Main is selected again and split is turned off, so later
                // frequency frames are stored as VFO A.
                case 0:
                    // Clearing B first makes the retry loop below run until a valid frequency
                    // arrives or three tries pass.
                    get_state.SetFrequencyB(""); //Get Frequency B
                    // Radios with a single VFO pair have a "VFO A" button, and main/sub radios
                    // have a "Main" button, so the presence of the button decides which select
                    // command is used.
                    if (get_state.GetButtons().Contains("VFO A"))// no blank list
                    {
                        _port.Send(SetAddress(Commands.setVfoB));
                    }
                    else
                    {
                        _port.Send(SetAddress(Commands.setSelectSub));
                    }
                    // Reads here bypass ProcessCommand: the first read takes the echo and the
                    // second the reply, which is parsed directly.
                    for (int tries = 0; get_state.GetFrequencyB() == "" && tries < 3; tries++)
                    {
                        Thread.Sleep(500);
                        _port.Read();
                        _port.Send(SetAddress(Commands.getFreq));
                        _port.Read((byte)0xFD, 500);
                        byte[] answer = _port.Read((byte)0xFD, 500);

                        string foundFreq = "";
                        if (ParseFreq(answer, out foundFreq))
                        {
                            get_state.SetFrequencyB(foundFreq);
                        }
                    }
                    // If all three tries fail, B stays empty and so does _origFrequencyB.
                    _origFrequencyB = get_state.GetFrequencyB();

                    //Get Frequency A

                    CurrentVFO = "A";
                    if (get_state.GetButtons().Contains("VFO A"))
                    {
                        _port.Send(SetAddress(Commands.setVfoA));
                        get_state.SetButton("VFO A", "1");
                    }
                    else
                    {
                        _port.Send(SetAddress(Commands.setSelectMain));
                        get_state.SetButton("Main", "1");
                    }
                    // Split is turned off so the radio and the display start from a known state.
                    _port.Send(Commands.setButnSplitOff);

                    if (!(get_state.GetDropdown("Memory Bank")).IsEmpty())
                    {
                        // Memory bank A is selected on radios that have the Memory Bank dropdown,
                        // which matches the "Bank A" default set during discovery.
                        _port.Send(SetAddress(new byte[] { 0xFE, 0xFE, CIV, 0xe0, 0x08, 0xA0, 0x01, 0xFD }));
                    }
                    // The reply is handled by the loop and stored as A because CurrentVFO is now
                    // A.
                    _port.Send(SetAddress(Commands.getFreq));
                    Thread.Sleep(_sleepTime);

                    // Replaces the "Discovering Controls" message.
                    get_state.SetInfo(get_state.GetName() + " ready.");
                    break;
                case 1:
                    // Steps 1 to 9 each query one group of discovered controls and then call
                    // PollMeters. Meters and TX state are therefore refreshed on every step, while
                    // settings are refreshed about once per cycle.
                    if (!(get_state.GetButton("NB")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnNB));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("NR")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnNR));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("Lock")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnLock));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("Comp")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnComp));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("QSK")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnQSK));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 2:
                    if (!(get_state.GetButton("Mon")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnMon));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("Tone")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnTone));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("TSQL")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnTSQL));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("ANF")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnANF));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetButton("MNF")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnMNF));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 3:
                    if (!(get_state.GetButton("ATU")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getButnTuner));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 4:
                    if (!(get_state.GetDropdown("Pre Amp")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getDpdwPreAmp));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetDropdown("ATT")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getDpdwAtt));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetDropdown("AGC")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getDpdwAGC));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetDropdown("Antenna")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getDpdwAnt));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 5:
                    // Mode is queried on every cycle, since the reply also carries the filter and
                    // drives the repeater logic.
                    _port.Send(SetAddress(Commands.getDpdwMode));
                    Thread.Sleep(_sleepTime);
                    if (!(get_state.GetDropdown("TEN")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getDpdwTENTone));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetDropdown("TSQL")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getDpdwTSQLTone));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 6:
                    if (!(get_state.GetSlider("NB Level")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrNB));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("NR Level")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrNR));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("Notch")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrMNF));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("PBT Inside")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrPBTInside));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("PBT Outside")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrPBTOutside));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 7:
                    if (!(get_state.GetSlider("RF Gain")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrRFGain));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("RF Power")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrRFPwr));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("Bal")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrBal));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("SQL")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrSQL));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("Comp Level")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrComp));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 8:
                    if (!(get_state.GetSlider("AF Gain")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrAFGain));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("Mic Gain")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrMicGain));
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetSlider("BK-IN Delay")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getSldrBKDly));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                case 9:
                    if (!(get_state.GetSlider("Sidetone")).IsEmpty())
                    {
                        // The sidetone read addresses match those in SetSldrSideTone. A model
                        // without a case sends nothing here but still waits.
                        switch (RadioModel)
                        {
                            case Model.Icom746Pro:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x54, 0xFD });
                                break;
                            case Model.Icom756ProII:
                            case Model.Icom756ProIII:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x04, 0xFD });
                                break;
                            case Model.Icom7000:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x15, 0xFD });
                                break;
                            case Model.Icom7100:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x01, 0x33, 0xFD });
                                break;
                            case Model.Icom7200:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x03, 0x05, 0xFD });
                                break;
                            case Model.Icom7300:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x01, 0x58, 0xFD });
                                break;
                            case Model.Icom7410:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x68, 0xFD });
                                break;
                            case Model.Icom7600:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x24, 0xFD });
                                break;
                            case Model.Icom7700:
                            case Model.Icom7850:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x23, 0xFD });
                                break;
                            case Model.Icom7800:
                                _port.Send(new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x1A, 0x05, 0x00, 0x17, 0xFD });
                                break;
                        }
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetDropdown("Tx Width")).IsEmpty())
                    {
                        switch (RadioModel)
                        {
                            case Model.Icom7000:
                                _port.Send(SetAddress(Commands.getDpdwTxWidth7000));
                                break;
                            case Model.Icom9100:
                            case Model.Icom7100:
                            case Model.Icom7300:
                                _port.Send(SetAddress(Commands.getDpdwTxWidth7100));
                                break;
                            default:
                                _port.Send(SetAddress(Commands.getDpdwTxWidth));
                                break;
                        }
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetDropdown("Roof Fltr")).IsEmpty())
                    {
                        switch (RadioModel)
                        {
                            case Model.Icom7800:
                            case Model.Icom7700:
                            case Model.Icom7600:
                                _port.Send(SetAddress(Commands.getDpdwRoofFltr));
                                break;
                            case Model.Icom7850:
                                _port.Send(SetAddress(Commands.getDpdwRoofFltr7850));
                                break;
                            default:
                                break;
                        }
                        Thread.Sleep(_sleepTime);
                    }
                    if (!(get_state.GetDropdown("APF")).IsEmpty())
                    {
                        _port.Send(SetAddress(Commands.getDpdwAPF));
                        Thread.Sleep(_sleepTime);
                    }
                    PollMeters(_sleepTime);
                    break;
                default:
                    iPoll = 0;
                    PollMeters(_sleepTime);
                    break;
            }
            iPoll++;
        }

        /// <summary>
        /// Accepts only frames that start with FE FE, carry the configured address in byte 3 and
        /// have a command byte other than FA or FB at index 4. Anything shorter than five bytes is
        /// dropped, so ParseSerialData can index data[4] without a length check.
        /// </summary>
        private void ProcessCommand(byte[] data)
        {
            // Because we leave the serial port in read mode, we can
            // consume 3 bytes of the echo back of the CIV address, how nice.
            if (data.Length > 4 && data[3] == CIV && data[4] != 0xFA && data[4] != 0xFB
                && data[0] == 0xFE && data[1] == 0xFE)
            {
                // MAX 2 per group
                int markers = 0;
                // Counts header bytes. A normal reply has FE, FE, E0 and the address at index 3,
                // four in all. FE and E0 are not valid BCD digits, so a fifth marker usually means
                // a second header ran into this frame, and the data is dropped.
                for (int i = 0; i < data.Length; i++)
                {
                    byte b = data[i];
                    if ((b == CIV && i < 4) || b == 0xFE || b == 0xE0)
                    {
                        markers++;
                    }
                    if (markers > 4)
                    {
                        return;
                    }
                }
                // Echoes of our own requests carry E0 at index 3 and fail the address check, so
                // only replies and radio-initiated frames get here.
                ParseSerialData(data);
                // Any accepted frame counts as hearing from the radio, which resets the silence
                // checks in the serial loop.
                LastHeardRadio = DateTime.Now;
            }
        }

        /// <summary>
        /// Routes one validated CI-V frame by its command byte at index 4, and for most commands by
        /// the sub-command at index 5. When split is active outside an error message, the displayed
        /// frequencies are swapped during transmit so the transmit VFO appears as A. On receive
        /// they are restored from the _orig values.
        /// </summary>
        private void ParseSerialData(byte[] data_in)
        {
            string out_data = "";
            // The split swap runs before decoding, on every accepted frame while split is on.
            if (!(get_state.GetButton("Split")).IsEmpty() && get_state.GetButton("Split").ToBool() && ErrMessageThread == null)
            {
                if (IsRadioTx())
                {
                    if (!(get_state.GetButton("Main")).IsEmpty())
                    {
                        // On main/sub radios the swap happens whenever the radio transmits. On A/B
                        // radios it happens only when A is selected.
                        get_state.SetFrequencyA(_origFrequencyB);
                        get_state.SetFrequencyB(_origFrequencyA);
                    }
                    else if (!(get_state.GetButton("VFO A")).IsEmpty() && CurrentVFO == "A")
                    {
                        get_state.SetFrequencyA(_origFrequencyB);
                        get_state.SetFrequencyB(_origFrequencyA);
                    }
                }
                else
                {
                    lock (FreqLock)
                    {
                        get_state.SetFrequencyA(_origFrequencyA);
                        get_state.SetFrequencyB(_origFrequencyB);
                    }
                }
            }

            switch (data_in[4])
            {
                case 0x00:// Frequency data from radio (resulting from scan or manually set)
                case 0x03:// Frequency data from radio (resulting from scan or manually set)
                case 0x05:// Frequency data from radio (resulting from scan or manually set)
                    // Only command 0x00 (the radio reporting a change on its own) restarts the 250
                    // ms window. Replies to our own 0x03 read requests do not delay the next poll.
                    if (data_in[4] == 0x00)//If the frequency data is set by a knob somewhere else, don't ignore in in read request.
                        RadioSettingFreq = DateTime.Now; 

                    // Frequency frames are ignored while an error message is showing in the
                    // frequency fields and while transmitting. Otherwise the message, or the
                    // swapped split display, would be overwritten.
                    if (ErrMessageThread == null && !IsRadioTx())
                    {
                        if (CurrentVFO == "A")
                        {
                             if (ParseFreq(data_in, out out_data))
                            {
                                _origFrequencyA = out_data;
                                get_state.SetFrequencyA(out_data);
                            }
                        }
                        else
                        {
                            if (ParseFreq(data_in, out out_data))
                            {
                                _origFrequencyB = out_data;
                                get_state.SetFrequencyB(out_data);
                            }
                        }
                    }
                    break;
                case 0x01:// Mode data from radio (resulting from setting changes or other operations)
                case 0x04:// Mode data from radio (resulting from setting changes or other operations)
                case 0x06:// Mode data from radio (resulting from setting changes or other operations)
                    // The mode reply also carries the filter, which is decoded after the repeater
                    // handling.
                    if (ParseDpdwMode(data_in, out out_data))
                    {
                        get_state.SetDropdown("Mode", out_data);
                    }
                    // A change to any FM mode reapplies the repeater shift. Leaving FM turns off a
                    // split that the repeater logic had set, using the thread pool because
                    // SetButton sends through SafeSend, which would deadlock on this thread.
                    if (out_data.Contains("FM")) //Auto change shift
                    {
                        // SetSldrRepeaterOffset queues its work on the thread pool itself, so this
                        // thread does not wait on SafeSend.
                        if (out_data != _lastRadioMode)
                            SetSldrRepeaterOffset(get_state.GetSlider("Repeater Offset").ToInt());
                    }
                    else if (SplitSetByRepeater) // Just in case the user puts themselves in a FM mode and left split on for HF they get flipped back to simplex
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            SetButton("Split", "0");
                        });
                        SplitSetByRepeater = false;
                    }
                    _lastRadioMode = out_data;
                    // out_data is reused for the filter after _lastRadioMode has taken the mode
                    // name.
                    if (ParseDpdwFilter(data_in, out out_data))
                    {
                        get_state.SetDropdown("Filter", out_data);
                    }
                    break;
                case 0x11:
                    if (ParseDpdwAttenuator(data_in, out out_data))
                    {
                        get_state.SetDropdown("ATT", out_data);
                    }
                    break;
                case 0x14:
                    switch (data_in[5])
                    {
                        case 0x01:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("AF Gain", out_data);
                            }
                            break;
                        case 0x02:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("RF Gain", out_data);
                            }
                            break;
                        case 0x03:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("SQL", out_data);
                            }
                            break;
                        case 0x06:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("NR Level", out_data);
                            }
                            break;
                        case 0x07:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("PBT Inside", out_data);
                            }
                            // PB Clr is recomputed from the stored sliders even if this reply
                            // failed to parse.
                            if (get_state.GetSlider("PBT Inside") != "50" || get_state.GetSlider("PBT Outside") != "50")
                            {
                                get_state.SetButton("PB Clr", "1");
                            }
                            else
                            {
                                get_state.SetButton("PB Clr", "0");
                            }
                            break;
                        case 0x08:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("PBT Outside", out_data);
                            }
                            if (get_state.GetSlider("PBT Inside") != "50" || get_state.GetSlider("PBT Outside") != "50")
                            {
                                get_state.SetButton("PB Clr", "1");
                            }
                            else
                            {
                                get_state.SetButton("PB Clr", "0");
                            }
                            break;
                        case 0x0A:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("RF Power", out_data);
                            }
                            break;
                        case 0x0B:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("Mic Gain", out_data);
                            }
                            break;
                        case 0x0D:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("Notch", out_data);
                            }
                            break;
                        case 0x0E:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("Comp Level", out_data);
                            }
                            break;
                        case 0x10:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("Bal", out_data);
                            }
                            break;
                        case 0x12:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("NB Level", out_data);
                            }
                            break;
                        case 0x0F:
                            if (ParseHex14Slider(data_in, out out_data))
                            {
                                get_state.SetSlider("BK-IN Delay", out_data);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 0x15:
                    switch (data_in[5])
                    {
                        case 0x02:
                            // Meter replies are shown only in the matching TX or RX state, so a
                            // late reply from before a TX change is discarded.
                            if (ParseMeterS(data_in, out out_data) && !IsRadioTx())
                            {
                                get_state.SetMeter("smeter", out_data);
                            }
                            break;
                        case 0x11:
                            if (IsRadioTx() && get_state.GetDropdown("Tx Meter") == "Power" && ParseMeterPwr(data_in, out out_data))
                            {
                                get_state.SetMeter("smeter", out_data);
                            }
                            break;
                        case 0x12:
                            if (IsRadioTx() && ParseMeterSWR(data_in, out out_data))
                            {
                                // SWR goes to the secondary meter during every transmit. It also
                                // goes to the main meter when SWR is the selected Tx Meter.
                                get_state.SetMeter("smeterb", out_data); //constantly poll SWR regardless
                                if (get_state.GetDropdown("Tx Meter") == "SWR")
                                {
                                    get_state.SetMeter("smeter", out_data);
                                }
                            }
                            break;
                        case 0x13:
                            if (IsRadioTx() && get_state.GetDropdown("Tx Meter") == "ALC" && ParseMmeterAlc(data_in, out out_data))
                            {
                                get_state.SetMeter("smeter", out_data);
                            }
                            break;
                        case 0x14:
                            if (IsRadioTx() && get_state.GetDropdown("Tx Meter") == "Comp" && ParseMeterComp(data_in, out out_data))
                            {
                                get_state.SetMeter("smeter", out_data);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 0x16:
                    switch (data_in[5])
                    {
                        case 0x02:
                            if (ParseDpdwPreAmp(data_in, out out_data))
                            {
                                get_state.SetDropdown("Pre Amp", out_data);
                            }
                            break;
                        case 0x12:
                            if (ParseDpdwAGC(data_in, out out_data))
                            {
                                get_state.SetDropdown("AGC", out_data);
                            }
                            break;
                        case 0x22:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("NB", out_data);
                            }
                            break;
                        case 0x32:
                            if (ParseDpdwAPF(data_in, out out_data))
                            {
                                get_state.SetDropdown("APF", out_data);
                            }
                            break;
                        case 0x40:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("NR", out_data);
                            }
                            break;
                        case 0x41:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("ANF", out_data);
                            }
                            break;
                        case 0x42:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("Tone", out_data);
                            }
                            break;
                        case 0x43:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("TSQL", out_data);
                            }
                            break;
                        case 0x44:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("Comp", out_data);
                            }
                            break;
                        case 0x45:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("Mon", out_data);
                            }
                            break;
                        case 0x47:
                            if (ParseButnQSK(data_in, out out_data))
                            {
                                get_state.SetButton("QSK", out_data);
                            }
                            break;
                        case 0x48:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("MNF", out_data);
                            }
                            break;
                        case 0x50:
                            if (ParseHex16Button(data_in, out out_data))
                            {
                                get_state.SetButton("Lock", out_data);
                            }
                            break;
                        case 0x55:
                            // Sub-command 55 under 16 is the Ic-7850's roofing filter. Other
                            // models ignore it.
                            if (RadioModel == Model.Icom7850 && ParseDpdwRoofFltr(data_in, out out_data))
                            {
                                get_state.SetDropdown("Roof Fltr", out_data);
                            }
                            break;
                        case 0x58:
                            // Only the Ic-7100 uses this sub-command for TX width. Other models
                            // report TX width under command 0x1A.
                            if (RadioModel == Model.Icom7100 && ParseDpdwTxWidth(data_in, out out_data))
                            {
                                get_state.SetDropdown("Tx Width", out_data);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 0x12:
                    if (ParseDpdwAntenna(data_in, out out_data))
                    {
                        get_state.SetDropdown("Antenna", out_data);
                    }
                    break;
                case 0x1A:
                    switch (data_in[5])
                    {
                        // 1A 06 and 1A 07 are the Ic-7000 and general TX width replies. Roofing
                        // filter and sidetone replies also arrive under 1A.
                        case 0x06:
                        case 0x07:
                            if (ParseDpdwTxWidth(data_in, out out_data))
                            {
                                get_state.SetDropdown("Tx Width", out_data);
                            }
                            break;
                        case 0x09:
                            if (ParseDpdwRoofFltr(data_in, out out_data))
                            {
                                get_state.SetDropdown("Roof Fltr", out_data);
                            }
                            break;
                        case 0x05:
                            // Every 1A 05 reply is treated as sidetone, since that is the only 1A
                            // 05 setting polled.
                            if (ParseSldrSidetone(data_in, out out_data))
                            {
                                get_state.SetSlider("Sidetone", out_data);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 0x1B:
                    switch (data_in[5])
                    {
                        case 0x00:
                            if (ParseDpdwTENTone(data_in, out out_data))
                            {
                                get_state.SetDropdown("TEN", out_data);
                            }
                            break;
                        case 0x01:
                            // TSQL tone replies share the TEN parser because both use the same
                            // format.
                            if (ParseDpdwTENTone(data_in, out out_data))
                            {
                                get_state.SetDropdown("TSQL", out_data);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case 0x1C:
                    switch (data_in[5])
                    {
                        case 0x00:
                            // In Test mode the radio's TX state is not shown, so a simulated
                            // transmit is not cleared when the real radio reports receive.
                            if (ParseButnTx(data_in, out out_data) && !get_state.GetButton("Test").ToBool())
                            {
                                get_state.SetButton("TX", out_data);
                            }
                            break;
                        case 0x01:
                            // One tuner reply updates both ATU and Tune.
                            if (ParseButnAntTuner(data_in, out out_data))
                            {
                                get_state.SetButton("ATU", out_data);
                            }
                            if (ParseButnTune(data_in, out out_data))
                            {
                                get_state.SetButton("Tune", out_data);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    // Unhandled commands are only written to the console.
                    Console.WriteLine("Unknown: " + data_in.ToHexString(data_in.Length));
                    break;
            }
        }

        /// <summary>
        /// Decodes the BCD frequency bytes least significant first, so bytes 9 down to 5 give ten
        /// digits. Example: 00 00 25 14 00 reads as "0014250000", trimmed to "14250000" Hz. The
        /// Ic-735 sends four bytes, giving eight digits. Returns false if the result is outside
        /// minFreq and maxFreq, or if the frame is too short.
        /// </summary>
        private bool ParseFreq(byte[] data, out string freq)
        {
            freq = "";
            try
            {
                // IC-735 Frequency data we receive:
                //         [0]  [1]  [2]  [3]  [4]   [5]   [6]   [7]   [8]  [9]
                // xfer:  FE   FE   00   E0   03    10    25    70    00    FD
                //        P1   P2   TO   FM   CMD   <------BCD 8 DIGIT------> EOM

                //                So we will retrieve the frequency bytes from 8-5, and convert from BCD 

                if (RadioModel == Model.Icom735)
                {
                    for (int i = 8; i >= 5; i--)
                    {
                        freq += data[i].ToString("X2");
                    }
                }
                else
                {
                    for (int i = 9; i >= 5; i--)
                    {
                        freq += data[i].ToString("X2");
                    }
                }
                // Leading zeros are removed, so ten-digit BCD such as "0014250000" becomes
                // "14250000".
                freq = freq.TrimStart('0');
            }
            catch (Exception)
            {
                // A frame too short for the loop throws and leaves freq empty.
                freq = "";
            }

            if (IsSafeFrequency(freq))
            {
                return true;
            }
            return false;
        }


        private bool ParseDpdwMode(byte[] data, out string mode)
        {
            byte byteMode = 0;
            // Byte 5 of a mode frame is the mode. A short frame or an unknown byte reports LSB and
            // false, and ParseSerialData then keeps the current Mode.
            if (data.Length > 5)
            {
                byteMode = data[5];
            }

            foreach (KeyValuePair<byte, string> KVP in Modes)
            {
                if (KVP.Key == byteMode)
                {
                    mode = KVP.Value.ToString();
                    return true;
                }
            }
            mode = "LSB";
            return false;
        }

        private bool ParseDpdwFilter(byte[] data, out string filter)
        {
            try
            {
                // Byte 6 is the filter number, with 1 = Wide and higher numbers narrower, read
                // with the same list-length rule as SetDpdwFilter. A mode frame without byte 6
                // throws into the catch.
                if (get_state.GetList("Filter").Split(',').Length == 3)
                {
                    switch (data[6])
                    {
                        case 0x01:
                            filter = "Wide";
                            break;
                        case 0x02:
                            filter = "Medium";
                            break;
                        case 0x03:
                            filter = "Narrow";
                            break;
                        default:
                            filter = "Wide";
                            return false;
                    }
                    return true;
                }
                else
                {
                    switch (data[6])
                    {
                        case 0x01:
                            filter = "Wide";
                            break;
                        case 0x02:
                            filter = "Narrow";
                            break;
                        default:
                            filter = "Wide";
                            return false;
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                filter = "Wide";
                return false;
            }
        }

        /// <summary>
        /// The tone is read as four BCD digits from bytes 7 and 8, and a decimal point is inserted
        /// before the last digit. Example: 08 85 gives "0885", then "088.5", then "88.5 Hz",
        /// matching the list entries. The same parser handles both TEN and TSQL replies.
        /// </summary>
        private bool ParseDpdwTENTone(byte[] data, out string tone)
        {
            try
            {
                string toneHex = data[7].ToString("X2");
                toneHex += data[8].ToString("X2");
                toneHex = toneHex.Insert(3, ".");
                toneHex = toneHex.TrimStart('0') + " Hz";
                tone = toneHex;
                return true;
            }
            catch
            {
                tone = "100 Hz";
                return false;
            }
        }

        private bool ParseButnTx(byte[] data, out string tx)
        {
            try
            {
                // Byte 6 is 0 or 1 and is passed on as "0" or "1".
                tx = data[6].ToString();
                return true;
            }
            catch
            {
                tx = "0";
                return false;
            }
        }

        private bool ParseButnTune(byte[] data, out string answer)
        {
            try
            {
                // Above 60 MHz the tuner is reported idle whatever the reply says, matching
                // SetButnTune, which refuses to start it there.
                if (GetCurrentFrequency() < 60000000)
                {
                    // 02 means tuning in progress and shows Tune on. Any other value shows off and
                    // clears _isTuning, which ends tuner polling and re-enables the SWR abort.
                    int state = data[6];
                    if (state == 0x02)
                    {
                        state = 0x01;
                        _isTuning = true;
                    }
                    else
                    {
                        state = 0x00;
                        _isTuning = false;
                    }
                    answer = state.ToString();
                }
                else
                {
                    answer = "0";
                    _isTuning = false;
                }
                return true;
            }
            catch
            {
                answer = "0";
                return false;
            }
        }

        private bool ParseButnAntTuner(byte[] data, out string answer)
        {
            try
            {
                int state = data[6];
                // 01 means tuner on and 02 means tuning. Both show ATU as on.
                if (state == 0x02)
                {
                    state = 0x01;
                }
                answer = state.ToString();
                return true;
            }
            catch
            {
                answer = "0";
                return false;
            }
        }

        private bool ParseHex16Button(byte[] data, out string answer)
        {
            try
            {
                // Byte 6 as a decimal string, "0" or "1" for the on/off functions.
                answer = data[6].ToString();
                return true;
            }
            catch
            {
                answer = "0";
                return false;
            }
        }

        private bool ParseDpdwAPF(byte[] data, out string apf)
        {
            try
            {
                // Values outside 0 to 3 show Off but still count as parsed.
                switch (data[6])
                {
                    case 0x00:
                        apf = "Off";
                        break;
                    case 0x01:
                        apf = "Wide";
                        break;
                    case 0x02:
                        apf = "Med";
                        break;
                    case 0x03:
                        apf = "Nar";
                        break;
                    default:
                        apf = "Off";
                        break;
                }
                return true;
            }
            catch
            { }
            apf = "off";
            return false;
        }

        /// <summary>
        /// The QSK reply uses 1 for off and 2 for on. A reply of 0 triggers a write of 1 to
        /// sub-command 0x47, without going through SafeSend, because per the inline comment the
        /// control does not respond until it has been written once. The value is then reported as
        /// off.
        /// </summary>
        private bool ParseButnQSK(byte[] data, out string answer)
        {
            try
            {
                answer = data[6].ToString();
                if (answer == "0")
                {
                    byte[] flashFix = new byte[] { 0xFE, 0xFE, CIV, 0xE0, 0x16, 0x47, 0x01, 0xFD };
                    _port.Send(flashFix);//communication does not work till data sent to 0x47 with at least 1 response
                    answer = "1";
                }
                switch (answer)
                {
                    case "1":
                        answer = "0";
                        break;
                    case "2":
                        answer = "1";
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch
            {
                answer = "0";
                return false;
            }
        }

        private bool ParseDpdwPreAmp(byte[] data, out string preamp)
        {
            try
            {
                // Decoding depends on the list length set by discovery, as in SetDpdwPreAmp.
                if (get_state.GetList("Pre Amp").Split(',').Length == 2)
                {
                    switch (data[6])
                    {
                        case 0x00:
                            preamp = "Off";
                            return true;
                        case 0x01:
                            preamp = "On";
                            return true;
                        default:
                            preamp = "Off";
                            return false;
                    }
                }
                else
                {
                    switch (data[6])
                    {
                        case 0x00:
                            preamp = "Off";
                            return true;
                        case 0x01:
                            preamp = "One";
                            return true;
                        case 0x02:
                            preamp = "Two";
                            return true;
                        default:
                            preamp = "Off";
                            return false;
                    }
                }
            }
            catch
            {
                preamp = "Off";
                return false;
            }
        }

        private bool ParseDpdwAttenuator(byte[] data, out string attn)
        {
            try
            {
                // Byte 5 holds the attenuation in dB as BCD, for example 0x18 for 18 dB. The
                // labels from each model's list are covered, and unknown values show Off.
                switch (data[5])
                {
                    case 0x00:
                        attn = "Off";
                        break;
                    case 0x03:
                        attn = "3 dB";
                        break;
                    case 0x06:
                        attn = "6 dB";
                        break;
                    case 0x09:
                        attn = "9 dB";
                        break;
                    case 0x10:
                        attn = "10 dB";
                        break;
                    case 0x12:
                        attn = "12 dB";
                        break;
                    case 0x15:
                        attn = "15 dB";
                        break;
                    case 0x18:
                        attn = "18 dB";
                        break;
                    case 0x20:
                        attn = "20 dB";
                        break;
                    case 0x21:
                        attn = "21 dB";
                        break;
                    case 0x30:
                        attn = "30 dB";
                        break;
                    default:
                        attn = "Off";
                        break;
                }
                return true;
            }
            catch
            {
                attn = "Off";
                return false;
            }
        }

        /// <summary>
        /// Reads the two BCD bytes as a decimal string, for example 01 28 becomes "0128" = 128, and
        /// converts back to the 0 to 100 scale by dividing by 2.55 and rounding.
        /// </summary>
        private bool ParseHex14Slider(byte[] data, out string answer)
        {
            try
            {
                answer = data[6].ToString("X2");
                answer += data[7].ToString("X2");
                answer = (Convert.ToInt32(Math.Round((answer).ToDouble() / 2.55, 0))).ToString();
                return true;
            }
            catch
            {
                answer = "50";
                return false;
            }
        }

        private bool ParseSldrSidetone(byte[] data, out string answer)
        {
            try
            {
                // The value follows the sub-address, which is one byte long on the older models
                // and two on the newer ones, so it sits in bytes 7 and 8 or in bytes 8 and 9.
                switch (RadioModel)
                {
                    case Model.Icom756ProII:
                    case Model.Icom746Pro:
                    case Model.Icom756ProIII:
                        answer = data[7].ToString("X2");
                        answer += data[8].ToString("X2");
                        break;
                    case Model.Icom7800:
                    case Model.Icom7000:
                    case Model.Icom7700:
                    case Model.Icom7200:
                    case Model.Icom7600:
                    case Model.Icom7410:
                    case Model.Icom7100:
                    case Model.Icom7850:
                    case Model.Icom7300:
                        answer = data[8].ToString("X2");
                        answer += data[9].ToString("X2");
                        break;
                    default:
                        answer = "";
                        return false;
                }
                // Example: raw 0x0128, which is 128, gives 128 / 2.55 ≈ 50.2, which
                // Convert.ToInt32 rounds to 50.
                answer = (Convert.ToInt32((answer).ToDouble() / 2.55)).ToString();
                return true;
            }
            catch
            { }
            answer = "0";
            return false;
        }

        /// <summary>
        /// Converts the 0 to 255 S-meter reading to a label, raw value and maximum. Below 128 each
        /// S unit is 13.5 counts, so 54 gives S4. At 128 and above each dB over S9 is 1.95 counts,
        /// so 167 gives "S9 + 20". Always returns true, with "ERR" in the label on a parse failure.
        /// </summary>
        private bool ParseMeterS(byte[] data, out string smeter)
        {
            try
            {
                smeter = data[6].ToString("X2");
                smeter += data[7].ToString("X2");
                string intReading = smeter.ToInt().ToString();

                double numberReading = smeter.ToDouble();
                if (numberReading < 128)
                {
                    // Example: 120 / 2.25 / 6 ≈ 8.9, which rounds to S9.
                    numberReading = Math.Round(((numberReading / 2.25) / 6));
                    smeter = "S" + numberReading.ToString() + "," + intReading + ",255";
                }
                else
                {
                    numberReading = numberReading = numberReading - 128;
                    // Example: 200 − 128 = 72, and 72 / 1.95 ≈ 36.9, which shows as "S9 + 37".
                    numberReading = Math.Round(numberReading / 1.95, MidpointRounding.AwayFromZero);
                    smeter = "S9 + " + numberReading.ToString() + "," + intReading + ",255";
                }
            }
            catch
            {
                smeter = "ERR,0,255";
            }
            return true;
        }

        private bool ParseMeterPwr(byte[] data, out string answer)
        {
            try
            {
                string txPowerR = data[6].ToString("X2");
                txPowerR += data[7].ToString("X2");
                int mPower = 0;
                // Maximum power is chosen per model and, for some models, per band from the
                // current frequency. Example: an Ic-9100 at 435 MHz uses 75 W, and one above 450
                // MHz uses 10 W.
                int freq = GetCurrentFrequency();
                int maxPower = 0;
                switch (RadioModel)
                {
                    case Model.Icom7800:
                    case Model.Icom7700:
                    case Model.Icom7850:
                        maxPower = 200;
                        break;
                    case Model.Icom703:
                        maxPower = 10;
                        break;
                    case Model.Icom7000:
                    case Model.Icom7100:
                        if (freq <= 56000000)
                        {
                            maxPower = 100;
                        }
                        else if (freq >= 144000000 && freq <= 148000000)
                        {
                            maxPower = 50;
                        }
                        else
                        {
                            maxPower = 35;
                        }
                        break;
                    case Model.Icom9100:
                        if (freq <= 148000000)
                        {
                            maxPower = 100;
                        }
                        else if (freq >= 430000000 && freq <= 450000000)
                        {
                            maxPower = 75;
                        }
                        else
                        {
                            maxPower = 10;
                        }
                        break;
                    default:
                        maxPower = 100;
                        break;
                }
                // 255 / maxPower is integer division, so the watts step is truncated. Example: 200
                // W gives 255/200 = 1, so a reading of 180 shows 180 W. 100 W gives a step of 2,
                // so 180 shows 90 W.
                mPower = Convert.ToInt32((txPowerR.ToInt()) / (255 / maxPower));
                // The label gives watts, then the raw BCD value without leading zeros, then 255 as
                // the scale maximum.
                answer = (mPower).ToString() + " WATTS," + txPowerR.TrimStart('0') + ",255";
                return true;
            }
            catch
            {
                answer = "ERR,0,255";
                return true;
            }
        }

        /// <summary>
        /// During a client transmit, with no tuning or manual tune running, a raw SWR above 128
        /// raises KillTx and shows "HISWR" instead of a reading. Otherwise the raw value is scaled
        /// by 0.234375 (30/128) and grouped into fixed steps. Example: 40 gives about 9, which
        /// shows as 1.5. Above 15 it shows one tenth of the scaled value.
        /// </summary>
        private bool ParseMeterSWR(byte[] data, out string answer)
        {
            try
            {
                int txSWR = (data[6].ToString("X2") + data[7].ToString("X2")).ToInt();
                if (!_isTuning && !_isMTuning && txSWR > 128 && TxFromClient)
                {
                    KillTx?.Invoke("TX Abort: High SWR", EventArgs.Empty);
                    TxError = true;
                    ShowErrorMessage("HISWR");
                    answer = "";
                    return true;
                }
                else
                {
                    // More examples: raw 64 scales to 15 and shows 1.7, and raw 100 scales to
                    // about 23 and shows 2.3.
                    double swrReading = Math.Round((double)(txSWR * 0.234375));
                    if (swrReading <= 15 && swrReading > 10)
                    {
                        swrReading = 1.7;
                    }
                    else if (swrReading <= 10 && swrReading > 8)
                    {
                        swrReading = 1.5;
                    }
                    else if (swrReading <= 8 && swrReading > 6)
                    {
                        swrReading = 1.3;
                    }
                    else if (swrReading <= 6 && swrReading > 2)
                    {
                        swrReading = 1.2;
                    }
                    else if (swrReading < 2)
                    {
                        swrReading = 1;
                    }
                    else
                    {
                        swrReading = swrReading / 10;
                    }
                    answer = "SWR " + swrReading.ToString() + " to 1," + txSWR.ToString() + ",255";

                    // Manual tune stops with "MATCH" once the SWR has stayed at or below 1.7 for 3
                    // s. If 30 s pass without that, it stops with "NO MATCH". The stop runs on the
                    // thread pool through SetButnMTune.
                    if (_isMTuning && DateTime.Now - _startMTune < TimeSpan.FromSeconds(30))
                    {
                        if (swrReading > 1.7)
                        {
                            _lastHighSwr = DateTime.Now;
                        }

                        if (DateTime.Now - _lastHighSwr > TimeSpan.FromSeconds(3) && _isMTuning)
                        {
                            SetButnMTune(false);
                            ShowErrorMessage("MATCH");
                        }

                    }
                    else if (_isMTuning)
                    {
                        SetButnMTune(false);
                        ShowErrorMessage("NO MATCH");
                    }
                    return true;
                }
            }
            catch 
            { 

            }
            answer = "ERR,0,255";
            return true;
        }

        private bool ParseMmeterAlc(byte[] data, out string AlcMeter)
        {
            try
            {
                AlcMeter = data[6].ToString("X2");
                AlcMeter += data[7].ToString("X2");
                AlcMeter = AlcMeter.TrimStart('0');
                int rAlc = AlcMeter.ToInt();
                double alc = Convert.ToDouble(rAlc);
                // Example: raw 0067 trims to "67", and 67 / 135 × 100 ≈ 49.6 rounds to 50%. From
                // 135 up the label reads ALC HIGH.
                if (rAlc < 135)
                {
                    AlcMeter = "ALC " + Math.Round((alc / 135) * 100).ToString() + "%," + AlcMeter + ",255";
                }
                else
                {
                    AlcMeter = "ALC HIGH," + AlcMeter + ",255";
                }
            }
            catch
            {
                AlcMeter = "ALC,0,255";
            }
            return true;
        }

        private bool ParseMeterComp(byte[] data, out string answer)
        {
            try
            {
                string cOMP = data[6].ToString("X2");
                cOMP += data[7].ToString("X2");
                // Integer division by 10 gives whole dB. Example: raw 0125, which is 125, shows 12
                // dB.
                int rComp = Convert.ToInt32(cOMP.ToInt() / 10);
                answer = "Comp " + rComp.ToString() + " dB," + cOMP.TrimStart('0') + ",255";
                return true;
            }
            catch
            {
                answer = "ERR,0,255";
                return true;
            }
        }

        private bool ParseDpdwAGC(byte[] data, out string agc)
        {
            try
            {
                // Byte values per model group mirror SetDpdwAGC. An unknown value reports a
                // default label and false, so the dropdown is not changed.
                switch (RadioModel)
                {
                    case Model.Icom746:
                    case Model.Icom706MkIIG:
                    case Model.Icom703:
                    case Model.Icom7200:
                        switch (data[6])
                        {
                            case 0x01:
                                agc = "Fast";
                                break;
                            case 0x02:
                                agc = "Slow";
                                break;
                            default:
                                agc = "Slow";
                                return false;
                        }
                        break;
                    case Model.Icom910:
                        switch (data[6])
                        {
                            case 0x00:
                                agc = "Slow";
                                break;
                            case 0x01:
                                agc = "Fast";
                                break;
                            default:
                                agc = "Slow";
                                return false;
                        }
                        break;
                    case Model.IcomR75:
                        switch (data[6])
                        {
                            case 0x00:
                                agc = "Off";
                                break;
                            case 0x01:
                                agc = "S-Fast";
                                break;
                            case 0x02:
                                agc = "Fast";
                                break;
                            case 0x03:
                                agc = "Slow";
                                break;
                            default:
                                agc = "Slow";
                                return false;
                        }
                        break;
                    default:
                        switch (data[6])
                        {
                            case 0x01:
                                agc = "Fast";
                                break;
                            case 0x02:
                                agc = "Mid";
                                break;
                            case 0x03:
                                agc = "Slow";
                                break;
                            default:
                                agc = "Mid";
                                return false;
                        }
                        break;
                }
                return true;
            }
            catch
            {
                agc = "Slow";
                return false;
            }
        }

        private bool ParseDpdwAntenna(byte[] data, out string antenna)
        {
            try
            {
                // Four- or eight-entry lists read the antenna number and RX flag from bytes 5 and
                // 6, as SetDpdwAntenna writes them. Otherwise only byte 5 is used.
                int count = get_state.GetList("Antenna").Split(',').Length;
                if (count == 4 || count == 8)
                {
                    if (data[5] == 0x00 && data[6] == 0x00)
                    {
                        antenna = "One";
                    }
                    else if (data[5] == 0x00 && data[6] == 0x01)
                    {
                        antenna = "One/RX";
                    }
                    else if (data[5] == 0x01 && data[6] == 0x00)
                    {
                        antenna = "Two";
                    }
                    else if (data[5] == 0x01 && data[6] == 0x01)
                    {
                        antenna = "Two/RX";
                    }
                    else if (data[5] == 0x02 && data[6] == 0x00)
                    {
                        antenna = "Three";
                    }
                    else if (data[5] == 0x02 && data[6] == 0x01)
                    {
                        antenna = "Three/RX";
                    }
                    else if (data[5] == 0x03 && data[6] == 0x00)
                    {
                        antenna = "Four";
                    }
                    else if (data[5] == 0x03 && data[6] == 0x01)
                    {
                        antenna = "Four/RX";
                    }
                    else
                    {
                        // Unknown pairs show One but still count as parsed.
                        antenna = "One";
                    }
                    return true;
                }
                else
                {
                    switch (data[5])
                    {
                        case 0x00:
                            antenna = "One";
                            break;
                        case 0x01:
                            antenna = "Two";
                            break;
                        default:
                            antenna = "One";
                            return false;
                    }
                    return true;
                }
            }
            catch
            {
                antenna = "One";
                return false;
            }
        }

        private bool ParseDpdwTxWidth(byte[] data, out string width)
        {
            try
            {
                // 0, 1 and 2 stand for Wide, Mid and Nar. Other values report Wide and false.
                switch (data[6])
                {
                    case 0x00:
                        width = "Wide";
                        break;
                    case 0x01:
                        width = "Mid";
                        break;
                    case 0x02:
                        width = "Nar";
                        break;
                    default:
                        width = "Wide";
                        return false;
                }
                return true;
            }
            catch
            {
                width = "Wide";
                return false;
            }
        }

        private bool ParseDpdwRoofFltr(byte[] data, out string width)
        {
            try
            {
                // Uses the same per-model numbering as SetDpdwRoofFltr.
                if (RadioModel == Model.Icom7850)
                {
                    switch (data[6])
                    {
                        case 0x00:
                            width = "15 kHz";
                            break;
                        case 0x01:
                            width = "6 kHz";
                            break;
                        case 0x02:
                            width = "3 kHz";
                            break;
                        case 0x03:
                            width = "1.2 kHz";
                            break;
                        default:
                            width = "15 kHz";
                            return false;
                    }
                    return true;
                }
                else if (RadioModel != Model.Icom7850)
                {
                    switch (data[6])
                    {
                        case 0x00:
                            width = "3 kHz";
                            break;
                        case 0x01:
                            width = "6 kHz";
                            break;
                        case 0x02:
                            width = "15 kHz";
                            break;
                        default:
                            width = "15 kHz";
                            return false;
                    }
                    return true;
                }
            }
            catch 
            {
            }
            width = "15 kHz";
            return false;
        }

        //General Helper Functions

        private bool IsSafeFrequency(string data)
        {
            double freq = data.ToDouble();
            // Both limits are inclusive. Example with the fallback limits: "500000" and "30000000"
            // pass, while "30000001" fails.
            if (data.IsNumeric() && freq <= maxFreq && freq >= minFreq)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the configured CIV address into byte 2 of the array it is given and returns that
        /// same array, so the shared static command templates in Commands are modified in place.
        /// Any template sent without going through this method keeps the 0x6E it was declared with,
        /// which is why the raw sends in PollMeters only reach a radio at that address.
        /// </summary>
        private byte[] SetAddress(byte[] data)
        {
            data[2] = CIV;
            return data;
        }
    }
}
