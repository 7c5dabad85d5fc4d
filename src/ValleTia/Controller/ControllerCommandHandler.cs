/*
 * Wires RobotStudio command-bar buttons for virtual controllers to the code that decides their
 * state and runs them. UpdateCommandUI recomputes each button's enabled, checked or visible state
 * from the active station, the selected controller and the selection. It may leave a disabled
 * reason in a static field, which TrackCommandBarControl then shows. ExecuteCommand dispatches on
 * the same IDs to open dialogs, toggle simulation, sync RAPID, kill processes or remove a system.
 * RemoveSystem tears a controller out of its station, optionally moving its tasks to the station
 * first.
 */
namespace ValleTia.Controller
{
	using ABB.Robotics.RobotStudio;
	using ABB.Robotics.RobotStudio.Controllers;
	using ABB.Robotics.RobotStudio.Diagnostics;
	using ABB.Robotics.RobotStudio.Environment;
	using ABB.Robotics.RobotStudio.Stations;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Pipes;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using System.Windows;
	using ValleTia.AttachmentManager;
	using ValleTia.EventRecorder;
	using ValleTia.Framework;
	using ValleTia.GUISupport;
	using RobotStudio.API.Internal;
	using RobotStudio.Services.Controller;
	using RobotStudio.Services.RobApi;
	using RobotStudio.Services.Rapid;
	using RobotStudio.Services.Rapid.Language;
	using RobotStudio.UI.Controller;
	using ActiproSoftware.Text;
	using System.Windows.Controls;
	using System.Windows.Forms;

