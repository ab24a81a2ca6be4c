using System.IO;

namespace RCForbClient
{
    public partial class Form1 : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        /// <summary>
        /// The ribbon and quick access toolbar layouts live in the per-user data folder, beside the
        /// docking layout.
        /// </summary>
        static Form1()
        {
            RibbonLayoutXmlFile = Utils.GetUserDataPath() + Path.DirectorySeparatorChar + "layout_ribbon.xml";
            QuickAccessBarXmlFile = Utils.GetUserDataPath() + Path.DirectorySeparatorChar + "layout_qat.xml";
        }

        /// <summary>
        /// Runs on the UI thread once the front panel page has loaded: the panel is attached and
        /// filled with the radio's current state.
        /// </summary>
        private void HtmlRadioControlReady()
        {
            if (shuttingDown || htmlradio == null)
                return;

            AttachHtmlRadioControl();
            htmlradio.InitRadioDisplayFromRadioState();
        }
    }
}
