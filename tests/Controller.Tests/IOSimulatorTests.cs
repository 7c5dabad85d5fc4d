/*
 * Exercises the I/O simulator control and its helpers against a new station and virtual controller
 * built for each test. The constructor creates the station and wraps the simulator in a tool
 * window registered with the UI environment. Dispose closes the form and window and clears the
 * active project, so no signals, undo steps or controllers carry over to the next test. Show puts
 * the window on a form once and repoints the simulator with SetController, and Shown reads the
 * buttons back from the two layout panels. Configure writes a device and its signals into the
 * controller's EIO configuration before the system starts. The later tests drive the list editor,
 * the virtual signal page and the row view models directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.UI.Controller;
using ValleTia.Controller;
using Xunit;

namespace Controller.Tests
{
	/// <summary>The I/O simulator. Nothing in the plug-in opens it: the host shows the public IOSimulator
	/// control in a tool window once a station is open and points it at a system with SetController.</summary>
	public class IOSimulatorTests : IDisposable
	{
		readonly Station _station;
		readonly RsIrc5Controller _c;
		readonly IOSimulator _sim;
		readonly ToolWindow _window;
		/// <summary>
		/// Null until the first Show creates it and reused after that, which is why Dispose uses a
		/// null-conditional call.
		/// </summary>
		Form _form;

		public IOSimulatorTests()
		{
			// Every test gets a fresh project, with the station returned and its controller handed
			// out.
			_station = Host.NewStation(out _c);
			_sim = new IOSimulator();
			_window = new ToolWindow("IOSimulator", _sim);
			UIEnvironment.Windows.Add(_window);
		}

		public void Dispose()
		{
			_form?.Dispose();
			_window.Close();
			// Dropping the active project removes the station, so later tests start without its
			// signals, undo history or controller.
			Project.ActiveProject = null;
		}

		void Show(ProjectObject system)
		{
			// Only the first call creates the form. Later calls only switch the controller, which
			// is how a second Show picks up a controller after it has started.
			_form = _form ?? WindowSteps.Show(_window);
			_sim.SetController(system);
			// Five passes of the message loop let the simulator's queued updates run before the
			// assertions read its controls.
			for (int i = 0; i < 5; i++)
				Application.DoEvents();
		}

		/// <summary>The signal buttons shown, inputs then outputs, by signal name.</summary>
		Dictionary<string, Control> Shown() =>
			new[] { "tableLayoutPanel1", "tableLayoutPanel2" }.SelectMany(t => WindowSteps.Field<TableLayoutPanel>(_sim, t).Controls.Cast<Control>()).ToDictionary(c => c.Name);

		/// <summary>Device d1 with the given signals (name, type, bits), in the controller's EIO configuration.</summary>
		void Configure(params (string Name, string Type, string Map)[] signals)
		{
			var cfg = VcManager.GetConfiguration(_c);
			// The device is written before its signals because each signal's Device attribute
			// names d1. Each call is waited on so the writes happen in order, for example ("sdi2",
			// "DI", "1") gives input sdi2 on d1 at bit 1.
			cfg.SetAttributeValue("EIO", "EIO_DEVICE", "d1", "Network", "Local").Wait();
			foreach (var s in signals)
			{
				cfg.SetAttributeValue("EIO", "EIO_SIGNAL", s.Name, "SignalType", s.Type).Wait();
				cfg.SetAttributeValue("EIO", "EIO_SIGNAL", s.Name, "Device", "d1").Wait();
				cfg.SetAttributeValue("EIO", "EIO_SIGNAL", s.Name, "DeviceMap", s.Map).Wait();
			}
		}

		[Fact]
		public void Station_signals_are_shown_and_a_click_sets_the_input_in_one_undo_step()
		{
			_station.IOSignals.Add(new IOSignal("di1", IOSignalType.DigitalInput));
			_station.IOSignals.Add(new IOSignal("do1", IOSignalType.DigitalOutput));
			Show(_station);
			// With the station as the source, the caption is the station-signals text rather than
			// one naming a controller.
			Assert.Equal(ControllerResource.StationSignals, _window.Caption);
			var shown = Shown();
			Assert.Equal(new[] { "di1", "do1" }, shown.Keys.OrderBy(k => k));

			// Counting undo steps before the click proves that the click records exactly one step.
			int steps = Project.UndoContext.UndoSteps.Count;
			((Button)shown["di1"]).PerformClick();
			Assert.Equal(1, _station.IOSignals["di1"].Value);
			Assert.Equal(steps + 1, Project.UndoContext.UndoSteps.Count);

			// Setting the output on the model side checks that the button follows the signal, and
			// not only the other way round.
			_station.IOSignals["do1"].Value = 1;
			Assert.Equal(1, ((DigitalButton)shown["do1"]).Value);
		}

		[Fact]
		public void A_controller_shows_its_unit_signals_once_started_writes_through_it_and_disables_locked_ones()
		{
			// The two inputs sit at bits 0 and 1 of d1 and the output at bit 0. The controller is
			// then shut down, so the first Show keeps the signal panel hidden.
			Configure(("sdi1", "DI", "0"), ("sdi2", "DI", "1"), ("sdo1", "DO", "0"));
			StationVCManager.ShutdownController(_c);
			Show(_c);
			Assert.False(WindowSteps.Field<Panel>(_sim, "panelIOs").Visible);

			WindowSteps.StartVc(_c);
			// Locking sdi2 on the connection before the second Show is what disables its button.
			_c.GetControllerConnection().IO.LockedSignals.Add("sdi2");
			Show(_c);
			Assert.Equal(string.Format(ControllerResource.IOSIM_SIGNALS, _c.Name), _window.Caption);
			var shown = Shown();
			// Only names beginning with s are compared, which keeps the check to the configured
			// signals among whatever else is shown.
			Assert.Equal(new[] { "sdi1", "sdi2", "sdo1" }, shown.Keys.Where(k => k.StartsWith("s")).OrderBy(k => k));
			Assert.False(shown["sdi2"].Enabled);

			((Button)shown["sdi1"]).PerformClick();
			// One loop pass lets the click's write through the connection come back, so both the
			// controller value and the button read 1.
			Application.DoEvents();
			Assert.Equal(1u, _c.GetControllerConnection().IO.Values["sdi1"].DigitalValue);
			Assert.Equal(1, ((DigitalButton)shown["sdi1"]).Value);
		}

		[Fact]
		public void Range_pages_count_unit_bits_from_zero_and_signals_of_a_type_from_one()
		{
			// Seventeen inputs, di0 to di16, mapped to bits 0 to 16, which is one more than a page
			// of 16.
			Configure(Enumerable.Range(0, 17).Select(i => ("di" + i, "DI", i.ToString())).ToArray());
			WindowSteps.StartVc(_c);
			Show(_c);
			var range = WindowSteps.Field<ComboBox>(_sim, "comboBoxRange");
			// With the default filter, pages are unit bit ranges counted from zero. Bit 16
			// therefore needs a second page, "16-31", and choosing it shows only di16.
			Assert.Equal(new object[] { ControllerResource.IOSIM_RANGE_ALL, "0-15", "16-31" }, range.Items.Cast<object>());
			Assert.Equal(16, Shown().Count);
			range.SelectedIndex = 2;
			Application.DoEvents();
			Assert.Equal(new[] { "di16" }, Shown().Keys);

			// Filter type index 3 counts the signals of one type from one. The same 17 inputs
			// become "1-16" and "17-32", and the last page holds a single signal.
			WindowSteps.Field<ComboBox>(_sim, "comboBoxFilterType").SelectedIndex = 3;
			Application.DoEvents();
			Assert.Equal(new object[] { ControllerResource.IOSIM_RANGE_ALL, "1-16", "17-32" }, range.Items.Cast<object>());
			Assert.Equal(16, Shown().Count);
			range.SelectedIndex = 2;
			Application.DoEvents();
			Assert.Single(Shown());
		}

		[Fact]
		public void Edited_user_list_is_stored_on_the_controller_and_filters_the_signals()
		{
			Configure(("sdi1", "DI", "0"), ("sdi2", "DI", "1"));
			WindowSteps.StartVc(_c);
			Show(_c);
			// Filter type index 2 is chosen before editing, and afterwards the filter combo is
			// expected to hold the new list L1.
			WindowSteps.Field<ComboBox>(_sim, "comboBoxFilterType").SelectedIndex = 2;
			Application.DoEvents();

			// The dialog is modal: a timer running inside its loop plays the user.
			var user = new Timer { Interval = 50 };
			user.Tick += (sender, e) =>
			{
				// The timer ticks until the modal dialog exists, then stops first so the steps run
				// once. It names the list L1, adds it, checks item 1 (sdi2) and confirms.
				var dialog = Application.OpenForms.OfType<EditSignalLists>().FirstOrDefault();
				if (dialog == null)
					return;
				user.Stop();
				WindowSteps.Field<ComboBox>(dialog, "comboBoxLists").Text = "L1";
				WindowSteps.Field<Button>(dialog, "buttonAdd").PerformClick();
				WindowSteps.Field<CheckedListBox>(dialog, "checkedListBoxSignals").SetItemChecked(1, true);
				WindowSteps.Field<Button>(dialog, "buttonOK").PerformClick();
			};
			user.Start();
			// PerformClick blocks inside the modal loop until the timer presses OK, and only then
			// is the timer disposed.
			WindowSteps.Field<Button>(_sim, "buttonEditLists").PerformClick();
			user.Dispose();
			for (int i = 0; i < 5; i++)
				Application.DoEvents();

			// The list is stored on the controller as name:signals, so L1 with sdi2 checked
			// becomes "L1:sdi2", recorded as an edit-lists undo step.
			Assert.Equal("L1:sdi2", _c.Attributes["UserSignalLists"]);
			Assert.Equal(ControllerResource.IOSIM_EDIT_LISTS, Project.UndoContext.UndoSteps.Last());
			Assert.Equal("L1", WindowSteps.Field<ComboBox>(_sim, "comboBoxFilter").SelectedItem);
			Assert.Equal(new[] { "sdi2" }, Shown().Keys);
		}

		[Fact]
		public void Signal_list_editor_parses_the_stored_lists_and_edits_only_the_selected_list()
		{
			using (var dialog = new EditSignalLists(new[] { "x", "y", "z" }))
			{
				dialog.Show();
				// Lists are split by |, with the name before the colon and the signal names split
				// by spaces. The entry with no colon and the second A are dropped, the first A is
				// kept, and the first list is selected.
				dialog.AllLists = "A:x y|no list|A:z|B:";
				Assert.Equal("A:x y|B:", dialog.AllLists);
				Assert.Equal("A", dialog.SelectedList);

				var lists = WindowSteps.Field<ComboBox>(dialog, "comboBoxLists");
				var add = WindowSteps.Field<Button>(dialog, "buttonAdd");
				// None of these names is added. "C:D" and "E|F" contain the separators and "A"
				// already exists, so AllLists stays the same.
				foreach (string name in new[] { "C:D", "E|F", "A" })
				{
					lists.Text = name;
					add.PerformClick();
				}
				Assert.Equal("A:x y|B:", dialog.AllLists);

				var signals = WindowSteps.Field<CheckedListBox>(dialog, "checkedListBoxSignals");
				// Unchecking item 1 (y) edits only list A. Switching to B shows B's own empty
				// checks, and checking item 2 (z) edits only B, which gives "A:x|B:z".
				signals.SetItemChecked(1, false);
				dialog.SelectedList = "B";
				Assert.Empty(signals.CheckedItems);
				signals.SetItemChecked(2, true);
				Assert.Equal("A:x|B:z", dialog.AllLists);

				// Removing deletes the selected list B and selects A again.
				WindowSteps.Field<Button>(dialog, "buttonRemove").PerformClick();
				Assert.Equal("A:x", dialog.AllLists);
				Assert.Equal("A", dialog.SelectedList);
			}
		}

		[Fact]
		public void Virtual_signal_page_applies_added_and_removed_signals_to_the_station_in_one_undo_step()
		{
			// DigitalSignal1 already exists, so the added digital signal is expected to be named
			// DigitalSignal2 and the analog one AnalogSignal1.
			_station.IOSignals.Add(new IOSignal("DigitalSignal1", IOSignalType.DigitalInput));
			_station.IOSignals.Add(new IOSignal("ai1", IOSignalType.AnalogInput));
			using (var page = new VirtualSignalControl())
			using (var form = new Form())
			{
				form.Controls.Add(page);
				form.Show();
				page.Station = _station;
				WindowSteps.Field<Button>(page, "buttonAddDigital").PerformClick();
				WindowSteps.Field<Button>(page, "buttonAddAnalog").PerformClick();
				page.SelectedSignal = "ai1";
				WindowSteps.Field<Button>(page, "buttonRemove").PerformClick();
				// Adds and removes stay pending on the page until Apply. CanApply reports them and
				// goes false once they are applied.
				Assert.True(page.CanApply);

				int steps = Project.UndoContext.UndoSteps.Count;
				// One Apply adds both new signals and removes ai1 as a single undo step.
				Assert.True(page.Apply());
				Assert.Equal(new[] { "AnalogSignal1", "DigitalSignal1", "DigitalSignal2" }, _station.IOSignals.Select(s => s.Name).OrderBy(n => n));
				Assert.Equal(IOSignalType.DigitalInput, _station.IOSignals["DigitalSignal2"].SignalType);
				Assert.Equal(IOSignalType.AnalogInput, _station.IOSignals["AnalogSignal1"].SignalType);
				Assert.Equal(steps + 1, Project.UndoContext.UndoSteps.Count);
				Assert.False(page.CanApply);
			}
		}

		[Fact]
		public void Station_signal_row_follows_its_own_signal_and_restores_a_refused_value()
		{
			var di = new IOSignal("di1", IOSignalType.DigitalInput);
			var other = new IOSignal("di2", IOSignalType.DigitalInput);
			_station.IOSignals.Add(di);
			_station.IOSignals.Add(other);
			// The row is bound only to di1. Each notification records the row's value at that
			// moment.
			var row = new VmVirtualIOSignal(di);
			var changes = new List<string>();
			row.PropertyChanged += (sender, e) => changes.Add(row.Value);
			// The value is set before Subscribe, so Subscribe itself reads it and announces "1".
			di.Value = 1;
			Assert.True(row.Subscribe(true));
			Assert.Equal(new[] { "1" }, changes);

			// A change to di2 must not notify this row, so only di1's change to 0 is recorded.
			other.Value = 1;
			di.Value = 0;
			Assert.Equal(new[] { "1", "0" }, changes);

			row.Value = "1";
			Assert.Equal(1, di.Value);
			// With di1 read-only, writing "0" is refused. The signal keeps 1 and the row announces
			// that kept value again.
			di.ReadOnly = true;
			row.Value = "0";
			Assert.Equal(1, di.Value);
			Assert.Equal("1", changes.Last());

			// After unsubscribing, changes to the signal no longer reach the row, which keeps
			// showing "1".
			row.Subscribe(false);
			di.ReadOnly = false;
			di.Value = 0;
			Assert.Equal("1", row.Value);
		}

		[Fact]
		public void Controller_signal_row_reads_on_subscribe_follows_writes_and_writes_only_numbers()
		{
			// sdi1 is an input at bit 0 and sao1 an analog output at bit 1, both on d1.
			Configure(("sdi1", "DI", "0"), ("sao1", "AO", "1"));
			WindowSteps.StartVc(_c);
			var conn = _c.GetControllerConnection();
			// The view models are built straight from the connection, a signal object and the
			// retained signal configuration, without the simulator control.
			var config = conn.GetRetained().IOConfiguration.Result;
			var digital = new VmIOSignal(conn, new RobIOSignalObject("sdi1"), config.GetSignal("sdi1"), string.Empty);
			var analog = new VmIOSignal(conn, new RobIOSignalObject("sao1"), config.GetSignal("sao1"), string.Empty);
			// The value is written before subscribing, so the read during Subscribe alone must
			// give "1".
			conn.IO.WriteIOSignal("sdi1", default(RobIOSignalWriteMode), new RobIOSignalValue { IsDigital = true, DigitalValue = 1 }, null, false, false).Wait();
			digital.Subscribe(true).Wait();
			analog.Subscribe(true).Wait();
			Assert.Equal("1", digital.Value);

			// A later write through the connection reaches the subscribed row without another
			// read.
			conn.IO.WriteIOSignal("sdi1", default(RobIOSignalWriteMode), new RobIOSignalValue { IsDigital = true, DigitalValue = 0 }, null, false, false).Wait();
			Assert.Equal("0", digital.Value);

			// "2.5" parses as a number, so it is written as the analog value and shown back
			// unchanged.
			analog.Value = "2.5";
			Assert.Equal(2.5f, conn.IO.Values["sao1"].AnalogValue);
			Assert.Equal("2.5", analog.Value);
			var announced = new List<string>();
			digital.PropertyChanged += (sender, e) => announced.Add(digital.Value);
			// "on" is not a number, so nothing is written. sdi1 stays 0 and the row announces its
			// unchanged value once.
			digital.Value = "on";
			Assert.Equal(new[] { "0" }, announced);
			Assert.Equal(0u, conn.IO.Values["sdi1"].DigitalValue);
		}
	}
}
