/*
 * Tests the controller pane in the status bar and the popup it opens. WaitForColour pumps the
 * message loop so the pane's mode poll can run, then returns the colour reached, or the last
 * colour seen after five seconds, so a failing assertion shows the actual colour. Popup finds the
 * status control among the main window's controls. Dispose removes it and drops the project so the
 * next test starts without either.
 */
using System;
using System.Diagnostics;
using System.Drawing;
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
	/// <summary>The status bar beyond StartTests: the pane's colours from the polled operating modes, and its popup.</summary>
	public class StatusBarTests : IDisposable
	{
		static StatusBarPane Pane => UIEnvironment.StatusBar.Panes.Single();

		static ControllerStatusControl Popup =>
			((Form)UIEnvironment.MainWindow).Controls.OfType<ControllerStatusControl>().SingleOrDefault();

		/// <summary>The popup's rows: controller name and state.</summary>
		static string[] Rows() =>
			Popup.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();

		/// <summary>Lets the pane's once-a-second mode poll run until the colour is reached (or 5 s pass).</summary>
		static Color WaitForColour(Color colour)
		{
			var clock = Stopwatch.StartNew();
			// DoEvents lets the poll's messages run on this thread, and the 20 ms sleep keeps the
			// loop from spinning.
			while (Pane.BackColor != colour && clock.ElapsedMilliseconds < 5000)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return Pane.BackColor;
		}

		public void Dispose()
		{
			Popup?.Parent.Controls.Remove(Popup);
			Project.ActiveProject = null;
		}

		[Fact]
		public void Pane_is_green_only_with_all_controllers_started_in_auto_yellow_with_one_rule_kept_else_red()
		{
			Host.NewStation(out RsIrc5Controller c);
			var vc = WindowSteps.StartVc(c);
			vc.SetModeSelector(LgVCMode.lgVCMode_Auto);
			Assert.Equal(Color.MediumSeaGreen, WaitForColour(Color.MediumSeaGreen));
			// The text counts started controllers over all controllers, here 1/1.
			Assert.Equal(ControllerResource.CTRL_STATUS + "1/1", Pane.Text);

			// Manual reduced mode turns the pane yellow.
			vc.SetModeSelector(LgVCMode.lgVCMode_ManualReduced);
			Assert.Equal(Color.Yellow, WaitForColour(Color.Yellow));

			StationVCManager.ShutdownController(c);
			Assert.Equal(Color.Tomato, WaitForColour(Color.Tomato));
			// After shutdown the pane turns red and the count drops to 0/1.
			Assert.Equal(ControllerResource.CTRL_STATUS + "0/1", Pane.Text);
		}

		[Fact]
		public void Popup_opened_by_an_added_controller_closes_once_all_are_started_but_one_opened_by_a_click_stays()
		{
			var station = Host.NewStation(out RsIrc5Controller first);
			// Any popup left from building the station is removed, so the next check sees only the
			// popup opened by adding the second controller.
			Popup?.Parent.Controls.Remove(Popup);
			var second = ControllerHelper.CreateController(station, first.SystemPath + "b");
			System.IO.Directory.CreateDirectory(second.SystemPath);
			Assert.Equal(new[] { "System1: " + ControllerResource.VCStarted, "System1b: " + ControllerResource.VCStopped }, Rows());

			// Once the second controller starts and all are running, the popup opened by the add
			// closes by itself.
			WindowSteps.StartVc(second);
			Assert.Null(Popup);

			Pane.PerformClick();
			WindowSteps.StartVc(first);
			// A popup opened by a click stays open after a controller starts.
			Assert.NotNull(Popup);
			((LgVCHelperClass)StationVCManager.GetVCHelper(first)).OnSystemFailure();
			// After the first controller's system failure, a click closes the popup and the next
			// click reopens it, with the failure shown in the first row.
			Pane.PerformClick();
			Assert.Null(Popup);
			Pane.PerformClick();
			Assert.Equal("System1: " + ControllerResource.SysFail, Rows()[0]);
		}
	}
}
