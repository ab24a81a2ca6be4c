namespace RalsaRex.Controls
{
    partial class FlashRadioControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RalsaRex.Controls.FlashRadioControl));
            axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(axShockwaveFlash1)).BeginInit();
            this.SuspendLayout();
            // 
            // axShockwaveFlash1
            // 
            axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
            axShockwaveFlash1.Name = "axShockwaveFlash1";
            axShockwaveFlash1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash1.OcxState")));
            axShockwaveFlash1.Dock = System.Windows.Forms.DockStyle.Fill;
            axShockwaveFlash1.Size = new System.Drawing.Size(150, 150);
            axShockwaveFlash1.TabIndex = 0;
            // 
            // FlashRadioControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(axShockwaveFlash1);
            this.Name = "FlashRadioControl";
            ((System.ComponentModel.ISupportInitialize)(axShockwaveFlash1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;
    }
}
