/*
 * Tests RAPID synchronisation between a station task and its controller task without the dialog.
 * SynchHelper builds the tree the dialog would show, and SynchronizeAsync runs on its controller
 * node. NewTask sets up a controller whose T_ROB1 has Module1 and the system module BASE, and a
 * station task with a tool in each module plus a work object and a path in Module1. Results are
 * read through Symbols, the controller task's symbols as sorted module/name strings, or from the
 * station task's declarations. The helper is disposed by using after each sync.
 */
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.Rapid.Language;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.UI.Controller;
using ValleTia.Controller;
using ValleTia.EventRecorder;
using Xunit;

namespace Controller.Tests
{
	/// <summary>Synchronise RAPID between station and controller (ControllerSyncToVC, ControllerSyncToStation,
	/// ControllerFileItemSyncToFile/ToStation; the dialog Synch is WPF-hosted, so the tests drive what its tree does:
	/// SynchHelper.PopulateList, then SynchronizeAsync on the controller node).</summary>
	public class SyncTests
	{
		/// <summary>A started controller whose task T_ROB1 holds in the station a tool, a work object and a path in
		/// Module1 (and tool0 in BASE); the controller's task has Module1 and the system module BASE.</summary>
		static RsTask NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask)
		{
			RobotStations.NewStation(out ctrl);
			var conn = ctrl.GetControllerConnection();
			// The module list is set before GetTaskContext is called, so the context is built on
			// these two modules.
			conn.Rapid.Modules["T_ROB1"] = new List<RobModuleInfo> { new RobModuleInfo { Name = "Module1" }, new RobModuleInfo { Name = "BASE", IsSystemModule = true } };
			controllerTask = ControllerSymbolManager.GetTaskContext(conn, "T_ROB1");
			var task = ctrl.Tasks["T_ROB1"];
			// tool0 lives in BASE, a system module. The expected symbol lists show it is never
			// written to the controller.
			task.DataDeclarations.Add(new RsToolData { Name = "tool0", ModuleName = "BASE", StorageType = RapidStorageType.Pers });
			task.DataDeclarations.Add(new RsToolData { Name = "tGripper", ModuleName = "Module1", StorageType = RapidStorageType.Pers });
			task.DataDeclarations.Add(new RsWorkObject { Name = "wobjTable", ModuleName = "Module1", StorageType = RapidStorageType.Pers });
			task.PathProcedures.Add(new RsPathProcedure("Path_10") { ModuleName = "Module1" });
			return task;
		}

		/// <summary>The controller node of the tree the helper builds, as the dialog's tree shows it.</summary>
		static WpfTreeNode Populate(SynchHelper helper)
		{
			var model = new WpfTreeModel();
			RobotStations.Run(helper.PopulateList(model.Root));
			// The tree has exactly one top node, the controller node, and Single throws otherwise.
			return model.Root.Children.Single();
		}

		static string[] Symbols(RapidTaskContext context) =>
			context.SymbolTable.GetAllTaskSymbols().Select(s => s.Url.ModuleName + "/" + s.Name).OrderBy(s => s).ToArray();

