using AxVSPortLib;

namespace RalsaRex.VSP
{
    partial class VirtualComPort
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private AxVSPortLib.AxVSPortAx axVSPortAx1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualComPort));
            this.axVSPortAx1 = new AxVSPortLib.AxVSPortAx();
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx1)).BeginInit();
            this.SuspendLayout();
            // 
            // axVSPortAx1
            // 
            this.axVSPortAx1.Enabled = true;
            this.axVSPortAx1.Location = new System.Drawing.Point(3, 3);
            this.axVSPortAx1.Name = "axVSPortAx1";
            this.axVSPortAx1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axVSPortAx1.OcxState")));
            this.axVSPortAx1.Size = new System.Drawing.Size(32, 32);
            this.axVSPortAx1.TabIndex = 0;
            // 
            // VirtualComPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.axVSPortAx1);
            this.Name = "VirtualComPort";
            this.Size = new System.Drawing.Size(38, 39);
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private volatile bool _isOpen;
        private volatile bool allowInputPinEvents = false;
        private volatile bool _dtr = false;
        private volatile bool _rts = false;

        private string displayName { get; set; }
        private string tag { get; set; }
    }
}
