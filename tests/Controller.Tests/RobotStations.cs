using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using ValleTia.Controller;
using ValleTia.GUISupport;

namespace Controller.Tests
{
	/// <summary>Stations and helpers of the synchronisation, properties, move and replace tests.</summary>
	static class RobotStations
	{
		/// <summary>A station whose controller (system with task T_ROB1 driving ROB_1, six joints) is started and
		/// mapped to a six-joint robot when the station opens.</summary>
		public static Station NewStation(out RsIrc5Controller ctrl, Mechanism robot = null, Action<SystemInfo, RsIrc5Controller> configure = null)
		{
			Host.Start();
			HostDialogs.Shown.Clear();
			HostDialogs.Answers.Clear();
			HostDialogs.FileNames.Clear();
			Logger.Messages.Clear();
			Selection.SelectedObjects.Clear();
			var station = new Station { Name = "Cell" };
			string systemPath = Path.Combine(Path.GetTempPath(), "ctrl-tests", Guid.NewGuid().ToString("N"), "System1");
			var system = new SystemInfo { SystemId = Guid.NewGuid().ToString(), SystemName = "System1", RobotWareVersion = new RobMediaVersion(7, 10) };
			system.Configuration.Tasks.Add(new VcConfigurationData.CfgTask { Name = "T_ROB1", IsMotionTask = true, MechUnitGroup = "rob1" });
			system.Configuration.MechUnitGroups["rob1"] = new List<string> { "ROB_1" };
			var unit = new VcConfigurationData.CfgMechUnit("ROB_1") { Type = RobMechUnitType.Robot };
			for (int i = 1; i <= 6; i++)
				unit.JointNames.Add("rob1_" + i);
			system.Configuration.MechUnits["ROB_1"] = unit;
			var arm = new VcConfigurationData.CfgManipulator { LibraryType = "IRB1600", NumAxis = 6 };
			arm.MechUnitNames.Add("ROB_1");
			system.Configuration.MechanismData.Manipulators.Add(arm);
			ctrl = ControllerHelper.CreateController(station, systemPath);
			ctrl.Name = "System1";
			var task = new RsTask { Name = "T_ROB1" };
			ControllerHelper.AddTaskToController(ctrl, task);
			robot = robot ?? Robot();
			station.GraphicComponents.Add(robot);
			ctrl.MechanicalUnits.Add(new RsMechanicalUnit { Name = "ROB_1", Mechanism = robot, Task = task });
			configure?.Invoke(system, ctrl);
			system.Save(systemPath);
			Project.ActiveProject = station;
			var started = ctrl;
			Pump(() => started.SystemState == SystemState.Started);
			return station;
		}

		static string[] _handledAtBasicLevel;

		/// <summary>The move-mechanism commands that got handlers when registered at the basic feature level.</summary>
		public static string[] HandledAtBasicLevel
		{
			get { RegisterMoveMechanismCommands(); return _handledAtBasicLevel; }
		}

		public static readonly string[] MoveMechanismCommandIds = { "JumpHome", "MoveAlongPathProcedure", "MoveToMoveInstruction", "MechanismEditPoses" };

		/// <summary>
		/// Registers MoveMechanismCommands once per run, as StationVCManager.Init would behind the licence: first at the
		/// basic feature level the host runs at (recording what got handlers, then taking those handlers off again), then
		/// at the Pro level, which the test sets and puts back.
		/// </summary>
		public static void RegisterMoveMechanismCommands()
		{
			if (_handledAtBasicLevel != null)
				return;
			Host.Start();
			MoveMechanismCommands.Register();
			_handledAtBasicLevel = MoveMechanismCommandIds.Where(id => CommandBarButton.FromID(id).IsHandled).ToArray();
			const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static;
			foreach (var command in new[] { ("JumpHome", "JumpHome"), ("MoveAlongPathProcedure", "MoveAlongPath") })
			{
				var button = CommandBarButton.FromID(command.Item1);
				button.UpdateCommandUI -= (UpdateCommandUIEventHandler)Delegate.CreateDelegate(typeof(UpdateCommandUIEventHandler), typeof(MoveMechanismCommands).GetMethod(command.Item2 + "_UpdateCommandUI", hidden));
				button.ExecuteCommand -= (ExecuteCommandEventHandler)Delegate.CreateDelegate(typeof(ExecuteCommandEventHandler), typeof(MoveMechanismCommands).GetMethod(command.Item2 + "_ExecuteCommand", hidden));
			}
			var level = AppConfiguration.FeatureLevel;
			try
			{
				AppConfiguration.FeatureLevel = FeatureLevel.Pro;
				MoveMechanismCommands.Register();
			}
			finally
			{
				AppConfiguration.FeatureLevel = level;
			}
		}

		/// <summary>A robot of six rotational joints (limits ±3 rad) with a flange on its last link.</summary>
		public static Mechanism Robot(string model = "IRB1600", MechanismType type = MechanismType.Robot)
		{
			var builder = new MechanismBuilder(type) { ModelName = model, BaseLink = "L0" };
			builder.AddLink("L0", null);
			for (int i = 1; i <= 6; i++)
			{
				builder.AddLink("L" + i, null);
				builder.AddJoint("J" + i, "L" + (i - 1), "L" + i, Vector3.ZeroVector, new Vector3(0, 0, 1), JointType.Rotational);
				builder.SetJointLimit("J" + i, -3, 3);
			}
			builder.AddFlange("tool0", "L6", Matrix4.Identity, false);
			var robot = builder.CompileMechanism();
			robot.Name = model;
			return robot;
		}

		/// <summary>Runs the message loop until done (at most 5 s).</summary>
		public static void Pump(Func<bool> done)
		{
			var until = DateTime.Now.AddSeconds(5);
			while (!done() && DateTime.Now < until)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(2);
			}
		}

		/// <summary>While the result is not disposed, each form T the plug-in shows (modal, from the message loop) is
		/// handed once to use, which works in it as a user would and closes it.</summary>
		public static IDisposable Answer<T>(Action<T> use) where T : Form => new FormAnswer<T>(use);

		sealed class FormAnswer<T> : IDisposable where T : Form
		{
			readonly Action<T> _use;
			readonly HashSet<T> _used = new HashSet<T>();

			public FormAnswer(Action<T> use)
			{
				_use = use;
				Application.Idle += OnIdle;
			}

			void OnIdle(object sender, EventArgs e)
			{
				foreach (var form in Application.OpenForms.OfType<T>().Where(f => f.Visible && !_used.Contains(f)).ToList())
				{
					_used.Add(form);
					try
					{
						_use(form);
					}
					catch (Exception ex)
					{
						// The form is closed so the test goes on, and the failure is reported at the end.
						_failure = _failure ?? ex;
						form.DialogResult = DialogResult.Cancel;
					}
				}
			}

			Exception _failure;

			public void Dispose()
			{
				Application.Idle -= OnIdle;
				if (_failure != null)
					throw new InvalidOperationException("Working in " + typeof(T).Name + " failed.", _failure);
			}
		}

		/// <summary>The controls in a control, at every depth.</summary>
		public static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		public static void Click(Control parent, string buttonName) => All(parent).OfType<Button>().Single(b => b.Name == buttonName).PerformClick();

		/// <summary>Waits for the task while the message loop runs, and returns its result.</summary>
		public static T Run<T>(Task<T> task)
		{
			Pump(() => task.IsCompleted);
			return task.GetAwaiter().GetResult();
		}

		public static void Run(Task task)
		{
			Pump(() => task.IsCompleted);
			task.GetAwaiter().GetResult();
		}
	}
}
