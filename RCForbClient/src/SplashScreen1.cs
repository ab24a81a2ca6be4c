/*
 * Splash window that stays on top and closes itself when sent the Close command. Shown re-asserts
 * TopMost and brings the window to the front. Progress gets no handling beyond the base class.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;

namespace RCForbClient {
    public partial class SplashScreen1 : SplashScreen {
        public SplashScreen1() {
            InitializeComponent();
            this.Shown += SplashScreen1_Shown;
        }

        private void SplashScreen1_Shown(object sender, EventArgs e) {
            this.TopMost = true;
            this.BringToFront();
        }

        #region Overrides

        public override void ProcessCommand(Enum cmd, object arg) {
            base.ProcessCommand(cmd, arg);
            switch ((SplashScreenCommand)cmd) {
                case SplashScreenCommand.Close: {
                    this.Close();
                    break;
                }
            }
        }

        #endregion

        public enum SplashScreenCommand {
            Close,
            Progress
        }
    }
}
