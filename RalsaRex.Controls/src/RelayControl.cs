/*
 * Shows a relay client's buttons in a docked ButtonsControl and keeps them in sync in both
 * directions. The static Init and Disable reach the most recently constructed instance. Init
 * stores the IRelay and subscribes to its state's StateReady and ButtonChanged events, while
 * Disable unsubscribes, clears the buttons and resets the title. StateReady builds the buttons
 * from a comma-separated list, ButtonChanged updates a single button, and button clicks are sent
 * back to the client. Titles reach the host through TitleChanged, with the title string as sender.
 */
using System;
using RalsaRex.RCF;

namespace RalsaRex.Controls
{
    public class RelayControl : DevExpress.XtraEditors.XtraUserControl
    {
        private static RelayControl _control;
        private IRelay _client;

        private System.ComponentModel.IContainer components = null;
        private ButtonsControl buttonsControl1;

        public event EventHandler TitleChanged;

        public static void Init(IRelay client)
        {
            if (_control != null)
            {
                _control.InitControl(client);
            }
        }

        public static void Disable()
        {
            if (_control != null)
            {
                _control.DisableControl();
            }
        }

        public RelayControl()
        {
            _control = this;
            InitializeComponent();

            buttonsControl1.CheckButtonClicked += new EventHandler(Btn_CheckedChanged);
            buttonsControl1.Visible = true;
            buttonsControl1.CreateControl();
        }

        public void InitControl(IRelay client)
        {
            _client = client;
            // These subscriptions stay in place until DisableControl removes them; that method is
            // the only place they are taken off.
            _client.RelayState().ButtonChanged += new EventHandler(RelayControl_ButtonChanged);
            _client.RelayState().StateReady += new EventHandler(RelayControl_StateReady);
        }

        public void DisableControl()
        {
            try
            {
                if (_client != null)
                {
                    // A new delegate for the same instance method compares equal to the one that
                    // was added, so -= removes it. Any exception here is swallowed so that the
                    // buttons are still cleared.
                    _client.RelayState().StateReady -= new EventHandler(RelayControl_StateReady);
                    _client.RelayState().ButtonChanged -= new EventHandler(RelayControl_ButtonChanged);
                }
            }
            catch { }

            buttonsControl1.InvokeIfRequired(delegate
            {
                buttonsControl1.Clear();
                SetTitle("Relay");
            });
        }

        private void RelayControl_StateReady(object sender, EventArgs e)
        {
            SetTitle(_client.RelayState().GetName());

            this.buttonsControl1.InvokeIfRequired(delegate
            {
                // An empty button list leaves the current buttons as they are. Otherwise the
                // buttons are rebuilt from the list, and each name whose state is non-null gets
                // its on/off value.
                if (_client.RelayState().GetButtons().Length > 0)
                {
                    SetButtons(_client.RelayState().GetButtons());

                    foreach (string button in _client.RelayState().GetButtons().Split(','))
                    {
                        if (_client.RelayState().GetButton(button) != null)
                        {
                            buttonsControl1.SetButton(button, _client.RelayState().GetButton(button).ToBool());
                        }
                    }
                }
            });
        }

        private void RelayControl_ButtonChanged(object sender, EventArgs e)
        {
            this.buttonsControl1.BeginInvokeIfRequired(delegate
            {
                // The event passes the changed button as its sender, a name/value pair; any other
                // sender is ignored.
                if (sender is System.Collections.Generic.KeyValuePair<string, string>)
                {
                    System.Collections.Generic.KeyValuePair<string, string> item = (System.Collections.Generic.KeyValuePair<string, string>)sender;

                    SetButton(item.Key, item.Value.ToBool());
                }
            });
        }

        private void SetTitle(string title)
        {
            this.InvokeIfRequired(delegate
            {
                // The title travels as the event's sender with empty args, so handlers must cast
                // sender to string to read it.
                if (TitleChanged != null)
                    TitleChanged(title, EventArgs.Empty);
            });
        }

        private void SetButtons(string buttons)
        {
            buttonsControl1.SetButtons(buttons);
        }

        private void Btn_CheckedChanged(object sender, EventArgs e)
        {
            // ButtonsControl reports a click with a string array sender holding the name and value
            // at indexes 0 and 1, which go to the client's SetButton. Clicks made before Init, or
            // with any other sender, are dropped.
            string[] btn = sender as string[];

            if (btn != null && _client != null)
            {
                _client.SetButton(btn[0], btn[1]);
            }
        }

        private void SetButton(string name, bool on)
        {
            buttonsControl1.SetButton(name, on);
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
            this.buttonsControl1 = new ButtonsControl();
            this.SuspendLayout();
            // 
            // buttonsControl1
            // 
            this.buttonsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonsControl1.Location = new System.Drawing.Point(0, 0);
            this.buttonsControl1.Name = "buttonsControl1";
            this.buttonsControl1.Size = new System.Drawing.Size(166, 156);
            this.buttonsControl1.TabIndex = 0;
            // 
            // RelayControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonsControl1);
            this.Name = "RelayControl";
            this.Size = new System.Drawing.Size(166, 156);
            this.ResumeLayout(false);
        }
    }
}
