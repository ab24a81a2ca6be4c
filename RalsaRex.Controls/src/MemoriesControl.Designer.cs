namespace RalsaRex.Controls {
	partial class MemoriesControl {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.gridControl1 = new DevExpress.XtraGrid.GridControl();
			this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
			this.bar1 = new DevExpress.XtraBars.Bar();
			this.barEditItem1 = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemSearchControl1 = new DevExpress.XtraEditors.Repository.RepositoryItemSearchControl();
			this.barButtonItemAddMemory = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItemViewRemoteMemory = new DevExpress.XtraBars.BarButtonItem();
			this.barCheckItem1 = new DevExpress.XtraBars.BarCheckItem();
			this.barCheckItem2 = new DevExpress.XtraBars.BarCheckItem();
			this.barCheckItem3 = new DevExpress.XtraBars.BarCheckItem();
			this.barCheckItem4 = new DevExpress.XtraBars.BarCheckItem();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.repositoryItemRadioGroup1 = new DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchControl1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemRadioGroup1)).BeginInit();
			this.SuspendLayout();
			// 
			// gridControl1
			// 
			this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridControl1.Location = new System.Drawing.Point(0, 31);
			this.gridControl1.MainView = this.gridView1;
			this.gridControl1.Name = "gridControl1";
			this.gridControl1.Size = new System.Drawing.Size(681, 264);
			this.gridControl1.TabIndex = 4;
			this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridView1});
			// 
			// gridView1
			// 
			this.gridView1.GridControl = this.gridControl1;
			this.gridView1.Name = "gridView1";
			this.gridView1.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
			this.gridView1.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
			this.gridView1.OptionsBehavior.Editable = false;
			this.gridView1.OptionsBehavior.ReadOnly = true;
			this.gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridView1.OptionsView.EnableAppearanceOddRow = true;
			this.gridView1.OptionsView.ShowGroupPanel = false;
			// 
			// barManager1
			// 
			this.barManager1.AllowQuickCustomization = false;
			this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
			this.bar1});
			this.barManager1.DockControls.Add(this.barDockControlTop);
			this.barManager1.DockControls.Add(this.barDockControlBottom);
			this.barManager1.DockControls.Add(this.barDockControlLeft);
			this.barManager1.DockControls.Add(this.barDockControlRight);
			this.barManager1.Form = this;
			this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
			this.barEditItem1,
			this.barButtonItemAddMemory,
			this.barButtonItemViewRemoteMemory,
			this.barCheckItem1,
			this.barCheckItem2,
			this.barCheckItem3,
			this.barCheckItem4});
			this.barManager1.MaxItemId = 13;
			this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
			this.repositoryItemSearchControl1,
			this.repositoryItemComboBox1,
			this.repositoryItemRadioGroup1});
			// 
			// bar1
			// 
			this.bar1.BarName = "Tools";
			this.bar1.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
			this.bar1.DockCol = 0;
			this.bar1.DockRow = 0;
			this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.bar1.FloatLocation = new System.Drawing.Point(1330, 422);
			this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.barEditItem1),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemAddMemory, true),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemViewRemoteMemory),
			new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItem1),
			new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItem2, true),
			new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItem3),
			new DevExpress.XtraBars.LinkPersistInfo(this.barCheckItem4)});
			this.bar1.OptionsBar.AllowQuickCustomization = false;
			this.bar1.OptionsBar.DisableClose = true;
			this.bar1.OptionsBar.DisableCustomization = true;
			this.bar1.OptionsBar.DrawBorder = false;
			this.bar1.OptionsBar.UseWholeRow = true;
			this.bar1.Text = "Memory Toolbar";
			// 
			// barEditItem1
			// 
			this.barEditItem1.AutoFillWidth = true;
			this.barEditItem1.Caption = "Search";
			this.barEditItem1.Edit = this.repositoryItemSearchControl1;
			this.barEditItem1.EditWidth = 150;
			this.barEditItem1.Id = 0;
			this.barEditItem1.Name = "barEditItem1";
			// 
			// repositoryItemSearchControl1
			// 
			this.repositoryItemSearchControl1.AutoHeight = false;
			this.repositoryItemSearchControl1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Repository.ClearButton(),
			new DevExpress.XtraEditors.Repository.SearchButton()});
			this.repositoryItemSearchControl1.Name = "repositoryItemSearchControl1";
			// 
			// barButtonItemAddMemory
			// 
			this.barButtonItemAddMemory.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.barButtonItemAddMemory.Caption = "Add Memory";
			this.barButtonItemAddMemory.Id = 1;
			this.barButtonItemAddMemory.ImageUri.Uri = "Add";
			this.barButtonItemAddMemory.Name = "barButtonItemAddMemory";
			this.barButtonItemAddMemory.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
			this.barButtonItemAddMemory.ItemPress += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemAddMemory_ItemPress);
			// 
			// barButtonItemViewRemoteMemory
			// 
			this.barButtonItemViewRemoteMemory.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.barButtonItemViewRemoteMemory.Caption = "Sync Remote Memory";
			this.barButtonItemViewRemoteMemory.Id = 2;
			this.barButtonItemViewRemoteMemory.ImageUri.Uri = "Refresh";
			this.barButtonItemViewRemoteMemory.Name = "barButtonItemViewRemoteMemory";
			this.barButtonItemViewRemoteMemory.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
			this.barButtonItemViewRemoteMemory.ItemPress += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemViewRemoteMemory_ItemPress);
			// 
			// barCheckItem1
			// 
			this.barCheckItem1.Caption = " All";
			this.barCheckItem1.CheckBoxVisibility = DevExpress.XtraBars.CheckBoxVisibility.BeforeText;
			this.barCheckItem1.CheckStyle = DevExpress.XtraBars.BarCheckStyles.Radio;
			this.barCheckItem1.Id = 8;
			this.barCheckItem1.Name = "barCheckItem1";
			this.barCheckItem1.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItem1_CheckedChanged);
			// 
			// barCheckItem2
			// 
			this.barCheckItem2.Caption = " Both";
			this.barCheckItem2.CheckBoxVisibility = DevExpress.XtraBars.CheckBoxVisibility.BeforeText;
			this.barCheckItem2.CheckStyle = DevExpress.XtraBars.BarCheckStyles.Radio;
			this.barCheckItem2.Id = 9;
			this.barCheckItem2.Name = "barCheckItem2";
			this.barCheckItem2.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItem2_CheckedChanged);
			// 
			// barCheckItem3
			// 
			this.barCheckItem3.Caption = " Local";
			this.barCheckItem3.CheckBoxVisibility = DevExpress.XtraBars.CheckBoxVisibility.BeforeText;
			this.barCheckItem3.CheckStyle = DevExpress.XtraBars.BarCheckStyles.Radio;
			this.barCheckItem3.Id = 10;
			this.barCheckItem3.Name = "barCheckItem3";
			this.barCheckItem3.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItem3_CheckedChanged);
			// 
			// barCheckItem4
			// 
			this.barCheckItem4.Caption = " Remote";
			this.barCheckItem4.CheckBoxVisibility = DevExpress.XtraBars.CheckBoxVisibility.BeforeText;
			this.barCheckItem4.CheckStyle = DevExpress.XtraBars.BarCheckStyles.Radio;
			this.barCheckItem4.Id = 11;
			this.barCheckItem4.Name = "barCheckItem4";
			this.barCheckItem4.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItem4_CheckedChanged);
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
			this.barDockControlTop.Size = new System.Drawing.Size(681, 31);
			// 
			// barDockControlBottom
			// 
			this.barDockControlBottom.CausesValidation = false;
			this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barDockControlBottom.Location = new System.Drawing.Point(0, 295);
			this.barDockControlBottom.Size = new System.Drawing.Size(681, 0);
			// 
			// barDockControlLeft
			// 
			this.barDockControlLeft.CausesValidation = false;
			this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.barDockControlLeft.Location = new System.Drawing.Point(0, 31);
			this.barDockControlLeft.Size = new System.Drawing.Size(0, 264);
			// 
			// barDockControlRight
			// 
			this.barDockControlRight.CausesValidation = false;
			this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.barDockControlRight.Location = new System.Drawing.Point(681, 31);
			this.barDockControlRight.Size = new System.Drawing.Size(0, 264);
			// 
			// repositoryItemComboBox1
			// 
			this.repositoryItemComboBox1.AutoHeight = false;
			this.repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemComboBox1.Name = "repositoryItemComboBox1";
			// 
			// repositoryItemRadioGroup1
			// 
			this.repositoryItemRadioGroup1.Appearance.Options.UseBackColor = true;
			this.repositoryItemRadioGroup1.Appearance.Options.UseForeColor = true;
			this.repositoryItemRadioGroup1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.repositoryItemRadioGroup1.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Both"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Local"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Remote")});
			this.repositoryItemRadioGroup1.Name = "repositoryItemRadioGroup1";
			// 
			// MemoriesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.gridControl1);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "MemoriesControl";
			this.Size = new System.Drawing.Size(681, 295);
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemSearchControl1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemRadioGroup1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private DevExpress.XtraGrid.GridControl gridControl1;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
		private DevExpress.XtraBars.BarManager barManager1;
		private DevExpress.XtraBars.Bar bar1;
		private DevExpress.XtraBars.BarEditItem barEditItem1;
		private DevExpress.XtraEditors.Repository.RepositoryItemSearchControl repositoryItemSearchControl1;
		private DevExpress.XtraBars.BarButtonItem barButtonItemAddMemory;
		private DevExpress.XtraBars.BarButtonItem barButtonItemViewRemoteMemory;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
		private DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup repositoryItemRadioGroup1;
		private DevExpress.XtraBars.BarCheckItem barCheckItem1;
		private DevExpress.XtraBars.BarCheckItem barCheckItem2;
		private DevExpress.XtraBars.BarCheckItem barCheckItem3;
		private DevExpress.XtraBars.BarCheckItem barCheckItem4;
	}
}
