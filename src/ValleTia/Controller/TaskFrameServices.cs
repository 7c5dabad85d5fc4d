/*
 * Keeps the station layout and the virtual IRC5 controller configuration consistent when robots,
 * conveyors or task frames are moved. Moves come in from freehand dragging, base-frame change
 * events and the public Move/Update methods. All of them funnel into ExecuteAsync or the conveyor
 * routines, which write new task frames or mechanism transforms. ApplyNewBaseFramesAsync and
 * ConveyorConfiguration then write the matching base frames into the controller, and a warm
 * restart follows. RAPID tool data, work objects and targets are captured before a move and
 * reapplied after it. That way they stay fixed in the station or travel with the robot, as the
 * user chooses.
 */
namespace ValleTia.Controller
{
	using System.Threading.Tasks;
	using System;
	using ABB.Robotics.Math;
	using ABB.Robotics.RobotStudio;
	using ABB.Robotics.RobotStudio.Diagnostics;
	using ABB.Robotics.RobotStudio.Environment;
	using ABB.Robotics.RobotStudio.Stations;
	using ABB.Robotics.RobotStudio.Stations.Forms;
	using ValleTia.AttachmentManager;
	using ValleTia.GUISupport;
	using RobotStudio.API.Internal;
	using RobotStudio.Services.Controller;
	using RobotStudio.Services.RobApi;
	using RobotStudio.Services.Systems;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using ValleTia;

	public static class TaskFrameServices
	{
		/// <summary>
		/// Passed as both tolerance arguments of VcManager.AreEqual, so a task frame that differs
		/// from the target frame by less than this counts as already aligned and is left untouched.
		/// </summary>
		private const double CnvTolerance = 0.00001;

		/// <summary>
		/// Hooks the two event handlers into the station; each call adds another subscription, so
		/// this is meant to run once.
		/// </summary>
		internal static void Init()
		{
			ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
			GraphicPicker.AfterFreehand += GraphicPicker_AfterFreehand;
		}

		/// <summary>
		/// A mechanism may have its base frame moved only if its group contains at least one robot
		/// bound to a RAPID task.
		/// </summary>
		private static bool AllowedMoveBaseFrame(Mechanism mechanism)
		{
			return mechanism != null && GetRobotsToMove(mechanism).Any();
		}

		/// <summary>
		/// Runs after a freehand drag ends; jog-mode drags and other freehand modes are ignored.
		/// </summary>
		private static async void GraphicPicker_AfterFreehand(object sender, AfterFreehandEventArgs e)
		{
			var g = sender as GraphicPicker;
			if (g != null && g.FreehandMode == FreehandMode.MoveFrame && !e.JogMode)
			{
				try
				{
					var mech = e.Object as Mechanism;
					if (mech != null && AllowedMoveBaseFrame(mech))
					{
						// The drag has already placed the mechanism; the target pose is saved and
						// the original pose restored so that MoveBaseFrameAsync starts from the
						// pre-drag state and applies the move itself.
						var newGlobalMatrix = mech.Transform.GlobalMatrix;
						mech.Transform.GlobalMatrix = e.OriginalGlobalMatrix;
						var task = MoveBaseFrameAsync(mech, newGlobalMatrix, canCancel: true);
						// If the user cancels the dialog, MoveBaseFrameAsync returns false before
						// its first await, so the task is already complete here; the picker is
						// then told to undo the drag.
						if (task.IsCompleted && !task.Result)
						{
							e.ResetFreehand = true;
						}
						await task;
					}
					else if (e.Object is Conveyor cnv)
					{
						// Dragging a conveyor leaves its connections' base frames stale, so they
						// are pushed to the controllers with a restart prompt.
						await UpdateCnvBaseFramesAsync(cnv.Layout.ConveyorConnections, restart: true);
					}
				}
				catch (Exception ex)
				{
					// RobApi failures go to their own logger; anything else is logged as a general
					// exception so an async void handler never throws into the UI.
					var robApiEx = ex as RobApiException;
					if (robApiEx != null)
					{
						RobApiLogger.LogRobApiException(null, RobCtrlType.PhysicalFs, robApiEx);
					}
					else
					{
						ApplicationLogger.LogException(ex);
					}
				}
			} 
		}

		/// <summary>
		/// Returns false when the mechanism has no movable robot or the user cancels, otherwise
		/// true after ExecuteAsync finishes.
		/// </summary>
		public static async Task<bool> MoveBaseFrameAsync(
			Mechanism mechanism, Matrix4 globalMatrix, bool keepTaskFrameSilently = false, bool canCancel = false)
		{
			if (!AllowedMoveBaseFrame(mechanism))
			{
				return false;
			}

			var mechanismsArray = GetRobotsToMove(mechanism).ToArray();
			var ctrl = mechanismsArray.First().Task.Parent as RsIrc5Controller;
			var keepTaskFrameInController = false;
			RsTask[] tasksToMove = null;
			// With several robots in the group, or no IRC5 controller, exactly the robots' own
			// tasks are moved.
			if (mechanismsArray.Length > 1 || ctrl == null)
			{
				tasksToMove = mechanismsArray.Select(m => m.Task).ToArray();
			}
		
			// The question is only asked for a controller in Auto state; otherwise
			// keepTaskFrameInController stays false and only base frames are moved.
			if (ctrl != null && ctrl.SystemState == SystemState.Auto)
			{
				var configData = VcManager.GetConfigData(ctrl);
				// For a single robot on a MultiMove system, only that robot's task is affected
				// rather than every task of the controller.
				if (tasksToMove == null && configData.MultiMoveType == VcConfigurationData.MultiMoveOptionType.MultiMove)
				{
					tasksToMove = new[] { mechanismsArray.First().Task };
				}

				if (!keepTaskFrameSilently)
				{			
					var result = canCancel
						? ShellTaskDialog.ShowQuestionYesNoCancel(ControllerResource.QuestionMoveTaskFrame)
						: ShellTaskDialog.ShowQuestionYesNo(ControllerResource.QuestionMoveTaskFrame);

					if (result == DialogResult.Cancel)
					{
						return false;
					}

					// Yes is passed to ExecuteAsync as its moveTaskFrame argument, so the task
					// frame is moved along with the robot; No moves only the base frames.
					keepTaskFrameInController = result == DialogResult.Yes;
				}
			}

			if (tasksToMove == null)
			{
				// Single robot on a non-MultiMove or non-Auto controller: every task of the
				// controller is moved.
				tasksToMove = ctrl.Tasks.ToArray();
			}

			await ExecuteAsync(ctrl, tasksToMove, mechanism, keepTaskFrameInController, true, globalMatrix, true, keepTaskFrameSilently, true);
			return true;
		}

