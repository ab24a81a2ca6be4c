/*
 * Band switcher for a radio client. A row of band buttons, UP/DN step buttons, a list of shortwave
 * metre bands and a list of air frequencies each turn the user's choice into a Hz string for
 * SetFrequencyA. The static Init and Disable calls reach the most recently built instance, attach
 * or detach the client, and subscribe to its BandChanged event, which keeps the label and the
 * checked button in step with the radio.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using RalsaRex.NLua;
using RalsaRex.RCF;
namespace RalsaRex.Controls
{
    public partial class BandsControl : XtraUserControl
    {
        /// <summary>
        /// Bands and Freqs are parallel arrays: the same index gives a band name and its tuning
        /// frequency in Hz.
        /// </summary>
        private string[] Bands = new string[] {"160M", "80M", "60M", "40M", "30M", "20M", "17M", "15M", "12M", "10M", "6M", "2M" };
        private string[] Freqs = new string[] {"1850000", "3600000", "5357000", "7100000", "10100000", "14100000", "18150000", "21150000", "24930000", "28400000", "50125000", "144200000" };

        /// <summary>
        /// Holds the last constructed instance so that the static Init and Disable calls have a
        /// target.
        /// </summary>
        private static BandsControl _control;
        public BandsControl()
        {
            InitializeComponent();
            buttonsControl1.EnableAutoSize();
            buttonsControl1.AllowVertical = false;
            buttonsControl1.DisableAutoButtonToggle = true;
            buttonsControl1.SetButtons(String.Join(",",Bands));
            buttonsControl1.CheckButtonClicked += ButtonsControl1_CheckButtonClicked;
            _control = this;
        }

        /// <summary>
        /// The sender is a string array holding the band name and its checked flag. A tune happens
        /// only for a checked button on a connected client whose name appears in Bands.
        /// </summary>
        private void ButtonsControl1_CheckButtonClicked(object sender, EventArgs e)
        {
            if(sender is string[])
            {
                string[] button_data = sender as string[];
                if (_client != null && _client.IsConnected() && button_data[1].ToBool())
                {
                    var i = Array.IndexOf(Bands, button_data[0]);
                    if (i >= 0)
                    {
                        string freq = Freqs[i];
                        _client.SetFrequencyA(freq);
                    }
                }
            }
        }

        public static void Init(IRadio client)
        {
            if(_control != null)
            _control.InitControl(client);
        }

        public static void Disable()
        {
            if(_control != null)
            _control.DisableControl();
        }

        private IRadio _client;
        public void InitControl(IRadio client)
        {
            _client = client;
            if(_client != null)
            {
                _client.RadioState().BandChanged += BandsControl_BandChanged;
            }

            this.InvokeIfRequired(() =>
            {
                Enabled = true;
            });
        }

        /// <summary>
        /// The band number from the sender gets "M" appended, so 20 becomes "20M". Every button is
        /// unchecked first so that only the current band stays checked.
        /// </summary>
        private void BandsControl_BandChanged(object sender, EventArgs e)
        {
           this.InvokeIfRequired(() =>
           {
               foreach(var b in Bands)
               {
                   buttonsControl1.SetButton(b, false);
               }
               var currentBand = sender.ToString() + "M";
               labelControlCurrentBand.Text = currentBand;
                buttonsControl1.SetButton(currentBand, true);
           });
        }

        public void DisableControl()
        {
            if(_client != null)
            {
                _client.RadioState().BandChanged -= BandsControl_BandChanged;
                _client = null;
            }
            
            this.InvokeIfRequired(() =>
            {
                Enabled = false;
            });
        }

        /// <summary>
        /// Steps down one band with wrap-around. From "160M" the index becomes -1 and wraps to the
        /// last entry. With the initial "0M" label, which is not in Bands, IndexOf gives -1, then
        /// -2, which also wraps to the last entry.
        /// </summary>
        private void simpleButton1_Click(object sender, EventArgs e)
        {
            var currentBand = labelControlCurrentBand.Text;
            var i = Array.IndexOf(Bands, currentBand) - 1;
            if (i < 0) i = Freqs.Length - 1;
            string freq = Freqs[i];

            _client.SetFrequencyA(freq);
        }

        /// <summary>
        /// Steps up one band. With an unknown label, IndexOf's -1 becomes 0, which selects the
        /// first band.
        /// </summary>
        private void simpleButton2_Click(object sender, EventArgs e)
        {
            var currentBand = labelControlCurrentBand.Text;
            var i = Array.IndexOf(Bands, currentBand) + 1;
            if (i >= Freqs.Length) i = 0;
            string freq = Freqs[i];
            _client.SetFrequencyA(freq);
        }

        /// <summary>
        /// The metre band is turned into MHz as 300 divided by the wavelength: "49M" gives 300/49,
        /// about 6.12 MHz, which is then converted to Hz.
        /// </summary>
        private void comboBoxEdit2_EditValueChanged(object sender, EventArgs e)
        {           
            var swlFreq = comboBoxEdit2.SelectedItem.ToString().Replace("M", "").Replace("cm", "").ToDouble();
            swlFreq = 300 / swlFreq;
            _client.SetFrequencyA(Frequency.Convert(swlFreq.ToString(), Frequency.FreqFormat.MHz, Frequency.FreqFormat.Hz));
        }

        /// <summary>
        /// The air list holds kHz values, and each is converted to Hz before tuning.
        /// </summary>
        private void comboBoxEdit3_EditValueChanged(object sender, EventArgs e)
        {            
            _client.SetFrequencyA(Frequency.Convert(comboBoxEdit3.SelectedItem.ToString(), Frequency.FreqFormat.kHz, Frequency.FreqFormat.Hz));
        }
    }
}