	public class ControllerCommandHandler
	{
		/// <summary>
		/// Shared between cmd_UpdateCommandUI, which clears it on every update and sets it only for
		/// ControllerRemoveSystem, and Cmd_TrackCommandBarControl, which shows it; it therefore
		/// describes the most recent update only.
		/// </summary>
		private static string CmdDisabledReason;
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitializeFree() {
            // Runs through the execution service with no arguments and null parameter and
            // type-argument arrays, identified only by the two strings passed.
            object[] args = new object[] {  };
            Type[] paramTypes = null;
            Type[] typeArgs = null;
            Sp.Agent.Core.Execution.PermutedExecutionServices2.ExecuteMethod(null, "b9f828fd87c34dceb7daa78ad127918b", "EC31F139F57BF5F438079CB0EFD5DE37", args, paramTypes, typeArgs);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitializeFull() {
            object[] args = new object[] {  };
            Type[] paramTypes = null;
            Type[] typeArgs = null;
            Slps.Engine.Execution.Internal.ExecutionServices.ExecuteMethod(null, "5849CDAA1B5C45D2A43F7B95D8C38797", "EC31F139F57BF5F438079CB0EFD5DE37", args, paramTypes, typeArgs);
		}

		/// <summary>
		/// Registers the commands of the free edition and, at the Pro feature level, those of the
		/// full one. Both run protected code that needs a licence.
		/// </summary>
		public static void Register()
		{
			// The free set is always initialized; the full set is added on top of it, never
			// instead of it.
			InitializeFree();
			if (AppConfiguration.FeatureLevel == FeatureLevel.Pro)
				InitializeFull();
		}

		/// <summary>
		/// Hooks all three handlers on the button with the given ID, so that one button's state,
		/// execution and disabled tooltip go through the shared switch statements below.
		/// </summary>
		static void RegisterCommand(string id)
		{
			var cmd = CommandBarButton.FromID(id);
			cmd.UpdateCommandUI += cmd_UpdateCommandUI;
			cmd.ExecuteCommand += cmd_ExecuteCommand;
			cmd.TrackCommandBarControl += Cmd_TrackCommandBarControl;
		}

		private static void Cmd_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
		{
			// Only fills an empty reason, so a reason set elsewhere for the control is kept.
			if (!string.IsNullOrEmpty(CmdDisabledReason) && string.IsNullOrEmpty(e.DisabledReason))
			{
				e.DisabledReason = CmdDisabledReason;
			}
		}


		static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// Every button starts disabled and unchecked; each case below has to enable it
			// explicitly, and IDs not listed stay disabled.
			CmdDisabledReason = null;
			e.Enabled = e.Checked = false;

			var station = Station.ActiveStation;
			var ctrl = VcUtils.GetSelectedController();

			switch( e.Id )
			{
				case "ControllerActive":
					if( ctrl != null )
					{
						e.Enabled = true;
						// Checked means the controller is part of the active simulation
						// configuration, which matches the toggle done in ExecuteCommand.
						e.Checked = Simulator.ActiveConfiguration.SimulatedObjects.Contains(ctrl);
					}
					break;
				case "ControllerAddTemplate":
				case "ControllerAddExisting":
					e.Enabled = station != null;
					break;
				case "ControllerKill":
					e.Enabled = true;
					break;

				case "ControllerFileItemSyncToFile":
				case "ControllerFileItemSyncToStation":
				{
					var ctrlRef = ControllerManager.SelectedControllerObject;
					// Hides the button for a selected controller of any type other than Directory;
					// with no controller reference selected, it falls through to the file check.
					if( ctrlRef != null && ctrlRef.ControllerType != ControllerType.Directory )
					{
						e.Visible = false;
						break;
					}

					var file = Selection.SelectedObjects.SingleSelectedObject as ControllerFileItem;
					// Enabled only for a single selected RAPID file item whose system ID matches
					// the controller that owns the station's active task.
					if( file != null && file.ObjectType == "ControllerFileItemRAPID" )
					{
						var task = Station.ActiveStation?.ActiveTask;
						if( task != null && task.Parent is RsIrc5Controller controller && controller.SystemId == file.SystemId )
							e.Enabled = true;
					}
					break;
				}

				case "ControllerSyncToVC":
				case "ControllerSyncToStation":
					// Requires an active system that is not in system failure and whose execution
					// state is nonzero.
					e.Enabled =
						ctrl != null &&
						ctrl.SystemState == SystemState.Active &&
						!ctrl.IsControllerInSysFail() &&
						ctrl.GetExecutionState() != 0;
					break;

				case "ControllerRemoveSystem":
					if( ctrl != null )
					{
						// While the simulation is running or paused, removal is refused and the
						// reason is stored for the tooltip.
						if( Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Paused )
						{
							e.Enabled = false;
							CmdDisabledReason = ControllerResource.DisabledReasonSimulationNotStopped;
						}
						else
							e.Enabled = ctrl.SystemState == SystemState.Active || ctrl.SystemState == SystemState.Inactive;
					}
					break;

				case "MechanicalUnitProperties":
					if (ctrl != null)
						e.Enabled = ctrl != null &&
						ctrl.SystemState == SystemState.Active &&
						!ctrl.IsControllerInSysFail();
					break;

				case "OfflineControllerBrowseSystemFolder":
					e.Enabled = true;
					break;
				case "ControllerConfigurationWizard":
					// Returning here leaves the button disabled while there is no station or while
					// the wizard is already working.
					if ((station == null) || SystemFromLayout.SystemFromLayoutWizard.Working) return;
					// Only non-tool mechanisms with at least one active joint count; one of them
					// without a task under a controller is enough to enable the wizard.
					var elements = station.GraphicComponents.OfType<Mechanism>().Where(m => m.MechanismType != MechanismType.Tool && m.GetActiveJoints().Length > 0);
					foreach(var element in elements)
					{
						var controllerRef = (element.Task?.Parent as RsIrc5Controller);
						if(controllerRef == null)
						{
							e.Enabled = true;
							break;
						}
					}
					break;
			}
		}

		static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			// The async work is handed back as the completion task instead of being awaited here,
			// so the caller can track commands that outlive the dialog.
			e.CompletionTask = ExecuteCommand((CommandBarButton)sender, e.Id);
		}