		public static Task<RsTask[]> MoveTaskFrameAsync(RsIrc5Controller irc5Controller, IEnumerable<RsTask> tasks, Matrix4 globalMatrix)
		{
			return MoveTaskFrameAsync(irc5Controller, tasks, globalMatrix, keepBaseFrame: false, keepGeoData: true, silentAction: false);
		}

		/// <summary>
		/// Always moves the task frame. When not silent the user decides whether base frames move
		/// too; when silent that follows keepBaseFrame. Conveyor base frames are kept at their
		/// station location.
		/// </summary>
		public static Task<RsTask[]> MoveTaskFrameAsync(RsIrc5Controller irc5Controller, IEnumerable<RsTask> tasks, Matrix4 globalMatrix, bool keepBaseFrame, bool keepGeoData, bool silentAction)
		{
			if (irc5Controller == null)
			{
				throw new ArgumentNullException(nameof(irc5Controller));
			}

			var keepCnvBaseFramesLocation = true;
			var moveBaseFrames = !keepBaseFrame;
			if (!silentAction)
			{
				moveBaseFrames = DialogResult.Yes == ShellTaskDialog.ShowQuestionYesNo(
						ControllerResource.QuestionMoveBaseFrames);
			}
			return ExecuteAsync(irc5Controller, tasks, null, true, moveBaseFrames, globalMatrix, keepGeoData, silentAction, keepCnvBaseFramesLocation);
		}

		/// <summary>
		/// Places the conveyor first and then offers to update the controllers; returns true even
		/// if the user declines that update.
		/// </summary>
		public static async Task<bool> TryMoveConveyorAsync(Conveyor conveyor, Matrix4 globalMatrix)
		{
			if (conveyor == null)
			{
				return false;
			}

			conveyor.Transform.GlobalMatrix = globalMatrix;
			
			await UpdateCnvBaseFramesAsync(conveyor.Layout.ConveyorConnections, silentAction: false);
			return true;
		}

