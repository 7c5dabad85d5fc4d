// Host example: plays the host program's part and no more. It creates the host stand-in's main
// window and the station described by a small XML file, loads the plug-in, calls its entry
// (reporting a refusal as a host would), runs one command id through the command bar (update,
// then execute) and prints what the plug-in did.
// Usage: mono HostExample.exe <station.xml> [<command id>]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using ValleTia.GUISupport;

static class Program
{
	[STAThread]
	static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: HostExample.exe <station.xml> [<command id>]");
			return 2;
		}
		var mainWindow = new Form { Text = "Host" };
		UIEnvironment.MainWindow = mainWindow;
		// Host parts the plug-in places its own controls into.
		UIEnvironment.CommandBarControls.Add(new CommandBarCustomControl("ProcessTimerReference"));
		UIEnvironment.GetContextMenu(typeof(RsIrc5Controller)).Controls.Add(CommandBarPopup.FromID("MenuControllerRestart"));
		UIEnvironment.Windows.Add(new Window("Output"));

		string plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Controller.exe");
		var entry = Assembly.LoadFrom(plugin).GetType("ValleTia.Controller.ControllerAddin", true);
		try
		{
			entry.GetMethod("AddinMain").Invoke(null, new object[] { (uint)System.Diagnostics.Process.GetCurrentProcess().Id });
			Console.WriteLine("Plug-in started.");
		}
		catch (TargetInvocationException ex)
		{
			Console.WriteLine("Plug-in start refused: " + ex.InnerException.Message);
			if (Environment.GetEnvironmentVariable("HOST_TRACE") != null) Console.WriteLine(ex.InnerException);
		}
		// As a host does, the station is opened after the plug-ins have started.
		Project.ActiveProject = LoadStation(Path.GetFullPath(args[0]));
		Console.WriteLine("Registered commands: " + string.Join(", ",
			UIEnvironment.CommandBarControls.OfType<CommandBarButton>().Where(b => b.IsHandled).Select(b => b.Id)));

		if (args.Length > 1)
		{
			var button = CommandBarButton.FromID(args[1]);
			var ui = button.UpdateUI();
			Console.WriteLine("Command " + args[1] + (button.IsHandled ? "" : " (no handler)") + ": " + (ui.Enabled ? "enabled" : "disabled"));
			if (ui.Enabled)
			{
				var done = button.Execute();
				while (!done.IsCompleted)
					Application.DoEvents();
				Console.WriteLine("Command " + args[1] + ": " + (done.IsFaulted ? "failed: " + done.Exception.InnerException.Message : "done"));
			}
		}
		// Let queued UI work (timers, posted calls) run once.
		Application.DoEvents();

		foreach (string dialog in HostDialogs.Shown)
			Console.WriteLine("Dialog shown: " + dialog);
		foreach (Window window in UIEnvironment.Windows.Where(w => w.Id != "Output"))
			Console.WriteLine("Window open: " + window.Caption);
		var station = Station.ActiveStation;
		foreach (RsIrc5Controller controller in station.Irc5Controllers)
			Console.WriteLine("Controller " + controller.Name + " (" + controller.SystemState + "), tasks: "
				+ string.Join(", ", controller.Tasks.Select(t => t.Name)));
		foreach (StatusBarPane pane in UIEnvironment.StatusBar.Panes)
			Console.WriteLine("Status bar: " + pane.Text);
		foreach (LogMessage message in Logger.Messages)
			Console.WriteLine("Log: " + message.Text);
		return 0;
	}

	/// <summary>&lt;Station Name&gt; with &lt;Controller SystemPath&gt;, its &lt;Task Name&gt;s and their
	/// &lt;MechanicalUnit Name Mechanism&gt;s; each unit's robot is a station mechanism of that name.
	/// A system folder that does not exist yet is made with that configuration.</summary>
	static Station LoadStation(string file)
	{
		var xml = XDocument.Load(file).Root;
		var station = new Station { Name = (string)xml.Attribute("Name") };
		foreach (var c in xml.Elements("Controller"))
		{
			string systemPath = Path.Combine(Path.GetDirectoryName(file), (string)c.Attribute("SystemPath"));
			if (!File.Exists(Path.Combine(systemPath, SystemInfo.FileName)))
				NewSystem(c, systemPath);
			var controller = ControllerHelper.CreateController(station, systemPath);
			controller.Name = Path.GetFileName(systemPath);
			foreach (var t in c.Elements("Task"))
			{
				var task = new RsTask { Name = (string)t.Attribute("Name") };
				ControllerHelper.AddTaskToController(controller, task);
				foreach (var u in t.Elements("MechanicalUnit"))
				{
					var mechanism = new Mechanism { Name = (string)u.Attribute("Mechanism"), ModelName = (string)u.Attribute("Mechanism"), MechanismType = MechanismType.Robot };
					station.GraphicComponents.Add(mechanism);
					controller.MechanicalUnits.Add(new RsMechanicalUnit { Name = (string)u.Attribute("Name"), Mechanism = mechanism, Task = task });
				}
			}
		}
		return station;
	}

	static void NewSystem(XElement c, string systemPath)
	{
		var system = new SystemInfo { SystemId = Guid.NewGuid().ToString(), SystemName = Path.GetFileName(systemPath) };
		foreach (var t in c.Elements("Task"))
		{
			string task = (string)t.Attribute("Name"), group = task.ToLowerInvariant();
			system.Configuration.Tasks.Add(new VcConfigurationData.CfgTask { Name = task, IsMotionTask = true, MechUnitGroup = group });
			system.Configuration.MechUnitGroups[group] = t.Elements("MechanicalUnit").Select(u => (string)u.Attribute("Name")).ToList();
			foreach (var u in t.Elements("MechanicalUnit"))
			{
				string unit = (string)u.Attribute("Name");
				system.Configuration.MechUnits[unit] = new VcConfigurationData.CfgMechUnit(unit) { Type = RobMechUnitType.Robot };
				var arm = new VcConfigurationData.CfgManipulator { LibraryType = (string)u.Attribute("Mechanism") };
				arm.MechUnitNames.Add(unit);
				system.Configuration.MechanismData.Manipulators.Add(arm);
			}
		}
		system.Save(systemPath);
	}
}
