/*
 * Tests the operator window opened for each added controller while Rapid.ShowOperatorWindow is
 * set, and the TP control inside it. TP events are fed straight into the virtual controller
 * helper, and its recorded completions are read back. The constructor builds a station, starts the
 * controller and turns the option on; Dispose turns it off and drops the project, which closes any
 * remaining windows. Open shows a window on a form and returns its message list and tab control.
 * All walks the control tree recursively so Button can find a prompt's button by its text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Interop.LgVCHelper;
using ValleTia.Controller;
using Xunit;

namespace Controller.Tests
{
	/// <summary>The operator window, opened for each controller the station manager adds while option
	/// Rapid.ShowOperatorWindow is set; its TPControl answers the controller's TP instructions.</summary>
	public class OperatorWindowTests : IDisposable
	{
		/// <summary>
		/// The task name T_ROB1 shown in messages and on prompt tabs is taken from this URL, and
		/// each completion is keyed by it.
		/// </summary>
		const string Url = "/RAPID/TP/T_ROB1/1";

		static OperatorWindow[] Windows => UIEnvironment.Windows.OfType<OperatorWindow>().ToArray();

		readonly RsIrc5Controller _c;
		readonly LgVCHelperClass _vc;

		public OperatorWindowTests()
		{
			Host.NewStation(out _c);
			_vc = WindowSteps.StartVc(_c);
			Options.SetValue("RobotStudio", "Rapid.ShowOperatorWindow", true);
		}

		public void Dispose()
		{
			Options.SetValue("RobotStudio", "Rapid.ShowOperatorWindow", false);
			Project.ActiveProject = null;
		}

		/// <summary>The window's TP control shown as the host shows it: the messages and the tabs.</summary>
		static (TPControl tp, ListBox messages, TabControl tabs, Form form) Open(OperatorWindow window)
		{
			var tp = (TPControl)window.Control;
			return (tp, WindowSteps.Field<ListBox>(tp, "listBox1"), WindowSteps.Field<TabControl>(tp, "tabControl1"), WindowSteps.Show(window));
		}

		static System.Collections.Generic.IEnumerable<Control> All(Control c) =>
			c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

		static Button Button(Control page, string text) => All(page).OfType<Button>().Single(b => b.Text == text);

		[Fact]
		public void Added_controller_gets_an_operator_window_that_prints_and_answers_a_function_key_read()
		{
			// Subscribing the controller opens its window while the option is on.
			WindowSteps.Subscribe(_c);
			var window = Windows.Single();
			Assert.Equal("System1: " + ControllerResource.OperatorWindow, window.Caption);
			Assert.Equal(UIEnvironment.Windows["Output"].DockStyle, window.DockStyle);
			var (tp, messages, tabs, form) = Open(window);
			using (form)
			{
				// A print is appended to the messages as the task name, an arrow and the text.
				_vc.OnTPInstruction(TPEventType.TP_INSTRUCTION, "TPPrint", "Hello", Url);
				Assert.Equal("T_ROB1 -> Hello", messages.Items.Cast<string>().Last());

				// A function-key read opens a tab for the task. Pressing the second key answers
				// Result 2 at this URL, closes the tab and echoes the key's text.
				_vc.OnTPInstruction(TPEventType.TP_READ, "TPReadFK", "text=\"Go on?\"|fk1=\"Yes\"|fk2=\"No\"", Url);
				var page = tabs.SelectedTab;
				Assert.Equal("T_ROB1", page.Text);
				Button(page, "No").PerformClick();

				var answer = _vc.TPCompletions.Single();
				Assert.Equal(Url, answer.Key);
				Assert.Equal(new[] { "Result", "2" }, answer.Value);
				Assert.DoesNotContain(page, tabs.TabPages.Cast<TabPage>());
				Assert.Equal("T_ROB1 -> No", messages.Items.Cast<string>().Last());
			}
		}

		[Fact]
		public void Windows_open_only_with_the_option_and_close_with_their_controller_or_the_project()
		{
			var station = Station.ActiveStation;
			var b = ControllerHelper.CreateController(station, _c.SystemPath + "b");
			var d = ControllerHelper.CreateController(station, _c.SystemPath + "d");
			// With the option off, _c gets no window. With it on, b and d each get one, listed in
			// subscription order.
			Options.SetValue("RobotStudio", "Rapid.ShowOperatorWindow", false);
			WindowSteps.Subscribe(_c);
			Assert.Empty(Windows);

			Options.SetValue("RobotStudio", "Rapid.ShowOperatorWindow", true);
			WindowSteps.Subscribe(b);
			WindowSteps.Subscribe(d);
			Assert.Equal(new[] { b, d }, Windows.Select(w => ((TPControl)w.Control).Controller));

			// Removing b from the station closes only b's window, and clearing the project closes
			// the rest.
			StationVCManager.RemoveControllerFromStation(b);
			Assert.Same(d, ((TPControl)Windows.Single().Control).Controller);
			Project.ActiveProject = null;
			Assert.Empty(Windows);
		}

		[Fact]
		public void Dialog_prompts_send_only_valid_answers_and_keep_the_prompt_open_otherwise()
		{
			WindowSteps.Subscribe(_c);
			var (tp, messages, tabs, form) = Open(Windows.Single());
			using (form)
			{
				// The = inside the quoted header stays part of the value, so the label reads a=b.
				_vc.OnTPInstruction(TPEventType.TP_READ, "INumEntry", "header=\"a=b\"|message=\"Speed?\"|initvalue=\"1\"", Url);
				var page = tabs.SelectedTab;
				Assert.Contains(All(page).OfType<Label>(), l => l.Text == "a=b");
				var entry = All(page).OfType<TextBox>().Single();
				// A non-number keeps the prompt open and sends nothing. 2.5 written in the current
				// culture is sent as Result 2.5.
				entry.Text = "fast";
				Button(page, ControllerResource.Ok).PerformClick();
				Assert.Empty(_vc.TPCompletions);
				entry.Text = 2.5.ToString(System.Globalization.CultureInfo.CurrentCulture);
				Button(page, ControllerResource.Ok).PerformClick();
				Assert.Equal(new[] { "Result", "2.5" }, _vc.TPCompletions.Last().Value);

				// Ok with nothing selected sends nothing. Selecting index 1 answers Result 2, so
				// list answers count from one.
				_vc.OnTPInstruction(TPEventType.TP_READ, "IListView", "listitems=\"a;b;c\"", Url);
				page = tabs.SelectedTab;
				Button(page, ControllerResource.Ok).PerformClick();
				Assert.Single(_vc.TPCompletions);
				All(page).OfType<ListBox>().Single().SelectedIndex = 1;
				Button(page, ControllerResource.Ok).PerformClick();
				Assert.Equal(new[] { "Result", "2" }, _vc.TPCompletions.Last().Value);

				// Message box buttons also answer by their position counted from one, so Retry
				// gives 2. Each answered prompt removed its tab, leaving one.
				_vc.OnTPInstruction(TPEventType.TP_READ, "IMessageBox", "buttons=\"Abort;Retry\"", Url);
				Button(tabs.SelectedTab, "Retry").PerformClick();
				Assert.Equal(new[] { "Result", "2" }, _vc.TPCompletions.Last().Value);
				Assert.Single(tabs.TabPages);
			}
		}

		[Fact]
		public void Unsupported_reads_are_answered_at_once_a_close_drops_the_prompt_and_erase_clears()
		{
			WindowSteps.Subscribe(_c);
			var (tp, messages, tabs, form) = Open(Windows.Single());
			using (form)
			{
				// UIShow is answered at once with Status 0, and TPReadStr with Result 0 plus a
				// not-supported message, so neither leaves a tab open.
				_vc.OnTPInstruction(TPEventType.TP_READ, "UIShow", "", Url);
				Assert.Equal(new[] { "Status", "0" }, _vc.TPCompletions.Last().Value);
				_vc.OnTPInstruction(TPEventType.TP_READ, "TPReadStr", "", Url);
				Assert.Equal(new[] { "Result", "0" }, _vc.TPCompletions.Last().Value);
				Assert.Equal("T_ROB1 -> " + string.Format(ControllerResource.TP_NOT_SUPPORTED, "TPReadStr"), messages.Items.Cast<string>().Last());

				_vc.OnTPInstruction(TPEventType.TP_READ, "TPReadNum", "text=\"n?\"", Url);
				Assert.Equal(2, tabs.TabPages.Count);
				// The close removes the open TPReadNum tab without adding a completion, so the
				// count stays at 2.
				_vc.OnTPInstruction(TPEventType.TP_CLOSE, "", "", Url);
				Assert.Single(tabs.TabPages);
				Assert.Equal(2, _vc.TPCompletions.Count);

				// TPErase empties the message list.
				_vc.OnTPInstruction(TPEventType.TP_INSTRUCTION, "TPErase", "", Url);
				Assert.Empty(messages.Items);
			}
		}
	}
}