		static async Task ExecuteCommand(CommandBarButton btn, string id)
		{
			var station = Station.ActiveStation;
			var ctrl = VcUtils.GetSelectedController();
			var ctrlRef = Selection.SelectedObjects.SingleSelectedObject as ControllerObjectReference;
			
			switch (id)
			{
				case "ControllerActive":
					if (ctrl != null)
					{
						// Toggles membership, which flips the checked state that
						// cmd_UpdateCommandUI reports.
						if (Simulator.ActiveConfiguration.SimulatedObjects.Contains(ctrl))
							Simulator.ActiveConfiguration.SimulatedObjects.Remove(ctrl);
						else
							Simulator.ActiveConfiguration.SimulatedObjects.Add(ctrl);
					}
					break;
				case "OfflineControllerBrowseSystemFolder":
					if (ctrl != null)
						Process.Start(ctrl.SystemPath);
					break;
				case "ControllerAddExisting":
					{
						var wnd = new AddSystemCtrl();
						DialogBox.Show(UIEnvironment.MainWindow, wnd);
						break;
					}
				case "ControllerAddTemplate":
					{
						var wnd = new AddNewVcCtrl
						{
							Margin = new Thickness( 8 ),
							MinWidth = 500,
						};
						// The new system is applied only when the dialog returns true; false or
						// null leaves the station unchanged.
						if (WpfDialog.Show( wnd, ControllerResource.ADD_NEW_ROBOT_SYSTEM_TITLE ) == true)
                            await wnd.ApplyAsync();
						break;
					}
				case "ControllerKill":
					KillVC();
					break;

				case "ControllerSyncToVC":
				{
					Project.UndoContext.CurrentUndoStepName = ControllerResource.UNDO_SYNCTOVC;

					// Chooses what to sync in a fixed order: a selected path procedure under a
					// controller, then a task that is an ancestor of the first selected project
					// object, then a selected task reference, and finally the selected controller.
					var paths = Selection.SelectedObjects.OfType<RsPathProcedure>().Where(p => p.GetInternalParentOfType<RsIrc5Controller>() != null);
					var element = Selection.SelectedObjects.OfType<ProjectObject>().FirstOrDefault();
					var task = element?.FindInternalParent(p => p is RsTask && p.Parent is RsIrc5Controller) as RsTask;
					if( paths.Any() )
						new Synch( paths.First(), true ).ShowDialog( UIEnvironment.MainWindow );
					else if( task != null )
						new Synch( task, true ).ShowDialog( UIEnvironment.MainWindow );
					else if( ctrlRef != null && ctrlRef.ObjectType == ControllerObjectType.Task )
					{
						ctrl = VcUtils.GetControllerFromSystemId( ctrlRef.SystemIdString );
						var taskName = ctrlRef.Name;
						if( ctrl == null )
							break;
						// Task reference names are matched case-insensitively; an unknown system
						// or task name ends the command without showing anything.
						task = ctrl.Tasks.FirstOrDefault( t => t.Name.Equals( taskName, StringComparison.OrdinalIgnoreCase ) );
						if( task == null )
							break;
						new Synch( task, true ).ShowDialog( UIEnvironment.MainWindow );
					}
					else if( ctrl != null )
						new Synch( ctrl, true ).ShowDialog( UIEnvironment.MainWindow );
					break;
				}

				case "ControllerFileItemSyncToFile":
				case "ControllerFileItemSyncToStation":
				{
					var file = Selection.SelectedObjects.SingleSelectedObject as ControllerFileItem;
					if( file == null || station == null || station.ActiveTask == null )
						break;

					// Builds a task context for the station's active task on the file's
					// connection, then an isolated context for the file path, so the file is
					// synced against that task.
					var taskCtx = ControllerSymbolManager.GetTaskContext( file.Connection, station.ActiveTask.Name );
					var ctx = IsolatedRapidTaskContext.GetRapidTaskContext( file.Connection, taskCtx, file.Path );
					if( ctx == null )
						break;

					var doc = await ctx.OpenDocumentFromControllerFileItem( file.Path );
					if( doc == null )
						break;
					// The finally block releases the opened document even when the dialog throws.
					try
					{
						// The second Synch argument picks the direction: true syncs toward the
						// file, false toward the station; only the file direction gets the
						// document ID in its title.
						bool toFile = id == "ControllerFileItemSyncToFile";
						var synch = new Synch( ctx, toFile );
						if( toFile )
							synch.Text = string.Format( ControllerResource.SyncToFile, doc.GetDocumentId() );
						synch.ShowDialog( UIEnvironment.MainWindow );
					}
					finally
					{
						ctx.ReleaseDocument( doc );
					}
					break;
				}

				case "ControllerSyncToStation":
				{
					// A task selected in the station takes precedence; otherwise a task reference
					// is resolved by system ID and case-insensitive name, and otherwise the whole
					// selected controller is synced.
					var stnTask = Selection.SelectedObjects.SingleSelectedObject as RsTask;
					if( stnTask != null )
						new Synch( stnTask, false ).ShowDialog( UIEnvironment.MainWindow );
					else if( ctrlRef?.ObjectType == ControllerObjectType.Task )
					{
						ctrl = VcUtils.GetControllerFromSystemId( ctrlRef.SystemIdString );
						var taskName = ctrlRef.Name;
						if( ctrl == null )
							break;
						var tsk = ctrl.Tasks.FirstOrDefault( t => t.Name.Equals( taskName, StringComparison.OrdinalIgnoreCase ) );
						if( tsk == null )
							break;
						new Synch( tsk, false ).ShowDialog( UIEnvironment.MainWindow );

					}
					else if( ctrl != null )
						new Synch( ctrl, false ).ShowDialog( UIEnvironment.MainWindow );
					break;
				}

				case "ControllerRemoveSystem":
				{
					if( ctrl != null )
						await RemoveSystem( ctrl );
					break;
				}

				case "MechanicalUnitProperties":
				{
					if (ctrl != null)
					{
						var wnd = new MechanicalUnitPropertiesDialog(ctrl.SystemPath, true);
						wnd.ShowDialog( UIEnvironment.MainWindow );
					}
					break;
				}
				case "ControllerConfigurationWizard":					
					{
						SystemFromLayout.SystemFromLayoutWizard Wizard = new SystemFromLayout.SystemFromLayoutWizard();
						Wizard.ShowDialog( UIEnvironment.MainWindow );
						// Disposed after the modal dialog closes, because the wizard is created
						// anew for each run.
						Wizard.Dispose();
						break;
					}
			}
		}

