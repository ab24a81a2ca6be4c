
namespace RalsaRex.Controls
{
    partial class BandsControl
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
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.labelControlCurrentBand = new DevExpress.XtraEditors.LabelControl();
            this.simpleButton2 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.buttonsControl1 = new ButtonsControl();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.comboBoxEdit2 = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.panelControl4 = new DevExpress.XtraEditors.PanelControl();
            this.comboBoxEdit3 = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEdit2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl4)).BeginInit();
            this.panelControl4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEdit3.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.labelControlCurrentBand);
            this.panelControl1.Controls.Add(this.simpleButton2);
            this.panelControl1.Controls.Add(this.simpleButton1);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(2, 2);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.panelControl1.Size = new System.Drawing.Size(114, 27);
            this.panelControl1.TabIndex = 1;
            // 
            // labelControlCurrentBand
            // 
            this.labelControlCurrentBand.Appearance.FontSizeDelta = 4;
            this.labelControlCurrentBand.Appearance.Options.UseFont = true;
            this.labelControlCurrentBand.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelControlCurrentBand.Location = new System.Drawing.Point(0, 0);
            this.labelControlCurrentBand.Name = "labelControlCurrentBand";
            this.labelControlCurrentBand.Padding = new System.Windows.Forms.Padding(4, 2, 0, 0);
            this.labelControlCurrentBand.Size = new System.Drawing.Size(25, 21);
            this.labelControlCurrentBand.TabIndex = 1;
            this.labelControlCurrentBand.Text = "0M";
            // 
            // simpleButton2
            // 
            this.simpleButton2.AutoSize = true;
            this.simpleButton2.Dock = System.Windows.Forms.DockStyle.Right;
            this.simpleButton2.Location = new System.Drawing.Point(57, 0);
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.simpleButton2.Size = new System.Drawing.Size(28, 24);
            this.simpleButton2.TabIndex = 2;
            this.simpleButton2.Text = "UP";
            this.simpleButton2.Click += new System.EventHandler(this.simpleButton2_Click);
            // 
            // simpleButton1
            // 
            this.simpleButton1.AutoSize = true;
            this.simpleButton1.Dock = System.Windows.Forms.DockStyle.Right;
            this.simpleButton1.Location = new System.Drawing.Point(85, 0);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.simpleButton1.Size = new System.Drawing.Size(29, 24);
            this.simpleButton1.TabIndex = 0;
            this.simpleButton1.Text = "DN";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // 
            // buttonsControl1
            // 
            this.buttonsControl1.AutoSize = true;
            this.buttonsControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonsControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonsControl1.Location = new System.Drawing.Point(2, 29);
            this.buttonsControl1.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonsControl1.Name = "buttonsControl1";
            this.buttonsControl1.Size = new System.Drawing.Size(114, 24);
            this.buttonsControl1.TabIndex = 0;
            // 
            // panelControl3
            // 
            this.panelControl3.AutoSize = true;
            this.panelControl3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelControl3.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl3.Controls.Add(this.comboBoxEdit2);
            this.panelControl3.Controls.Add(this.labelControl2);
            this.panelControl3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl3.Location = new System.Drawing.Point(2, 138);
            this.panelControl3.Name = "panelControl3";
            this.panelControl3.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.panelControl3.Size = new System.Drawing.Size(114, 22);
            this.panelControl3.TabIndex = 3;
            // 
            // comboBoxEdit2
            // 
            this.comboBoxEdit2.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBoxEdit2.EditValue = "";
            this.comboBoxEdit2.Location = new System.Drawing.Point(29, 0);
            this.comboBoxEdit2.Name = "comboBoxEdit2";
            this.comboBoxEdit2.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxEdit2.Properties.Items.AddRange(new object[] {
            "120M",
            "90M",
            "75M",
            "60M",
            "49M",
            "41M",
            "31M",
            "25M",
            "19M",
            "16M",
            "13M",
            "11M"});
            this.comboBoxEdit2.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.comboBoxEdit2.Size = new System.Drawing.Size(85, 20);
            this.comboBoxEdit2.TabIndex = 1;
            this.comboBoxEdit2.EditValueChanged += new System.EventHandler(this.comboBoxEdit2_EditValueChanged);
            // 
            // labelControl2
            // 
            this.labelControl2.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelControl2.Location = new System.Drawing.Point(0, 0);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Padding = new System.Windows.Forms.Padding(4, 2, 4, 0);
            this.labelControl2.Size = new System.Drawing.Size(29, 15);
            this.labelControl2.TabIndex = 0;
            this.labelControl2.Text = "SWL";
            // 
            // panelControl4
            // 
            this.panelControl4.AutoSize = true;
            this.panelControl4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelControl4.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl4.Controls.Add(this.comboBoxEdit3);
            this.panelControl4.Controls.Add(this.labelControl3);
            this.panelControl4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl4.Location = new System.Drawing.Point(2, 160);
            this.panelControl4.Name = "panelControl4";
            this.panelControl4.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.panelControl4.Size = new System.Drawing.Size(114, 23);
            this.panelControl4.TabIndex = 4;
            // 
            // comboBoxEdit3
            // 
            this.comboBoxEdit3.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBoxEdit3.EditValue = "";
            this.comboBoxEdit3.Location = new System.Drawing.Point(26, 0);
            this.comboBoxEdit3.Name = "comboBoxEdit3";
            this.comboBoxEdit3.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxEdit3.Properties.Items.AddRange(new object[] {
            "3413",
            "3485",
            "5505",
            "5598",
            "5616",
            "5680",
            "6577",
            "6604",
            "6628",
            "6676",
            "6679",
            "8825",
            "8828",
            "8846",
            "8864",
            "8867",
            "8903",
            "8906",
            "8957",
            "10051",
            "11279",
            "11282",
            "11309",
            "11384",
            "11387",
            "11396",
            "13261",
            "13288",
            "13297",
            "13300",
            "13306",
            "13330",
            "13354",
            "17904",
            "17946",
            "118000"});
            this.comboBoxEdit3.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.comboBoxEdit3.Size = new System.Drawing.Size(88, 20);
            this.comboBoxEdit3.TabIndex = 1;
            this.comboBoxEdit3.EditValueChanged += new System.EventHandler(this.comboBoxEdit3_EditValueChanged);
            // 
            // labelControl3
            // 
            this.labelControl3.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelControl3.Location = new System.Drawing.Point(0, 0);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Padding = new System.Windows.Forms.Padding(4, 2, 4, 0);
            this.labelControl3.Size = new System.Drawing.Size(26, 15);
            this.labelControl3.TabIndex = 0;
            this.labelControl3.Text = "AIR";
            // 
            // BandsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControl3);
            this.Controls.Add(this.panelControl4);
            this.Controls.Add(this.buttonsControl1);
            this.Controls.Add(this.panelControl1);
            this.Name = "BandsControl";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.Size = new System.Drawing.Size(118, 185);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            this.panelControl3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEdit2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl4)).EndInit();
            this.panelControl4.ResumeLayout(false);
            this.panelControl4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEdit3.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ButtonsControl buttonsControl1;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraEditors.LabelControl labelControlCurrentBand;
        private DevExpress.XtraEditors.SimpleButton simpleButton2;
        private DevExpress.XtraEditors.PanelControl panelControl3;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEdit2;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.PanelControl panelControl4;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEdit3;
        private DevExpress.XtraEditors.LabelControl labelControl3;
    }
}
