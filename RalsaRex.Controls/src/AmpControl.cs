/*
 * Shows an amplifier's controls, meters and fault state from an IAmp client, and sends the user's
 * changes back to that client. The static Init and Disable act on the most recently constructed
 * instance. InitControl subscribes to the client's state events. StateReady then builds one layout
 * group per comma-separated name list and fills in each current value. Later change events update
 * the matching child control by key. A fault shows the faults group, raises TitleChanged and
 * starts a background thread that flashes the back colour. DisableControl unsubscribes, tears the
 * layout down and resets the title to "Amp".
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Reflection;

using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraLayout;

using RalsaRex.RCF;
using System.Threading;

namespace RalsaRex.Controls
{
	public class AmpControl : XtraUserControl
	{
		/// <summary>
		/// Set by the constructor, so a later instance replaces an earlier one; Init and Disable do
		/// nothing until one exists.
		/// </summary>
		private static AmpControl _control;

		public static void Init(IAmp client)
		{
			if (_control != null)
			{
				_control.InitControl(client);
			}
		}

		public static void Disable()
		{
			if (_control != null)
			{
				_control.DisableControl();
			}
		}
		
		/// <summary>
		/// The new title is passed as the event's sender, not in the EventArgs, which are always
		/// Empty.
		/// </summary>
		public event EventHandler TitleChanged;

		/// <summary>
		/// These child controls stay null until StateReady builds them, and become null again after
		/// DisableControl. Every change handler checks for null before using one.
		/// </summary>
		ButtonsControl buttons;
		MetersControl meters;
		DropdownsControl dropdowns;
		SlidersControl sliders;
		/// <summary>
		/// The statuses reuse ButtonsControl, but no click handler is attached, unlike buttons, so
		/// they only display values.
		/// </summary>
		ButtonsControl statuses;
		TextBox faultsBox;

		IAmp _client;
		/// <summary>
		/// The colour restored when a fault clears or blinking stops; the constructor sets it to
		/// Transparent.
		/// </summary>
		Color originalBackColor = Color.Transparent;
		Color _faultColor = Color.LightSalmon;

		/// <summary>
		/// Non-null while a flashing thread may be running; StartFaultBlinking only creates a
		/// thread when this is null.
		/// </summary>
		Thread _threadFaulted;

		private System.ComponentModel.IContainer components = null;
		private XtraScrollableControl xtraScrollableControl1;
		private LayoutControl layoutControl1;
		private LayoutControlGroup layoutControlGroup1;

		public AmpControl()
		{
			// Registers this instance before InitializeComponent, so static Init reaches it even
			// if construction later throws.
			_control = this;

			InitializeComponent();

			layoutControlGroup1.DefaultLayoutType = DevExpress.XtraLayout.Utils.LayoutType.Vertical;
			layoutControlGroup1.GroupBordersVisible = false;
			layoutControlGroup1.AllowDrawBackground = false;
			layoutControlGroup1.BackgroundImageLayout = ImageLayout.None;
			layoutControlGroup1.BackgroundImageVisible = false;

			layoutControl1.OptionsFocus.ActivateSelectedControlOnGotFocus = false;
			// With AutoSize, GrowAndShrink and top docking, the layout grows as groups are added,
			// and the scrollable parent scrolls it vertically.
			layoutControl1.AutoSize = true;
			layoutControl1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			layoutControl1.Dock = DockStyle.Top;
			layoutControl1.AllowCustomization = false;
			layoutControl1.Visible = true;
			layoutControl1.CreateControl();

			// Only vertical scrolling is used; OnMouseWheel never changes the horizontal position.
			xtraScrollableControl1.HorizontalScroll.Enabled = false;
			xtraScrollableControl1.Visible = true;
			xtraScrollableControl1.CreateControl();

			// The chained assignment gives every surface the same Transparent colour and records
			// it as the colour to restore.
			originalBackColor = layoutControl1.BackColor = Appearance.BackColor2 = Appearance.BackColor = this.BackColor = Color.Transparent;
		}

		/// <summary>
		/// Marks the wheel event handled, then moves the vertical scroll by one SmallChange per
		/// event, whatever the delta's size. Scrolling up from a Value of 3 with a SmallChange of
		/// 10 takes the middle branch and sets 0, not -7. Scrolling down simply adds SmallChange.
		/// </summary>
		private void OnMouseWheel(object sender, MouseEventArgs e)
		{
			DevExpress.Utils.DXMouseEventArgs.GetMouseArgs(e).Handled = true;

			var old_val = xtraScrollableControl1.VerticalScroll.Value;
			var small_change = xtraScrollableControl1.VerticalScroll.SmallChange;
			if (e.Delta < 0)
			{
				xtraScrollableControl1.VerticalScroll.Value += small_change;
			}
			else if (old_val < small_change)
			{
				xtraScrollableControl1.VerticalScroll.Value = 0;
			}
			else
			{
				xtraScrollableControl1.VerticalScroll.Value -= small_change;
			}
		}

		/// <summary>
		/// Recurses through every descendant, so a wheel event raised on any nested child control
		/// scrolls the whole panel. StateReady calls this after adding all groups, so the new
		/// controls are covered.
		/// </summary>
		private void SubscribeToMouseWheel(Control.ControlCollection controls)
		{
			foreach (Control c in controls)
			{
				c.MouseWheel += OnMouseWheel;
				SubscribeToMouseWheel(c.Controls);
			}
		}

		/// <summary>
		/// DisableControl calls this before clearing the children, so the handlers come off the
		/// same controls they were added to.
		/// </summary>
		private void UnsubscribeFromMouseWheel(Control.ControlCollection controls)
		{
			foreach (Control c in controls)
			{
				c.MouseWheel -= OnMouseWheel;
				UnsubscribeFromMouseWheel(c.Controls);
			}
		}

		/// <summary>
		/// The flashing thread calls this, so the colour change goes through InvokeIfRequired on
		/// layoutControl1.
		/// </summary>
		private void SetColor(Color color)
		{
			layoutControl1.InvokeIfRequired(new MethodInvoker(delegate
			{
				layoutControl1.BackColor = Appearance.BackColor2 = Appearance.BackColor = this.BackColor = color;
			}));
		}

		/// <summary>
		/// Null, a single character, or text containing "AMP ON" or "Powering On" hides the faults
		/// group, restores the colour and title, and stops blinking. Any other text shows the
		/// group. Text containing "AMP OFF" or "PWR OFF" only shows the group, with no fault title
		/// and no blinking.
		/// </summary>
		private void AmpFaulted(string message)
		{
			layoutControl1.InvokeIfRequired(new MethodInvoker(delegate
			{
				layoutControlGroup1.BeginUpdate();

				// NOT 'AMP ON' for KPA500-Master and similar amps
				// not checking for 'ON,' in case amp is off and sends "PWR OFF,"
				if (message != null && !message.Contains("AMP ON") && !message.Contains("Powering On") && message.Length > 1)
				{
					// To show fault content
					foreach (var item in layoutControlGroup1.Items)
					{
						var group = item as LayoutControlGroup;
						// Finds the group by the Name that AddFaults gives it; before AddFaults
						// has run, no group matches.
						if (group != null && group.Name == "AmpGroupFaults")
						{
							group.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
						}
					}

					if (!message.Contains("AMP OFF") && !message.Contains("PWR OFF"))
					{
						SetTitle("(AMP FAULT)");
						StartFaultBlinking();
					}
				}
				else
				{
					// To hide faults content
					foreach (var item in layoutControlGroup1.Items)
					{
						var group = item as LayoutControlGroup;
						if (group != null && group.Name == "AmpGroupFaults")
						{
							group.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
						}
					}

					Appearance.BackColor2 = Appearance.BackColor = this.BackColor = originalBackColor;
					// Reads _client, so it relies on InitControl having run.
					SetTitle(_client.AmpState().GetName());
					StopFaultBlinking();					
				}

				// The text is updated in both branches, so a clearing message such as "AMP ON"
				// stays visible in the hidden box; null leaves the old text.
				if (faultsBox != null && message != null)
				{
					faultsBox.Text = message;
				}

				layoutControlGroup1.EndUpdate();
			}));
		}
		
		/// <summary>
		/// Adds eleven handlers to the client's AmpState(); DisableControl removes exactly the same
		/// set.
		/// </summary>
		public void InitControl(IAmp client)
		{
			_client = client;
			
			_client.AmpState().StateReady += AmpControl_StateReady;
			_client.AmpState().Fault += AmpControl_Fault;

			_client.AmpState().FrequencyChanged += AmpControl_FrequencyChanged;
			_client.AmpState().ButtonChanged += AmpControl_ButtonChanged;
			_client.AmpState().ListChanged += AmpControl_ListChanged;
			_client.AmpState().DropdownChanged += AmpControl_DropdownChanged;
			_client.AmpState().RangeChanged += AmpControl_RangeChanged;
			_client.AmpState().SliderChanged += AmpControl_SliderChanged;
			_client.AmpState().MeterChanged += AmpControl_MeterChanged;
			_client.AmpState().MessageChanged += AmpControl_MessageChanged;
			_client.AmpState().StatusChanged += AmpControl_StatusChanged;
		}

		private void AmpControl_Fault(object sender, EventArgs e)
		{
			// The fault text comes from the sender's ToString, not from the EventArgs.
			AmpFaulted(sender.ToString());
		}

		/// <summary>
		/// The sender's text is read as hertz and shown as whole kHz. For example, "14074000"
		/// becomes "Name: 14074 kHz". Math.Round rounds halves to even, so 14074500 Hz also shows
		/// as 14074. Text that does not parse leaves the title unchanged.
		/// </summary>
		private void AmpControl_FrequencyChanged(object sender, EventArgs e)
		{
			double hz;
			if (double.TryParse(sender.ToString(), out hz))
			{ 
				hz = hz / 1000;
				SetTitle(_client.AmpState().GetName() + ": " + Math.Round(hz,0) + " kHz");
			}
		}

		/// <summary>
		/// Like the other KeyValuePair handlers below, it expects the sender to be a key/value pair
		/// naming one item and ignores any other sender. The update is queued with
		/// BeginInvokeIfRequired and skipped if the child control has not been built.
		/// </summary>
		private void AmpControl_StatusChanged(object sender, EventArgs e)
		{
			layoutControl1.BeginInvokeIfRequired(new MethodInvoker(delegate
			{
				if (sender is KeyValuePair<string, string>)
				{
					var item = (KeyValuePair<string, string>)sender;

					if (statuses != null)
					{
						statuses.SetButton(item.Key, item.Value.ToBool());
					}
				}
			}));
		}
		
		private void AmpControl_MessageChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// A list change replaces a dropdown's items, while DropdownChanged further down sets its
		/// selected value.
		/// </summary>
		private void AmpControl_ListChanged(object sender, EventArgs e)
		{
			layoutControl1.BeginInvokeIfRequired(new MethodInvoker(delegate
			{
				if (sender is KeyValuePair<string, string>)
				{
					var item = (KeyValuePair<string, string>)sender;

					if (dropdowns != null)
					{
						dropdowns.SetDropdownList(item.Key, item.Value);
					}
				}
			}));
		}

		/// <summary>
		/// A range change goes to the slider's limits, while SliderChanged further down sets its
		/// position.
		/// </summary>
		private void AmpControl_RangeChanged(object sender, EventArgs e)
		{
			layoutControl1.BeginInvokeIfRequired(new MethodInvoker(delegate
			{
				if (sender is KeyValuePair<string, string>)
				{
					var item = (KeyValuePair<string, string>)sender;

					if (sliders != null)
					{
						sliders.SetSliderRange(item.Key, item.Value);
					}
				}
			}));
		}

		private void AmpControl_MeterChanged(object sender, EventArgs e)
		{
			layoutControl1.BeginInvokeIfRequired(new MethodInvoker(delegate
			{
				if (sender is KeyValuePair<string, string>)
				{
					var item = (KeyValuePair<string, string>)sender;

					if (meters != null)
					{
						meters.SetMeter(item.Key, item.Value);
					}
				}
			}));
		}

		private void AmpControl_SliderChanged(object sender, EventArgs e)
		{
			layoutControl1.BeginInvokeIfRequired(new MethodInvoker(delegate
			{
				if (sender is KeyValuePair<string, string>)
				{
					var item = (KeyValuePair<string, string>)sender;

					if (sliders != null)
					{
						sliders.SetSlider(item.Key, item.Value);
					}
				}
			}));
		}
		
		private void AmpControl_DropdownChanged(object sender, EventArgs e)
		{
			layoutControl1.BeginInvokeIfRequired(new MethodInvoker(delegate
			{
				if (sender is KeyValuePair<string, string>)
				{
					var item = (KeyValuePair<string, string>)sender;

					if (dropdowns != null)
					{
						dropdowns.SetDropdown(item.Key, item.Value);
					}
				}
			}));
		}

		private void AmpControl_ButtonChanged(object sender, EventArgs e)
		{
			layoutControl1.BeginInvokeIfRequired(new MethodInvoker(delegate
			{
				if (sender is KeyValuePair<string, string>)
				{
					var item = (KeyValuePair<string, string>)sender;

					if (buttons != null)
					{
						buttons.SetButton(item.Key, item.Value.ToBool());
					}
				}
			}));
		}

		/// <summary>
		/// Groups are added in a fixed order: faults, statuses, buttons, meters, dropdowns,
		/// sliders. The root group is vertical, so this order is the on-screen order. A group is
		/// built only when its name list is not empty. A value is pushed only when the client
		/// returns non-null for that name. At the end, the current fault is applied, which can
		/// replace the title set first.
		/// </summary>
		private void AmpControl_StateReady(object sender, EventArgs e)
		{
			layoutControl1.InvokeIfRequired(new MethodInvoker(delegate
			{
				layoutControl1.BeginUpdate();

				SetTitle(_client.AmpState().GetName());

				// Faults
				AddFaults();

				// Indicators
				var statuslist = _client.AmpState().GetStatuses();
				if (!statuslist.IsEmpty(false))
				{
					AddStatuses(statuslist);

					foreach (var status in statuslist.Split(','))
					{
						if (_client.AmpState().GetStatus(status) != null)
						{
							statuses.SetButton(status, _client.AmpState().GetStatus(status).ToBool());
						}
					}
				}

				// Switches
				var buttonlist = _client.AmpState().GetButtons();
				if (!buttonlist.IsEmpty(false))
				{
					AddButtons(buttonlist);

					foreach (var button in buttonlist.Split(','))
					{
						if (_client.AmpState().GetButton(button) != null)
						{
							buttons.SetButton(button, _client.AmpState().GetButton(button).ToBool());
						}
					}
				}

				// Meters
				var meterlist = _client.AmpState().GetMeters();
				if (!meterlist.IsEmpty(false))
				{
					AddMeters(meterlist);

					foreach (var meter in meterlist.Split(','))
					{
						if (_client.AmpState().GetMeter(meter) != null)
						{
							meters.SetMeter(meter, _client.AmpState().GetMeter(meter));
						}
					}
				}

				// Dropdowns
				var dropdownlist = _client.AmpState().GetDropdowns();
				if (!dropdownlist.IsEmpty(false))
				{
					AddDropdowns(dropdownlist);

					foreach (var dropdown in dropdownlist.Split(','))
					{
						if (_client.AmpState().GetDropdown(dropdown) != null)
						{
							// The list is set before the selection so the value being selected can
							// be among the dropdown's items.
							dropdowns.SetDropdownList(dropdown, _client.AmpState().GetDropdownList(dropdown));
							dropdowns.SetDropdown(dropdown, _client.AmpState().GetDropdown(dropdown));
						}
					}
				}

				// Settings
				var sliderlist = _client.AmpState().GetSliders();
				if (!sliderlist.IsEmpty(false))
				{
					AddSliders(sliderlist);

					foreach (var slider in sliderlist.Split(','))
					{
						if (_client.AmpState().GetSlider(slider) != null)
						{
							// The range is set before the value so the position is applied within
							// the slider's current limits.
							sliders.SetSliderRange(slider, _client.AmpState().GetSliderRange(slider));
							sliders.SetSlider(slider, _client.AmpState().GetSlider(slider));
						}
					}
				}

				// Handle the various fault states (active vs. off)
				AmpFaulted(_client.AmpState().GetFault());

				SubscribeToMouseWheel(xtraScrollableControl1.Controls);

				layoutControl1.EndUpdate();
			}));
		}

		/// <summary>
		/// The faults group always starts hidden; AmpFaulted finds it by the name "AmpGroupFaults"
		/// to show or hide it.
		/// </summary>
		void AddFaults()
		{
			faultsBox = new TextBox();
			faultsBox.Dock = DockStyle.Fill;
			faultsBox.ReadOnly = true;
			faultsBox.Multiline = true;
			faultsBox.Visible = true;
			faultsBox.CreateControl();

			var groupFaults = layoutControl1.AddGroup();
			groupFaults.GroupBordersVisible = false;
			groupFaults.AllowDrawBackground = false;
			groupFaults.AllowCustomizeChildren = false;
			groupFaults.TextVisible = false;
			groupFaults.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
			groupFaults.Name = "AmpGroupFaults";
			groupFaults.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

			var itemFaults = groupFaults.AddItem();
			itemFaults.Name = "AmpFaults";
			itemFaults.Control = faultsBox;
			itemFaults.TextVisible = false;
		}
		
		/// <summary>
		/// Each Add method creates a fresh child control and a borderless, untitled group holding
		/// it. The list is passed on unparsed.
		/// </summary>
		void AddDropdowns(string list)
		{
			if (list != null && list.Length > 0)
			{
				dropdowns = new DropdownsControl();
				dropdowns.SetDropdowns(list);
				dropdowns.DropdownChanged += Dropdowns_DropdownChanged;

				var groupDropdowns = layoutControl1.AddGroup();
				groupDropdowns.GroupBordersVisible = false;
				groupDropdowns.AllowDrawBackground = false;
				groupDropdowns.AllowCustomizeChildren = false;
				groupDropdowns.TextVisible = false;
				groupDropdowns.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
				groupDropdowns.Name = "AmpGroupDropdowns";

				var itemDropdowns = groupDropdowns.AddItem();
				itemDropdowns.Name = "AmpDropdowns";
				itemDropdowns.Control = dropdowns;
				itemDropdowns.TextVisible = false;
			}
		}

		/// <summary>
		/// The sender is a string array of name then value. Changes are sent to the client only
		/// while it reports a connection; otherwise they are dropped.
		/// </summary>
		private void Dropdowns_DropdownChanged(object sender, EventArgs e)
		{
			var item = sender as string[];

			if (item != null && _client != null && _client.IsConnected())
			{
				_client.SetDropdown(item[0], item[1]);
			}
		}

		/// <summary>
		/// No change event is wired, so meters only display values pushed from the client.
		/// </summary>
		void AddMeters(string list)
		{
			if (list != null && list.Length > 0)
			{
				// Main meters
				meters = new MetersControl();
				meters.SetMeters(list);

				var groupMeters = layoutControl1.AddGroup();
				groupMeters.GroupBordersVisible = false;
				groupMeters.AllowDrawBackground = false;
				groupMeters.TextVisible = false;
				groupMeters.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
				groupMeters.Name = "AmpGroupMeters";

				var itemMeters = groupMeters.AddItem();
				itemMeters.Name = "AmpMeters";
				itemMeters.Control = meters;
				itemMeters.TextVisible = false;
			}
		}

		void AddSliders(string list)
		{
			if (list != null && list.Length > 0)
			{
				sliders = new SlidersControl();
				sliders.Dock = DockStyle.Fill;
				sliders.SetSliders(list);
				sliders.SliderChanged += Sliders_SliderChanged;

				var groupSliders = layoutControl1.AddGroup();
				groupSliders.GroupBordersVisible = false;
				groupSliders.AllowDrawBackground = false;
				groupSliders.TextVisible = false;
				groupSliders.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
				groupSliders.Name = "AmpGroupSliders";

				var itemSliders = groupSliders.AddItem();
				itemSliders.Name = "AmpSliders";
				itemSliders.Control = sliders;
				itemSliders.TextVisible = false;
			}
		}

		/// <summary>
		/// Same name/value forwarding as the dropdown handler, for slider moves.
		/// </summary>
		private void Sliders_SliderChanged(object sender, EventArgs e)
		{
			var item = sender as string[];
			if (item != null && _client != null && _client.IsConnected())
			{
				_client.SetSlider(item[0], item[1]);
			}
		}

		void AddButtons(string list)
		{
			if (list != null && list.Length > 0)
			{
				buttons = new ButtonsControl();
				// The buttons and statuses are both set with AllowVertical false.
				buttons.AllowVertical = false;
				buttons.SetButtons(list);
				buttons.CheckButtonClicked += Buttons_CheckButtonClicked;

				var groupButtons = layoutControl1.AddGroup();
				groupButtons.GroupBordersVisible = false;
				groupButtons.AllowDrawBackground = false;
				groupButtons.TextVisible = false;
				groupButtons.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
				groupButtons.Name = "AmpGroupButtons";

				var itemButtons = groupButtons.AddItem();
				itemButtons.Name = "AmpButtons";
				itemButtons.Control = buttons;
				itemButtons.TextVisible = false;
			}
		}

		void AddStatuses(string list)
		{
			if (list != null && list.Length > 0)
			{
				statuses = new ButtonsControl();
				statuses.AllowVertical = false;
				statuses.SetButtons(list);

				var groupStatuses = layoutControl1.AddGroup();
				groupStatuses.GroupBordersVisible = false;
				groupStatuses.AllowDrawBackground = false;
				groupStatuses.TextVisible = false;
				groupStatuses.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
				groupStatuses.Name = "AmpGroupStatuses";

				var itemStatuses = groupStatuses.AddItem();
				itemStatuses.Name = "AmpStatuses";
				itemStatuses.Control = statuses;
				itemStatuses.TextVisible = false;
			}
		}

		/// <summary>
		/// Button clicks are forwarded like dropdown and slider changes, with item[1] as the value
		/// text.
		/// </summary>
		private void Buttons_CheckButtonClicked(object sender, EventArgs e)
		{
			var item = sender as string[];
			if (item != null && _client != null && _client.IsConnected())
			{
				_client.SetButton(item[0], item[1]);
			}
		}

		/// <summary>
		/// Unsubscribing is done inside try, and _client is set to null on either path, so the
		/// control ends up detached even if AmpState() throws. The UI teardown then runs under
		/// BeginUpdate/EndUpdate.
		/// </summary>
		public void DisableControl()
		{
			try
			{
				if (_client != null)
				{
					_client.AmpState().StateReady -= AmpControl_StateReady;
					_client.AmpState().Fault -= AmpControl_Fault;

					_client.AmpState().FrequencyChanged -= AmpControl_FrequencyChanged;
					_client.AmpState().ButtonChanged -= AmpControl_ButtonChanged;
					_client.AmpState().ListChanged -= AmpControl_ListChanged;
					_client.AmpState().DropdownChanged -= AmpControl_DropdownChanged;
					_client.AmpState().RangeChanged -= AmpControl_RangeChanged;
					_client.AmpState().SliderChanged -= AmpControl_SliderChanged;
					_client.AmpState().MeterChanged -= AmpControl_MeterChanged;
					_client.AmpState().MessageChanged -= AmpControl_MessageChanged;
					_client.AmpState().StatusChanged -= AmpControl_StatusChanged;

					_client = null;
				}
			}
			catch
			{
				_client = null;
			}

			layoutControl1.InvokeIfRequired(new MethodInvoker(delegate
			{
				layoutControlGroup1.BeginUpdate();

				UnsubscribeFromMouseWheel(xtraScrollableControl1.Controls);

				if (buttons != null)
				{
					buttons.Clear();
					buttons = null;
				}

				if (dropdowns != null)
				{
					dropdowns.Clear();
					dropdowns = null;
				}

				if (sliders != null)
				{
					sliders.Clear();
					sliders = null;
				}

				if (meters != null)
				{
					meters.Clear();
					meters = null;
				}

				if (statuses != null)
				{
					statuses.Clear();
					statuses = null;
				}

				if (faultsBox != null)
				{
					faultsBox.Text = "";
					faultsBox.Dispose();
					faultsBox = null;
				}

				// Removes every group added by StateReady, including the faults group, so the next
				// StateReady builds the layout from scratch.
				layoutControl1.Clear(true, true);

				layoutControlGroup1.EndUpdate();

				StopFaultBlinking();

				SetTitle("Amp");
			}));
		}

		private void SetTitle(string title)
		{
			// Runs through InvokeIfRequired on this control, so TitleChanged is raised through
			// that same path whichever thread set the title, including the fault handlers.
			this.InvokeIfRequired(new MethodInvoker(delegate
			{
				TitleChanged?.Invoke(title, EventArgs.Empty);
			}));
		}

		/// <summary>
		/// Starts from the original colour, so the first pass sets the fault colour. Over 25 passes
		/// of 200 ms, about 5 s, the colour alternates. Because the count is odd, the last pass (i
		/// = 24) also lands on the fault colour, which the final SetColor keeps. Clearing
		/// _threadFaulted at the end lets a later fault start a new flash.
		/// </summary>
		void FlashControlOnFault()
		{
			var target = originalBackColor;
			for (int i = 0; i < 25; i++)
			{
				if (target == _faultColor) { target = originalBackColor; } else { target = _faultColor; }

				SetColor(target);

				Thread.Sleep(200);
			}
			SetColor(_faultColor);
			
			_threadFaulted = null;
		}
		
		/// <summary>
		/// While a flash is running, further faults do not restart it.
		/// </summary>
		void StartFaultBlinking()
		{
			if (_threadFaulted == null)
			{
				_threadFaulted = new Thread(FlashControlOnFault);
				_threadFaulted.IsBackground = true;
				_threadFaulted.Start();
			}
		}

		/// <summary>
		/// Always restores originalBackColor, even when no thread was running, so a fault colour
		/// left after a flash ends is cleared too.
		/// </summary>
		void StopFaultBlinking()
		{
			if (_threadFaulted != null && _threadFaulted.IsAlive)
			{
				_threadFaulted.Abort();
			}

			_threadFaulted = null;
			
			SetColor(originalBackColor);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Nests layoutControl1 inside xtraScrollableControl1, which fills this control, so the
		/// layout's height sets the vertical scroll range that OnMouseWheel moves through.
		/// </summary>
		private void InitializeComponent()
		{
			this.xtraScrollableControl1 = new DevExpress.XtraEditors.XtraScrollableControl();
			this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
			this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
			this.xtraScrollableControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
			this.SuspendLayout();
			// 
			// xtraScrollableControl1
			// 
			this.xtraScrollableControl1.AllowTouchScroll = true;
			this.xtraScrollableControl1.Controls.Add(this.layoutControl1);
			this.xtraScrollableControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xtraScrollableControl1.FireScrollEventOnMouseWheel = true;
			this.xtraScrollableControl1.Location = new System.Drawing.Point(0, 0);
			this.xtraScrollableControl1.Margin = new System.Windows.Forms.Padding(0);
			this.xtraScrollableControl1.Name = "xtraScrollableControl1";
			this.xtraScrollableControl1.Size = new System.Drawing.Size(180, 113);
			this.xtraScrollableControl1.TabIndex = 0;
			// 
			// layoutControl1
			// 
			this.layoutControl1.AutoScroll = false;
			this.layoutControl1.AutoSize = true;
			this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.layoutControl1.Location = new System.Drawing.Point(0, 0);
			this.layoutControl1.Name = "layoutControl1";
			this.layoutControl1.Root = this.layoutControlGroup1;
			this.layoutControl1.Size = new System.Drawing.Size(180, 20);
			this.layoutControl1.TabIndex = 0;
			this.layoutControl1.Text = "layoutControl1";
			// 
			// layoutControlGroup1
			// 
			this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
			this.layoutControlGroup1.GroupBordersVisible = false;
			this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
			this.layoutControlGroup1.Name = "layoutControlGroup1";
			this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
			this.layoutControlGroup1.Size = new System.Drawing.Size(180, 20);
			this.layoutControlGroup1.TextVisible = false;
			// 
			// AmpControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.xtraScrollableControl1);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "AmpControl";
			this.Size = new System.Drawing.Size(180, 113);
			this.xtraScrollableControl1.ResumeLayout(false);
			this.xtraScrollableControl1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