		internal static void KillVC()
		{
			// Kills every process with this name, not just the one belonging to the selected
			// controller.
			KillProcessByName("RobVC");
		}

		private static void KillProcessByName(string procName)
		{
			foreach (var proc in Process.GetProcessesByName(procName))
			{
				proc.Kill();
			}
		}

		private static bool RestartHandler_CanRestartStationController(ControllerObjectReference ctrlRef, RobRestartMode mode)
		{
			var vcCtrl = VcUtils.GetControllerFromSystemId(ctrlRef.SystemIdString);
			if (vcCtrl == null)
				return false;
			// A connected controller whose execution state is still Unknown cannot be restarted
			// yet.
			if (vcCtrl.GetControllerConnection()?.IsConnected == true && vcCtrl.GetControllerConnection().GetRetained().Rapid.ControllerExecutionState == RobControllerExecutionState.Unknown)
				return false;
			// Example: an Active system can be shut down and started again; an Inactive one can be
			// restarted in other modes only if its system folder exists on disk.
			return (vcCtrl.SystemState == SystemState.Active || vcCtrl.SystemState == SystemState.Inactive) &&
				(mode == RobRestartMode.ShutdownStart ? vcCtrl.SystemState == SystemState.Active : Directory.Exists(vcCtrl.SystemPath));
		}