		/// <summary>
		/// Move mechanism if mechanism has a rapid task that corresponds to a motion task in the controller, which is a robot.
		/// </summary>
		public static async Task<bool> TryMoveMechanismAsync(Mechanism mechanism, Matrix4 globalMatrix)
		{
			// Exceptions from the move are logged and reported as false; a cancelled dialog still
			// yields true because the result of MoveBaseFrameAsync is not inspected.
			if (!AllowedMoveBaseFrame(mechanism))
			{
				return false;
			}

			try
			{
				await MoveBaseFrameAsync(mechanism, globalMatrix, canCancel: true);
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Only connections whose controller base frame no longer matches the station are
		/// processed; with none, nothing is shown or restarted.
		/// </summary>
		public static async Task UpdateCnvBaseFramesAsync(IEnumerable<ConveyorConnection> cnvConnectionColl, bool silentAction = false, bool restart = true)
		{
			List<ConveyorConnection> unalignedConnections = cnvConnectionColl.Where(conn =>
				!ConveyorConfiguration.IsBaseFrameUpdated(conn)).ToList();
			if (unalignedConnections.Count == 0)
			{
				return;
			}

			var warningMsg = $"{ControllerResource.BASEFRAMES_IN_STATION_NOT_UPDATED}\n\n{ControllerResource.QuestionApplyConfigurationRestart}";
			// The confirmation is asked only when a restart would follow and the call is
			// interactive; answering No leaves every connection unchanged.
			if (restart && !silentAction &&
			    Messages.MessageBoxWarningYesNo(warningMsg) == DialogResult.No)
			{
				return;
			}

			// Alignment state must be captured before the base frames are rewritten so
			// NotifyLostTaskFrameAlignment can compare before and after.
			var previouslyAlignedConnections = unalignedConnections.Where(conn =>
				ConveyorConfiguration.IsTaskFrameAlignedConnection(conn)).ToArray();

			List<RsIrc5Controller> controllersForRestart = new List<RsIrc5Controller>();
			foreach (ConveyorConnection cnvConn in unalignedConnections)
			{
				// A failing connection is logged and skipped, and its controller is not queued for
				// restart unless another connection on it succeeded.
				try
				{
					await ConveyorConfiguration.UpdateBaseFrameFromConnection(cnvConn);
					controllersForRestart.Add(cnvConn.Irc5Controller);
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogException(ex);
				}
			}

			NotifyLostTaskFrameAlignment(previouslyAlignedConnections);

			var tasks = new List<Task>();
			// Each controller is restarted once even if several of its connections changed; the
			// restarts run concurrently and are awaited together. With restart false the list
			// stays empty and WhenAll completes at once.
			if(restart)
			foreach (RsIrc5Controller irc5Controller in controllersForRestart.Distinct())
			{
				await VfpLauncher.CloseVFP(irc5Controller.SystemId, true);
				tasks.Add(StationVirtualControllerManager.RestartController(
					irc5Controller,
					VirtualControllerRestartMode.Warm,
					null, false));
			}
			
			await Task.WhenAll(tasks);
		}

		/// <summary>
		/// Moves the task frame of the conveyor's task so that the conveyor unit's base frame,
		/// expressed in that task frame, lands exactly on the connection's station pose.
		/// </summary>
		public static async Task<bool> AlignSystemLayoutToConveyorConnection(ConveyorConnection cnvConnection, bool restartController, bool adjustSecondaryCnvMechUnits = false)
		{
			var ctrl = cnvConnection?.Irc5Controller;
			if (ctrl == null)
			{
				return false;
			}
			var cnvMechUnit = cnvConnection.GetMechanicalUnit();
			if (cnvMechUnit == null)
			{
				return false;
			}

			// New task frame = connection global pose × inverse of the conveyor base frame.
			// Example: a connection at x = 3000 with a base frame offset of x = 1000 gives a task
			// frame at x = 2000.
			var invBf = cnvMechUnit.BaseFrame.Matrix;
			invBf.InvertRigid();
			var newTFframe = cnvConnection.Transform.GlobalMatrix * invBf; 

			List<RsTask> updatedTasks = new List<RsTask>();
			bool controllerUpdated = false;
			var tsk = cnvConnection.GetTask();
			// Already aligned within CnvTolerance: nothing is written and false is returned.
			if (VcManager.AreEqual(tsk.Frame, newTFframe, false, CnvTolerance, CnvTolerance))
			{
				return false;
			}

			// Other conveyor connections on the same task are collected first, because moving the
			// shared task frame shifts where their base frames sit in the station.
			var allConns = new List<ConveyorConnection>(tsk.GetMechanicalUnits().Select(mu => ConveyorHelper.GetConnection(ctrl, mu.Name)).Where(c => c != null && c != cnvConnection));
			updatedTasks.AddRange(ctrl.SetTaskFrameTransform(tsk, newTFframe));
			controllerUpdated = updatedTasks.Count > 0;

			// Secondary connections made stale by the new task frame are either rewritten or
			// reported to the user in a warning box, depending on adjustSecondaryCnvMechUnits.
			foreach (ConveyorConnection conn in allConns.Where(c => !ConveyorConfiguration.IsBaseFrameUpdated(c)))
			{
				if (adjustSecondaryCnvMechUnits)
				{
					await ConveyorConfiguration.UpdateBaseFrameFromConnection(conn);
					controllerUpdated = true;
				}
				else
				{
					var cnv = conn.Parent as Conveyor;
					MessageBox.Show(UIEnvironment.MainWindow, string.Format(ControllerResource.CnvConnectionMismatch, conn.MechanicalUnitName, conn.Name, cnv.Name),
						AppConfiguration.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}

			// Returns true when the task frame or secondary conveyor base frames were written, and
			// the controller is then restarted if requested.
			await ApplyNewBaseFramesAsync(ctrl, updatedTasks);

			// Restart only happens when the caller asks for it and something in the controller
			// actually changed.
			Station.UpdateGraphics();
			if (controllerUpdated)
			{
				if (restartController)
				{
					await VfpLauncher.CloseVFP(ctrl.SystemId, true);
					await StationVirtualControllerManager.RestartController(ctrl, VirtualControllerRestartMode.Warm, null, false);
				}
			}
			return controllerUpdated;
		}

		/// <summary>
		/// Sets the task frame directly to the connection pose when alignTaskFrame is set and they
		/// differ, then brings every stale connection base frame up to date, optionally restarting
		/// the controller.
		/// </summary>
		public static async Task<bool> UpdateConveyorConnectionBaseFrameAsync(ConveyorConnection cnvConnection, bool restartController, bool alignTaskFrame)
		{
			var ctrl = cnvConnection?.Irc5Controller;
			if (ctrl == null)
			{
				return false;
			}

			List<RsTask> updatedTasks = new List<RsTask>();
			var allConns = new List<ConveyorConnection>();
			allConns.Add(cnvConnection);
			bool controllerUpdated = false;
			var tskColl = new List<RsTask>();
			VcConfigurationData config = VcManager.GetConfigData(ctrl);
			RsTask cnvTask = alignTaskFrame? cnvConnection.GetTask() : null;
			// On a MultiTask system all motion tasks receive the new task frame; otherwise only
			// the conveyor's task does. When alignTaskFrame is false cnvTask is null, but then
			// taskFrameMisaligned is false and the list is never used.
			if (config.MultiMoveType == VcConfigurationData.MultiMoveOptionType.MultiTask)
			{
				tskColl.AddRange(ctrl.Tasks.Where(t => t.IsMotionTask));
			}
			else
			{
				tskColl.Add(cnvTask);
			}

			// The comparison uses the connection pose itself, unlike
			// AlignSystemLayoutToConveyorConnection, which compensates for the conveyor base
			// frame.
			bool taskFrameMisaligned = cnvTask != null && !VcManager.AreEqual(cnvTask.Frame, cnvConnection.Transform.GlobalMatrix, false, CnvTolerance, CnvTolerance);
			if (taskFrameMisaligned)
			{
				var secondaryConns = cnvTask.GetMechanicalUnits().Select(mu => ConveyorHelper.GetConnection(ctrl, mu.Name)).Where(c => c != null && c != cnvConnection);

				allConns.AddRange(secondaryConns);
			}

			List<ConveyorConnection> previouslyAlignedConnections = allConns.Where(conn => ConveyorConfiguration.IsTaskFrameAlignedConnection(conn)).ToList();
			if (taskFrameMisaligned)
			{
				//updates geodata frames, which are global coordinates in the station
				foreach (RsTask tsk in tskColl)
				{
					var geoDataCollBefore = GetGeoDataGlobalCoordinates(new[] {tsk}, ctrl);
					// Passing false keeps base frames from being recomputed; the geo data global
					// poses captured just before are restored right after so RAPID data stays put
					// in the station.
					updatedTasks.AddRange(ctrl.SetTaskFrameTransform(tsk, cnvConnection.Transform.GlobalMatrix, false));
					ApplyGeoDataGlobalCoordinates(geoDataCollBefore);
				}
				controllerUpdated = updatedTasks.Count > 0;
			}

			foreach (ConveyorConnection conn in allConns.Where(c => !ConveyorConfiguration.IsBaseFrameUpdated(c)))
			{
				await ConveyorConfiguration.UpdateBaseFrameFromConnection(conn);
				controllerUpdated = true;
			}

			// Robots whose tasks got a new frame also need their controller base frames
			// recalculated relative to it.
			if (updatedTasks.Count > 0)
			{
				await ApplyNewBaseFramesAsync(ctrl, updatedTasks);
				controllerUpdated = true;
			}
			
			Station.UpdateGraphics();
			NotifyLostTaskFrameAlignment(previouslyAlignedConnections);
			if (controllerUpdated && restartController)
			{
				await VfpLauncher.CloseVFP(ctrl.SystemId, true);
				await StationVirtualControllerManager.RestartController(ctrl, VirtualControllerRestartMode.Warm, null, false);
			}
			return controllerUpdated;
		}

        /// <summary>
        /// Robots in the mechanism's group that have a RAPID task; mechanisms of other types, and
        /// robots without a task, are excluded.
        /// </summary>
        private static IEnumerable<Mechanism> GetRobotsToMove(Mechanism mech)
		{
			return mech.GetGroupPeers(withoutQueryingStation: true).OfType<Mechanism>().Where(m => m.MechanismType == MechanismType.Robot && m.Task != null);
		}
        
		/// <summary>
		/// Core move routine: either sets new task frames (moveTaskFrame) or moves the robots
		/// directly (base frames only), handles RAPID geo data around the move, and, when
		/// interactive, pushes the changed base frames to the controller.
		/// </summary>
		private static async Task<RsTask[]> ExecuteAsync(RsIrc5Controller ctrl, IEnumerable<RsTask> tasksToMove, Mechanism mechanism, bool moveTaskFrame, bool moveBaseFrames, Matrix4 globalMatrix,
			bool keepGeoData, bool silentAction, bool keepCnvBaseFramesLocation)
		{
			// At least one of the two kinds of move is required, a controller is required for
			// task-frame moves, and a mechanism is required when no controller is given.
			if (!moveBaseFrames && !moveTaskFrame)
			{
				throw new ArgumentException();
			}
			if (ctrl == null && (mechanism == null || moveTaskFrame))
			{
				throw new ArgumentException();
			}
			if (tasksToMove == null)
			{
				throw new ArgumentNullException();
			}
			var updatedTasks = new List<RsTask>();
			List<ConveyorConnection> updatedCnvConnections = new List<ConveyorConnection>();
			var geoDataCollBefore = new Dictionary<object, Matrix4>();

			// True only when stationary RAPID data exists and either keepGeoData is false or an
			// interactive user answers No to keeping object positions; the two branches below use
			// this flag in opposite senses.
			var keepStationaryGeoData = HasStationaryGeoRapidData(tasksToMove, ctrl) &&
			                            (!keepGeoData ||
			                             !silentAction &&
			                             DialogResult.No == ShellTaskDialog.ShowQuestionYesNo(
				                             ControllerResource.QuestionKeepRapidObjectPositions));
		
			var previousCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				if (moveTaskFrame)
				{
					if (ctrl == null)
					{
						throw new ArgumentException();
					}

					// Task-frame branch: unless the flag is set, global poses are recorded and
					// reapplied after the move so RAPID data keeps its station position.
					if (!keepStationaryGeoData)
					{
						geoDataCollBefore = GetGeoDataGlobalCoordinates(tasksToMove, ctrl);
					}

					if (moveBaseFrames)
					{
						var newGlobalMatrix = globalMatrix;
						if (mechanism != null)
						{
							//with positioner moving the taskframe, base frame global will go relative to TF rotation center 
							var robot = GetRobotsToMove(mechanism).First();
							var oldTFmatrix = robot.Task.Frame;
							var tfCnvMatrix = oldTFmatrix.Inverse() * robot.Transform.GlobalMatrix;
							newGlobalMatrix = globalMatrix * tfCnvMatrix.Inverse();
						}
						
						updatedTasks.AddRange(ctrl.SetTaskFrameTransform(tasksToMove, newGlobalMatrix));
					}
					else
					{
						updatedTasks.AddRange(ctrl.SetTaskFrameTransform(tasksToMove, globalMatrix, updateBaseFrames: false));
					}

					if (!keepStationaryGeoData)
					{
						ApplyGeoDataGlobalCoordinates(geoDataCollBefore);
					}

					if (keepCnvBaseFramesLocation)
					{
						// Conveyor connections made stale by the new task frame are gathered so
						// their base frames can be rewritten, and their tasks join the updated
						// list.
						updatedCnvConnections.AddRange(ctrl.MechanicalUnits
							.Select(mu => (ConveyorConnection)mu.GetConveyorConnection())
							.Where(conn => conn != null && !ConveyorConfiguration.IsBaseFrameUpdated(conn)));

						updatedTasks.AddRange(updatedCnvConnections.Select(conn => conn.GetTask()));
					}
				}
				else
				{
					if (mechanism == null)
					{
						throw new ArgumentException();
					}

					// Base-frame branch: when the flag is set, data is captured relative to the
					// robot base and reapplied after the move, so it travels with the robot.
					if (keepStationaryGeoData)
					{
						geoDataCollBefore = GetGeoDataBaseFrameCoordinates(mechanism);
					}
					var mechsToMove = GetRobotsToMove(mechanism);
					foreach (var m in mechsToMove)
					{
						m.Transform.GlobalMatrix = globalMatrix;
					
						updatedTasks.Add(m.Task);
						// Multi-axis robots drag their connected mechanical units to the same
						// global pose.
						if (m.MultiAxisRobot && ctrl != null)
						{
							updatedTasks.AddRange(UpdateMultiAxisBaseFrames(ctrl, m, globalMatrix));
						}
					}

					if (keepStationaryGeoData)
					{
						ApplyGeoDataBaseFrameCoordinates(geoDataCollBefore, mechanism);
					}
				}
			}
			finally
			{
				// Runs even if an argument check throws, so graphics refresh and the wait cursor
				// is always cleared.
				Station.UpdateGraphics();
				Cursor.Current = previousCursor;
			}

			// Without a controller there is nothing to write back, so the station-only result is
			// returned with no prompts.
			if (ctrl == null)
			{
				return updatedTasks.Distinct().ToArray();
			}
		
			if (!silentAction)
			{
				// When only one of the two moved, controller base frames no longer match and are
				// rewritten with a restart; when both moved, only stale conveyor connections need
				// attention.
				if (moveTaskFrame != moveBaseFrames)
				{
					await ExecuteApplyNewBaseFramesAsync(ctrl, updatedTasks.Distinct().ToList(),
						updatedCnvConnections.ToList());
				}
				else if (updatedCnvConnections.Count > 0)
				{
					await ApplyNewCnvBaseFramesAsync(ctrl, updatedCnvConnections.ToList(), silentAction: false); 
				}
			}

			return updatedTasks.Distinct().ToArray();
		}

		/// <summary>
		/// Inverse of GetGeoDataBaseFrameCoordinates: each stored base-relative pose is multiplied
		/// by the mechanism's new global pose.
		/// </summary>
		private static void ApplyGeoDataBaseFrameCoordinates(Dictionary<object, Matrix4> geoDataCoords, Mechanism mechanism)
		{
			if (mechanism == null)
			{
				throw new ArgumentNullException(nameof(mechanism));
			}
			var mechGlob = mechanism.Transform.GlobalMatrix;
			foreach (var geoDataAndOldCoords in geoDataCoords)
			{
				var newCoord = mechGlob * geoDataAndOldCoords.Value;
				if (geoDataAndOldCoords.Key is RsTarget target)
				{
					target.Transform.GlobalMatrix = newCoord;
				}
				else if (geoDataAndOldCoords.Key is RsToolData toolData)
				{
					toolData.Frame.GlobalMatrix = newCoord;
				}
				else if (geoDataAndOldCoords.Key is RsWorkObject workObject)
				{
					workObject.UserFrame.GlobalMatrix = newCoord;
				}
			}
		}

		/// <summary>
		/// Writes the recorded global poses back unchanged, undoing any shift caused by a
		/// task-frame change; keys of other types are ignored.
		/// </summary>
		private static void ApplyGeoDataGlobalCoordinates(Dictionary<object, Matrix4> geoDataCoords)
		{
			foreach (var geoDataAndOldCoords in geoDataCoords)
			{
				if (geoDataAndOldCoords.Key is RsTarget target)
				{
					target.Transform.GlobalMatrix = geoDataAndOldCoords.Value;
				}
				else if (geoDataAndOldCoords.Key is RsToolData toolData)
				{
					toolData.Frame.GlobalMatrix = geoDataAndOldCoords.Value;
				}
				else if (geoDataAndOldCoords.Key is RsWorkObject workObject)
				{
					workObject.UserFrame.GlobalMatrix = geoDataAndOldCoords.Value;
				}
			}
		}

		/// <summary>
		/// One confirmation covers both the conveyor and robot base frames, so the conveyor step
		/// runs silently; answering No changes nothing in the controller.
		/// </summary>
		private static async Task ExecuteApplyNewBaseFramesAsync(RsIrc5Controller ctrl, List<RsTask> updatedTasks, List<ConveyorConnection> connectionsToUpdate)
		{
			var warningMsg = $"{ControllerResource.BASEFRAMES_IN_STATION_NOT_UPDATED}\n\n{ControllerResource.QuestionApplyConfigurationRestart}";
			if (DialogResult.No == Messages.MessageBoxWarningYesNo(warningMsg))
			{
				return;
			}

			await ApplyNewCnvBaseFramesAsync(ctrl, connectionsToUpdate, silentAction: true);

			await ApplyNewBaseFramesAsync(ctrl, updatedTasks);

			await VfpLauncher.CloseVFP(ctrl.SystemId, true);
			await StationVirtualControllerManager.RestartController(ctrl, VirtualControllerRestartMode.Warm, null, false);
		}

		/// <summary>
		/// All connection updates are started together and awaited as a group; a restart follows
		/// only in interactive mode because silent callers restart themselves.
		/// </summary>
		private static async Task ApplyNewCnvBaseFramesAsync(RsIrc5Controller ctrl, List<ConveyorConnection> connectionsToUpdate, bool silentAction)
		{
			var warningMsg = $"{ControllerResource.BASEFRAMES_IN_STATION_NOT_UPDATED}\n\n{ControllerResource.QuestionApplyConfigurationRestart}";
			if (!silentAction && DialogResult.No == Messages.MessageBoxWarningYesNo(warningMsg))
			{
				return;
			}
			var previouslyAlignedConnections = connectionsToUpdate.Where(conn => ConveyorConfiguration.IsTaskFrameAlignedConnection(conn)).ToArray();

			List<Task> tasks = new List<Task>();
			foreach (ConveyorConnection cnvConn in connectionsToUpdate)
			{
				tasks.Add(ConveyorConfiguration.UpdateBaseFrameFromConnection(cnvConn));
			}
			NotifyLostTaskFrameAlignment(previouslyAlignedConnections);
			await Task.WhenAll(tasks);

			if (!silentAction)
			{
				await VfpLauncher.CloseVFP(ctrl.SystemId, true);
				await StationVirtualControllerManager.RestartController(ctrl, VirtualControllerRestartMode.Warm, null, false);
			}
		}

		/// <summary>
		/// For every mechanical unit matched by an updated task, the new base frame is computed and
		/// written; break stops after the first matching task so each unit is written at most once.
		/// </summary>
		private static async Task ApplyNewBaseFramesAsync(RsIrc5Controller ctrl, List<RsTask> updatedTasks)
		{
			foreach (RsMechanicalUnit mechUnit in ctrl.MechanicalUnits)
			{
				foreach (RsTask task in updatedTasks)
				{
					if (mechUnit.Mechanism != null && mechUnit.Mechanism == task.Mechanism)
					{
						var mover = mechUnit.GetBaseFrameMovedBy();
						
						//set positioners to home to calculate the new base frame
						double[] oldjv = new double[1];
						Mechanism mechanismToUpdate;
						// A unit moved by another unit has its mover sent home; any other non-TCP
						// unit is sent home itself; TCP robots are not moved.
						if (mover != null)
						{
							mechanismToUpdate = mover.Mechanism;
						}
						else if (mechUnit.MechanicalUnitType != MechanicalUnitType.TcpRobot)
						{
							mechanismToUpdate = mechUnit.Mechanism;
						}
						else
						{
							mechanismToUpdate = null;
						}
						if (mechanismToUpdate != null)
						{
							oldjv = mechanismToUpdate.GetJointValues();
							var homePosition = mechanismToUpdate.GetHomePosition();
							// Joint values are set to home because the controller's calibration
							// refers to that position; the previous values are restored
							// afterwards.
							mechanismToUpdate.SetJointValues(homePosition, false);
						}

						Matrix4 newBF;
						
						if (mover != null)
						{
							//To calculate the new base frame, the mover position must be the same as when calibration was done in the controller
							if (mover.MechanicalUnitType == MechanicalUnitType.SingleMover)
							{
								newBF = GetBaseFrameWhenMovedBySingle(ctrl, mechUnit, mover);
								// The single mover's own base frame is also rewritten from its
								// calibration position.
								await CalculateBaseFrameOfMechMover(ctrl, mover);
							}
							else
							{
								newBF = GetBaseFrameWhenMovedByRobot(ctrl, mechUnit, mover);
							}
						}
						else
						{
							var mechTFframe = task.Mechanism.Task.Frame;
							var mechBFGlobalMatrix = task.Mechanism.Transform.GlobalMatrix;
							// No mover: the base frame is the robot's global pose seen from its
							// task frame. Example: task frame at x = 1000 and robot at x = 1500
							// give a base frame of x = 500.
							var newMatrixCalculation = mechTFframe.Inverse() * mechBFGlobalMatrix;
							newBF = newMatrixCalculation;
						}

						//restore pos
						if (mechanismToUpdate != null)
						{
							mechanismToUpdate.SetJointValues(oldjv, checkInsideLimits: false);
						}
						
						await mechUnit.SetBaseFrameAsync(newBF, false);
						break;
					}
				}
			}
		}
	
		/// <summary>
		/// Keys are tool data, work objects or wobj0 targets; values are their poses relative to
		/// the robot's current global pose (robot⁻¹ × data), ready for
		/// ApplyGeoDataBaseFrameCoordinates.
		/// </summary>
		private static Dictionary<object, Matrix4> GetGeoDataBaseFrameCoordinates(Mechanism mechanism)
		{
			if (mechanism == null)
			{
				throw new ArgumentNullException();
			}
		
			var geoDataCoords = new Dictionary<object, Matrix4>();
			var mechsToMove = GetRobotsToMove(mechanism);
			foreach(var mechMov in mechsToMove)
			{
				var tsk = mechMov.Task;
				var oldMechGlobalMatrix = mechMov.Transform.GlobalMatrix;
				var invRefPosition = oldMechGlobalMatrix.Inverse();
				foreach (RsDataDeclaration toolData in tsk.FindDataDeclarationsByType(typeof(RsToolData)))
				{
					// Robot-held tool data moves with the tool anyway, so only stationary tool
					// data is recorded.
					if (!((RsToolData)toolData).RobotHold)
					{
						var newMatrix = invRefPosition * ((RsToolData)toolData).Frame.GlobalMatrix;
						geoDataCoords.Add(toolData, newMatrix);
					}
				}
			
				foreach (RsDataDeclaration workObject in tsk.FindDataDeclarationsByType(typeof(RsWorkObject)))
				{
					if (string.Equals(((RsWorkObject)workObject).Name, "wobj0", StringComparison.OrdinalIgnoreCase))
					{
						//The method works well with wobj0, but several tests should be done with other wobj that are held by robot.
						//There is not much information about this case in controller documentation. For the moment, this type of wobj will not be considered.
						//wobj0 instruction activates the wobj that has the same frame as tool0 of the controller, so, the user taskframe of wobj0 must
						//be compared with the global matrix of the task frame of the mechanism.
						foreach (RsTarget target in tsk.FindTargetsByWorkObject((RsWorkObject)workObject))
						{
							var newMatrix = invRefPosition * target.Transform.GlobalMatrix;
							geoDataCoords.Add(target, newMatrix);
						}
					}
					else if (((RsWorkObject)workObject).RobotHold == false)
					{
						var newMatrix = invRefPosition * ((RsWorkObject)workObject).UserFrame.GlobalMatrix;
						geoDataCoords.Add(workObject, newMatrix);
					}
				}
			}
			return geoDataCoords;
		}
	
		
		
		/// <summary>
		/// Records current global poses of stationary tool data, non-held work objects and wobj0
		/// targets across the given tasks.
		/// </summary>
		private static Dictionary<object, Matrix4> GetGeoDataGlobalCoordinates(IEnumerable<RsTask> tasks, RsIrc5Controller ctrl)
		{
			if (tasks == null)
			{
				throw new ArgumentNullException();
			}
			
			var geoDataCoords = new Dictionary<object, Matrix4>();
			
			foreach(var tsk in tasks)
			{
				foreach (RsDataDeclaration toolData in tsk.FindDataDeclarationsByType(typeof(RsToolData)))
				{
					if (!((RsToolData)toolData).RobotHold)
					{
						geoDataCoords.Add(toolData, ((RsToolData)toolData).Frame.GlobalMatrix);
					}
				}
			
				foreach (RsDataDeclaration workObject in tsk.FindDataDeclarationsByType(typeof(RsWorkObject)))
				{
					if (string.Equals(((RsWorkObject)workObject).Name, "wobj0", StringComparison.OrdinalIgnoreCase))
					{
						//The method works well with wobj0, but several tests should be done with other wobj that are held by robot.
						//There is not much information about this case in controller documentation. For the moment, this type of wobj will not be considered.
						//wobj0 instruction activates the wobj that has the same frame as tool0 of the controller, so, the user taskframe of wobj0 must
						//be compared with the global matrix of the task frame of the mechanism.
						foreach (RsTarget target in tsk.FindTargetsByWorkObject((RsWorkObject)workObject))
						{
							geoDataCoords.Add(target, target.Transform.GlobalMatrix);
						}
					}
					else if (((RsWorkObject)workObject).RobotHold == false)
					{
						//If the WorkObject is referenced by a ConveyorConnection, it should not be restored for PLD, as its location moves along with the PLD mechanism.
						if (!((RsWorkObject)workObject).UserFrameProgrammed &&
						    !string.IsNullOrEmpty(((RsWorkObject)workObject).UserFrameMechanicalUnit))
						{
							var configData = VcManager.GetConfigData(ctrl);
							if (configData != null && configData.Conveyors.TryGetValue(
								    ((RsWorkObject)workObject).UserFrameMechanicalUnit,
								    out VcConfigurationData.CfgConveyor conveyor))
							{
								continue;
							}
						}

						geoDataCoords.Add(workObject, ((RsWorkObject)workObject).UserFrame.GlobalMatrix);
					}
				}
			}

			return geoDataCoords;
		}

		/// <summary>
		/// Returns true at the first stationary item found: non-held tool data, wobj0 with at least
		/// one target, or a non-held work object; wobj0 itself never reaches the RobotHold check.
		/// </summary>
		private static bool HasStationaryGeoRapidData(IEnumerable<RsTask> tasks, RsIrc5Controller ctrl)
		{
			if (tasks == null)
			{
				throw new ArgumentNullException();
			}

			foreach(var tsk in tasks)
			{
				foreach (RsToolData toolData in tsk.FindDataDeclarationsByType(typeof(RsToolData)))
				{
					if (!toolData.RobotHold)
					{
						return true;
					}
				}
			
				foreach (RsWorkObject workObject in tsk.FindDataDeclarationsByType(typeof(RsWorkObject)))
				{
					if (string.Equals(workObject.Name, "wobj0", StringComparison.OrdinalIgnoreCase))
					{
						//The method works well with wobj0, but several tests should be done with other wobj that are
						//held by robot. There is not much information about this case in controller documentation. For
						//the moment, this type of wobj will not be considered wobj0 instruction activates the wobj
						//that has the same frame as tool0 of the controller, so, the user taskframe of wobj0 must be
						//compared with the global matrix of the task frame of the mechanism.
						if (tsk.FindFirstTargetByWorkObject(workObject) == null)
						{
							continue;
						}
						return true;
					}
					if (!workObject.RobotHold)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Logs a warning when a robot or conveyor base frame changes in the station without the
		/// controller matching it.
		/// </summary>
		private static void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
		{
			if (e.ChangeType == ProjectObjectChangeType.BaseFrameChanged)
			{
				if (e.ChangedObject is Mechanism || e.ChangedObject is Conveyor)
				{
					var changedMech = e.ChangedObject as Mechanism;
					bool updated = false;
					if (changedMech != null)
					{
						var mechType = changedMech.MechanismType;
						// Positioners, track motions, robots without a task, non-IRC5 or non-Auto
						// controllers, and attached mechanisms are ignored and produce no warning.
						if (mechType == MechanismType.Positioner || mechType == MechanismType.TrackMotion)
						{
							return;
						}
					
						// Task might be null if we have dragged in the station a pre-calibrated robot
						if (changedMech.Task == null)
						{
							return;
						}

						var ctrl = changedMech.Task.Parent as RsIrc5Controller;
						if (ctrl == null || ctrl.SystemState != SystemState.Auto)
						{
							return;
						}

						if (IsBaseFrameMoved(changedMech))
						{
							return;
						}
						try
						{
							updated = VcManager.IsBaseFrameUpdated(ctrl, changedMech);
						}
						catch (Exception ex)
						{
							// If the check throws, the exception is logged and updated stays
							// false, so the warning is still shown.
							ApplicationLogger.LogExceptionOnce(ex, writeToLogWindowOnlyOnce: false);
						}
					}
					else
					{
						// A conveyor counts as updated only if every one of its connections
						// matches the controller.
						updated = !((Conveyor)e.ChangedObject).Layout.ConveyorConnections.Any(conn => !ConveyorConfiguration.IsBaseFrameUpdated(conn));
					}
					if (!updated)
					{
						Logger.AddMessage(new LogMessage(ControllerResource.BASEFRAME_CHANGED, LogMessageSeverity.Warning));
					}
				}
			}
		}
		
		private static bool IsBaseFrameMoved(Mechanism mech)
		{
			return AttachHandler.IsAttached(mech);
		}

		/// <summary>
		/// Writes the mover's base frame as its calibration position expressed in its own task
		/// frame.
		/// </summary>
		private static Task CalculateBaseFrameOfMechMover(RsIrc5Controller ctrl, RsMechanicalUnit mechunit)
		{
			VcManager.GetCurrentMechUnitCalibPosition(mechunit, out Matrix4 newPos);
			newPos = mechunit.Mechanism.Task.Frame.Inverse() * newPos;
			newPos.CleanRigid();
			return mechunit.SetBaseFrameAsync(newPos, false);
		}

		private static Matrix4 GetBaseFrameWhenMovedBySingle(RsIrc5Controller ctrl,
			RsMechanicalUnit mechUnit,
			RsMechanicalUnit mechunitMover)
		{
			// Same calculation as the single-mover base frame, applied to the moved unit itself.
			VcManager.GetCurrentMechUnitCalibPosition(mechUnit, out Matrix4 newPos);
			newPos = mechUnit.Mechanism.Task.Frame.Inverse() * newPos;
			newPos.CleanRigid();
			return newPos;
		}

		private static Matrix4 GetBaseFrameWhenMovedByRobot(RsIrc5Controller ctrl,
			RsMechanicalUnit mechUnit,
			RsMechanicalUnit mechunitMover)
		{
			VcManager.GetCurrentMechUnitCalibPosition(mechUnit, out Matrix4 newPos);
			var flange = mechunitMover.GetDefaultFlange().Value;
			var flangeMatrix = flange.Link.Transform.Matrix;
			// Builds the mover's flange pose in the station (mechanism global × link × flange
			// offset); its inverse turns the unit's calibration position into a pose relative to
			// the flange.
			var flangeOffset = mechunitMover.Mechanism.Transform.GlobalMatrix * flangeMatrix * flange.Offset;
			flangeOffset.InvertRigid();
			return flangeOffset * newPos;
		}

		/// <summary>
		/// Warns only for connections that were aligned before and are no longer aligned now, so it
		/// must be given the set captured before the change.
		/// </summary>
		private static void NotifyLostTaskFrameAlignment(IEnumerable<ConveyorConnection> previouslyAlignedConnections)
		{
			foreach (ConveyorConnection conn in previouslyAlignedConnections.Where(conn => !ConveyorConfiguration.IsTaskFrameAlignedConnection(conn)))
			{
				Logger.AddMessage(new LogMessage(
					string.Format(ControllerResource.WarningBaseFrameTaskAlignmentLostFormat, conn.Irc5Controller.Name, conn.MechanicalUnitName), LogMessageSeverity.Warning ) );
			}
		}

		/// <summary>
		/// Moves the first mechanical unit of each of the first two connected-unit entries to the
		/// same global pose, except the given mechanism, and returns their tasks so their base
		/// frames get rewritten.
		/// </summary>
		private static IEnumerable<RsTask> UpdateMultiAxisBaseFrames(RsIrc5Controller ctrl, Mechanism mechanism, Matrix4 globalMatrix)
		{
			List<RsTask> updatedTasks = new List<RsTask>();

			if (!mechanism.MultiAxisRobot)
			{
				return updatedTasks;
			}
			//fetch config data
			Dictionary<string, VcConfigurationData.CfgConnectedMechUnits> connDict = VcManager.GetConfigData(ctrl).ConnectedMechUnits;

			// Fewer than two entries means there is no partner to move; any failure while reading
			// the configuration is logged and the tasks collected so far are returned.
			if (connDict.Count >= 2)
			{
				try
				{
					string key1 = connDict.Keys.ElementAtOrDefault(0);
					string key2 = connDict.Keys.ElementAtOrDefault(1);
					string mechUnit1Name = connDict[key1].MechUnits[0];
					string mechUnit2Name = connDict[key2].MechUnits[0];

					if (ctrl.MechanicalUnits.TryGetMechanicalUnit(mechUnit1Name, out RsMechanicalUnit mu1) &&
					    mu1 != null && mu1.Mechanism != mechanism)
					{
						updatedTasks.Add(mu1.Mechanism.Task);
						mu1.Mechanism.Transform.GlobalMatrix = globalMatrix;
					}

					if (ctrl.MechanicalUnits.TryGetMechanicalUnit(mechUnit2Name, out RsMechanicalUnit mu2) &&
					    mu2 != null && mu2.Mechanism != mechanism)
					{
						updatedTasks.Add(mu2.Mechanism.Task);
						mu2.Mechanism.Transform.GlobalMatrix = globalMatrix;
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogException(ex, false);
				}
			}

			return updatedTasks;
		}
	}
}
