/*
 * Builds and restores the client's docking layout and fills its panels with the client's controls.
 * InitDocumentsAndPanels clears the DockManager, optionally reloads a saved XML layout and prunes
 * unknown panels, then creates any missing panels and hands off to AttachControlsToPanels. Panels
 * are identified by a Guid hashed from their display name, so a panel keeps the same ID across
 * save and restore. The CW panel also links paddle decoder events to the connected radio through
 * static state that outlives each rebuild of the layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010.Views;
using RalsaRex.Controls;
using RalsaRex.RCF;
using RalsaRex.VoIP;

namespace RCForbClient
{
	public class DockingManager
	{
		/// <summary>
		/// Names of every panel the layout may contain; they must match the names used when
		/// creating and looking up panels, because each name hashes to the panel's ID.
		/// </summary>
		public static readonly string[] AllPanels;

		/// <summary>
		/// Path of the saved layout, shared by save, delete and restore so all three refer to the
		/// same file.
		/// </summary>
		public static readonly string DockingCurrentLayoutFile;

		/// <summary>
		/// Set once the static paddle decoder events have handlers, so rebuilding the layout does
		/// not stack duplicate handlers that would send each element twice.
		/// </summary>
		private static bool cwPaddleHooked;

		/// <summary>
		/// The CW control most recently attached; the single CharDecoded handler reads it at event
		/// time, so decoded characters reach the control shown now rather than one from an earlier
		/// layout.
		/// </summary>
		private static CwKeyingControl currentCwControl;

		public static void SaveDockingLayout(DockManager dm)
		{
			// Writes to the same file that InitDocumentsAndPanels reads when restoreDefault is
			// false.
			dm.SaveLayoutToXml(DockingCurrentLayoutFile);
		}

		public static void DeleteSavedLayout()
		{
			// Errors are swallowed; if the file stays, the next non-default init simply loads it
			// again.
			try
			{
				if (File.Exists(DockingCurrentLayoutFile))
				{
					File.Delete(DockingCurrentLayoutFile);
				}
			}
			catch (Exception)
			{
			}
		}

		public static void RestoreDefaultLayout(Form1 f, DevExpress.XtraBars.Docking2010.DocumentManager d, DockManager dm)
		{
			InitDocumentsAndPanels(f, d, dm, restoreDefault: true);
		}

		public static void RestoreSavedLayout(Form1 f, DevExpress.XtraBars.Docking2010.DocumentManager d, DockManager dm)
		{
			InitDocumentsAndPanels(f, d, dm, restoreDefault: false);
		}

		public static void InitDocumentsAndPanels(Form1 f, DevExpress.XtraBars.Docking2010.DocumentManager d, DockManager dm, bool restoreDefault = false)
		{
			// Layout and updates are suspended so the clear, restore and panel creation below
			// appear as one change; the matching ends come after controls are attached.
			f.SuspendLayout();
			d.BeginUpdate();
			dm.BeginUpdate();
			bool flag = false;
			dm.Clear();
			if (File.Exists(DockingCurrentLayoutFile) && !restoreDefault)
			{
				try
				{
					dm.RestoreLayoutFromXml(DockingCurrentLayoutFile);
					flag = true;
				}
				catch (Exception)
				{
					flag = false;
				}
				// A failed restore can leave a partial layout, so it is cleared and every panel is
				// then created fresh with default placement.
				if (!flag)
				{
					dm.Clear();
				}
				else
				{
					EnsureOnlyAllPanels(dm);
				}
			}
			// Each call returns null when the panel already came from the saved layout, so the
			// sizes and nesting below apply only to newly created panels. For example, if Relay
			// was restored, dockPanel is null and Amp is docked by style alone.
			CreateDockingPanelIfNotExists(dm, DockingStyle.Left, DockVisibility.AutoHide, "Number Pad");
			CreateDockingPanelIfNotExists(dm, DockingStyle.Left, DockVisibility.AutoHide, "Bands");
			DockPanel dockPanel = CreateDockingPanelIfNotExists(dm, DockingStyle.Right, DockVisibility.Visible, "Relay");
			DockPanel dockPanel2 = CreateDockingPanelIfNotExists(dm, DockingStyle.Bottom, DockVisibility.Visible, "Amp", dockPanel);
			if (dockPanel != null)
			{
				dockPanel.Height = 100;
			}
			// Rotator is added to the parent of Relay, which is the container formed once Amp was
			// docked into Relay, so the three share one group.
			CreateDockingPanelIfNotExists(dm, DockingStyle.Top, DockVisibility.Visible, "Rotator", dockPanel?.ParentPanel);
			if (dockPanel2 != null)
			{
				dockPanel2.Height = 150;
			}
			dockPanel = CreateDockingPanelIfNotExists(dm, DockingStyle.Bottom, DockVisibility.Visible, "Chats");
			// CW is docked into the Chats panel; the width and the parent height of 150 set the
			// size of that shared group.
			dockPanel = CreateDockingPanelIfNotExists(dm, DockingStyle.Bottom, DockVisibility.Visible, "CW", dockPanel);
			if (dockPanel != null)
			{
				dockPanel.Width = 180;
				if (dockPanel.ParentPanel != null)
				{
					dockPanel.ParentPanel.Height = 150;
				}
			}
			CreateDockingPanelIfNotExists(dm, DockingStyle.Bottom, DockVisibility.AutoHide, "Memories");
			CreateDockingPanelIfNotExists(dm, DockingStyle.Bottom, DockVisibility.AutoHide, "Debug");
			// Panels must be initialized before their ControlContainer is used to host controls.
			dm.ForceInitialize();
			AttachControlsToPanels(f, d, dm);
			dm.EndUpdate();
			d.EndUpdate();
			f.ResumeLayout();
		}

		private static void EnsureOnlyAllPanels(DockManager dm)
		{
			// Panels to remove are collected first, because removing from dm.Panels while
			// enumerating it would break the loop.
			List<DockPanel> list = new List<DockPanel>(12);
			foreach (DockPanel panel in dm.Panels)
			{
				bool flag = true;
				string[] allPanels = AllPanels;
				foreach (string name in allPanels)
				{
					Guid b = GenerateGuidFromString(name);
					if (panel.ID != Guid.Empty && panel.ID == b)
					{
						flag = false;
					}
					// Panels whose text contains these words are kept even without a known ID, so
					// containers that group the named panels are not removed with them.
					if (panel.Text.Contains("DockPanel") || panel.Text.Contains("Container"))
					{
						flag = false;
					}
				}
				if (flag)
				{
					list.Add(panel);
				}
			}
			foreach (DockPanel item in list)
			{
				if (dm.Panels.Contains(item))
				{
					dm.RemovePanel(item);
				}
			}
		}

		/// <summary>
		/// Makes the remote CW settings match the local sidetone before keying. A setting is
		/// written only when the remote reports it (non-null) and its value differs, so unchanged
		/// or unreported settings cause no traffic.
		/// </summary>
		private static void EnsureClientCwSpeedBeforeSend(IRadio radio)
		{
			string dropdown = radio.RadioState().GetDropdown("CW Method");
			if (dropdown != null && dropdown != "Normal")
			{
				DebugControl.Trace("DockingManager", "Setting CW Method to Normal on remote before send");
				radio.SetDropdown("CW Method", "Normal");
			}
			// Weight is sent as a percentage string, for example a sidetone weight of 0.5 becomes
			// "50".
			string text = (AudioManager.CwSideToneWeight * 100f).ToString();
			string slider = radio.RadioState().GetSlider("CW Weight");
			if (slider != null && slider != text)
			{
				DebugControl.Trace("DockingManager", "Setting CW Weight to " + AudioManager.CwSideToneWeight + ":3 on remote before send");
				radio.SetSlider("CW Weight", text);
			}
			string slider2 = radio.RadioState().GetSlider("CW Speed");
			if (slider2 != null && slider2 != AudioManager.CwSideToneWPM.ToString())
			{
				DebugControl.Trace("DockingManager", "Setting CW Speed to " + AudioManager.CwSideToneWPM + " on remote before send");
				radio.SetSlider("CW Speed", AudioManager.CwSideToneWPM.ToString());
			}
		}

		public static void AttachControlsToPanels(Form1 f, DevExpress.XtraBars.Docking2010.DocumentManager d, DockManager dm)
		{
			DockPanel dockPanelFromID = GetDockPanelFromID(dm, "Chats");
			if (dockPanelFromID != null)
			{
				ChatControl chatControl = new ChatControl();
				chatControl.Visible = true;
				chatControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(chatControl);
				chatControl.CreateControl();
				chatControl.Show();
				// Each control starts disabled; only the Debug control further down is left
				// enabled.
				chatControl.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "Number Pad");
			if (dockPanelFromID != null)
			{
				NumberPadControl numberPadControl = new NumberPadControl();
				numberPadControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(numberPadControl);
				numberPadControl.Visible = true;
				numberPadControl.CreateControl();
				numberPadControl.Show();
				numberPadControl.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "Bands");
			if (dockPanelFromID != null)
			{
				BandsControl bandsControl = new BandsControl();
				bandsControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(bandsControl);
				bandsControl.Visible = true;
				bandsControl.CreateControl();
				bandsControl.Show();
				bandsControl.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "CW");
			if (dockPanelFromID != null)
			{
				CwKeyingControl ccw = new CwKeyingControl();
				ccw.Dock = DockStyle.Fill;
				currentCwControl = ccw;
				// Typed CW text is sent as a message, after the remote speed, weight and method
				// have been aligned.
				ccw.SendCWString += delegate (object o, EventArgs e)
				{
					if (DeviceManager.IsRadioConnected)
					{
						EnsureClientCwSpeedBeforeSend(DeviceManager.RadioClient);
						DeviceManager.RadioClient.SetMessage("CW", o.ToString());
					}
				};
				ccw.BackCWString += delegate (object o, EventArgs e)
				{
				};
				ccw.StopCWString += delegate (object o, EventArgs e)
				{
					if (DeviceManager.IsRadioConnected)
					{
						DeviceManager.RadioClient.SetButton("Stop", "1");
					}
					// The local decoder is stopped whether or not a radio is connected.
					CwPaddleDecoder.stopCwString();
				};
				if (!cwPaddleHooked)
				{
					cwPaddleHooked = true;
					// Radios that support raw CW get each decoded element as it arrives;
					// CharDecoded below covers the others by sending whole characters.
					CwPaddleDecoder.ElementDecoded += delegate (object o, EventArgs e)
					{
						if (DeviceManager.IsRadioConnected && DeviceManager.RadioClient.SupportsRawCW())
						{
							EnsureClientCwSpeedBeforeSend(DeviceManager.RadioClient);
							DeviceManager.RadioClient.SendRawCW(o.ToString());
						}
					};
					CwPaddleDecoder.CharDecoded += delegate (object o, EventArgs e)
					{
						if (DeviceManager.IsRadioConnected && !DeviceManager.RadioClient.SupportsRawCW())
						{
							EnsureClientCwSpeedBeforeSend(DeviceManager.RadioClient);
							DeviceManager.RadioClient.SetMessage("CW", o.ToString());
						}
						// The control is read into a local when the event fires;
						// BeginInvokeIfRequired moves the append onto the control's UI thread,
						// because decoder events may arrive on another thread.
						CwKeyingControl cw = currentCwControl;
						cw.BeginInvokeIfRequired(delegate
						{
							cw.AppendSentChar(o.ToString());
						});
					};
					CwPaddleDecoder.KeyOn += delegate (object o, EventArgs e)
					{
						if (DeviceManager.IsRadioConnected && DeviceManager.RadioClient.SupportsRawCW())
						{
							DeviceManager.RadioClient.SendRawKEY(true, Convert.ToDouble(o));
						}
						else
						{
							// This message also appears when no radio is connected, because the
							// else covers both cases.
							SystemMessageDialog.ShowMessageSafe(f, "Not Supported", "Straight Key not supported on remote.");
						}
					};
					CwPaddleDecoder.KeyOff += delegate (object o, EventArgs e)
					{
						if (DeviceManager.IsRadioConnected && DeviceManager.RadioClient.SupportsRawCW())
						{
							DeviceManager.RadioClient.SendRawKEY(false, Convert.ToDouble(o));
						}
					};
				}
				dockPanelFromID.ControlContainer.Controls.Add(ccw);
				ccw.Visible = true;
				ccw.CreateControl();
				ccw.Show();
				ccw.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "Rotator");
			if (dockPanelFromID != null)
			{
				RotatorControl rotatorControl = new RotatorControl();
				rotatorControl.TitleChanged += delegate (object o, EventArgs e)
				{
					// The panel is looked up again by ID when the title changes instead of reusing
					// the outer variable, so the handler finds whichever panel carries that ID at
					// that moment.
					DockPanel dockPanel = GetDockPanelFromID(dm, "Rotator");
					if (dockPanel != null)
					{
						dockPanel.Text = o.ToString();
					}
				};
				rotatorControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(rotatorControl);
				rotatorControl.Visible = true;
				rotatorControl.CreateControl();
				rotatorControl.Show();
				rotatorControl.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "Relay");
			if (dockPanelFromID != null)
			{
				RelayControl relayControl = new RelayControl();
				relayControl.TitleChanged += delegate (object o, EventArgs e)
				{
					DockPanel dockPanel = GetDockPanelFromID(dm, "Relay");
					if (dockPanel != null)
					{
						dockPanel.Text = o.ToString();
					}
				};
				relayControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(relayControl);
				relayControl.Visible = true;
				relayControl.CreateControl();
				relayControl.Show();
				relayControl.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "Amp");
			if (dockPanelFromID != null)
			{
				AmpControl ampControl = new AmpControl();
				ampControl.TitleChanged += delegate (object o, EventArgs e)
				{
					DockPanel dockPanel = GetDockPanelFromID(dm, "Amp");
					if (dockPanel != null)
					{
						dockPanel.Text = o.ToString();
					}
				};
				ampControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(ampControl);
				ampControl.Visible = true;
				ampControl.CreateControl();
				ampControl.Show();
				ampControl.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "Memories");
			if (dockPanelFromID != null)
			{
				MemoriesControl memoriesControl = new MemoriesControl(Utils.GetUserDataPath());
				memoriesControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(memoriesControl);
				memoriesControl.Visible = true;
				memoriesControl.CreateControl();
				memoriesControl.Show();
				memoriesControl.DisableControl();
			}
			dockPanelFromID = GetDockPanelFromID(dm, "Debug");
			if (dockPanelFromID != null)
			{
				DebugControl debugControl = new DebugControl(Utils.GetUserDataPath());
				debugControl.Dock = DockStyle.Fill;
				dockPanelFromID.ControlContainer.Controls.Add(debugControl);
				debugControl.Visible = true;
				debugControl.CreateControl();
				debugControl.Show();
			}
		}

		/// <summary>
		/// Hashes the name with MD5 into 16 bytes, the exact length the Guid constructor needs, so
		/// the same name always gives the same ID. Encoding.Default depends on the system code
		/// page, which does not change the bytes of the ASCII names used here.
		/// </summary>
		private static Guid GenerateGuidFromString(string ID)
		{
			try
			{
				using (MD5 mD = MD5.Create())
				{
					byte[] b = mD.ComputeHash(Encoding.Default.GetBytes(ID));
					return new Guid(b);
				}
			}
			catch (Exception)
			{
				// Guid.Empty serves as the failure value, and lookups skip panels with an empty ID
				// so a failed hash never matches.
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Linear scan that returns the first panel whose non-empty ID equals the hash of the name,
		/// or null.
		/// </summary>
		private static DockPanel GetDockPanelFromID(DockManager dm, string ID)
		{
			Guid b = GenerateGuidFromString(ID);
			foreach (DockPanel panel in dm.Panels)
			{
				if (panel.ID != Guid.Empty && panel.ID == b)
				{
					return panel;
				}
			}
			return null;
		}

		private static DockPanel CreateDockingPanelIfNotExists(DockManager dm, DockingStyle style, DockVisibility visibility, string name, DockPanel dockInto = null)
		{
			DockPanel dockPanel = GetDockPanelFromID(dm, name);
			if (dockPanel == null)
			{
				// With dockInto the new panel joins that panel's group; without it, it is docked
				// to the manager's edge given by style.
				dockPanel = ((dockInto != null) ? dockInto.AddPanel() : dm.AddPanel(style));
				dockPanel.Options.ShowCloseButton = false;
				dockPanel.ID = GenerateGuidFromString(name);
				dockPanel.Text = name;
				dockPanel.Visibility = visibility;
				dockPanel.Dock = style;
				// Auto-hide panels are collapsed at once so they start as tabs at the edge.
				if (visibility != DockVisibility.Visible)
				{
					dockPanel.HideImmediately();
				}
				return dockPanel;
			}
			// Null means the panel already existed; callers use this to skip their size settings.
			return null;
		}

		static DockingManager()
		{
			// Names here and in the creation calls must match exactly, or EnsureOnlyAllPanels will
			// remove a restored panel.
			AllPanels = new string[9] { "Number Pad", "Bands", "Relay", "Rotator", "Amp", "Chats", "CW", "Memories", "Debug" };
			string userDataPath = Utils.GetUserDataPath();
			char directorySeparatorChar = Path.DirectorySeparatorChar;
			DockingCurrentLayoutFile = userDataPath + directorySeparatorChar + "layout_docking.xml";
		}
	}
}