		[Fact]
		public void Sync_to_controller_writes_the_station_tasks_items_into_the_controllers_task()
		{
			NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			Selection.SelectedObjects.Add(ctrl);
			Assert.True(Host.RegisterCommand("ControllerSyncToVC").UpdateUI().Enabled);

			using (var helper = new SynchHelper(ctrl, SyncDirection.ToController))
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(Populate(helper))));

			// All of Module1's items are written and tool0 from BASE is not. The completion
			// message names the controller.
			Assert.Equal(new[] { "Module1/Path_10", "Module1/tGripper", "Module1/wobjTable" }, Symbols(controllerTask));
			Assert.Contains(Logger.Messages, m => m.Text == string.Format(ControllerResource.SYNC_TO_VC_COMPLETED, ctrl));
		}

		[Fact]
		public void Sync_to_station_creates_the_checked_controller_items_in_the_station_task()
		{
			var task = NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			// Three controller symbols are added: a persistent tool and a procedure in Module1,
			// and a persistent tool in BASE.
			controllerTask.SymbolTable.Symbols.Add(new RapidSymbolDataDeclaration("tWelder", new RapidUrl("RAPID/T_ROB1/Module1"), "tooldata", RapidSymbolDataDeclarationKind.Persistent));
			controllerTask.SymbolTable.Symbols.Add(new RapidSymbolProcedure("Path_20", new RapidUrl("RAPID/T_ROB1/Module1")));
			controllerTask.SymbolTable.Symbols.Add(new RapidSymbolDataDeclaration("tBase", new RapidUrl("RAPID/T_ROB1/BASE"), "tooldata", RapidSymbolDataDeclarationKind.Persistent));
			Selection.SelectedObjects.Add(ctrl);
			Assert.True(Host.RegisterCommand("ControllerSyncToStation").UpdateUI().Enabled);

			using (var helper = new SynchHelper(ctrl, SyncDirection.ToStation))
			{
				var node = (WpfCheckedTreeNode)Populate(helper);
				// Checking the controller node checks everything below it.
				node.IsChecked = true;
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(node)));
			}

			// The system module's tool is not offered.
			Assert.Equal(new[] { "tGripper", "tool0", "tWelder", "wobjTable" }, task.DataDeclarations.Select(d => d.Name).OrderBy(n => n));
			// The persistent of type tooldata arrives as an RsToolData in Module1, and Path_20
			// joins the existing path.
			Assert.IsType<RsToolData>(task.FindDataDeclarationFromModuleScope("tWelder", "Module1"));
			Assert.Equal(new[] { "Path_10", "Path_20" }, task.PathProcedures.Select(p => p.Name).OrderBy(n => n));
		}

		[Fact]
		public void Sync_of_a_selected_path_writes_only_that_path_with_its_targets()
		{
			var task = NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			var path = task.PathProcedures.Single();
			// Target_10 is used by the path's MoveL through its ToPoint argument.
			task.DataDeclarations.Add(new ValleTia.GUISupport.RsRobTarget { Name = "Target_10", ModuleName = "Module1", StorageType = RapidStorageType.Const });
			var move = new RsMoveInstruction { Name = "MoveL" };
			move.InstructionArguments.Add(new RsInstructionArgument("ToPoint", "Target_10"));
			path.Instructions.Add(move);
			Selection.SelectedObjects.Add(path);

			// A helper built on the path writes only that path and the target it uses. Module1's
			// tool and work object stay unwritten.
			using (var helper = new SynchHelper(path, SyncDirection.ToController))
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(Populate(helper))));

			Assert.Equal(new[] { "Module1/Path_10", "Module1/Target_10" }, Symbols(controllerTask));
		}

		[Fact]
		public void A_target_checked_without_its_path_is_written_alone()
		{
			var task = NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			// Two targets, each used by a MoveL added to Path_10.
			foreach (var name in new[] { "Target_10", "Target_20" })
			{
				task.DataDeclarations.Add(new ValleTia.GUISupport.RsRobTarget { Name = name, ModuleName = "Module1", StorageType = RapidStorageType.Const });
				var move = new RsMoveInstruction { Name = "MoveL" };
				move.InstructionArguments.Add(new RsInstructionArgument("ToPoint", name));
				task.PathProcedures.Single().Instructions.Add(move);
			}

			using (var helper = new SynchHelper(ctrl, SyncDirection.ToController))
			{
				var model = new WpfTreeModel();
				// The dialog's tree fills a path's targets when the path is first expanded.
				model.Populate += node => helper.PopulatePathTargets(node as SynchTreeNode);
				RobotStations.Run(helper.PopulateList(model.Root));
				var path = model.Root.Descendants<SynchTreeNode>().Single(n => n.Name == "Path_10");
				// Expanding raises Populate, which fills the path's targets, both of them checked.
				path.IsExpanded = true;
				Assert.Equal(new[] { "Target_10", "Target_20" }, path.Children.Select(n => n.Text));
				Assert.True(path.Children.Cast<SynchTreeNode>().All(n => n.Checked));
				var target = (SynchTreeNode)path.Children[0];
				// Every checked node is cleared, then only the first target is checked again,
				// which leaves the path partly checked (null).
				foreach (var node in model.Root.Descendants<SynchTreeNode>().Where(n => n.Checked))
					node.Checked = false;
				target.Checked = true;
				Assert.Null(path.IsChecked);
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(model.Root.Children.Single())));
			}

			// Only the checked target is written, without its path or the other target.
			Assert.Equal(new[] { "Module1/Target_10" }, Symbols(controllerTask));
		}

		[Fact]
		public void Sync_commands_follow_the_controller_state_and_the_file_items_system()
		{
			var station = RobotStations.NewStation(out RsIrc5Controller ctrl);
			var toController = Host.RegisterCommand("ControllerSyncToVC");
			Selection.SelectedObjects.Add(ctrl);
			Assert.True(toController.UpdateUI().Enabled);
			((Interop.LgVCHelper.LgVCHelperClass)VcManager.GetVCHelper(ctrl)).SetExecutionState(Interop.LgVCHelper.LgVCExecutionState.LgVCExecution_Resume);
			// Resuming execution disables sync to the controller.
			Assert.False(toController.UpdateUI().Enabled);

			// A RAPID file of the controller: offered only while the active task is in the file's system.
			var toFile = Host.RegisterCommand("ControllerFileItemSyncToFile");
			var file = new ControllerFileItem { Connection = ctrl.GetControllerConnection(), Path = "HOME/Weld.mod", ObjectType = "ControllerFileItemRAPID", SystemId = ctrl.SystemId };
			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(file);
			station.ActiveTask = ctrl.Tasks["T_ROB1"];
			// The file's system id matches the active task's controller, so the command is
			// enabled. With another id it is disabled.
			Assert.True(toFile.UpdateUI().Enabled);
			file.SystemId = "another system";
			Assert.False(toFile.UpdateUI().Enabled);
			try
			{
				// While a controller reference is the selected controller object, the command is
				// hidden. The selection is reset in finally because it is shared.
				ControllerManager.SelectedControllerObject = new ControllerReference(ctrl.SystemId, null) { ControllerType = ActiproSoftware.Text.ControllerType.Controller };
				Assert.False(toFile.UpdateUI().Visible);
			}
			finally
			{
				ControllerManager.SelectedControllerObject = null;
			}
		}

		[Fact]
		public void Sync_of_a_controller_file_to_station_creates_the_files_items_in_the_active_task()
		{
			var task = NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			var conn = ctrl.GetControllerConnection();
			// What the command opens before the dialog: the file's own context in the active task.
			var file = IsolatedRapidTaskContext.GetRapidTaskContext(conn, controllerTask, "HOME/Weld.mod");
			file.SymbolTable.Symbols.Add(new RapidSymbolProcedure("Weld_1", new RapidUrl("RAPID/T_ROB1/Weld")));
			file.SymbolTable.Symbols.Add(new RapidSymbolDataDeclaration("wobjWeld", new RapidUrl("RAPID/T_ROB1/Weld"), "wobjdata", RapidSymbolDataDeclarationKind.Persistent));

			using (var helper = new SynchHelper(file, SyncDirection.ToStation))
			{
				var node = (WpfCheckedTreeNode)Populate(helper);
				node.IsChecked = true;
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(node)));
			}

			// The file's procedure and work object land in module Weld of the active station task.
			// The controller task's own table stays empty, because the file's symbols were added
			// to its separate context.
			Assert.Equal("Weld", task.FindPathProcedureFromModuleScope("Weld_1", "Weld")?.ModuleName);
			Assert.IsType<RsWorkObject>(task.FindDataDeclarationFromModuleScope("wobjWeld", "Weld"));
			Assert.Empty(controllerTask.SymbolTable.Symbols);
		}

		[Fact]
		public void A_station_task_the_controller_lacks_is_skipped_with_a_warning()
		{
			NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			var extra = new RsTask { Name = "T_ROB2" };
			// T_ROB2 exists only on the station side, since the controller's modules were set for
			// T_ROB1 alone.
			ControllerHelper.AddTaskToController(ctrl, extra);
			extra.PathProcedures.Add(new RsPathProcedure("Path_30") { ModuleName = "Module1" });

			using (var helper = new SynchHelper(ctrl, SyncDirection.ToController))
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(Populate(helper))));

			// The missing task is logged by name and skipped, while T_ROB1 is still written as in
			// the first test.
			Assert.Contains(Logger.Messages, m => m.Text == string.Format(ControllerResource.TASK_NOT_EXIST_IN_VC, "T_ROB2"));
			Assert.Equal(new[] { "Module1/Path_10", "Module1/tGripper", "Module1/wobjTable" }, Symbols(controllerTask));
		}

		[Fact]
		public void A_module_chosen_in_the_tree_moves_the_item_before_it_is_written_and_a_bad_name_is_refused()
		{
			var task = NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			using (var helper = new SynchHelper(ctrl, SyncDirection.ToController))
			{
				var root = Populate(helper);
				var tool = root.Descendants<SynchTreeNode>().Single(n => n.Name == "tGripper");
				// A bad module name is refused by the setter with ArgumentException. A valid name
				// moves tGripper to Tools in the station task before writing, so both sides end up
				// showing it there.
				Assert.Throws<System.ArgumentException>(() => tool.Module = "2nd");
				tool.Module = "Tools";
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(root)));
			}

			Assert.Equal("Tools", task.FindDataDeclarationFromModuleScope("tGripper", "Tools").ModuleName);
			Assert.Contains("Tools/tGripper", Symbols(controllerTask));
		}

		[Fact]
		public void A_path_in_a_system_module_is_written_to_the_module_the_options_name()
		{
			var task = NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			var path = new RsPathProcedure("Path_sys") { ModuleName = "BASE" };
			task.PathProcedures.Add(path);

			using (var helper = new SynchHelper(ctrl, SyncDirection.ToController))
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(Populate(helper))));

			// The module comes from the option RobotStudio / SyncDataPath.ModuleName. The station
			// path's ModuleName is changed to it as well, so the path leaves BASE.
			string module = (string)Options.GetValue("RobotStudio", "SyncDataPath.ModuleName");
			Assert.Equal(module, path.ModuleName);
			Assert.Contains(module + "/Path_sys", Symbols(controllerTask));
		}

		[Fact]
		public void Sync_to_station_of_a_running_program_first_writes_its_persistent_values_back()
		{
			NewTask(out RsIrc5Controller ctrl, out RapidTaskContext controllerTask);
			// A persistent in Module1 of a running program makes sync to station first write the
			// persistent values back, recorded per task and module in SyncedPers as
			// T_ROB1/Module1.
			controllerTask.SymbolTable.Symbols.Add(new RapidSymbolDataDeclaration("tWelder", new RapidUrl("RAPID/T_ROB1/Module1"), "tooldata", RapidSymbolDataDeclarationKind.Persistent));
			((Interop.LgVCHelper.LgVCHelperClass)VcManager.GetVCHelper(ctrl)).SetExecutionState(Interop.LgVCHelper.LgVCExecutionState.LgVCExecution_Resume);

			using (var helper = new SynchHelper(ctrl, SyncDirection.ToStation))
			{
				var node = (WpfCheckedTreeNode)Populate(helper);
				node.IsChecked = true;
				Assert.True(RobotStations.Run(helper.SynchronizeAsync(node)));
			}

			Assert.Equal(new[] { "T_ROB1/Module1" }, ctrl.GetControllerConnection().Rapid.SyncedPers);
		}
	}
}
