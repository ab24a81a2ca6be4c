namespace RalsaRex.Controls
{
    partial class CwKeyingControl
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
            this.popupContainerEdit2 = new DevExpress.XtraEditors.PopupContainerEdit();
            this.popupContainerEdit1 = new DevExpress.XtraEditors.PopupContainerEdit();
            this.navBarItem2 = new DevExpress.XtraNavBar.NavBarItem();
            this.navBarItem3 = new DevExpress.XtraNavBar.NavBarItem();
            this.richEditControlRX = new DevExpress.XtraRichEdit.RichEditControl();
            this.richEditControlTX = new DevExpress.XtraRichEdit.RichEditControl();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.buttonsControlMacros = new ButtonsControl();
            this.splitterControl1 = new DevExpress.XtraEditors.SplitterControl();
            this.splitterControl2 = new DevExpress.XtraEditors.SplitterControl();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.popupContainerEdit2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupContainerEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.AutoSize = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.popupContainerEdit2);
            this.panelControl1.Controls.Add(this.popupContainerEdit1);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(174, 20);
            this.panelControl1.TabIndex = 1;
            // 
            // popupContainerEdit2
            // 
            this.popupContainerEdit2.Dock = System.Windows.Forms.DockStyle.Top;
            this.popupContainerEdit2.EditValue = "MACROS";
            this.popupContainerEdit2.Location = new System.Drawing.Point(0, 0);
            this.popupContainerEdit2.Name = "popupContainerEdit2";
            this.popupContainerEdit2.Properties.AllowDropDownWhenReadOnly = DevExpress.Utils.DefaultBoolean.True;
            this.popupContainerEdit2.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.popupContainerEdit2.Properties.ReadOnly = true;
            this.popupContainerEdit2.Size = new System.Drawing.Size(102, 20);
            this.popupContainerEdit2.TabIndex = 8;
            this.popupContainerEdit2.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.popupContainerEdit2_QueryPopUp);
            // 
            // popupContainerEdit1
            // 
            this.popupContainerEdit1.Dock = System.Windows.Forms.DockStyle.Right;
            this.popupContainerEdit1.EditValue = "CONFIG";
            this.popupContainerEdit1.Location = new System.Drawing.Point(102, 0);
            this.popupContainerEdit1.Name = "popupContainerEdit1";
            this.popupContainerEdit1.Properties.AllowDropDownWhenReadOnly = DevExpress.Utils.DefaultBoolean.True;
            this.popupContainerEdit1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.popupContainerEdit1.Properties.ReadOnly = true;
            this.popupContainerEdit1.Size = new System.Drawing.Size(72, 20);
            this.popupContainerEdit1.TabIndex = 0;
            this.popupContainerEdit1.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.popupContainerEdit1_QueryPopUp);
            // 
            // navBarItem2
            // 
            this.navBarItem2.Caption = "navBarItem2";
            this.navBarItem2.Name = "navBarItem2";
            // 
            // navBarItem3
            // 
            this.navBarItem3.Caption = "navBarItem3";
            this.navBarItem3.Name = "navBarItem3";
            // 
            // richEditControlRX
            // 
            this.richEditControlRX.ActiveViewType = DevExpress.XtraRichEdit.RichEditViewType.Simple;
            this.richEditControlRX.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.richEditControlRX.Location = new System.Drawing.Point(0, 137);
            this.richEditControlRX.MinimumSize = new System.Drawing.Size(0, 24);
            this.richEditControlRX.Name = "richEditControlRX";
            this.richEditControlRX.Options.Behavior.Copy = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            this.richEditControlRX.Options.Behavior.CreateNew = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Cut = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Drag = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Drop = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.MinZoomFactor = 0.1F;
            this.richEditControlRX.Options.Behavior.Open = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Paste = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Printing = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Save = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.SaveAs = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.ShowPopupMenu = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Touch = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Behavior.Zooming = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.Comments.Visibility = DevExpress.XtraRichEdit.RichEditCommentVisibility.Hidden;
            this.richEditControlRX.Options.DocumentCapabilities.Bookmarks = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.DocumentCapabilities.Comments = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.Options.DocumentCapabilities.EndNotes = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlRX.ReadOnly = true;
            this.richEditControlRX.Size = new System.Drawing.Size(174, 24);
            this.richEditControlRX.TabIndex = 2;
            this.richEditControlRX.Views.SimpleView.AdjustColorsToSkins = true;
            this.richEditControlRX.Views.SimpleView.BackColor = System.Drawing.Color.WhiteSmoke;
            // 
            // richEditControlTX
            // 
            this.richEditControlTX.ActiveViewType = DevExpress.XtraRichEdit.RichEditViewType.Simple;
            this.richEditControlTX.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richEditControlTX.Location = new System.Drawing.Point(0, 51);
            this.richEditControlTX.Name = "richEditControlTX";
            this.richEditControlTX.Options.Behavior.Copy = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            this.richEditControlTX.Options.Behavior.CreateNew = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.Cut = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.Drag = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.Drop = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.MinZoomFactor = 0.1F;
            this.richEditControlTX.Options.Behavior.Open = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.Paste = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.Printing = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.Save = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.SaveAs = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.ShowPopupMenu = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.Behavior.Touch = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            this.richEditControlTX.Options.Behavior.Zooming = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            this.richEditControlTX.Options.Comments.Visibility = DevExpress.XtraRichEdit.RichEditCommentVisibility.Hidden;
            this.richEditControlTX.Options.DocumentCapabilities.Bookmarks = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.DocumentCapabilities.Comments = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Options.DocumentCapabilities.EndNotes = DevExpress.XtraRichEdit.DocumentCapability.Disabled;
            this.richEditControlTX.Size = new System.Drawing.Size(174, 86);
            this.richEditControlTX.TabIndex = 1;
            this.richEditControlTX.Views.SimpleView.AdjustColorsToSkins = true;
            this.richEditControlTX.Views.SimpleView.BackColor = System.Drawing.Color.WhiteSmoke;
            this.richEditControlTX.KeyDown += new System.Windows.Forms.KeyEventHandler(this.richEditControlTX_KeyDown);
            this.richEditControlTX.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.richEditControlTX_KeyPress);
            // 
            // panelControl2
            // 
            this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl2.Controls.Add(this.buttonsControlMacros);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl2.Location = new System.Drawing.Point(0, 20);
            this.panelControl2.MinimumSize = new System.Drawing.Size(0, 26);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(174, 26);
            this.panelControl2.TabIndex = 4;
            // 
            // buttonsControlMacros
            // 
            this.buttonsControlMacros.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonsControlMacros.Location = new System.Drawing.Point(0, 0);
            this.buttonsControlMacros.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonsControlMacros.Name = "buttonsControlMacros";
            this.buttonsControlMacros.Size = new System.Drawing.Size(174, 26);
            this.buttonsControlMacros.TabIndex = 3;
            // 
            // splitterControl1
            // 
            this.splitterControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterControl1.Location = new System.Drawing.Point(0, 46);
            this.splitterControl1.MinExtra = 22;
            this.splitterControl1.MinSize = 26;
            this.splitterControl1.Name = "splitterControl1";
            this.splitterControl1.Size = new System.Drawing.Size(174, 5);
            this.splitterControl1.TabIndex = 5;
            this.splitterControl1.TabStop = false;
            // 
            // splitterControl2
            // 
            this.splitterControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitterControl2.Location = new System.Drawing.Point(0, 132);
            this.splitterControl2.Name = "splitterControl2";
            this.splitterControl2.Size = new System.Drawing.Size(174, 5);
            this.splitterControl2.TabIndex = 6;
            this.splitterControl2.TabStop = false;
            // 
            // CwKeyingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitterControl2);
            this.Controls.Add(this.richEditControlTX);
            this.Controls.Add(this.richEditControlRX);
            this.Controls.Add(this.splitterControl1);
            this.Controls.Add(this.panelControl2);
            this.Controls.Add(this.panelControl1);
            this.MinimumSize = new System.Drawing.Size(140, 120);
            this.Name = "CwKeyingControl";
            this.Size = new System.Drawing.Size(174, 161);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.popupContainerEdit2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupContainerEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.PopupContainerEdit popupContainerEdit1;
        private DevExpress.XtraEditors.PopupContainerEdit popupContainerEdit2;
        private DevExpress.XtraNavBar.NavBarItem navBarItem2;
        private DevExpress.XtraNavBar.NavBarItem navBarItem3;
        private DevExpress.XtraRichEdit.RichEditControl richEditControlRX;
        private DevExpress.XtraRichEdit.RichEditControl richEditControlTX;
        private ButtonsControl buttonsControlMacros;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraEditors.SplitterControl splitterControl1;
        private DevExpress.XtraEditors.SplitterControl splitterControl2;
    }
}
