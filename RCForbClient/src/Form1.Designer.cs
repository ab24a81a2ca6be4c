namespace RCForbClient
{
    partial class Form1
    {
        /// <summary>
        /// Builds the ribbon (pages, groups, quick access toolbar, application menu), the status bar,
        /// the lobby, the audio strip and the radio panel, and wires every item to its handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            this.ribbonStatusBar1 = new DevExpress.XtraBars.Ribbon.RibbonStatusBar();
            this.fileMenu = new DevExpress.XtraBars.Ribbon.ApplicationMenu(this.components);
            this.barButtonItem6 = new DevExpress.XtraBars.BarButtonItem();
            this.barToggleSwitchItemAutoReconnect = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barButtonItemSignIn = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItemMyAccount = new DevExpress.XtraBars.BarSubItem();
            this.barHeaderItem2 = new DevExpress.XtraBars.BarHeaderItem();
            this.barButtonItem4 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem7 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem8 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem14 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem9 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem5 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
            this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
            this.barEditItemSpeakerComboBox = new DevExpress.XtraBars.BarEditItem();
            this.barEditItemMicrophoneComboBox = new DevExpress.XtraBars.BarEditItem();
            this.barButtonItem15 = new DevExpress.XtraBars.BarButtonItem();
            this.barEditItemVolumeTrackBar = new DevExpress.XtraBars.BarEditItem();
            this.barEditItemMicTrackBar = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemAudioVox = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemVoxOptions = new DevExpress.XtraBars.BarEditItem();
            this.barEditItemAudioVoxStatus = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemAudioLowLatency = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemLatencySettings = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemSerialPtt = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemSerialPTT = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemSerialCW = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemSerialCW = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemSerialCAT = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemSerialCAT = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemOrbDevice = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemOrbDevice = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemK3Remote = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemK3Remote = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemVirtualRadio = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemVirtualRadioPort = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemVirtualRotator = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemVirtualRotatorPort = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemVirtualWinkey = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemVirtualWinkeyPort = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemVirtualHRD = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barEditItemVirtualHRD_Config = new DevExpress.XtraBars.BarEditItem();
            this.barEditItemFormStyleComboBox = new DevExpress.XtraBars.BarEditItem();
            this.barEditItemRadioSkinComboBox = new DevExpress.XtraBars.BarEditItem();
            this.barToggleSwitchItemTouchMode = new DevExpress.XtraBars.BarToggleSwitchItem();
            this.barCheckItemKeepAspectRatio = new DevExpress.XtraBars.BarCheckItem();
            this.barButtonItemSaveLayout = new DevExpress.XtraBars.BarButtonItem();
            this.barEditItemRestoreLayout = new DevExpress.XtraBars.BarEditItem();
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem10 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem3 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem13 = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem2 = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem11 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem12 = new DevExpress.XtraBars.BarButtonItem();
            this.barEditItem1 = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemTrackBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar2 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar3 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar4 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar5 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar6 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar7 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar8 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar9 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar10 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemTrackBar11 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox2 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox3 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox4 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox5 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox6 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox7 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox8 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemComboBox9 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemPopupContainerEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit4 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit5 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit6 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit7 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit8 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit9 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit10 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemPopupContainerEdit11 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.repositoryItemSpinEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit();
            this.repositoryItemSpinEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit();
            this.repositoryItemSpinEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit();
            this.repositoryItemTimeSpanEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTimeSpanEdit();
            this.repositoryItemTimeSpanEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemTimeSpanEdit();
            this.repositoryItemImageEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageEdit();
            this.repositoryItemImageEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemImageEdit();
            this.repositoryItemImageEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemImageEdit();
            this.repositoryItemRadioGroup1 = new DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup();
            this.repositoryItemRadioGroup2 = new DevExpress.XtraEditors.Repository.RepositoryItemRadioGroup();
            this.repositoryItemProgressBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.repositoryItemProgressBar2 = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.repositoryItemRangeTrackBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemRangeTrackBar();
            this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup2 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup3 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPage2 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup4 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup5 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup6 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup7 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPage3 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup8 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup9 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup10 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup11 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup12 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPage4 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup13 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup14 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup15 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroupVirtualHRD = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPage5 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroupTheme = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroupLayout = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroupTools = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.dockManager1 = new DevExpress.XtraBars.Docking.DockManager(this.components);
            this.documentManager1 = new DevExpress.XtraBars.Docking2010.DocumentManager(this.components);
            this.tabbedView1 = new DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView(this.components);
            this.noDocumentsView1 = new DevExpress.XtraBars.Docking2010.Views.NoDocuments.NoDocumentsView(this.components);
            this.document1 = new DevExpress.XtraBars.Docking2010.Views.Tabbed.Document(this.components);
            this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            this.alertControl1 = new DevExpress.XtraBars.Alerter.AlertControl(this.components);
            this.lobbyUserControl1 = new RCForbClient.LobbyUserControl();
            this.audioControl1 = new RalsaRex.Controls.AudioControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.SuspendLayout();
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barButtonItem6,
            this.barToggleSwitchItemAutoReconnect,
            this.barButtonItemSignIn,
            this.barSubItemMyAccount,
            this.barHeaderItem2,
            this.barButtonItem4,
            this.barButtonItem7,
            this.barButtonItem8,
            this.barButtonItem14,
            this.barButtonItem9,
            this.barButtonItem5,
            this.barButtonItem2,
            this.barStaticItem1,
            this.barEditItemSpeakerComboBox,
            this.barEditItemMicrophoneComboBox,
            this.barButtonItem15,
            this.barEditItemVolumeTrackBar,
            this.barEditItemMicTrackBar,
            this.barToggleSwitchItemAudioVox,
            this.barEditItemVoxOptions,
            this.barEditItemAudioVoxStatus,
            this.barToggleSwitchItemAudioLowLatency,
            this.barEditItemLatencySettings,
            this.barToggleSwitchItemSerialPtt,
            this.barEditItemSerialPTT,
            this.barToggleSwitchItemSerialCW,
            this.barEditItemSerialCW,
            this.barToggleSwitchItemSerialCAT,
            this.barEditItemSerialCAT,
            this.barToggleSwitchItemOrbDevice,
            this.barEditItemOrbDevice,
            this.barToggleSwitchItemK3Remote,
            this.barEditItemK3Remote,
            this.barToggleSwitchItemVirtualRadio,
            this.barEditItemVirtualRadioPort,
            this.barToggleSwitchItemVirtualRotator,
            this.barEditItemVirtualRotatorPort,
            this.barToggleSwitchItemVirtualWinkey,
            this.barEditItemVirtualWinkeyPort,
            this.barToggleSwitchItemVirtualHRD,
            this.barEditItemVirtualHRD_Config,
            this.barEditItemFormStyleComboBox,
            this.barEditItemRadioSkinComboBox,
            this.barToggleSwitchItemTouchMode,
            this.barCheckItemKeepAspectRatio,
            this.barButtonItemSaveLayout,
            this.barEditItemRestoreLayout,
            this.barButtonItem1,
            this.barButtonItem10,
            this.barButtonItem3,
            this.barButtonItem13,
            this.barSubItem2,
            this.barButtonItem11,
            this.barButtonItem12,
            this.barEditItem1});
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.ApplicationButtonDropDownControl = this.fileMenu;
            this.ribbonControl1.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
            this.ribbonPage1,
            this.ribbonPage2,
            this.ribbonPage3,
            this.ribbonPage4,
            this.ribbonPage5});
            this.ribbonControl1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTrackBar1,
            this.repositoryItemTrackBar2,
            this.repositoryItemTrackBar3,
            this.repositoryItemTrackBar4,
            this.repositoryItemTrackBar5,
            this.repositoryItemTrackBar6,
            this.repositoryItemTrackBar7,
            this.repositoryItemTrackBar8,
            this.repositoryItemTrackBar9,
            this.repositoryItemTrackBar10,
            this.repositoryItemTrackBar11,
            this.repositoryItemComboBox1,
            this.repositoryItemComboBox2,
            this.repositoryItemComboBox3,
            this.repositoryItemComboBox4,
            this.repositoryItemComboBox5,
            this.repositoryItemComboBox6,
            this.repositoryItemComboBox7,
            this.repositoryItemComboBox8,
            this.repositoryItemComboBox9,
            this.repositoryItemPopupContainerEdit1,
            this.repositoryItemPopupContainerEdit2,
            this.repositoryItemPopupContainerEdit3,
            this.repositoryItemPopupContainerEdit4,
            this.repositoryItemPopupContainerEdit5,
            this.repositoryItemPopupContainerEdit6,
            this.repositoryItemPopupContainerEdit7,
            this.repositoryItemPopupContainerEdit8,
            this.repositoryItemPopupContainerEdit9,
            this.repositoryItemPopupContainerEdit10,
            this.repositoryItemPopupContainerEdit11,
            this.repositoryItemSpinEdit1,
            this.repositoryItemSpinEdit2,
            this.repositoryItemSpinEdit3,
            this.repositoryItemTimeSpanEdit1,
            this.repositoryItemTimeSpanEdit2,
            this.repositoryItemImageEdit1,
            this.repositoryItemImageEdit2,
            this.repositoryItemImageEdit3,
            this.repositoryItemRadioGroup1,
            this.repositoryItemRadioGroup2,
            this.repositoryItemProgressBar1,
            this.repositoryItemProgressBar2,
            this.repositoryItemRangeTrackBar1});
            this.ribbonControl1.StatusBar = this.ribbonStatusBar1;
            this.ribbonControl1.Toolbar.ItemLinks.Add(this.barButtonItem6);
            // 
            // fileMenu
            // 
            this.fileMenu.ItemLinks.Add(this.barSubItem2);
            this.fileMenu.ItemLinks.Add(this.barButtonItem5);
            this.fileMenu.ItemLinks.Add(this.barButtonItem2);
            this.fileMenu.Name = "fileMenu";
            this.fileMenu.Ribbon = this.ribbonControl1;
            // 
            // barButtonItem6
            // 
            this.barButtonItem6.Caption = "New Connection";
            this.barButtonItem6.ImageUri.Uri = "Add";
            this.barButtonItem6.Name = "barButtonItem6";
            this.barButtonItem6.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem6_ItemClick);
            // 
            // barToggleSwitchItemAutoReconnect
            // 
            this.barToggleSwitchItemAutoReconnect.Caption = "Auto Reconnect (OFF)";
            this.barToggleSwitchItemAutoReconnect.Name = "barToggleSwitchItemAutoReconnect";
            this.barToggleSwitchItemAutoReconnect.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemAutoReconnect_CheckedChanged);
            // 
            // barButtonItemSignIn
            // 
            this.barButtonItemSignIn.Caption = "Sign In";
            this.barButtonItemSignIn.Name = "barButtonItemSignIn";
            this.barButtonItemSignIn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemSignIn_ItemClick);
            // 
            // barSubItemMyAccount
            // 
            this.barSubItemMyAccount.Caption = "My Account";
            this.barSubItemMyAccount.Name = "barSubItemMyAccount";
            this.barSubItemMyAccount.ItemLinks.Add(this.barHeaderItem2);
            this.barSubItemMyAccount.ItemLinks.Add(this.barButtonItem4);
            this.barSubItemMyAccount.ItemLinks.Add(this.barButtonItem7);
            this.barSubItemMyAccount.ItemLinks.Add(this.barButtonItem8);
            this.barSubItemMyAccount.ItemLinks.Add(this.barButtonItem14);
            this.barSubItemMyAccount.ItemLinks.Add(this.barButtonItem9);
            // 
            // barHeaderItem2
            // 
            this.barHeaderItem2.Caption = "Account";
            this.barHeaderItem2.Name = "barHeaderItem2";
            // 
            // barButtonItem4
            // 
            this.barButtonItem4.Caption = "Change Login";
            this.barButtonItem4.Name = "barButtonItem4";
            this.barButtonItem4.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem4_ItemClick);
            // 
            // barButtonItem7
            // 
            this.barButtonItem7.Caption = "Forum Profile (Web)";
            this.barButtonItem7.Name = "barButtonItem7";
            this.barButtonItem7.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem7_ItemClick);
            // 
            // barButtonItem8
            // 
            this.barButtonItem8.Caption = "Account Settings (Web)";
            this.barButtonItem8.Name = "barButtonItem8";
            this.barButtonItem8.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem8_ItemClick);
            // 
            // barButtonItem14
            // 
            this.barButtonItem14.Caption = "Verify License (Web)";
            this.barButtonItem14.Name = "barButtonItem14";
            this.barButtonItem14.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem14_ItemClick);
            // 
            // barButtonItem9
            // 
            this.barButtonItem9.Caption = "Sign Out";
            this.barButtonItem9.Name = "barButtonItem9";
            this.barButtonItem9.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem9_ItemClick);
            // 
            // barButtonItem5
            // 
            this.barButtonItem5.Caption = "About";
            this.barButtonItem5.Name = "barButtonItem5";
            this.barButtonItem5.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem5_ItemClick_1);
            // 
            // barButtonItem2
            // 
            this.barButtonItem2.Caption = "Exit";
            this.barButtonItem2.Name = "barButtonItem2";
            this.barButtonItem2.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem2_ItemClick);
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Caption = "Welcome, Guest";
            this.barStaticItem1.Name = "barStaticItem1";
            this.barStaticItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barStaticItem1_ItemClick);
            // 
            // barEditItemSpeakerComboBox
            // 
            this.barEditItemSpeakerComboBox.Caption = "Speaker";
            this.barEditItemSpeakerComboBox.Edit = this.repositoryItemComboBox1;
            this.barEditItemSpeakerComboBox.EditWidth = 160;
            this.barEditItemSpeakerComboBox.Name = "barEditItemSpeakerComboBox";
            this.barEditItemSpeakerComboBox.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemSpeakerComboBox_ShowingEditor);
            this.barEditItemSpeakerComboBox.EditValueChanged += new System.EventHandler(this.barEditItemSpeakerComboBox_EditValueChanged);
            // 
            // barEditItemMicrophoneComboBox
            // 
            this.barEditItemMicrophoneComboBox.Caption = "Microphone";
            this.barEditItemMicrophoneComboBox.Edit = this.repositoryItemComboBox2;
            this.barEditItemMicrophoneComboBox.EditWidth = 160;
            this.barEditItemMicrophoneComboBox.Name = "barEditItemMicrophoneComboBox";
            this.barEditItemMicrophoneComboBox.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemMicrophoneComboBox_ShowingEditor);
            this.barEditItemMicrophoneComboBox.EditValueChanged += new System.EventHandler(this.barEditItemMicrophoneComboBox_EditValueChanged);
            // 
            // barButtonItem15
            // 
            this.barButtonItem15.Caption = "Audio Config and Test";
            this.barButtonItem15.Name = "barButtonItem15";
            this.barButtonItem15.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem15_ItemClick);
            // 
            // barEditItemVolumeTrackBar
            // 
            this.barEditItemVolumeTrackBar.Caption = "Volume";
            this.barEditItemVolumeTrackBar.Edit = this.repositoryItemTrackBar7;
            this.barEditItemVolumeTrackBar.EditWidth = 120;
            this.barEditItemVolumeTrackBar.EditValue = 100;
            this.barEditItemVolumeTrackBar.Name = "barEditItemVolumeTrackBar";
            this.barEditItemVolumeTrackBar.EditValueChanged += new System.EventHandler(this.barEditItemVolumeTrackBar_EditValueChanged_1);
            // 
            // barEditItemMicTrackBar
            // 
            this.barEditItemMicTrackBar.Caption = "Mic Level";
            this.barEditItemMicTrackBar.Edit = this.repositoryItemTrackBar8;
            this.barEditItemMicTrackBar.EditWidth = 120;
            this.barEditItemMicTrackBar.EditValue = 100;
            this.barEditItemMicTrackBar.Name = "barEditItemMicTrackBar";
            this.barEditItemMicTrackBar.EditValueChanged += new System.EventHandler(this.barEditItemMicTrackBar_EditValueChanged_1);
            // 
            // barToggleSwitchItemAudioVox
            // 
            this.barToggleSwitchItemAudioVox.Caption = "OFF";
            this.barToggleSwitchItemAudioVox.Name = "barToggleSwitchItemAudioVox";
            this.barToggleSwitchItemAudioVox.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemAudioVox_CheckedChanged);
            // 
            // barEditItemVoxOptions
            // 
            this.barEditItemVoxOptions.Caption = "VOX Delay";
            this.barEditItemVoxOptions.Edit = this.repositoryItemPopupContainerEdit6;
            this.barEditItemVoxOptions.EditWidth = 90;
            this.barEditItemVoxOptions.Name = "barEditItemVoxOptions";
            this.barEditItemVoxOptions.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemVoxOptions_ShowingEditor);
            // 
            // barEditItemAudioVoxStatus
            // 
            this.barEditItemAudioVoxStatus.Caption = "VOX Level";
            this.barEditItemAudioVoxStatus.Edit = this.repositoryItemProgressBar1;
            this.barEditItemAudioVoxStatus.EditWidth = 90;
            this.barEditItemAudioVoxStatus.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.barEditItemAudioVoxStatus.Name = "barEditItemAudioVoxStatus";
            // 
            // barToggleSwitchItemAudioLowLatency
            // 
            this.barToggleSwitchItemAudioLowLatency.Caption = "OFF";
            this.barToggleSwitchItemAudioLowLatency.Name = "barToggleSwitchItemAudioLowLatency";
            this.barToggleSwitchItemAudioLowLatency.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemAudioLowLatency_CheckedChanged);
            // 
            // barEditItemLatencySettings
            // 
            this.barEditItemLatencySettings.Caption = "Max Delay";
            this.barEditItemLatencySettings.Edit = this.repositoryItemPopupContainerEdit7;
            this.barEditItemLatencySettings.EditWidth = 90;
            this.barEditItemLatencySettings.Name = "barEditItemLatencySettings";
            this.barEditItemLatencySettings.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemLatencySettings_ShowingEditor);
            // 
            // barToggleSwitchItemSerialPtt
            // 
            this.barToggleSwitchItemSerialPtt.Caption = "OFF";
            this.barToggleSwitchItemSerialPtt.Name = "barToggleSwitchItemSerialPtt";
            this.barToggleSwitchItemSerialPtt.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemSerialPtt_CheckedChanged);
            // 
            // barEditItemSerialPTT
            // 
            this.barEditItemSerialPTT.Caption = "Port / Pin";
            this.barEditItemSerialPTT.Edit = this.repositoryItemPopupContainerEdit1;
            this.barEditItemSerialPTT.EditWidth = 90;
            this.barEditItemSerialPTT.Name = "barEditItemSerialPTT";
            this.barEditItemSerialPTT.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItem17_ShowingEditor);
            // 
            // barToggleSwitchItemSerialCW
            // 
            this.barToggleSwitchItemSerialCW.Caption = "OFF";
            this.barToggleSwitchItemSerialCW.Name = "barToggleSwitchItemSerialCW";
            this.barToggleSwitchItemSerialCW.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemSerialCW_CheckedChanged);
            // 
            // barEditItemSerialCW
            // 
            this.barEditItemSerialCW.Caption = "Port / Pins";
            this.barEditItemSerialCW.Edit = this.repositoryItemPopupContainerEdit5;
            this.barEditItemSerialCW.EditWidth = 90;
            this.barEditItemSerialCW.Name = "barEditItemSerialCW";
            this.barEditItemSerialCW.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItem21_ShowingEditor);
            // 
            // barToggleSwitchItemSerialCAT
            // 
            this.barToggleSwitchItemSerialCAT.Caption = "OFF";
            this.barToggleSwitchItemSerialCAT.Name = "barToggleSwitchItemSerialCAT";
            this.barToggleSwitchItemSerialCAT.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemSerialCAT_CheckedChanged);
            // 
            // barEditItemSerialCAT
            // 
            this.barEditItemSerialCAT.Caption = "Port / Baud";
            this.barEditItemSerialCAT.Edit = this.repositoryItemPopupContainerEdit4;
            this.barEditItemSerialCAT.EditWidth = 90;
            this.barEditItemSerialCAT.Name = "barEditItemSerialCAT";
            this.barEditItemSerialCAT.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemSerialCAT_ShowingEditor);
            // 
            // barToggleSwitchItemOrbDevice
            // 
            this.barToggleSwitchItemOrbDevice.Caption = "OFF";
            this.barToggleSwitchItemOrbDevice.Name = "barToggleSwitchItemOrbDevice";
            this.barToggleSwitchItemOrbDevice.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemOrbDevice_CheckedChanged);
            // 
            // barEditItemOrbDevice
            // 
            this.barEditItemOrbDevice.Caption = "Port";
            this.barEditItemOrbDevice.Edit = this.repositoryItemPopupContainerEdit3;
            this.barEditItemOrbDevice.EditWidth = 90;
            this.barEditItemOrbDevice.Name = "barEditItemOrbDevice";
            this.barEditItemOrbDevice.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemOrbDevice_ShowingEditor);
            // 
            // barToggleSwitchItemK3Remote
            // 
            this.barToggleSwitchItemK3Remote.Caption = "OFF";
            this.barToggleSwitchItemK3Remote.Name = "barToggleSwitchItemK3Remote";
            this.barToggleSwitchItemK3Remote.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemK3Remote_CheckedChanged);
            // 
            // barEditItemK3Remote
            // 
            this.barEditItemK3Remote.Caption = "Port / Baud";
            this.barEditItemK3Remote.Edit = this.repositoryItemPopupContainerEdit2;
            this.barEditItemK3Remote.EditWidth = 90;
            this.barEditItemK3Remote.Name = "barEditItemK3Remote";
            this.barEditItemK3Remote.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItem18_ShowingEditor);
            // 
            // barToggleSwitchItemVirtualRadio
            // 
            this.barToggleSwitchItemVirtualRadio.Caption = "OFF";
            this.barToggleSwitchItemVirtualRadio.Name = "barToggleSwitchItemVirtualRadio";
            this.barToggleSwitchItemVirtualRadio.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemVirtualRadio_CheckedChanged);
            // 
            // barEditItemVirtualRadioPort
            // 
            this.barEditItemVirtualRadioPort.Caption = "Port";
            this.barEditItemVirtualRadioPort.Edit = this.repositoryItemComboBox5;
            this.barEditItemVirtualRadioPort.EditWidth = 90;
            this.barEditItemVirtualRadioPort.Name = "barEditItemVirtualRadioPort";
            this.barEditItemVirtualRadioPort.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemVirtualRadioPort_ShowingEditor);
            this.barEditItemVirtualRadioPort.EditValueChanged += new System.EventHandler(this.barEditItemVirtualRadioPort_EditValueChanged);
            // 
            // barToggleSwitchItemVirtualRotator
            // 
            this.barToggleSwitchItemVirtualRotator.Caption = "OFF";
            this.barToggleSwitchItemVirtualRotator.Name = "barToggleSwitchItemVirtualRotator";
            this.barToggleSwitchItemVirtualRotator.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemVirtualRotator_CheckedChanged);
            // 
            // barEditItemVirtualRotatorPort
            // 
            this.barEditItemVirtualRotatorPort.Caption = "Port";
            this.barEditItemVirtualRotatorPort.Edit = this.repositoryItemComboBox6;
            this.barEditItemVirtualRotatorPort.EditWidth = 90;
            this.barEditItemVirtualRotatorPort.Name = "barEditItemVirtualRotatorPort";
            this.barEditItemVirtualRotatorPort.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemVirtualRotatorPort_ShowingEditor);
            this.barEditItemVirtualRotatorPort.EditValueChanged += new System.EventHandler(this.barEditItemVirtualRotatorPort_EditValueChanged);
            // 
            // barToggleSwitchItemVirtualWinkey
            // 
            this.barToggleSwitchItemVirtualWinkey.Caption = "OFF";
            this.barToggleSwitchItemVirtualWinkey.Name = "barToggleSwitchItemVirtualWinkey";
            this.barToggleSwitchItemVirtualWinkey.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemVirtualWinkey_CheckedChanged);
            // 
            // barEditItemVirtualWinkeyPort
            // 
            this.barEditItemVirtualWinkeyPort.Caption = "Port";
            this.barEditItemVirtualWinkeyPort.Edit = this.repositoryItemComboBox7;
            this.barEditItemVirtualWinkeyPort.EditWidth = 90;
            this.barEditItemVirtualWinkeyPort.Name = "barEditItemVirtualWinkeyPort";
            this.barEditItemVirtualWinkeyPort.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItemVirtualWinkeyPort_ShowingEditor);
            this.barEditItemVirtualWinkeyPort.EditValueChanged += new System.EventHandler(this.barEditItemVirtualWinkeyPort_EditValueChanged);
            // 
            // barToggleSwitchItemVirtualHRD
            // 
            this.barToggleSwitchItemVirtualHRD.Caption = "OFF";
            this.barToggleSwitchItemVirtualHRD.Name = "barToggleSwitchItemVirtualHRD";
            this.barToggleSwitchItemVirtualHRD.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemVirtualHRD_CheckedChanged);
            // 
            // barEditItemVirtualHRD_Config
            // 
            this.barEditItemVirtualHRD_Config.Caption = "TCP Port";
            this.barEditItemVirtualHRD_Config.Edit = this.repositoryItemPopupContainerEdit11;
            this.barEditItemVirtualHRD_Config.EditWidth = 90;
            this.barEditItemVirtualHRD_Config.Name = "barEditItemVirtualHRD_Config";
            this.barEditItemVirtualHRD_Config.ShowingEditor += new DevExpress.XtraBars.ItemCancelEventHandler(this.barEditItem2_ShowingEditor);
            // 
            // barEditItemFormStyleComboBox
            // 
            this.barEditItemFormStyleComboBox.Caption = "Skin";
            this.barEditItemFormStyleComboBox.Edit = this.repositoryItemComboBox3;
            this.barEditItemFormStyleComboBox.EditWidth = 140;
            this.barEditItemFormStyleComboBox.Name = "barEditItemFormStyleComboBox";
            this.barEditItemFormStyleComboBox.EditValueChanged += new System.EventHandler(this.barEditItemFormStyleComboBox_EditValueChanged);
            // 
            // barEditItemRadioSkinComboBox
            // 
            this.barEditItemRadioSkinComboBox.Caption = "Radio Skin";
            this.barEditItemRadioSkinComboBox.Edit = this.repositoryItemComboBox4;
            this.barEditItemRadioSkinComboBox.EditWidth = 140;
            this.barEditItemRadioSkinComboBox.Name = "barEditItemRadioSkinComboBox";
            // 
            // barToggleSwitchItemTouchMode
            // 
            this.barToggleSwitchItemTouchMode.Caption = "Touch Mode";
            this.barToggleSwitchItemTouchMode.Name = "barToggleSwitchItemTouchMode";
            this.barToggleSwitchItemTouchMode.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barToggleSwitchItemTouchMode_CheckedChanged);
            // 
            // barCheckItemKeepAspectRatio
            // 
            this.barCheckItemKeepAspectRatio.Caption = "Keep Aspect Ratio";
            this.barCheckItemKeepAspectRatio.Name = "barCheckItemKeepAspectRatio";
            this.barCheckItemKeepAspectRatio.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.barCheckItemKeepAspectRatio_CheckedChanged);
            // 
            // barButtonItemSaveLayout
            // 
            this.barButtonItemSaveLayout.Caption = "Save Layout";
            this.barButtonItemSaveLayout.Name = "barButtonItemSaveLayout";
            this.barButtonItemSaveLayout.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemSaveLayout_ItemClick);
            // 
            // barEditItemRestoreLayout
            // 
            this.barEditItemRestoreLayout.Caption = "Restore Layout";
            this.barEditItemRestoreLayout.Edit = this.repositoryItemComboBox9;
            this.barEditItemRestoreLayout.EditWidth = 100;
            this.barEditItemRestoreLayout.Name = "barEditItemRestoreLayout";
            this.barEditItemRestoreLayout.EditValueChanged += new System.EventHandler(this.barEditItemRestoreLayout_EditValueChanged);
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Caption = "Export Docking Layout (layout.xml)";
            this.barButtonItem1.Name = "barButtonItem1";
            this.barButtonItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem1_ItemClick);
            // 
            // barButtonItem10
            // 
            this.barButtonItem10.Caption = "Open Data Folder";
            this.barButtonItem10.Name = "barButtonItem10";
            this.barButtonItem10.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem10_ItemClick);
            // 
            // barButtonItem3
            // 
            this.barButtonItem3.Caption = "Open Registry Settings";
            this.barButtonItem3.Name = "barButtonItem3";
            this.barButtonItem3.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem3_ItemClick);
            // 
            // barButtonItem13
            // 
            this.barButtonItem13.Caption = "Clear Data and Settings";
            this.barButtonItem13.Name = "barButtonItem13";
            this.barButtonItem13.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem13_ItemClick);
            // 
            // barSubItem2
            // 
            this.barSubItem2.Caption = "Tools";
            this.barSubItem2.Name = "barSubItem2";
            this.barSubItem2.ItemLinks.Add(this.barButtonItem10);
            this.barSubItem2.ItemLinks.Add(this.barButtonItem3);
            this.barSubItem2.ItemLinks.Add(this.barButtonItem13);
            // 
            // barButtonItem11
            // 
            this.barButtonItem11.Caption = "barButtonItem11";
            this.barButtonItem11.Name = "barButtonItem11";
            // 
            // barButtonItem12
            // 
            this.barButtonItem12.Caption = "barButtonItem12";
            this.barButtonItem12.Name = "barButtonItem12";
            // 
            // barEditItem1
            // 
            this.barEditItem1.Caption = "barEditItem1";
            this.barEditItem1.Edit = this.repositoryItemTrackBar1;
            this.barEditItem1.Name = "barEditItem1";
            // 
            // repository items
            // 
            this.repositoryItemComboBox1.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox2.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox3.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox4.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox5.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox6.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox7.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox8.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox9.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemComboBox9.Items.AddRange(new object[] {
            "Default",
            "Saved"});
            this.repositoryItemPopupContainerEdit1.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit2.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit3.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit4.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit5.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit6.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit7.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit8.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit9.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit10.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.repositoryItemPopupContainerEdit11.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup1,
            this.ribbonPageGroup2,
            this.ribbonPageGroup3});
            this.ribbonPage1.Name = "ribbonPage1";
            this.ribbonPage1.Text = "Home";
            // 
            // ribbonPageGroup1
            // 
            this.ribbonPageGroup1.ItemLinks.Add(this.barButtonItem6);
            this.ribbonPageGroup1.ItemLinks.Add(this.barToggleSwitchItemAutoReconnect);
            this.ribbonPageGroup1.Name = "ribbonPageGroup1";
            this.ribbonPageGroup1.Text = "Connection";
            // 
            // ribbonPageGroup2
            // 
            this.ribbonPageGroup2.ItemLinks.Add(this.barButtonItemSignIn);
            this.ribbonPageGroup2.ItemLinks.Add(this.barSubItemMyAccount);
            this.ribbonPageGroup2.Name = "ribbonPageGroup2";
            this.ribbonPageGroup2.Text = "Account";
            // 
            // ribbonPageGroup3
            // 
            this.ribbonPageGroup3.ItemLinks.Add(this.barButtonItem5);
            this.ribbonPageGroup3.ItemLinks.Add(this.barButtonItem2);
            this.ribbonPageGroup3.Name = "ribbonPageGroup3";
            this.ribbonPageGroup3.Text = "Application";
            // 
            // ribbonPage2
            // 
            this.ribbonPage2.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup4,
            this.ribbonPageGroup5,
            this.ribbonPageGroup6,
            this.ribbonPageGroup7});
            this.ribbonPage2.Name = "ribbonPage2";
            this.ribbonPage2.Text = "Audio";
            // 
            // ribbonPageGroup4
            // 
            this.ribbonPageGroup4.ItemLinks.Add(this.barEditItemSpeakerComboBox);
            this.ribbonPageGroup4.ItemLinks.Add(this.barEditItemMicrophoneComboBox);
            this.ribbonPageGroup4.ItemLinks.Add(this.barButtonItem15);
            this.ribbonPageGroup4.Name = "ribbonPageGroup4";
            this.ribbonPageGroup4.Text = "Audio Devices";
            // 
            // ribbonPageGroup5
            // 
            this.ribbonPageGroup5.ItemLinks.Add(this.barEditItemVolumeTrackBar);
            this.ribbonPageGroup5.ItemLinks.Add(this.barEditItemMicTrackBar);
            this.ribbonPageGroup5.Name = "ribbonPageGroup5";
            this.ribbonPageGroup5.Text = "Levels";
            // 
            // ribbonPageGroup6
            // 
            this.ribbonPageGroup6.ItemLinks.Add(this.barToggleSwitchItemAudioVox);
            this.ribbonPageGroup6.ItemLinks.Add(this.barEditItemVoxOptions);
            this.ribbonPageGroup6.ItemLinks.Add(this.barEditItemAudioVoxStatus);
            this.ribbonPageGroup6.Name = "ribbonPageGroup6";
            this.ribbonPageGroup6.Text = "VOX";
            // 
            // ribbonPageGroup7
            // 
            this.ribbonPageGroup7.ItemLinks.Add(this.barToggleSwitchItemAudioLowLatency);
            this.ribbonPageGroup7.ItemLinks.Add(this.barEditItemLatencySettings);
            this.ribbonPageGroup7.Name = "ribbonPageGroup7";
            this.ribbonPageGroup7.Text = "Low Latency";
            // 
            // ribbonPage3
            // 
            this.ribbonPage3.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup8,
            this.ribbonPageGroup9,
            this.ribbonPageGroup10,
            this.ribbonPageGroup11,
            this.ribbonPageGroup12});
            this.ribbonPage3.Name = "ribbonPage3";
            this.ribbonPage3.Text = "External Devices";
            // 
            // ribbonPageGroup8
            // 
            this.ribbonPageGroup8.ItemLinks.Add(this.barToggleSwitchItemSerialPtt);
            this.ribbonPageGroup8.ItemLinks.Add(this.barEditItemSerialPTT);
            this.ribbonPageGroup8.Name = "ribbonPageGroup8";
            this.ribbonPageGroup8.Text = "Serial PTT";
            // 
            // ribbonPageGroup9
            // 
            this.ribbonPageGroup9.ItemLinks.Add(this.barToggleSwitchItemSerialCW);
            this.ribbonPageGroup9.ItemLinks.Add(this.barEditItemSerialCW);
            this.ribbonPageGroup9.Name = "ribbonPageGroup9";
            this.ribbonPageGroup9.Text = "Serial CW Paddle";
            // 
            // ribbonPageGroup10
            // 
            this.ribbonPageGroup10.ItemLinks.Add(this.barToggleSwitchItemSerialCAT);
            this.ribbonPageGroup10.ItemLinks.Add(this.barEditItemSerialCAT);
            this.ribbonPageGroup10.Name = "ribbonPageGroup10";
            this.ribbonPageGroup10.Text = "External CAT (K3)";
            // 
            // ribbonPageGroup11
            // 
            this.ribbonPageGroup11.ItemLinks.Add(this.barToggleSwitchItemOrbDevice);
            this.ribbonPageGroup11.ItemLinks.Add(this.barEditItemOrbDevice);
            this.ribbonPageGroup11.Name = "ribbonPageGroup11";
            this.ribbonPageGroup11.Text = "ORB Control Device";
            // 
            // ribbonPageGroup12
            // 
            this.ribbonPageGroup12.ItemLinks.Add(this.barToggleSwitchItemK3Remote);
            this.ribbonPageGroup12.ItemLinks.Add(this.barEditItemK3Remote);
            this.ribbonPageGroup12.Name = "ribbonPageGroup12";
            this.ribbonPageGroup12.Text = "Elecraft K3-Terminal";
            // 
            // ribbonPage4
            // 
            this.ribbonPage4.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup13,
            this.ribbonPageGroup14,
            this.ribbonPageGroup15,
            this.ribbonPageGroupVirtualHRD});
            this.ribbonPage4.Name = "ribbonPage4";
            this.ribbonPage4.Text = "Virtual Ports";
            // 
            // ribbonPageGroup13
            // 
            this.ribbonPageGroup13.ItemLinks.Add(this.barToggleSwitchItemVirtualRadio);
            this.ribbonPageGroup13.ItemLinks.Add(this.barEditItemVirtualRadioPort);
            this.ribbonPageGroup13.Name = "ribbonPageGroup13";
            this.ribbonPageGroup13.Text = "Virtual Radio (K3 CAT)";
            // 
            // ribbonPageGroup14
            // 
            this.ribbonPageGroup14.ItemLinks.Add(this.barToggleSwitchItemVirtualRotator);
            this.ribbonPageGroup14.ItemLinks.Add(this.barEditItemVirtualRotatorPort);
            this.ribbonPageGroup14.Name = "ribbonPageGroup14";
            this.ribbonPageGroup14.Text = "Virtual Rotator (DCU1)";
            // 
            // ribbonPageGroup15
            // 
            this.ribbonPageGroup15.ItemLinks.Add(this.barToggleSwitchItemVirtualWinkey);
            this.ribbonPageGroup15.ItemLinks.Add(this.barEditItemVirtualWinkeyPort);
            this.ribbonPageGroup15.Name = "ribbonPageGroup15";
            this.ribbonPageGroup15.Text = "Virtual WinKey";
            // 
            // ribbonPageGroupVirtualHRD
            // 
            this.ribbonPageGroupVirtualHRD.ItemLinks.Add(this.barToggleSwitchItemVirtualHRD);
            this.ribbonPageGroupVirtualHRD.ItemLinks.Add(this.barEditItemVirtualHRD_Config);
            this.ribbonPageGroupVirtualHRD.Name = "ribbonPageGroupVirtualHRD";
            this.ribbonPageGroupVirtualHRD.Text = "Virtual HRD (TCP)";
            // 
            // ribbonPage5
            // 
            this.ribbonPage5.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroupTheme,
            this.ribbonPageGroupLayout,
            this.ribbonPageGroupTools});
            this.ribbonPage5.Name = "ribbonPage5";
            this.ribbonPage5.Text = "View and Tools";
            // 
            // ribbonPageGroupTheme
            // 
            this.ribbonPageGroupTheme.ItemLinks.Add(this.barEditItemFormStyleComboBox);
            this.ribbonPageGroupTheme.ItemLinks.Add(this.barEditItemRadioSkinComboBox);
            this.ribbonPageGroupTheme.ItemLinks.Add(this.barToggleSwitchItemTouchMode);
            this.ribbonPageGroupTheme.ItemLinks.Add(this.barCheckItemKeepAspectRatio);
            this.ribbonPageGroupTheme.Name = "ribbonPageGroupTheme";
            this.ribbonPageGroupTheme.Text = "Theme";
            // 
            // ribbonPageGroupLayout
            // 
            this.ribbonPageGroupLayout.ItemLinks.Add(this.barButtonItemSaveLayout);
            this.ribbonPageGroupLayout.ItemLinks.Add(this.barEditItemRestoreLayout);
            this.ribbonPageGroupLayout.ItemLinks.Add(this.barButtonItem1);
            this.ribbonPageGroupLayout.Name = "ribbonPageGroupLayout";
            this.ribbonPageGroupLayout.Text = "Layout";
            // 
            // ribbonPageGroupTools
            // 
            this.ribbonPageGroupTools.ItemLinks.Add(this.barButtonItem10);
            this.ribbonPageGroupTools.ItemLinks.Add(this.barButtonItem3);
            this.ribbonPageGroupTools.ItemLinks.Add(this.barButtonItem13);
            this.ribbonPageGroupTools.Name = "ribbonPageGroupTools";
            this.ribbonPageGroupTools.Text = "Tools";
            // 
            // ribbonStatusBar1
            // 
            this.ribbonStatusBar1.ItemLinks.Add(this.barStaticItem1);
            this.ribbonStatusBar1.Name = "ribbonStatusBar1";
            this.ribbonStatusBar1.Ribbon = this.ribbonControl1;
            // 
            // dockManager1
            // 
            this.dockManager1.Form = this;
            this.dockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // documentManager1
            // 
            this.documentManager1.ContainerControl = this.panelControl1;
            this.documentManager1.View = this.noDocumentsView1;
            this.documentManager1.ViewCollection.AddRange(new DevExpress.XtraBars.Docking2010.Views.BaseView[] {
            this.tabbedView1,
            this.noDocumentsView1});
            // 
            // tabbedView1
            // 
            this.tabbedView1.Documents.AddRange(new DevExpress.XtraBars.Docking2010.Views.BaseDocument[] {
            this.document1});
            // 
            // defaultLookAndFeel1
            // 
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Basic";
            // 
            // lobbyUserControl1
            // 
            this.lobbyUserControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lobbyUserControl1.Name = "lobbyUserControl1";
            this.lobbyUserControl1.TabIndex = 0;
            // 
            // panelControl1
            // 
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.TabIndex = 1;
            // 
            // audioControl1
            // 
            this.audioControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.audioControl1.Name = "audioControl1";
            this.audioControl1.TabIndex = 2;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 720);
            this.Controls.Add(this.lobbyUserControl1);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.audioControl1);
            this.Controls.Add(this.ribbonStatusBar1);
            this.Controls.Add(this.ribbonControl1);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "Form1";
            this.Ribbon = this.ribbonControl1;
            this.StatusBar = this.ribbonStatusBar1;
            this.Text = "RCForb Client by RalsaRex.com";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraBars.Ribbon.RibbonStatusBar ribbonStatusBar1;
        private DevExpress.XtraBars.BarButtonItem barButtonItem15;
        private DevExpress.XtraBars.BarButtonItem barButtonItemSaveLayout;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroupVirtualHRD;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroupLayout;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroupTools;
    }
}
