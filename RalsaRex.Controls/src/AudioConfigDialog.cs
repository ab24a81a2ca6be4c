/*
 * Lays out a DevExpress dialog with speaker and microphone pickers, a Refresh button, test buttons
 * above a volume meter and waveform view, and two vertical level sliders, all built by the
 * constructor through InitializeComponent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace RalsaRex.Controls
{
    public class AudioConfigDialog : XtraForm
    {
        private IContainer components;
        private PanelControl panelControl2;
        private PanelControl panelControl4;
        private ComboBoxEdit comboBoxEdit2;
        private LabelControl labelControl2;
        private PanelControl panelControl3;
        private ComboBoxEdit comboBoxEdit1;
        private LabelControl labelControl1;
        private SimpleButton simpleButton1;
        private PanelControl panelControl5;
        private PanelControl panelControl6;
        private SimpleButton simpleButton3;
        private SimpleButton simpleButton2;
        private ColoredWaveformPainter coloredWaveformPainter1;
        private VolumeMeter volumeMeter1;
        private PanelControl panelControl1;
        private PanelControl panelControl8;
        private LabelControl labelControl4;
        private TrackBarControl trackBarControl2;
        private PanelControl panelControl7;
        private LabelControl labelControl3;
        private TrackBarControl trackBarControl1;

        public AudioConfigDialog()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Managed children are released only on the disposing path and when the container
            // exists.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each BeginInit and SuspendLayout is closed by EndInit and ResumeLayout at the end, so
        /// layout runs once; within a parent, later-added controls dock first, so panelControl6
        /// takes the top at y 2, the meter sits below at y 24, and the waveform fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelControl2 = new PanelControl();
            this.panelControl4 = new PanelControl();
            this.comboBoxEdit2 = new ComboBoxEdit();
            this.labelControl2 = new LabelControl();
            this.panelControl3 = new PanelControl();
            this.comboBoxEdit1 = new ComboBoxEdit();
            this.labelControl1 = new LabelControl();
            this.simpleButton1 = new SimpleButton();
            this.panelControl5 = new PanelControl();
            this.coloredWaveformPainter1 = new ColoredWaveformPainter();
            this.volumeMeter1 = new VolumeMeter();
            this.panelControl6 = new PanelControl();
            this.simpleButton3 = new SimpleButton();
            this.simpleButton2 = new SimpleButton();
            this.panelControl1 = new PanelControl();
            this.panelControl8 = new PanelControl();
            this.labelControl4 = new LabelControl();
            this.trackBarControl2 = new TrackBarControl();
            this.panelControl7 = new PanelControl();
            this.labelControl3 = new LabelControl();
            this.trackBarControl1 = new TrackBarControl();
            ((ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((ISupportInitialize)(this.panelControl4)).BeginInit();
            this.panelControl4.SuspendLayout();
            ((ISupportInitialize)(this.comboBoxEdit2.Properties)).BeginInit();
            ((ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            ((ISupportInitialize)(this.comboBoxEdit1.Properties)).BeginInit();
            ((ISupportInitialize)(this.panelControl5)).BeginInit();
            this.panelControl5.SuspendLayout();
            ((ISupportInitialize)(this.panelControl6)).BeginInit();
            this.panelControl6.SuspendLayout();
            ((ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((ISupportInitialize)(this.panelControl8)).BeginInit();
            this.panelControl8.SuspendLayout();
            ((ISupportInitialize)(this.trackBarControl2)).BeginInit();
            ((ISupportInitialize)(this.trackBarControl2.Properties)).BeginInit();
            ((ISupportInitialize)(this.panelControl7)).BeginInit();
            this.panelControl7.SuspendLayout();
            ((ISupportInitialize)(this.trackBarControl1)).BeginInit();
            ((ISupportInitialize)(this.trackBarControl1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl2
            // 
            this.panelControl2.Controls.Add(this.panelControl4);
            this.panelControl2.Controls.Add(this.panelControl3);
            this.panelControl2.Controls.Add(this.simpleButton1);
            this.panelControl2.Location = new Point(12, 12);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Padding = new Padding(3);
            this.panelControl2.Size = new Size(240, 54);
            this.panelControl2.TabIndex = 3;
            // 
            // panelControl4
            // 
            this.panelControl4.AutoSize = true;
            this.panelControl4.BorderStyle = BorderStyles.NoBorder;
            this.panelControl4.Controls.Add(this.comboBoxEdit2);
            this.panelControl4.Controls.Add(this.labelControl2);
            this.panelControl4.Dock = DockStyle.Top;
            this.panelControl4.Location = new Point(5, 28);
            this.panelControl4.Name = "panelControl4";
            this.panelControl4.Padding = new Padding(0, 0, 3, 0);
            this.panelControl4.Size = new Size(183, 20);
            this.panelControl4.TabIndex = 4;
            // 
            // comboBoxEdit2
            // 
            this.comboBoxEdit2.Dock = DockStyle.Top;
            this.comboBoxEdit2.Location = new Point(55, 0);
            this.comboBoxEdit2.Name = "comboBoxEdit2";
            this.comboBoxEdit2.Properties.Buttons.AddRange(new EditorButton[] {
            new EditorButton(ButtonPredefines.Combo)});
            this.comboBoxEdit2.Size = new Size(125, 20);
            this.comboBoxEdit2.TabIndex = 1;
            // 
            // labelControl2
            // 
            this.labelControl2.Dock = DockStyle.Left;
            this.labelControl2.Location = new Point(0, 0);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Padding = new Padding(0, 2, 0, 0);
            this.labelControl2.Size = new Size(55, 15);
            this.labelControl2.TabIndex = 0;
            this.labelControl2.Text = "Microphone";
            // 
            // panelControl3
            // 
            this.panelControl3.AutoSize = true;
            this.panelControl3.BorderStyle = BorderStyles.NoBorder;
            this.panelControl3.Controls.Add(this.comboBoxEdit1);
            this.panelControl3.Controls.Add(this.labelControl1);
            this.panelControl3.Dock = DockStyle.Top;
            this.panelControl3.Location = new Point(5, 5);
            this.panelControl3.Name = "panelControl3";
            this.panelControl3.Padding = new Padding(0, 0, 3, 3);
            this.panelControl3.Size = new Size(183, 23);
            this.panelControl3.TabIndex = 3;
            // 
            // comboBoxEdit1
            // 
            this.comboBoxEdit1.Dock = DockStyle.Top;
            this.comboBoxEdit1.Location = new Point(39, 0);
            this.comboBoxEdit1.Name = "comboBoxEdit1";
            this.comboBoxEdit1.Properties.Buttons.AddRange(new EditorButton[] {
            new EditorButton(ButtonPredefines.Combo)});
            this.comboBoxEdit1.Size = new Size(141, 20);
            this.comboBoxEdit1.TabIndex = 1;
            // 
            // labelControl1
            // 
            this.labelControl1.Dock = DockStyle.Left;
            this.labelControl1.Location = new Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Padding = new Padding(0, 2, 0, 0);
            this.labelControl1.Size = new Size(39, 15);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Speaker";
            // 
            // simpleButton1
            // 
            this.simpleButton1.AutoSize = true;
            this.simpleButton1.Dock = DockStyle.Right;
            this.simpleButton1.Location = new Point(188, 5);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new Size(47, 44);
            this.simpleButton1.TabIndex = 5;
            this.simpleButton1.Text = "Refresh";
            // 
            // panelControl5
            // 
            this.panelControl5.Controls.Add(this.coloredWaveformPainter1);
            this.panelControl5.Controls.Add(this.volumeMeter1);
            this.panelControl5.Controls.Add(this.panelControl6);
            this.panelControl5.Location = new Point(12, 72);
            this.panelControl5.Name = "panelControl5";
            this.panelControl5.Size = new Size(240, 95);
            this.panelControl5.TabIndex = 4;
            // 
            // coloredWaveformPainter1
            // 
            this.coloredWaveformPainter1.Dock = DockStyle.Fill;
            this.coloredWaveformPainter1.Location = new Point(2, 43);
            this.coloredWaveformPainter1.Name = "coloredWaveformPainter1";
            this.coloredWaveformPainter1.Size = new Size(236, 50);
            this.coloredWaveformPainter1.TabIndex = 5;
            // 
            // volumeMeter1
            // 
            this.volumeMeter1.Amplitude = 0F;
            this.volumeMeter1.Appearance.ForeColor = Color.Black;
            this.volumeMeter1.Appearance.Options.UseForeColor = true;
            this.volumeMeter1.Dock = DockStyle.Top;
            this.volumeMeter1.Location = new Point(2, 24);
            this.volumeMeter1.MaxDb = 18F;
            this.volumeMeter1.MinDb = -60F;
            this.volumeMeter1.Name = "volumeMeter1";
            this.volumeMeter1.Size = new Size(236, 19);
            this.volumeMeter1.TabIndex = 6;
            // 
            // panelControl6
            // 
            this.panelControl6.AutoSize = true;
            this.panelControl6.BorderStyle = BorderStyles.NoBorder;
            this.panelControl6.Controls.Add(this.simpleButton3);
            this.panelControl6.Controls.Add(this.simpleButton2);
            this.panelControl6.Dock = DockStyle.Top;
            this.panelControl6.Location = new Point(2, 2);
            this.panelControl6.Name = "panelControl6";
            this.panelControl6.Size = new Size(236, 22);
            this.panelControl6.TabIndex = 4;
            // 
            // simpleButton3
            // 
            this.simpleButton3.AutoSize = true;
            this.simpleButton3.Dock = DockStyle.Top;
            this.simpleButton3.Location = new Point(77, 0);
            this.simpleButton3.Name = "simpleButton3";
            this.simpleButton3.Size = new Size(159, 22);
            this.simpleButton3.TabIndex = 1;
            this.simpleButton3.Text = "Test Microphone";
            // 
            // simpleButton2
            // 
            this.simpleButton2.AutoSize = true;
            this.simpleButton2.Dock = DockStyle.Left;
            this.simpleButton2.Location = new Point(0, 0);
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Size = new Size(77, 22);
            this.simpleButton2.TabIndex = 0;
            this.simpleButton2.Text = "Test Speakers";
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.panelControl8);
            this.panelControl1.Controls.Add(this.panelControl7);
            this.panelControl1.Location = new Point(256, 12);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new Size(84, 155);
            this.panelControl1.TabIndex = 5;
            // 
            // panelControl8
            // 
            this.panelControl8.AutoSize = true;
            this.panelControl8.BorderStyle = BorderStyles.NoBorder;
            this.panelControl8.Controls.Add(this.labelControl4);
            this.panelControl8.Controls.Add(this.trackBarControl2);
            this.panelControl8.Dock = DockStyle.Left;
            this.panelControl8.Location = new Point(42, 2);
            this.panelControl8.Name = "panelControl8";
            this.panelControl8.Size = new Size(40, 151);
            this.panelControl8.TabIndex = 7;
            // 
            // labelControl4
            // 
            this.labelControl4.Dock = DockStyle.Left;
            this.labelControl4.Location = new Point(0, 104);
            this.labelControl4.MinimumSize = new Size(40, 0);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Padding = new Padding(8, 0, 0, 0);
            this.labelControl4.Size = new Size(40, 13);
            this.labelControl4.TabIndex = 1;
            this.labelControl4.Text = "MIC";
            // 
            // trackBarControl2
            // 
            this.trackBarControl2.Dock = DockStyle.Top;
            this.trackBarControl2.EditValue = null;
            this.trackBarControl2.Location = new Point(0, 0);
            this.trackBarControl2.Name = "trackBarControl2";
            this.trackBarControl2.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackBarControl2.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackBarControl2.Properties.Orientation = Orientation.Vertical;
            this.trackBarControl2.Size = new Size(40, 104);
            this.trackBarControl2.TabIndex = 0;
            // 
            // panelControl7
            // 
            this.panelControl7.AutoSize = true;
            this.panelControl7.BorderStyle = BorderStyles.NoBorder;
            this.panelControl7.Controls.Add(this.labelControl3);
            this.panelControl7.Controls.Add(this.trackBarControl1);
            this.panelControl7.Dock = DockStyle.Left;
            this.panelControl7.Location = new Point(2, 2);
            this.panelControl7.Name = "panelControl7";
            this.panelControl7.Size = new Size(40, 151);
            this.panelControl7.TabIndex = 6;
            // 
            // labelControl3
            // 
            this.labelControl3.Dock = DockStyle.Left;
            this.labelControl3.Location = new Point(0, 104);
            this.labelControl3.MinimumSize = new Size(40, 0);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Padding = new Padding(8, 0, 0, 0);
            this.labelControl3.Size = new Size(40, 13);
            this.labelControl3.TabIndex = 1;
            this.labelControl3.Text = "SPKR";
            // 
            // trackBarControl1
            // 
            this.trackBarControl1.Dock = DockStyle.Top;
            this.trackBarControl1.EditValue = null;
            this.trackBarControl1.Location = new Point(0, 0);
            this.trackBarControl1.Name = "trackBarControl1";
            this.trackBarControl1.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackBarControl1.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackBarControl1.Properties.Orientation = Orientation.Vertical;
            this.trackBarControl1.Size = new Size(40, 104);
            this.trackBarControl1.TabIndex = 0;
            // 
            // AudioConfigDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(355, 179);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.panelControl5);
            this.Controls.Add(this.panelControl2);
            this.Name = "AudioConfigDialog";
            this.Text = "AudioConfigDialog";
            ((ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            this.panelControl2.PerformLayout();
            ((ISupportInitialize)(this.panelControl4)).EndInit();
            this.panelControl4.ResumeLayout(false);
            this.panelControl4.PerformLayout();
            ((ISupportInitialize)(this.comboBoxEdit2.Properties)).EndInit();
            ((ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            this.panelControl3.PerformLayout();
            ((ISupportInitialize)(this.comboBoxEdit1.Properties)).EndInit();
            ((ISupportInitialize)(this.panelControl5)).EndInit();
            this.panelControl5.ResumeLayout(false);
            this.panelControl5.PerformLayout();
            ((ISupportInitialize)(this.panelControl6)).EndInit();
            this.panelControl6.ResumeLayout(false);
            this.panelControl6.PerformLayout();
            ((ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((ISupportInitialize)(this.panelControl8)).EndInit();
            this.panelControl8.ResumeLayout(false);
            this.panelControl8.PerformLayout();
            ((ISupportInitialize)(this.trackBarControl2.Properties)).EndInit();
            ((ISupportInitialize)(this.trackBarControl2)).EndInit();
            ((ISupportInitialize)(this.panelControl7)).EndInit();
            this.panelControl7.ResumeLayout(false);
            this.panelControl7.PerformLayout();
            ((ISupportInitialize)(this.trackBarControl1.Properties)).EndInit();
            ((ISupportInitialize)(this.trackBarControl1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
