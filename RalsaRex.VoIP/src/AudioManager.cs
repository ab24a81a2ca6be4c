/*
 * Runs two-way voice audio for a VoIP link. CreateDevices picks the Opus or Speex codec, starts
 * the CW sidetone oscillator, opens a DirectSound output fed by a BufferedWaveProvider, and starts
 * WaveInEvent capture. Each captured buffer goes through PreProcessMicSamples, which applies
 * boost, measures the peak and runs VOX. When RaiseMicrophoneDataEvents is set, the buffer is then
 * encoded and sent out through MicrophoneData. Otherwise the capture callback acts as a clock that
 * watches the playback buffer and pauses output when it runs dry. PushPlaybackAudio decodes remote
 * packets into that buffer, throttles it and restarts output once enough audio has queued. Device
 * fields are guarded by deviceLock, and settings persist under the current user's registry hive.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using NAudio.Wave;
using NAudio.Dsp;
using NAudio;
using RalsaRex.RCF;
using NarrowBandSpeexLib;
using POpusCodec;
using POpusCodec.Enums;
using Microsoft.Win32;
using System.Linq;
using NAudio.Wave.SampleProviders;

namespace RalsaRex.VoIP
{
    public static class AudioManager
    {
        /// <summary>
        /// Only sampleRate is used in the shown code, as the rate passed to the Opus encoder.
        /// </summary>
        static int sampleBits = 16;
        static int sampleRate = 48000;
        static int micLatency = 50;
        /// <summary>
        /// Set by CreateDevices from its stereo argument, and passed to the codec constructors.
        /// </summary>
        static int _numChannels = 1;

        // Encoder bitrate in bits-per-second
        static int bitrate = 24000;

        /// <summary>
        /// In milliseconds. PushPlaybackAudio starts playout once more than this much audio is
        /// buffered, and uses it as the lower edge of the throttling band.
        /// </summary>
        public static int MaxDesiredVoipLatency = 300;
        static bool decodeAndPlay_skipped = false;
        static DateTime decodeAndPlay_lastSkip = DateTime.Now;
        /// <summary>
        /// Returned by CreateDevices. PlaybackOnlyWithCaptureError goes together with
        /// WaveInException being set.
        /// </summary>
        public enum VoipAbilities
        {
            PlaybackAndCapture= 0,
            PlaybackOnlyWithCaptureError,
            PlaybackOnly,
            None
        }
        /// <summary>
        /// CreateDevices has no case for Raw, so asking for it returns VoipAbilities.None.
        /// </summary>
        public enum VoipCodec
        {
            Raw=0,
            Opus,
            Speex
        }
        static IWavePlayer _waveOut;
        static IWaveIn _waveIn;

        static BufferedWaveProvider _playBuffer;
        static SampleChannel _playerChannel;

        static ICodec _codec;

        static volatile bool _voxDetection = false;
        /// <summary>
        /// Turning VOX off clears the voice-active state silently, without raising VoxChanged.
        /// </summary>
        public static bool VoxDetection { get { return _voxDetection; } set { _voxDetection = value;if (!value) _voiceActive = false; } }
        /// <summary>
        /// Compared against the normalized peak from PreProcessMicSamples, which lies in the range
        /// 0 to 1.
        /// </summary>
        public static float VoxActivateGain = 0.15f;
        /// <summary>
        /// Hang time: VOX stays active until no buffer has reached VoxActivateGain for longer than
        /// this.
        /// </summary>
        public static TimeSpan VoxDelay = TimeSpan.FromMilliseconds(800);
        /// <summary>
        /// Passes the new VOX state as the boxed sender, not in the EventArgs.
        /// </summary>
        static void OnVox(bool state)
        {
            if (VoxChanged != null)
            {
                VoxChanged(state, new EventArgs());
            }
        }
        /// <summary>
        /// These events all carry their payload as the sender object. VoxChanged sends a bool,
        /// MicrophoneData a byte array of encoded audio, VoipDelay a double in seconds or a
        /// negative marker, AmplitudeMeter a float peak, and FFT the FFT result.
        /// </summary>
        public static event EventHandler VoxChanged;
        public static event EventHandler MicrophoneData;
        public static event EventHandler VoipDelay;
        public static event EventHandler AmplitudeMeter;
        public static event EventHandler FFT;

        /// <summary>
        /// Enabled by MicrophoneLevel values above 100. The excess, capped at 100, becomes
        /// _micBoostLevel.
        /// </summary>
        static volatile bool _micBoost = false;
        static int _micBoostLevel = 0;

        /// <summary>
        /// Resolved from the device strings by the property setters below.
        /// </summary>
        static Guid _playbackDevice = DirectSoundOut.DSDEVID_DefaultPlayback;
        static int _captureDevice = 0;

        static string __playbackDeviceStr = "";
        /// <summary>
        /// The setter resolves the name at once. A name that matches nothing selects the default
        /// DirectSound playback device.
        /// </summary>
        public static string PlaybackDevice { get { return __playbackDeviceStr; } set { __playbackDeviceStr = value; _playbackDevice = GetPlaybackDeviceByString(__playbackDeviceStr); } }
        static string __captureDeviceStr = "";
        /// <summary>
        /// A name that matches nothing resolves to capture device 0.
        /// </summary>
        public static string CaptureDevice { get { return __captureDeviceStr; } set { __captureDeviceStr = value; _captureDevice = GetCaptureDeviceByString(__captureDeviceStr); } }

        /// <summary>
        /// Opens or creates HKCU\SOFTWARE\RalsaRex\AudioManager. It returns null if any registry
        /// call throws. Keys made by CreateSubKey are writable whatever the writable argument says.
        /// The caller owns the returned key and must Close it.
        /// </summary>
        public static RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey key;

            // Check to see whether key already exists
            try
            {
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + @"RalsaRex", writable);
                // If not, then create the key
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + @"RalsaRex");
                }

                if (key != null)
                {
                    // The parent key is only needed to make sure it exists, so it is closed before
                    // the variable is reused for the settings sub-key.
                    key.Close();
                    // Find the settings sub-key
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + @"RalsaRex\" + @"AudioManager", writable);
                    if (key == null)
                    {
                        key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + @"RalsaRex\" + @"AudioManager");
                    }
                }
            }
            catch (Exception)
            {
                key = null;
            }

            // Return null if we could not find nor create the associated entry
            return key;
        }
        /// <summary>
        /// Deletes the whole settings sub-key. It returns false on any exception, including when
        /// the key does not exist.
        /// </summary>
        public static bool ClearSettings()
        {
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\" + @"RalsaRex\" + @"AudioManager");
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Swallows every failure. SaveAudioDeviceSettings ignores the result, so a failed write is
        /// silent.
        /// </summary>
        public static bool RegSetValue(RegistryKey key, string name, object value)
        {
            try
            {
                key.SetValue(name, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns an empty string on exception. A missing value still comes back as null from
        /// GetValue, and callers skip null, but an empty string reaches their parsers.
        /// </summary>
        public static object RegGetValue(RegistryKey key, string name)
        {
            try
            {
                return key.GetValue(name);
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Every value is saved as its ToString text, so floats are written in the current
        /// culture's format. It returns true whenever the key opened, even if some writes failed.
        /// </summary>
        public static bool SaveAudioDeviceSettings()
        {
            RegistryKey key = GetRegistryKey(true);
            if (key != null)
            {
                RegSetValue(key, "PlaybackDevice", __playbackDeviceStr);
                RegSetValue(key, "CaptureDevice", __captureDeviceStr);
                RegSetValue(key, "Volume", _volLevel.ToString());
                RegSetValue(key, "MicLevel", _micLevel.ToString());
                RegSetValue(key, "ExtraLowLatency", LowLatency.ToString());
                RegSetValue(key, "MaxDesiredDelay", MaxDesiredVoipLatency.ToString());

                RegSetValue(key, "VoxEnabled", VoxDetection.ToString());
                RegSetValue(key, "VoxDelay", VoxDelay.TotalMilliseconds.ToString());
                RegSetValue(key, "VoxGain", VoxActivateGain.ToString());

                // The CW settings read back the live values held in CwPaddleDecoder and the
                // sidetone fields.
                RegSetValue(key, "CWKeyboardSideToneEnabled", CwPaddleDecoder.EnableKeyboardSidetone.ToString());
                RegSetValue(key, "CWSideToneEnabled", CwSideToneEnabled.ToString());
                RegSetValue(key, "CWSideToneVolume", _cwSideToneVolume.ToString());
                RegSetValue(key, "CWSideTonePitch", _cwSideTonePitch.ToString());
                RegSetValue(key, "CWSideToneWPM", _cwSideToneWPM.ToString());
                RegSetValue(key, "CWSideToneWeight", _cwSideToneWeight.ToString());
                RegSetValue(key, "CWPaddleMode", CwPaddleMode.ToString());
                RegSetValue(key, "CWHighAccurateCPU", CwPaddleDecoder.MakeCPUHurt.ToString());
                key.Close();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each value is assigned through its property setter, so loading has side effects. The
        /// device names are re-resolved, MicrophoneLevel writes to the mixer, Volume is clamped,
        /// and the CW setters push values into CwPaddleDecoder and SineWaveOscillator. Missing
        /// values keep their current setting.
        /// </summary>
        public static bool ReadAudioDeviceSettings()
        {
            RegistryKey key = GetRegistryKey();
            if (key != null)
            {
                object obj = RegGetValue(key, "PlaybackDevice");
                if (obj != null)
                    PlaybackDevice = obj.ToString();
                obj = RegGetValue(key, "CaptureDevice");
                if (obj != null)
                    CaptureDevice = obj.ToString();
                obj = RegGetValue(key, "Volume");
                if (obj != null)
                    Volume = obj.ToString().ToSingle();
                obj = RegGetValue(key, "MicLevel");
                if (obj != null)
                    MicrophoneLevel = obj.ToString().ToInt();
                obj = RegGetValue(key, "ExtraLowLatency");
                if (obj != null)
                    LowLatency = obj.ToString().ToBool();
                obj = RegGetValue(key, "MaxDesiredDelay");
                if (obj != null)
                    MaxDesiredVoipLatency = obj.ToString().ToInt();

                obj = RegGetValue(key, "VoxEnabled");
                if (obj != null)
                    VoxDetection = obj.ToString().ToBool();
                obj = RegGetValue(key, "VoxDelay");
                if (obj != null)
                    VoxDelay = TimeSpan.FromMilliseconds(obj.ToString().ToInt());
                obj = RegGetValue(key, "VoxGain");
                if (obj != null)
                    VoxActivateGain = obj.ToString().ToSingle();

                obj = RegGetValue(key, "CWKeyboardSideToneEnabled");
                if (obj != null)
                    CwPaddleDecoder.EnableKeyboardSidetone = obj.ToString().ToBool();
                obj = RegGetValue(key, "CWSideToneEnabled");
                if (obj != null)
                    CwSideToneEnabled = obj.ToString().ToBool();
                obj = RegGetValue(key, "CWSideToneVolume");
                if (obj != null)
                    CwSideToneVolume = obj.ToString().ToSingle();
                obj = RegGetValue(key, "CWSideTonePitch");
                if (obj != null)
                    CwSideTonePitch = obj.ToString().ToInt();
                obj = RegGetValue(key, "CWSideToneWPM");
                if (obj != null)
                    CwSideToneWPM = obj.ToString().ToInt();
                obj = RegGetValue(key, "CWSideToneWeight");
                if (obj != null)
                    CwSideToneWeight = obj.ToString().ToSingle();
                // The mode is saved by enum name, so it is parsed back by name. Text that does not
                // parse leaves the current mode unchanged.
                obj = RegGetValue(key, "CWPaddleMode");
                if (obj != null)
                {
                    CwPaddleDecoder.IambicMode mode;
                    if (Enum.TryParse(obj.ToString(), out mode))
                        CwPaddleMode = mode;
                }
                obj = RegGetValue(key, "CWHighAccurateCPU");
                if (obj != null)
                    CwPaddleDecoder.MakeCPUHurt = obj.ToString().ToBool();

                key.Close();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Descriptions come back in DirectSound enumeration order, the same order
        /// GetPlaybackDeviceByString searches.
        /// </summary>
        public static string[] PlaybackDevices()
        {
            List<string> outDevices = new List<string>();
            foreach (var dev in DirectSoundOut.Devices)
            {
                outDevices.Add(dev.Description);
            }
            return (outDevices.ToArray());
        }
        /// <summary>
        /// The position of each name equals its WaveIn device number. GetCaptureDeviceByString
        /// depends on this when it returns an index.
        /// </summary>
        public static string[] MicrophoneDevices()
        {
            List<string> inDevices = new List<string>();
            for (int n = 0; n < WaveIn.DeviceCount; n++)
            {
                var caps = WaveIn.GetCapabilities(n);
                inDevices.Add(caps.ProductName);
            }
            return (inDevices.ToArray());
        }
        public static bool IsPlaybackDevicePresent(string deviceName)
        {
            return GetPlaybackDeviceByString(deviceName, true) != Guid.Empty;
        }
        /// <summary>
        /// Searches three times with looser rules each time: exact match, then prefix, then
        /// substring. The first device in enumeration order wins within a pass. For example,
        /// "Speakers" fails the exact pass against "Speakers (USB Audio)" but matches it in the
        /// prefix pass.
        /// </summary>
        public static Guid GetPlaybackDeviceByString(string deviceName, bool returnEmptyOnNotFound = false)
        {
            // Try exact match first
            foreach (var dev in DirectSoundOut.Devices)
            {
                if (dev.Description == deviceName)
                    return dev.Guid;
            }
            // Fall back on partial match
            foreach (var dev in DirectSoundOut.Devices)
            {
                if (dev.Description.StartsWith(deviceName))
                    return dev.Guid;
            }
            // Fall back on contained in the string
            foreach (var dev in DirectSoundOut.Devices)
            {
                if (dev.Description.Contains(deviceName))
                    return dev.Guid;
            }
            // Guid.Empty tells IsPlaybackDevicePresent the device was not found. Normal lookups
            // fall back to the default device.
            return returnEmptyOnNotFound ? Guid.Empty : DirectSoundOut.DSDEVID_DefaultPlayback;

        }
        public static bool IsCaptureDevicePresent(string deviceName)
        {
            // -1 is the not-found sentinel and is only returned when returnErrorOnNotFound is
            // true.
            return GetCaptureDeviceByString(deviceName, true) >= 0;
        }
        /// <summary>
        /// Same three-pass matching as playback, but it returns the WaveIn device index. The device
        /// list is enumerated again for each pass, and cnt is reset because it tracks the device
        /// number.
        /// </summary>
        public static int GetCaptureDeviceByString(string deviceName, bool returnErrorOnNotFound = false)
        {
            int cnt = 0;

            // Try exact match first
            foreach (var name in AudioManager.MicrophoneDevices())
            {
                if (name == deviceName)
                    return cnt;
                cnt++;
            }
            // Fall back on partial match
            cnt = 0;
            foreach (var name in AudioManager.MicrophoneDevices())
            {
                if (name.StartsWith(deviceName))
                    return cnt;
                cnt++;
            }
            // Fall back on contained in the string
            cnt = 0;
            foreach (var name in AudioManager.MicrophoneDevices())
            {
                if (name.Contains(deviceName))
                    return cnt;
                cnt++;
            }
            // Without the error flag, an unknown name falls back to the first capture device.
            return returnErrorOnNotFound ? -1 : 0;
        }
        /// <summary>
        /// True only between a successful StartRecording and the stop path. The capture callbacks
        /// ignore data and stop events while it is false.
        /// </summary>
        static volatile bool _recording = false;
        static volatile bool _doEncodeOnPTT = false;
        /// <summary>
        /// Selects what the capture callback does. When true it encodes and transmits, and
        /// AmplitudeMeter reports the transmit level. When false it only monitors the playback
        /// buffer, and AmplitudeMeter reports the playback level.
        /// </summary>
        public static bool RaiseMicrophoneDataEvents { get { return _doEncodeOnPTT; } set { _doEncodeOnPTT = value; } }

        /// <summary>
        /// Serializes CreateDevices and DestroyDevices. The audio callbacks do not take this lock.
        /// </summary>
        static object deviceLock = new object();
        static volatile bool _lowLatency = true;
        static float _volLevel = 0.5f;
        /// <summary>
        /// When true, PushPlaybackAudio discards incoming packets before decoding them.
        /// </summary>
        public static bool Mute = false;
        public static float Volume
        {
            get { return _volLevel; }
            // Clamps to the range 0 to 1 and applies the value at once to the playback channel if
            // it exists.
            set { _volLevel = Math.Min(Math.Max(value, 0f), 1.0f); if (_playerChannel != null) _playerChannel.Volume = _volLevel; }
        }

        static int _micLevel = 50;
        /// <summary>
        /// The range runs from 0 to 200. Values up to 100 set the hardware mixer volume, and
        /// anything above 100 becomes software boost. For example, 150 gives vol 100 and maxBoost
        /// 50, which PreProcessMicSamples turns into a 1.5x gain. The raw value is stored without
        /// clamping.
        /// </summary>
        public static int MicrophoneLevel {
            get
            {
                return _micLevel;
            }
            set
            {
                int vol = Math.Max(Math.Min(value, 100), 0);
                int maxBoost = Math.Max(Math.Min(value - 100, 100), 0);

                _micBoostLevel = maxBoost;
                _micLevel = value;

                // Check for boost with this device
                if (maxBoost > 0)
                    _micBoost = true;
                else
                {
                    _micBoostLevel = 0;
                    _micBoost = false;
                }
                // Use setlevel in older implementations
                try
                {
                    // Windows Vista and later (major version 6) use the mixer line of the open
                    // capture device, so nothing is set until _waveIn exists. Older systems walk
                    // the capture device's mixer to its microphone source. Any mixer exception is
                    // swallowed.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        if (_waveIn != null)
                        {
                            // CreateDevices always builds a WaveInEvent. The WaveIn branch covers
                            // the other concrete type.
                            if (_waveIn is WaveInEvent)
                            {
                                foreach (var control in ((WaveInEvent)_waveIn).GetMixerLine().Controls)
                                {
                                    if (control.ControlType == NAudio.Mixer.MixerControlType.Volume)
                                    {
                                        ((NAudio.Mixer.UnsignedMixerControl)control).Percent = vol;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var control in ((WaveIn)_waveIn).GetMixerLine().Controls)
                                {
                                    if (control.ControlType == NAudio.Mixer.MixerControlType.Volume)
                                    {
                                        ((NAudio.Mixer.UnsignedMixerControl)control).Percent = vol;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var line in new NAudio.Mixer.Mixer(_captureDevice).Destinations)
                        {
                            if (line.ComponentType == NAudio.Mixer.MixerLineComponentType.DestinationWaveIn)
                            {
                                foreach (var source in line.Sources)
                                {
                                    if (source.ComponentType == NAudio.Mixer.MixerLineComponentType.SourceMicrophone)
                                    {
                                        foreach (var control in source.Controls)
                                        {
                                            if (control.ControlType == NAudio.Mixer.MixerControlType.Volume)
                                            {
                                                ((NAudio.Mixer.UnsignedMixerControl)control).Percent = vol;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        static int _cwSideToneWPM = 24;
        public static int CwSideToneWPM
        {
            // 8 WPM is a floor enforced in both the getter and the setter. CwPaddleDecoder is
            // updated only when the value changes.
            get { if (_cwSideToneWPM < 8) return 8; return _cwSideToneWPM; }
            set {
                if (value != _cwSideToneWPM)
                {
                    _cwSideToneWPM = value;
                    if (_cwSideToneWPM < 8)
                        _cwSideToneWPM = 8;
                    CwPaddleDecoder.WordsPerMinute = _cwSideToneWPM;
                }
            }
        }
        static float _cwSideToneWeight = 1f;
        public static float CwSideToneWeight
        {
            get { return _cwSideToneWeight; }
            set
            {
                // Weight is clamped to the range 0.9 to 1.25 before it is passed to the paddle
                // decoder.
                _cwSideToneWeight = Math.Min(Math.Max(value, 0.9f), 1.25f);
                CwPaddleDecoder.CwWeight = _cwSideToneWeight;
            }
        }
        static int _cwSideTonePitch = 540;
        public static int CwSideTonePitch
        {
            get { return _cwSideTonePitch; }
            set
            {
                _cwSideTonePitch = value;
                // Changes the running oscillator at once. CreateDevices also starts the oscillator
                // at this pitch.
                SineWaveOscillator.Pitch = _cwSideTonePitch;
            }
        }
        static float _cwSideToneVolume = 0.5f;
        public static float CwSideToneVolume
        {
            get { return _cwSideToneVolume; }
            // Only stored here. It takes effect the next time CwSideToneKey goes down.
            set { _cwSideToneVolume = value; }
        }
        static CwPaddleDecoder.IambicMode _cwPaddleMode = CwPaddleDecoder.IambicMode.A;
        public static CwPaddleDecoder.IambicMode CwPaddleMode
        {
            get { return _cwPaddleMode; }
            set
            {
                _cwPaddleMode = value;
                CwPaddleDecoder.Mode = _cwPaddleMode;
            }
        }

        /// <summary>
        /// Created disarmed. CwSideToneKey arms it as a one-shot that restores playback volume
        /// after keying stops.
        /// </summary>
        static Timer volumeMuteOnCwTimer= new Timer(volumeMuteOnCwTimerCallback,
                null, Timeout.Infinite, Timeout.Infinite);
        /// <summary>
        /// Zero means there is no saved volume to restore.
        /// </summary>
        static float onCwEndRestoreVolume=0;
        /// <summary>
        /// Restores the playback volume saved at key-down, then disarms the timer so it cannot fire
        /// again until it is re-armed.
        /// </summary>
        private static void volumeMuteOnCwTimerCallback(Object o)
        {
            if (onCwEndRestoreVolume>0)
            {
                Volume = onCwEndRestoreVolume;
            }
            volumeMuteOnCwTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }
        /// <summary>
        /// Restore delay: the current playback buffer depth plus a margin of 120 ms or 300 ms. For
        /// example, 200 ms buffered in low-latency mode gives 320 ms, so received audio already
        /// queued stays silent while the sidetone is heard.
        /// </summary>
        static int cwMuteTimerDelay
        {
            get
            {
                if (LowLatency)
                    return currentPlayDelayMs + 120;
                else
                    return currentPlayDelayMs + 300;
            }
        }
        static object cwSideToneKeyLock = new object();
        static volatile bool _cwSideToneKeyed = false;
        public static bool CwSideToneEnabled = true;
        /// <summary>
        /// Key-down saves the playback volume and mutes it, but only if it is above zero. A second
        /// key-down while muted therefore does not overwrite the saved level with 0. Every key
        /// change re-arms the one-shot timer, so continuous keying keeps pushing the restore
        /// further out.
        /// </summary>
        public static bool CwSideToneKey
        {
            get { return _cwSideToneKeyed; }
            set
            {
                if (CwSideToneEnabled)
                {
                    if (value && Volume > 0)
                    {
                        onCwEndRestoreVolume = Volume;
                        Volume = 0;
                    }
                    SineWaveOscillator.Volume = value ? _cwSideToneVolume : 0.0f;
                    _cwSideToneKeyed = value;
                    volumeMuteOnCwTimer.Change(cwMuteTimerDelay, 0);
                }
                else
                {
                    // With the sidetone disabled, only the tone is silenced. Playback volume and
                    // the restore timer are left alone.
                    SineWaveOscillator.Volume = 0.0f;
                    _cwSideToneKeyed = false;
                }
            }
        }

        /// <summary>
        /// Holds the last capture failure, from StartRecording or from a recording stopped by an
        /// error.
        /// </summary>
        public static Exception WaveInException = null;

        public static bool LowLatency
        {
            get { return _lowLatency; }
            set {
                _lowLatency = value;
                // Also switches the sidetone oscillator's latency mode. The device buffer sizes
                // only change on the next CreateDevices.
                SineWaveOscillator.LowLatencySideTone = _lowLatency;
            }
        }
        /// <summary>
        /// Call it while no devices exist, or after DestroyDevices. The sidetone and codec are set
        /// up first, then playback, then capture. The return value reports how far it got. If there
        /// is no playback device, it returns None after the sidetone has already started.
        /// </summary>
        public static VoipAbilities CreateDevices(bool recreatingOnException=false, VoipCodec codec = VoipCodec.Opus, bool stereo = false)
        {
            lock (deviceLock)
            {
                _numChannels = stereo ? 2 : 1;

                // Assigning each property to itself re-resolves the saved names against the
                // devices present now.
                PlaybackDevice = PlaybackDevice;
                CaptureDevice = CaptureDevice;
                Guid _device = _playbackDevice;

                SineWaveOscillator.LowLatencySideTone = _lowLatency;
                SineWaveOscillator.PlaybackDevice = _device;
                // Starts the sidetone stream on the chosen playback device. Keying only changes
                // its volume.
                SineWaveOscillator.PlaySineWave(_cwSideTonePitch);

                switch (codec)
                {
                    case VoipCodec.Speex:
                        _codec = new NarrowBandSpeexCodec(_numChannels > 1);
                        break;
                    case VoipCodec.Opus:
                        {
                            // The Opus encoder can also emit packets through EncodedSegmant. Those
                            // are relayed to MicrophoneData by codec_EncodedSegmant.
                            OpusCodec opusCodec = new OpusCodec(sampleRate, _numChannels, bitrate);
                            opusCodec.EncodedSegmant += codec_EncodedSegmant;
                            _codec = opusCodec;
                            break;
                        }
                    default:
                        return VoipAbilities.None;
                }

                // This is a failthrough testing mechanism to see if the VoIP can pump samples.
                // However the VoIP process should first protect from being called when there 
                // are no resident audio devies...
                Exception exReturn = null;

                // Set up playback
                if (PlaybackDevices().Length > 0)
                {
                    // Holds up to 10 s of decoded audio. DiscardOnBufferOverflow makes AddSamples
                    // drop data instead of throwing when the buffer is full.
                    _playBuffer = new BufferedWaveProvider(_codec.PlaybackFormat());
                    _playBuffer.BufferDuration = TimeSpan.FromSeconds(10);
                    _playBuffer.DiscardOnBufferOverflow = true;
                    // Raise event for playback amplitudes
                    _playerChannel = new SampleChannel(_playBuffer); // For metering playback levels
                    _playerChannel.PreVolumeMeter += _playerChannel_PreVolumeMeter;
                    _playerChannel.Volume = _volLevel;
                    var playProvider = new SampleToWaveProvider(_playerChannel);

                    // Initialized but not started. PushPlaybackAudio calls Play once enough audio
                    // is buffered.
                    _waveOut = new DirectSoundOut(_device, LowLatency ? 40 : 100);
                    _waveOut.Init(playProvider);
                    _waveOut.PlaybackStopped += _waveOut_PlaybackStopped;
                }
                else
                {
                    return VoipAbilities.None;
                }


                if (MicrophoneDevices().Length > 0)
                {
                    // Captures in the codec's record format, with two 40 ms buffers in low-latency
                    // mode or three 100 ms buffers otherwise.
                    _waveIn = new WaveInEvent
                    {
                        DeviceNumber = _captureDevice,
                        NumberOfBuffers = LowLatency ? 2 : 3,
                        BufferMilliseconds = LowLatency ? 40 : 100,
                        WaveFormat = _codec.RecordFormat()
                    };
                    if (_waveIn != null)
                    {
                        _waveIn.DataAvailable += _waveIn_DataAvailable;
                        _waveIn.RecordingStopped += _waveIn_RecordingStopped;
                        try
                        {
                            // On failure the capture device is dropped and the exception is kept
                            // in WaveInException for the caller.
                            _waveIn.StartRecording();
                        }catch (Exception ex)
                        {
                            _waveIn.DataAvailable -= _waveIn_DataAvailable;
                            _waveIn = null;
                            exReturn = ex;
                        }
                        if (exReturn == null)
                        {
                            _recording = true;
                            // Re-applies the stored level now that _waveIn exists, so the
                            // Vista-and-later mixer path can reach the device.
                            MicrophoneLevel = _micLevel;
                            return VoipAbilities.PlaybackAndCapture;
                        }
                        else
                        {
                            WaveInException = exReturn;
                            return VoipAbilities.PlaybackOnlyWithCaptureError;
                        }
                    }
                    else
                    {
                        WaveInException = new Exception("WaveInEvent as IWaveIn resulted in null");
                        return VoipAbilities.PlaybackOnlyWithCaptureError;
                    }
                }
            }

            // Reached only when no capture device is present.
            return VoipAbilities.PlaybackOnly;
        }

        /// <summary>
        /// The Opus codec raises this with the encoded bytes as the sender. They go out through
        /// MicrophoneData in the same way as the bytes returned by Encode.
        /// </summary>
        private static void codec_EncodedSegmant(object sender, EventArgs e)
        {
            byte[] data = sender as byte[];
            if (data != null)
            {
                if (MicrophoneData != null)
                {
                    MicrophoneData(data, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Reports only an unexpected stop. DestroyDevices clears _recording and unhooks this
        /// handler before stopping, so a deliberate stop does not raise DeviceStoppedOnException.
        /// </summary>
        static void _waveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            if (_recording)
            {
                _recording = false;
                if (e.Exception != null)
                {
                    WaveInException = e.Exception;
                    if (DeviceStoppedOnException != null)
                        DeviceStoppedOnException(e.Exception, new EventArgs());
                }
            }
        }
        /// <summary>
        /// A playback error tears down every device. DestroyDevices takes deviceLock, so this waits
        /// for any CreateDevices in progress.
        /// </summary>
        static void _waveOut_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                if (DeviceStoppedOnException != null)
                    DeviceStoppedOnException(e.Exception, new EventArgs());
                DestroyDevices();
            }
        }
        public static event EventHandler DeviceStoppedOnException;
        /// <summary>
        /// Handlers are unhooked before each device stops, so teardown raises no callbacks. With
        /// destroyOnException the devices are stopped but not disposed. If stopping a device
        /// throws, its field is nulled and the exception is rethrown, which skips the rest of the
        /// teardown.
        /// </summary>
        public static void DestroyDevices(bool destroyOnException=false)
        {
            lock (deviceLock)
            {
                if (_voiceActive)
                    _voiceActive = false;
                // The oscillator is restarted by the next CreateDevices.
                SineWaveOscillator.Dispose();
                if (_waveIn != null)
                {
                    _waveIn.DataAvailable -= _waveIn_DataAvailable;
                    _waveIn.RecordingStopped -= _waveIn_RecordingStopped;
                    try
                    {
                        if (_recording)
                        {
                            _recording = false;
                            _waveIn.StopRecording();
                        }
                        if (!destroyOnException)
                            _waveIn.Dispose();
                        _waveIn = null;
                    }
                    catch (Exception)
                    {
                        _waveIn = null;
                        throw;
                    }
                }
                if (_waveOut != null)
                {
                    _waveOut.PlaybackStopped -= _waveOut_PlaybackStopped;
                    try
                    {
                        _waveOut.Stop();
                        if (!destroyOnException)
                            _waveOut.Dispose();
                        _waveOut = null;
                    }
                    catch (Exception)
                    {
                        _waveOut = null;
                        throw;
                    }
                }
                if (_playerChannel != null)
                {
                    _playerChannel = null;
                }
                if (_playBuffer != null)
                {
                    _playBuffer = null;
                }
            }
        }

        private static void _fftProvider_FftCalculated(object sender, FftEventArgs e)
        {
            if (FFT != null)
            {
                FFT(e.Result, new EventArgs());
            }
        }
        static bool _voiceActive = false;
        static DateTime _voiceDetectedAt = DateTime.Now;
        /// <summary>
        /// In transmit mode AmplitudeMeter carries the microphone level instead, so playback peaks
        /// are reported only while not encoding. Only the first channel's peak is used.
        /// </summary>
        private static void _playerChannel_PreVolumeMeter(object sender, StreamVolumeEventArgs e)
        {
            if (!_doEncodeOnPTT)
            {
                // Playback metering
                if (AmplitudeMeter != null)
                {
                    AmplitudeMeter(e.MaxSampleValues[0], new EventArgs());
                }
            }
        }

        /// <summary>
        /// Expects 16-bit PCM. A length below 2 bytes or an odd length is skipped and gives a peak
        /// of 0. Boost is written back into the caller's buffer, so the encoder gets the boosted
        /// samples. Boost is applied only when doEncode is true.
        /// </summary>
        private static void PreProcessMicSamples(byte[] buffer, int length, bool doEncode, out float maxVolume)
        {
            maxVolume = 0;
            if (length >= 2 && (length % 2) == 0)
            {
                // Convert to float
                int shortCount = length / 2;
                short[] shortBuffer = new short[shortCount];
                Buffer.BlockCopy(buffer, 0, shortBuffer, 0, length);

                // Apply Boost if available
                if (_micBoost && doEncode)
                {
                    // Scale from 0-100 to 1-2 saturating positive values
                    float scale = _micBoostLevel / 100.0f + 1.0f;
                    if (scale > 1.0f)
                    {
                        float xfMic;
                        for (int sc = 0; sc < shortCount; sc++)
                        {
                            // Scale through single
                            xfMic = Convert.ToSingle(shortBuffer[sc]) * scale;
                            // Saturate the samples on clipping
                            if (xfMic > short.MaxValue)
                            {
                                xfMic = short.MaxValue;
                            }
                            if (xfMic < short.MinValue)
                            {
                                xfMic = short.MinValue;
                            }
                            //Coerce to shorted
                            shortBuffer[sc] = Convert.ToInt16(xfMic);
                        }
                    }
                }
                Buffer.BlockCopy(shortBuffer, 0, buffer, 0, length);

                // The largest signed sample sets the peak, not the largest magnitude. If every
                // sample is negative, the result is negated, so a maximum of -1000 gives about
                // 0.03.
                maxVolume = (float)(shortBuffer.Max()) / short.MaxValue;
                if (maxVolume < 0)
                    maxVolume *= -1.0f;

                // Vox handling
                // Vox volume levelling
                if (_voxDetection)
                {
                    // Voice active
                    if (maxVolume >= VoxActivateGain)
                    {
                        if (!_voiceActive)
                        {
                            _voiceActive = true;
                            _voiceDetectedAt = DateTime.Now;
                            OnVox(_voiceActive);
                        }
                        else
                            _voiceDetectedAt = DateTime.Now;
                    }
                    else // Inactive 
                    {
                        if (_voiceActive && (DateTime.Now - _voiceDetectedAt) > VoxDelay)
                        {
                            _voiceActive = false;
                            OnVox(_voiceActive);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The counter starts at 1 and resets after passing 2. The transmit level is therefore
        /// reported on every second captured buffer: 1 becomes 2 with no report, then 2 becomes 3,
        /// which reports and resets.
        /// </summary>
        private static int currTxSamples = 1;
        private static int txSamplesPerNotification = 2;
        /// <summary>
        /// Written from the capture thread and read by cwMuteTimerDelay.
        /// </summary>
        static int currentPlayDelayMs = 0;
        /// <summary>
        /// Runs on the capture thread for every recorded buffer. The capture clock drives both
        /// transmit encoding and the monitoring of playback-buffer starvation.
        /// </summary>
        private static void _waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            float maxVolume = 0;
            if (_recording)
            {
                PreProcessMicSamples(e.Buffer, e.BytesRecorded, _doEncodeOnPTT, out maxVolume);
                if (_doEncodeOnPTT)
                {
                    var compressedData = _codec.Encode(e.Buffer, 0, e.BytesRecorded);
                    if (compressedData != null)
                    {
                        if (MicrophoneData != null)
                        {
                            MicrophoneData(compressedData, new EventArgs());
                        }
                    }
                    // Notification of our tx level
                    currTxSamples++;
                    if (currTxSamples > txSamplesPerNotification)
                    {
                        currTxSamples = 1;
                        if (AmplitudeMeter != null)
                        {
                            AmplitudeMeter(maxVolume, new EventArgs());
                        }
                    }
                }
                else
                {
                    // The first empty reading records the time and reports a delay of 0. Later
                    // empty readings pause output after 200 ms of starvation, or at once while a
                    // clear is pending. Pausing makes PushPlaybackAudio rebuffer past
                    // MaxDesiredVoipLatency before playing again.
                    if (_playBuffer.BufferedDuration.TotalMilliseconds == 0) // No buffered data
                    {
                        if (!_bufferAtZero)
                        {
                            _bufferAtZero = true;
                            _bufferAtZeroTime = DateTime.Now;
                            if (VoipDelay != null)
                            {
                                VoipDelay(0d, new EventArgs());
                            }
                        }
                        else
                        {
                            if (_waveOut.PlaybackState == PlaybackState.Playing)
                            {
                                if (_clearingBuffer || (DateTime.Now - _bufferAtZeroTime).TotalMilliseconds > 200)
                                {
                                    lock (_playPauseBufferLock)
                                    {
                                        _waveOut.Pause();
                                    }
                                    if (VoipDelay != null)
                                    {
                                        // The negative values mark why output paused: -0.1 after
                                        // ClearBuffer, -0.2 after underrun.
                                        VoipDelay(_clearingBuffer ? -0.1 : -0.2, new EventArgs());
                                    }
                                    if (_clearingBuffer)
                                        _clearingBuffer = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Currently being called from the capture thread - 
                        //      all this does is change UI or throttle playout buffer length
                        //      so out-of-thread flags are okay to just get this to pop out as quickly as possible.
                        currentPlayDelayMs = Convert.ToInt32(_playBuffer.BufferedDuration.TotalMilliseconds);
                        VoipDelay?.Invoke(_playBuffer.BufferedDuration.TotalSeconds, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Keeps Play from PushPlaybackAudio and Pause from the capture thread from running on the
        /// device at the same time.
        /// </summary>
        static object _playPauseBufferLock = new object();
        /// <summary>
        /// A packet is dropped whenever this counter is 0. It starts at 0, so the first packet
        /// after startup is dropped.
        /// </summary>
        static int _ignoreBufferOnTooLargeAlternate = 0;
        /// <summary>
        /// Hysteresis flag for throttling an oversized playback buffer.
        /// </summary>
        static bool _ignoreBufferOnTooLarge = false;
        static bool _bufferAtZero = false;
        static DateTime _bufferAtZeroTime = DateTime.Now;
        /// <summary>
        /// Set by ClearBuffer and cleared by the capture callback once it sees the buffer empty.
        /// While set, incoming packets are discarded.
        /// </summary>
        static bool _clearingBuffer = false;
        /// <summary>
        /// Decodes a remote packet and queues it. It throttles growth with hysteresis and starts
        /// output once the buffer passes MaxDesiredVoipLatency. Nothing happens before
        /// CreateDevices has opened playback or while Mute is set.
        /// </summary>
        public static void PushPlaybackAudio(byte[] data, int length)
        {
            byte[] pcm16bit = null;
            if (_waveOut != null)
            {
                if (Mute)
                    return;
                // Remote data
                if (_codec != null && length > 0)
                    pcm16bit = _codec.Decode(data, 0, length);

                if (_playBuffer != null && pcm16bit != null)
                {
                    // If the buffer gets large, skip incoming samples until it drains
                    if (!_ignoreBufferOnTooLarge)
                    {
                        // Throttling starts above max(150, MaxDesiredVoipLatency) and stops at or
                        // below MaxDesiredVoipLatency. For example, a setting of 100 starts
                        // throttling above 150 ms and stops it at 100 ms.
                        if (_playBuffer.BufferedDuration.TotalMilliseconds > Math.Max(150, MaxDesiredVoipLatency))
                            _ignoreBufferOnTooLarge = true;
                    }
                    else if (_playBuffer.BufferedDuration.TotalMilliseconds <= MaxDesiredVoipLatency)
                        _ignoreBufferOnTooLarge = false;

                    // Don't add samples if we are ready to clear the buffer
                    if (_ignoreBufferOnTooLargeAlternate != 0 && !_clearingBuffer)
                    {
                        _playBuffer.AddSamples(pcm16bit, 0, pcm16bit.Length);
                    }
                    // While throttling, the counter runs from 1 to 12 and then wraps to 0, so one
                    // packet in every 13 is dropped until the buffer drains. Outside throttling a
                    // 0 is moved to 1, so normal flow drops nothing.
                    if (_ignoreBufferOnTooLarge)
                    {
                        _ignoreBufferOnTooLargeAlternate++;
                        if (_ignoreBufferOnTooLargeAlternate > 12)
                        {
                            _ignoreBufferOnTooLargeAlternate = 0;
                        }
                    }
                    else if (_ignoreBufferOnTooLargeAlternate == 0)
                    {
                        _ignoreBufferOnTooLargeAlternate = 1;
                    }

                    // Start playout once enough audio has been buffered
                    if (_playBuffer.BufferedDuration.TotalMilliseconds > MaxDesiredVoipLatency)
                    {
                        _bufferAtZero = false;
                        if (_waveOut.PlaybackState != PlaybackState.Playing)
                        {
                            lock (_playPauseBufferLock)
                            {
                                _waveOut.Play();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Acts only while output is playing and no clear is already pending. The pending flag is
        /// cleared only by the capture callback, so it is set only while recording. Otherwise
        /// PushPlaybackAudio would discard audio indefinitely.
        /// </summary>
        public static void ClearBuffer()
        {
            if (_waveOut != null && _playBuffer != null)
            {
                if (!_clearingBuffer)
                    if (_waveOut.PlaybackState == PlaybackState.Playing)
                    {
                        _clearingBuffer = _recording;
                        _playBuffer.ClearBuffer();
                    }
            }
        }
    }

}