		private static async Task RestartHandler_RestartStationController(ControllerObjectReference ctrlRef, RobRestartMode restartMode)
		{
			// The status-bar popup is shown before the restart so progress is visible while the
			// awaited calls run.
			ControllerStatusBarPane.ShowPopup(true);

			var ctrl = VcUtils.GetControllerFromSystemId(ctrlRef.SystemIdString);

			if( restartMode == RobRestartMode.ShutdownStart )
			{
				// For ShutdownStart the virtual FlexPendant is closed before the controller is
				// shut down; other modes start the controller in the requested mode.
				await VfpLauncher.CloseVFP( ctrl.SystemId );
				await VcManager.ShutdownController( ctrl );
			}
			else
				await ctrl.StartAsync( restartMode );
		}

		internal static async Task RemoveSystem( RsIrc5Controller ctrl )
		{
			// Get Station of the controller, and keep station reference as controller reference is removed.
			var stn = ctrl.Parent as Station;

			// Yes keeps data by moving tasks to the station, No discards them, and Cancel returns
			// before anything is changed.
			var result = ShellTaskDialog.ShowMessage( ControllerResource.KEEP_DATA_QUESTION, MessageBoxButtons.YesNoCancel, MessageBoxIcon.None );
			if( result == DialogResult.Cancel )
				return;
			
			// Get the associated mechanism. Dont forget that it might hijack tasks. Then remove
			// the mechanism. If not keep data, detach all work objects as they will be removed as well.
			var morphable = new HashSet<GraphicComponent>();
			foreach( RsMechanicalUnit unit in ctrl.MechanicalUnits )
			{
				var mech = unit.Mechanism;
				// Only mechanisms placed directly in the station are collected, together with
				// their group peers; the HashSet stops a peer shared by several units from being
				// handled twice.
				if( mech != null && mech.Parent == stn )
				{
					morphable.Add( mech );
					morphable.AddRange( mech.GetGroupPeers().OfType<GraphicComponent>() );
				}
			}

			// Peers are filtered again by parent, because a group peer may sit somewhere other
			// than the station root.
			foreach( var graphic in morphable.Where( obj => obj.Parent == stn ) )
			{
				DetachHandler.DetachFirstLevelChildren( graphic );
				stn.GraphicComponents.Remove( graphic, true );
			}

			foreach( var conv in stn.GraphicComponents.OfType<Conveyor>() )
			{
				// ToArray copies the matching connections so the collection can be changed while
				// it is being walked.
				foreach( var con in conv.Layout.ConveyorConnections.Where( c => c.Irc5Controller == ctrl ).ToArray() )
					conv.Layout.ConveyorConnections.Remove( con );
			}
			
			// Try first keep the data, if exception, then just remove without keeping data.
			if( result == DialogResult.Yes )
			{
				try
				{
					// Tasks are copied to an array first, because RemoveTaskFromController changes
					// ctrl.Tasks during the loop.
					var allTasks = ctrl.Tasks.ToArray();
					foreach( var tsk in allTasks )
					{
						ControllerHelper.RemoveTaskFromController( tsk );
						ControllerHelper.AddTaskToStation( stn, tsk );
					}
				}
				catch( Exception e )
				{
					// A failed move is only logged; removal goes on, so tasks moved before the
					// failure stay in the station.
					ApplicationLogger.LogException( "MoveTasksFromControllerToStation", e );
				}
			}
			else
			{
				foreach( var task in ctrl.Tasks )
					foreach( RsWorkObject wObj in task.FindDataDeclarationsByType( typeof( RsWorkObject ) ) )
						if( AttachHandler.IsAttached( wObj ) )
							DetachHandler.DoDetach( wObj );
			}

			// The controller may already be detached, in which case removing it again is skipped.
			if( ctrl.Parent != null )
			{
				await stn.Irc5Controllers.RemoveAsync( ctrl );
				// If the station's active task belonged to the removed controller, the station
				// falls back to its default task.
				if( ctrl.Tasks.Contains( stn.ActiveTask ) )
					stn.ActiveTask = stn.DefaultTask;
			}

			// Completely clear the selection and undo buffer now. Remove Controller is literally cutoff all access 
			// to the controller and its system. Any work done after would require a new controller.
			Selection.SelectedObjects.Clear();
			Project.UndoContext.Clear();
		}

	}
}
