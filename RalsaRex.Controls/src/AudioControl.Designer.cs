
namespace RalsaRex.Controls
{
    partial class AudioControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.panelControl9 = new DevExpress.XtraEditors.PanelControl();
            this.labelControlDelay = new DevExpress.XtraEditors.LabelControl();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.volumeMeter1 = new VolumeMeter();
            this.coloredWaveformPainter1 = new ColoredWaveformPainter();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl9)).BeginInit();
            this.panelControl9.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelControl9
            // 
            this.panelControl9.Controls.Add(this.volumeMeter1);
            this.panelControl9.Controls.Add(this.labelControlDelay);
            this.panelControl9.Controls.Add(this.coloredWaveformPainter1);
            this.panelControl9.Controls.Add(this.simpleButton1);
            this.panelControl9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl9.Location = new System.Drawing.Point(3, 3);
            this.panelControl9.Name = "panelControl9";
            this.panelControl9.Size = new System.Drawing.Size(697, 26);
            this.panelControl9.TabIndex = 4;
            // 
            // labelControlDelay
            // 
            this.labelControlDelay.AllowHtmlString = true;
            this.labelControlDelay.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelControlDelay.Location = new System.Drawing.Point(2, 2);
            this.labelControlDelay.MinimumSize = new System.Drawing.Size(70, 22);
            this.labelControlDelay.Name = "labelControlDelay";
            this.labelControlDelay.Padding = new System.Windows.Forms.Padding(3);
            this.labelControlDelay.Size = new System.Drawing.Size(70, 22);
            this.labelControlDelay.TabIndex = 0;
            this.labelControlDelay.Text = "Delay: 0.00s";
            // 
            // simpleButton1
            // 
            this.simpleButton1.AutoSize = true;
            this.simpleButton1.Dock = System.Windows.Forms.DockStyle.Right;
            this.simpleButton1.Location = new System.Drawing.Point(643, 2);
            this.simpleButton1.MinimumSize = new System.Drawing.Size(52, 0);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.simpleButton1.Size = new System.Drawing.Size(52, 22);
            this.simpleButton1.TabIndex = 3;
            this.simpleButton1.Text = "Mute";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // 
            // volumeMeter1
            // 
            this.volumeMeter1.Amplitude = 0F;
            this.volumeMeter1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.volumeMeter1.Location = new System.Drawing.Point(72, 2);
            this.volumeMeter1.MaxDb = 18F;
            this.volumeMeter1.MinDb = -60F;
            this.volumeMeter1.MinimumSize = new System.Drawing.Size(18, 22);
            this.volumeMeter1.Name = "volumeMeter1";
            this.volumeMeter1.Size = new System.Drawing.Size(571, 22);
            this.volumeMeter1.TabIndex = 2;
            // 
            // coloredWaveformPainter1
            // 
            this.coloredWaveformPainter1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.coloredWaveformPainter1.Location = new System.Drawing.Point(2, 2);
            this.coloredWaveformPainter1.Name = "coloredWaveformPainter1";
            this.coloredWaveformPainter1.Size = new System.Drawing.Size(641, 22);
            this.coloredWaveformPainter1.TabIndex = 1;
            // 
            // AudioControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControl9);
            this.MinimumSize = new System.Drawing.Size(530, 32);
            this.Name = "AudioControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(703, 32);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl9)).EndInit();
            this.panelControl9.ResumeLayout(false);
            this.panelControl9.PerformLayout();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.PanelControl panelControl9;
        private DevExpress.XtraEditors.LabelControl labelControlDelay;
        private ColoredWaveformPainter coloredWaveformPainter1;
        private VolumeMeter volumeMeter1;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
    }
}
