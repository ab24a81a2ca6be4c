using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace RalsaRex.Controls
{
    partial class CwMacroSettings
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            panelControl2 = new DevExpress.XtraEditors.PanelControl();
            panelControl9 = new DevExpress.XtraEditors.PanelControl();
            textEdit8 = new DevExpress.XtraEditors.TextEdit();
            textEditName8 = new DevExpress.XtraEditors.TextEdit();
            labelControl8 = new DevExpress.XtraEditors.LabelControl();
            panelControl8 = new DevExpress.XtraEditors.PanelControl();
            textEdit7 = new DevExpress.XtraEditors.TextEdit();
            textEditName7 = new DevExpress.XtraEditors.TextEdit();
            labelControl7 = new DevExpress.XtraEditors.LabelControl();
            panelControl7 = new DevExpress.XtraEditors.PanelControl();
            textEdit6 = new DevExpress.XtraEditors.TextEdit();
            textEditName6 = new DevExpress.XtraEditors.TextEdit();
            labelControl6 = new DevExpress.XtraEditors.LabelControl();
            panelControl6 = new DevExpress.XtraEditors.PanelControl();
            textEdit5 = new DevExpress.XtraEditors.TextEdit();
            textEditName5 = new DevExpress.XtraEditors.TextEdit();
            labelControl5 = new DevExpress.XtraEditors.LabelControl();
            panelControl5 = new DevExpress.XtraEditors.PanelControl();
            textEdit4 = new DevExpress.XtraEditors.TextEdit();
            textEditName4 = new DevExpress.XtraEditors.TextEdit();
            labelControl4 = new DevExpress.XtraEditors.LabelControl();
            panelControl4 = new DevExpress.XtraEditors.PanelControl();
            textEdit3 = new DevExpress.XtraEditors.TextEdit();
            textEditName3 = new DevExpress.XtraEditors.TextEdit();
            labelControl3 = new DevExpress.XtraEditors.LabelControl();
            panelControl3 = new DevExpress.XtraEditors.PanelControl();
            textEdit2 = new DevExpress.XtraEditors.TextEdit();
            textEditName2 = new DevExpress.XtraEditors.TextEdit();
            labelControl2 = new DevExpress.XtraEditors.LabelControl();
            panelControl1 = new DevExpress.XtraEditors.PanelControl();
            textEdit1 = new DevExpress.XtraEditors.TextEdit();
            textEditName1 = new DevExpress.XtraEditors.TextEdit();
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            groupControl2 = new DevExpress.XtraEditors.GroupControl();
            groupControl3 = new DevExpress.XtraEditors.GroupControl();
            labelControl9 = new DevExpress.XtraEditors.LabelControl();

            ((System.ComponentModel.ISupportInitialize)(panelControl2)).BeginInit();
            panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(panelControl9)).BeginInit();
            panelControl9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit8.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName8.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl8)).BeginInit();
            panelControl8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit7.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName7.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl7)).BeginInit();
            panelControl7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit6.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName6.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl6)).BeginInit();
            panelControl6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit5.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName5.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl5)).BeginInit();
            panelControl5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit4.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName4.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl4)).BeginInit();
            panelControl4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit3.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName3.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl3)).BeginInit();
            panelControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl1)).BeginInit();
            panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(groupControl2)).BeginInit();
            groupControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(groupControl3)).BeginInit();
            groupControl3.SuspendLayout();
            SuspendLayout();
            // 
            // panelControl2
            // 
            panelControl2.AutoSize = true;
            panelControl2.BorderStyle = BorderStyles.NoBorder;
            panelControl2.Controls.Add(panelControl9);
            panelControl2.Controls.Add(panelControl8);
            panelControl2.Controls.Add(panelControl7);
            panelControl2.Controls.Add(panelControl6);
            panelControl2.Controls.Add(panelControl5);
            panelControl2.Controls.Add(panelControl4);
            panelControl2.Controls.Add(panelControl3);
            panelControl2.Controls.Add(panelControl1);

            panelControl2.Dock = DockStyle.Top;
            panelControl2.Location = new System.Drawing.Point(4, 22);
            panelControl2.Name = "panelControl2";
            panelControl2.Padding = new System.Windows.Forms.Padding(2);
            panelControl2.Size = new System.Drawing.Size(226, 164);
            panelControl2.TabIndex = 1;
            // 
            // panelControl9
            // 
            panelControl9.AutoSize = true;
            panelControl9.BorderStyle = BorderStyles.NoBorder;
            panelControl9.Controls.Add(textEdit8);
            panelControl9.Controls.Add(textEditName8);
            panelControl9.Controls.Add(labelControl8);
            panelControl9.Dock = DockStyle.Top;
            panelControl9.Location = new System.Drawing.Point(2, 142);
            panelControl9.Name = "panelControl9";
            panelControl9.Size = new System.Drawing.Size(222, 20);
            panelControl9.TabIndex = 8;
            // 
            // textEdit8
            // 
            textEdit8.Dock = DockStyle.Top;
            textEdit8.Location = new System.Drawing.Point(99, 0);
            textEdit8.Name = "textEdit8";
            textEdit8.Size = new System.Drawing.Size(123, 20);
            textEdit8.TabIndex = 15;
            // 
            // textEditName8
            // 
            textEditName8.Dock = DockStyle.Left;
            textEditName8.Location = new System.Drawing.Point(51, 0);
            textEditName8.Name = "textEditName8";
            textEditName8.Properties.MaxLength = 5;
            textEditName8.Size = new System.Drawing.Size(48, 20);
            textEditName8.TabIndex = 14;
            // 
            // labelControl8
            // 
            labelControl8.Dock = DockStyle.Left;
            labelControl8.Location = new System.Drawing.Point(0, 0);
            labelControl8.Name = "labelControl8";
            labelControl8.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl8.Size = new System.Drawing.Size(51, 16);
            labelControl8.TabIndex = 1;
            labelControl8.Text = "Macro F8";
            // 
            // panelControl8
            // 
            panelControl8.AutoSize = true;
            panelControl8.BorderStyle = BorderStyles.NoBorder;
            panelControl8.Controls.Add(textEdit7);
            panelControl8.Controls.Add(textEditName7);
            panelControl8.Controls.Add(labelControl7);
            panelControl8.Dock = DockStyle.Top;
            panelControl8.Location = new System.Drawing.Point(2, 122);
            panelControl8.Name = "panelControl8";
            panelControl8.Size = new System.Drawing.Size(222, 20);
            panelControl8.TabIndex = 7;
            // 
            // textEdit7
            // 
            textEdit7.Dock = DockStyle.Top;
            textEdit7.Location = new System.Drawing.Point(99, 0);
            textEdit7.Name = "textEdit7";
            textEdit7.Size = new System.Drawing.Size(123, 20);
            textEdit7.TabIndex = 13;
            // 
            // textEditName7
            // 
            textEditName7.Dock = DockStyle.Left;
            textEditName7.Location = new System.Drawing.Point(51, 0);
            textEditName7.Name = "textEditName7";
            textEditName7.Properties.MaxLength = 5;
            textEditName7.Size = new System.Drawing.Size(48, 20);
            textEditName7.TabIndex = 12;
            // 
            // labelControl7
            // 
            labelControl7.Dock = DockStyle.Left;
            labelControl7.Location = new System.Drawing.Point(0, 0);
            labelControl7.Name = "labelControl7";
            labelControl7.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl7.Size = new System.Drawing.Size(51, 16);
            labelControl7.TabIndex = 1;
            labelControl7.Text = "Macro F7";
            // 
            // panelControl7
            // 
            panelControl7.AutoSize = true;
            panelControl7.BorderStyle = BorderStyles.NoBorder;
            panelControl7.Controls.Add(textEdit6);
            panelControl7.Controls.Add(textEditName6);
            panelControl7.Controls.Add(labelControl6);
            panelControl7.Dock = DockStyle.Top;
            panelControl7.Location = new System.Drawing.Point(2, 102);
            panelControl7.Name = "panelControl7";
            panelControl7.Size = new System.Drawing.Size(222, 20);
            panelControl7.TabIndex = 6;
            // 
            // textEdit6
            // 
            textEdit6.Dock = DockStyle.Top;
            textEdit6.Location = new System.Drawing.Point(99, 0);
            textEdit6.Name = "textEdit6";
            textEdit6.Size = new System.Drawing.Size(123, 20);
            textEdit6.TabIndex = 11;
            // 
            // textEditName6
            // 
            textEditName6.Dock = DockStyle.Left;
            textEditName6.Location = new System.Drawing.Point(51, 0);
            textEditName6.Name = "textEditName6";
            textEditName6.Properties.MaxLength = 5;
            textEditName6.Size = new System.Drawing.Size(48, 20);
            textEditName6.TabIndex = 10;
            // 
            // labelControl6
            // 
            labelControl6.Dock = DockStyle.Left;
            labelControl6.Location = new System.Drawing.Point(0, 0);
            labelControl6.Name = "labelControl6";
            labelControl6.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl6.Size = new System.Drawing.Size(51, 16);
            labelControl6.TabIndex = 1;
            labelControl6.Text = "Macro F6";
            // 
            // panelControl6
            // 
            panelControl6.AutoSize = true;
            panelControl6.BorderStyle = BorderStyles.NoBorder;
            panelControl6.Controls.Add(textEdit5);
            panelControl6.Controls.Add(textEditName5);
            panelControl6.Controls.Add(labelControl5);
            panelControl6.Dock = DockStyle.Top;
            panelControl6.Location = new System.Drawing.Point(2, 82);
            panelControl6.Name = "panelControl6";
            panelControl6.Size = new System.Drawing.Size(222, 20);
            panelControl6.TabIndex = 5;
            // 
            // textEdit5
            // 
            textEdit5.Dock = DockStyle.Top;
            textEdit5.Location = new System.Drawing.Point(99, 0);
            textEdit5.Name = "textEdit5";
            textEdit5.Size = new System.Drawing.Size(123, 20);
            textEdit5.TabIndex = 9;
            // 
            // textEditName5
            // 
            textEditName5.Dock = DockStyle.Left;
            textEditName5.Location = new System.Drawing.Point(51, 0);
            textEditName5.Name = "textEditName5";
            textEditName5.Properties.MaxLength = 5;
            textEditName5.Size = new System.Drawing.Size(48, 20);
            textEditName5.TabIndex = 8;
            // 
            // labelControl5
            // 
            labelControl5.Dock = DockStyle.Left;
            labelControl5.Location = new System.Drawing.Point(0, 0);
            labelControl5.Name = "labelControl5";
            labelControl5.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl5.Size = new System.Drawing.Size(51, 16);
            labelControl5.TabIndex = 1;
            labelControl5.Text = "Macro F5";
            // 
            // panelControl5
            // 
            panelControl5.AutoSize = true;
            panelControl5.BorderStyle = BorderStyles.NoBorder;
            panelControl5.Controls.Add(textEdit4);
            panelControl5.Controls.Add(textEditName4);
            panelControl5.Controls.Add(labelControl4);
            panelControl5.Dock = DockStyle.Top;
            panelControl5.Location = new System.Drawing.Point(2, 62);
            panelControl5.Name = "panelControl5";
            panelControl5.Size = new System.Drawing.Size(222, 20);
            panelControl5.TabIndex = 4;
            // 
            // textEdit4
            // 
            textEdit4.Dock = DockStyle.Top;
            textEdit4.Location = new System.Drawing.Point(99, 0);
            textEdit4.Name = "textEdit4";
            textEdit4.Size = new System.Drawing.Size(123, 20);
            textEdit4.TabIndex = 7;
            // 
            // textEditName4
            // 
            textEditName4.Dock = DockStyle.Left;
            textEditName4.Location = new System.Drawing.Point(51, 0);
            textEditName4.Name = "textEditName4";
            textEditName4.Properties.MaxLength = 5;
            textEditName4.Size = new System.Drawing.Size(48, 20);
            textEditName4.TabIndex = 6;
            // 
            // labelControl4
            // 
            labelControl4.Dock = DockStyle.Left;
            labelControl4.Location = new System.Drawing.Point(0, 0);
            labelControl4.Name = "labelControl4";
            labelControl4.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl4.Size = new System.Drawing.Size(51, 16);
            labelControl4.TabIndex = 1;
            labelControl4.Text = "Macro F4";
            // 
            // panelControl4
            // 
            panelControl4.AutoSize = true;
            panelControl4.BorderStyle = BorderStyles.NoBorder;
            panelControl4.Controls.Add(textEdit3);
            panelControl4.Controls.Add(textEditName3);
            panelControl4.Controls.Add(labelControl3);
            panelControl4.Dock = DockStyle.Top;
            panelControl4.Location = new System.Drawing.Point(2, 42);
            panelControl4.Name = "panelControl4";
            panelControl4.Size = new System.Drawing.Size(222, 20);
            panelControl4.TabIndex = 3;
            // 
            // textEdit3
            // 
            textEdit3.Dock = DockStyle.Top;
            textEdit3.Location = new System.Drawing.Point(99, 0);
            textEdit3.Name = "textEdit3";
            textEdit3.Size = new System.Drawing.Size(123, 20);
            textEdit3.TabIndex = 5;
            // 
            // textEditName3
            // 
            textEditName3.Dock = DockStyle.Left;
            textEditName3.Location = new System.Drawing.Point(51, 0);
            textEditName3.Name = "textEditName3";
            textEditName3.Properties.MaxLength = 5;
            textEditName3.Size = new System.Drawing.Size(48, 20);
            textEditName3.TabIndex = 4;
            // 
            // labelControl3
            // 
            labelControl3.Dock = DockStyle.Left;
            labelControl3.Location = new System.Drawing.Point(0, 0);
            labelControl3.Name = "labelControl3";
            labelControl3.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl3.Size = new System.Drawing.Size(51, 16);
            labelControl3.TabIndex = 1;
            labelControl3.Text = "Macro F3";
            // 
            // panelControl3
            // 
            panelControl3.AutoSize = true;
            panelControl3.BorderStyle = BorderStyles.NoBorder;
            panelControl3.Controls.Add(textEdit2);
            panelControl3.Controls.Add(textEditName2);
            panelControl3.Controls.Add(labelControl2);
            panelControl3.Dock = DockStyle.Top;
            panelControl3.Location = new System.Drawing.Point(2, 22);
            panelControl3.Name = "panelControl3";
            panelControl3.Size = new System.Drawing.Size(222, 20);
            panelControl3.TabIndex = 2;
            // 
            // textEdit2
            // 
            textEdit2.Dock = DockStyle.Top;
            textEdit2.Location = new System.Drawing.Point(99, 0);
            textEdit2.Name = "textEdit2";
            textEdit2.Size = new System.Drawing.Size(123, 20);
            textEdit2.TabIndex = 3;
            // 
            // textEditName2
            // 
            textEditName2.Dock = DockStyle.Left;
            textEditName2.Location = new System.Drawing.Point(51, 0);
            textEditName2.Name = "textEditName2";
            textEditName2.Properties.MaxLength = 5;
            textEditName2.Size = new System.Drawing.Size(48, 20);
            textEditName2.TabIndex = 2;
            // 
            // labelControl2
            // 
            labelControl2.Dock = DockStyle.Left;
            labelControl2.Location = new System.Drawing.Point(0, 0);
            labelControl2.Name = "labelControl2";
            labelControl2.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl2.Size = new System.Drawing.Size(51, 16);
            labelControl2.TabIndex = 1;
            labelControl2.Text = "Macro F2";
            // 
            // panelControl1
            // 
            panelControl1.AutoSize = true;
            panelControl1.BorderStyle = BorderStyles.NoBorder;
            panelControl1.Controls.Add(textEdit1);
            panelControl1.Controls.Add(textEditName1);
            panelControl1.Controls.Add(labelControl1);
            panelControl1.Dock = DockStyle.Top;
            panelControl1.Location = new System.Drawing.Point(2, 2);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new System.Drawing.Size(222, 20);
            panelControl1.TabIndex = 1;
            // 
            // textEdit1
            // 
            textEdit1.Dock = DockStyle.Top;
            textEdit1.Location = new System.Drawing.Point(99, 0);
            textEdit1.Name = "textEdit1";
            textEdit1.Size = new System.Drawing.Size(123, 20);
            textEdit1.TabIndex = 1;
            // 
            // textEditName1
            // 
            textEditName1.Dock = DockStyle.Left;
            textEditName1.Location = new System.Drawing.Point(51, 0);
            textEditName1.Name = "textEditName1";
            textEditName1.Properties.MaxLength = 5;
            textEditName1.Size = new System.Drawing.Size(48, 20);
            textEditName1.TabIndex = 0;
            // 
            // labelControl1
            // 
            labelControl1.Dock = DockStyle.Left;
            labelControl1.Location = new System.Drawing.Point(0, 0);
            labelControl1.Name = "labelControl1";
            labelControl1.Padding = new System.Windows.Forms.Padding(3, 3, 4, 0);
            labelControl1.Size = new System.Drawing.Size(51, 16);
            labelControl1.TabIndex = 1;
            labelControl1.Text = "Macro F1";
            // 
            // groupControl2
            // 
            groupControl2.AutoSize = true;
            groupControl2.Controls.Add(panelControl2);
            groupControl2.Dock = DockStyle.Top;
            groupControl2.Location = new System.Drawing.Point(3, 3);
            groupControl2.Name = "groupControl2";
            groupControl2.Padding = new System.Windows.Forms.Padding(2);
            groupControl2.Size = new System.Drawing.Size(234, 190);
            groupControl2.TabIndex = 0;
            groupControl2.Text = "Macro Setup";
            // 
            // groupControl3
            // 
            groupControl3.AutoSize = true;
            groupControl3.Controls.Add(labelControl9);
            groupControl3.Dock = DockStyle.Top;
            groupControl3.Location = new System.Drawing.Point(3, 193);
            groupControl3.Name = "groupControl3";
            groupControl3.Padding = new System.Windows.Forms.Padding(4);
            groupControl3.Size = new System.Drawing.Size(234, 58);
            groupControl3.TabIndex = 1;
            groupControl3.Text = "Pro-Signs";
            // 
            // labelControl9
            // 
            labelControl9.Appearance.Font = new System.Drawing.Font("Courier New", 8.25F);
            labelControl9.Dock = DockStyle.Top;
            labelControl9.Location = new System.Drawing.Point(6, 24);
            labelControl9.Name = "labelControl9";
            labelControl9.Size = new System.Drawing.Size(210, 28);
            labelControl9.TabIndex = 0;
            labelControl9.Text = "AA = `  AR = +  AS = %  BT = )\r\nDE = #  KN = (  SK = *";


            // 
            // CwMacroSettings
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;

            Controls.Add(groupControl3);
            Controls.Add(groupControl2);
            MinimumSize = new Size(240, 254);
            Name = "CwMacroSettings";
            Padding = new System.Windows.Forms.Padding(3);
            Size = new System.Drawing.Size(240, 254);
            
            ((System.ComponentModel.ISupportInitialize)(panelControl2)).EndInit();
            panelControl2.ResumeLayout(false);
            panelControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(panelControl9)).EndInit();
            panelControl9.ResumeLayout(false);
            panelControl9.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit8.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName8.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl8)).EndInit();
            panelControl8.ResumeLayout(false);
            panelControl8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit7.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName7.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl7)).EndInit();
            panelControl7.ResumeLayout(false);
            panelControl7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit6.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName6.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl6)).EndInit();
            panelControl6.ResumeLayout(false);
            panelControl6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit5.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName5.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl5)).EndInit();
            panelControl5.ResumeLayout(false);
            panelControl5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit4.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName4.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl4)).EndInit();
            panelControl4.ResumeLayout(false);
            panelControl4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit3.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName3.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl3)).EndInit();
            panelControl3.ResumeLayout(false);
            panelControl3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(panelControl1)).EndInit();
            panelControl1.ResumeLayout(false);
            panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(textEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditName1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(groupControl2)).EndInit();
            groupControl2.ResumeLayout(false);
            groupControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(groupControl3)).EndInit();
            groupControl3.ResumeLayout(false);
            groupControl3.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private PanelControl panelControl2;
        private PanelControl panelControl1;
        private TextEdit textEdit1;
        private LabelControl labelControl1;
        private PanelControl panelControl9;
        private TextEdit textEdit8;
        private LabelControl labelControl8;
        private PanelControl panelControl8;
        private TextEdit textEdit7;
        private LabelControl labelControl7;
        private PanelControl panelControl7;
        private TextEdit textEdit6;
        private LabelControl labelControl6;
        private PanelControl panelControl6;
        private TextEdit textEdit5;
        private LabelControl labelControl5;
        private PanelControl panelControl5;
        private TextEdit textEdit4;
        private LabelControl labelControl4;
        private PanelControl panelControl4;
        private TextEdit textEdit3;
        private LabelControl labelControl3;
        private PanelControl panelControl3;
        private TextEdit textEdit2;
        private LabelControl labelControl2;
        private GroupControl groupControl2;
        private TextEdit textEditName8;
        private TextEdit textEditName7;
        private TextEdit textEditName6;
        private TextEdit textEditName5;
        private TextEdit textEditName4;
        private TextEdit textEditName3;
        private TextEdit textEditName2;
        private TextEdit textEditName1;
        private GroupControl groupControl3;
        private LabelControl labelControl9;
        }
    }
