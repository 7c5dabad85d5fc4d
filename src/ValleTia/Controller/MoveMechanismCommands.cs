/*
 * Wires the ribbon and context-menu commands that move station mechanisms: jump a task's robot or
 * a mechanism to home, move along a selected path procedure, move to a move instruction, jump to
 * named poses, pick a robot configuration and edit poses in a dialog. Register attaches the
 * handlers. Update handlers enable each button from the single selected object, and execute
 * handlers do the work. The controller-backed commands share two gates. EnableCommandForObject
 * checks that the selection resolves to a task in a started IRC5 controller with a mechanism.
 * CheckAndLogTaskPreconditions then asks the live connection whether the task is running and, for
 * path and instruction moves, whether RAPID has errors.
 */
using ValleTia.GUISupport;
using ValleTia.StationLogic;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Controller;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.Controller
{
    /// <summary>
    /// All members are static and are reached through Register and the handlers it attaches.
    /// </summary>
    public class MoveMechanismCommands
    {
        internal MoveMechanismCommands()
        {
        }

        /// <summary>
        /// A command is enabled only for an object that resolves to a task in a started IRC5
        /// controller with a mechanism. By default no simulation may be running or paused;
        /// JumpHome passes false to skip that.
        /// </summary>
        private static bool EnableCommandForObject(ProjectObject projectObject, bool checkSimulating = true)
        {
            if (projectObject == null)
                return false;
            if (checkSimulating && (Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Paused))
                return false;
            RsTask taskObject = GetTask(projectObject);
            if (taskObject == null || !IsValidController(taskObject) || !IsValidMechanismInTask(taskObject))
                return false;
            return true;
        }

        /// <summary>
        /// Returns the object itself if it is a task, else its parent, else its grandparent. This
        /// covers a task, a path procedure directly under a task, and a move instruction under a
        /// path procedure. Anything deeper, or anything without such an ancestor, yields null.
        /// </summary>
        private static RsTask GetTask(ProjectObject projectObject)
        {
            if (projectObject == null)
                return null;
            if (projectObject is RsTask)
                return (RsTask)projectObject;
            ProjectObject parent = projectObject.Parent;
            if (parent is RsTask)
                return (RsTask)parent;
            // The null-conditional keeps a parentless object from throwing, so it resolves to
            // null.
            return parent?.Parent as RsTask;
        }

        private static bool IsValidController(RsTask taskObject)
        {
            if (taskObject == null)
                return false;
            // The controller must be the task's direct parent and of the IRC5 type; any other
            // parent disables the command.
            RsIrc5Controller controller = taskObject.Parent as RsIrc5Controller;
            if (controller == null)
                return false;
            if (controller.SystemState != SystemState.Started)
                return false;
            return true;
        }

        private static bool IsValidMechanismInTask(RsTask taskObject)
        {
            if (taskObject == null)
                return false;
            if (taskObject.Mechanism == null)
                return false;
            return true;
        }

        private static void JumpHome_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // The running operation is handed to the event args as CompletionTask, so the handler
            // returns at once while the move continues.
            e.CompletionTask = JumpHome(e.Id);
        }

        private static async Task JumpHome(string cmdId)
        {
            if (Station.ActiveStation == null)
                return;
            // At most one of these two casts can succeed, and a task is tried first. The task
            // branch goes through the controller checks, while a plain mechanism is moved in the
            // station directly without them.
            RsTask rsTask = Selection.SelectedObjects.SingleSelectedObject as RsTask;
            Mechanism mechanism = Selection.SelectedObjects.SingleSelectedObject as Mechanism;
            try
            {
                if (rsTask != null)
                {
                    // Passing false allows the command while a simulation runs or is paused. With
                    // fullCheck false, the precondition check skips RAPID error checks but still
                    // refuses a task that is executing.
                    if (!EnableCommandForObject(rsTask, false))
                        return;
                    // The inner finally removes the progress bar even when the precondition check
                    // throws; the outer catch then logs the failure.
                    ProgressPane.SetupProgressBar(string.Empty, true);
                    try
                    {
                        if (await CheckAndLogTaskPreconditions(cmdId, rsTask, false))
                            rsTask.JumpHome();
                    }
                    finally
                    {
                        ProgressPane.RemoveProgressBar();
                    }
                }
                else if (mechanism != null)
                {
                    double[] homePosition = mechanism.GetHomePosition();
                    mechanism.SetJointValues(homePosition, true);
                }
            }
            catch
            {
                // Every failure of either branch ends here as one error line, "caption: message",
                // with ampersands stripped from the caption.
                Logger.AddMessage(new LogMessage(string.Format("{0}: {1}", CommandBarButton.FromID(cmdId).Caption, ControllerResource.CommandFailedCheckCtrlStatus).Replace("&", string.Empty), LogMessageSeverity.Error));
            }
        }

        private static void JumpHome_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            if (Station.ActiveStation == null)
                return;
            object obj = Selection.SelectedObjects.SingleSelectedObject;
            if (obj is RsTask)
            {
                // For a task, the same gate as execution is used, again with the simulation-state
                // check skipped.
                e.Enabled = EnableCommandForObject((RsTask)obj, false);
            }
            else
            {
                // If the selection is neither a task nor a mechanism, e.Enabled is left as the
                // framework set it.
                if (!(obj is Mechanism))
                    return;
                Mechanism mechanism = (Mechanism)obj;
                double[] jointValues = mechanism.GetJointValues();
                int enabled;
                // Enabled only when the mechanism has joints and its home position has the same
                // count. Six joints with six home values enables; zero joints, or six joints with
                // an empty home position, disables.
                if (jointValues.Length != 0)
                {
                    int length = jointValues.Length;
                    double[] homePosition = mechanism.GetHomePosition();
                    enabled = homePosition.Length == length ? 1 : 0;
                }
                else
                    enabled = 0;
                e.Enabled = enabled != 0;
            }
        }

        private static void MoveAlongPath_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            e.CompletionTask = MoveAlongPath(e.Id);
        }

        private static async Task MoveAlongPath(string cmdId)
        {
            if (Station.ActiveStation == null)
                return;
            RsPathProcedure selectedPath = Selection.SelectedObjects.SingleSelectedObject as RsPathProcedure;
            // A selection that is not a path procedure casts to null, and the gate rejects it.
            if (!EnableCommandForObject(selectedPath))
                return;
            ProgressPane.SetupProgressBar(string.Empty, true);
            try
            {
                // The path's direct parent is the task. fullCheck true also rejects a task whose
                // RAPID has syntax or semantic errors.
                if (!await CheckAndLogTaskPreconditions(cmdId, selectedPath.Parent as RsTask, true))
                    return;
                // MoveAlongAsync fills this list. Only identifier-too-long entries are reported
                // afterwards, and any other entries are dropped.
                List<SyncLogMessage> logMessages = new List<SyncLogMessage>();
                await selectedPath.MoveAlongAsync(logMessages);
                LogIfIdentifierToLong(cmdId, selectedPath, logMessages);
            }
            catch
            {
                Logger.AddMessage(new LogMessage(string.Format("{0}: {1}", CommandBarButton.FromID(cmdId).Caption, ControllerResource.CommandFailedCheckCtrlStatus).Replace("&", string.Empty), LogMessageSeverity.Error));
            }
            finally
            {
                ProgressPane.RemoveProgressBar();
            }
        }

        /// <summary>
        /// Each matching entry logs a pair of error lines: the controller and command prefix, then
        /// the resource text. Two matches log the pair twice.
        /// </summary>
        private static void LogIfIdentifierToLong(string cmdId, ProjectObject obj, IList<SyncLogMessage> logMessages)
        {
            foreach (SyncLogMessage logMessage in logMessages)
            {
                if (logMessage.Id == (int)SyncLogMessageId.IdentifierTooLong)
                {
                    Logger.AddMessage(new LogMessage(MoveMechanismCommands.MakeLogPrefix(obj, cmdId), LogMessageSeverity.Error));
                    Logger.AddMessage(new LogMessage(ControllerResource.IDENTIFIER_TO_LONG, LogMessageSeverity.Error));
                }
            }
        }

        private static void MoveAlongPath_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // The button starts disabled, so every early return leaves it off.
            e.Enabled = false;
            if (Station.ActiveStation == null || !EnableCommandForObject(Selection.SelectedObjects.SingleSelectedObject as RsPathProcedure))
                return;
            e.Enabled = true;
        }

        private static void MoveToMoveInstruction_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = false;
            // Same pattern as the path command, but for a selected move instruction.
            if (Station.ActiveStation == null || !EnableCommandForObject(Selection.SelectedObjects.SingleSelectedObject as RsMoveInstruction))
                return;
            e.Enabled = true;
        }

        private static void MoveToMoveInstruction_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            e.CompletionTask = MoveToMoveInstruction(e.Id);
        }

        private static async Task MoveToMoveInstruction(string cmdId)
        {
            if (Station.ActiveStation == null)
                return;
            RsMoveInstruction selectedMI = Selection.SelectedObjects.SingleSelectedObject as RsMoveInstruction;
            if (!EnableCommandForObject(selectedMI))
                return;
            ProgressPane.SetupProgressBar(string.Empty, true);
            try
            {
                // The instruction's grandparent is taken as its task, matching the grandparent
                // step in GetTask.
                RsTask parent = selectedMI.Parent.Parent as RsTask;
                if (!await CheckAndLogTaskPreconditions(cmdId, parent, true))
                    return;
                List<SyncLogMessage> logMessages = new List<SyncLogMessage>();
                // As with paths, only identifier-too-long messages from the move are surfaced.
                await selectedMI.MoveToAsync(logMessages);
                LogIfIdentifierToLong(cmdId, selectedMI, logMessages);
            }
            catch
            {
                Logger.AddMessage(new LogMessage(string.Format("{0}: {1}", CommandBarButton.FromID(cmdId).Caption, ControllerResource.CommandFailedCheckCtrlStatus).Replace("&", string.Empty), LogMessageSeverity.Error));
            }
            finally
            {
                ProgressPane.RemoveProgressBar();
            }
        }

        /// <summary>
        /// Builds the pose menu for a selected mechanism. Home and sync entries appear only when
        /// those positions are non-empty, followed by every user-defined pose, with its name used
        /// as both caption and tag.
        /// </summary>
        private static void moveToPose_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
        {
            if (Station.ActiveStation == null)
                return;
            Mechanism singleSelectedObject = Selection.SelectedObjects.SingleSelectedObject as Mechanism;
            if (singleSelectedObject == null)
                return;
            if (singleSelectedObject.GetHomePosition().Length != 0)
                e.AddItem(ControllerResource.HOMEPOSE, "HomePosition");
            if (singleSelectedObject.GetSyncPosition().Length != 0)
                e.AddItem(ControllerResource.SYNCPOSE, "SyncPosition");
            foreach (KeyValuePair<string, double[]> keyValuePair in singleSelectedObject.GetUserDefinedJointPositions())
                e.AddItem(keyValuePair.Key, keyValuePair.Key);
        }

        private static void moveToPose_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
        {
            if (Station.ActiveStation == null)
                return;
            // The tag is the string given to AddItem in the display handler: "HomePosition",
            // "SyncPosition" or a user pose name. It is passed to MoveToPose unchanged.
            string tag = e.Tag as string;
            Mechanism singleSelectedObject = Selection.SelectedObjects.SingleSelectedObject as Mechanism;
            if (singleSelectedObject == null)
                return;
            singleSelectedObject.MoveToPose(tag);
        }

        /// <summary>
        /// JumpHome and MoveAlongPathProcedure are wired at every feature level. The
        /// move-instruction, pose, configuration and pose-editing commands are wired only at the
        /// Pro level, because of the early return below.
        /// </summary>
        public static void Register()
        {
            CommandBarButton.FromID("JumpHome").UpdateCommandUI += new UpdateCommandUIEventHandler(JumpHome_UpdateCommandUI);
            CommandBarButton.FromID("JumpHome").ExecuteCommand += new ExecuteCommandEventHandler(JumpHome_ExecuteCommand);
            CommandBarButton.FromID("MoveAlongPathProcedure").UpdateCommandUI += new UpdateCommandUIEventHandler(MoveAlongPath_UpdateCommandUI);
            CommandBarButton.FromID("MoveAlongPathProcedure").ExecuteCommand += new ExecuteCommandEventHandler(MoveAlongPath_ExecuteCommand);
            if (AppConfiguration.FeatureLevel != FeatureLevel.Pro)
                return;
            CommandBarButton.FromID("MoveToMoveInstruction").UpdateCommandUI += new UpdateCommandUIEventHandler(MoveToMoveInstruction_UpdateCommandUI);
            CommandBarButtonGroup commandBarButtonGroup = CommandBarButtonGroup.FromID("MoveToPoseGroup");
            commandBarButtonGroup.DisplayCommandGroup += new DisplayCommandGroupEventHandler(moveToPose_DisplayCommandGroup);
            commandBarButtonGroup.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(moveToPose_ExecuteCommand);
            CommandBarButton.FromID("MoveToMoveInstruction").ExecuteCommand += new ExecuteCommandEventHandler(MoveToMoveInstruction_ExecuteCommand);
            // Opening the mechanism context menu and every selection change refresh the
            // configuration popup's enable mode.
            UIEnvironment.GetContextMenu(typeof(Mechanism)).UpdateContent += (s, e) =>
            {
                MoveMechanismCommands.UpdateCfgMenuEnabled();
            };
            Selection.SelectedObjects.ObjectAdded += (s, e) =>
            {
                MoveMechanismCommands.UpdateCfgMenuEnabled();
            };
            Selection.SelectedObjects.ObjectRemoved += (s, e) =>
            {
                MoveMechanismCommands.UpdateCfgMenuEnabled();
            };
            CommandBarButtonGroup cfgGroup = CommandBarButtonGroup.FromID("RobotConfigurationsList");
            cfgGroup.DisplayCommandGroup += new DisplayCommandGroupEventHandler(cfgGroup_DisplayCommandGroup);
            cfgGroup.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(cfgGroup_ExecuteCommand);
            cfgGroup.TrackCommandBarControl += new TrackCommandBarControlEventHandler(cfgList_TrackCommandBarControl);
            CommandBarButton editPoseBtn = CommandBarButton.FromID("MechanismEditPoses");
            editPoseBtn.UpdateCommandUI += new UpdateCommandUIEventHandler(EditPoseBtn_UpdateCommandUI);
            editPoseBtn.ExecuteCommand += new ExecuteCommandEventHandler(EditPoseBtn_ExecuteCommand);
        }

        private static void EditPoseBtn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // The selection is not checked here; the update handler enables the button only when a
            // mechanism is selected.
            Mechanism singleSelectedObject = Selection.SelectedObjects.SingleSelectedObject as Mechanism;
            MechanismPosesCtrl mechanismPoses = new MechanismPosesCtrl(singleSelectedObject);
            ElementHost host = new ElementHost();
            host.Child = mechanismPoses;
            // The hosted WPF control gets a 400 by 250 size, adjusted for display DPI.
            host.Width = DpiSupport.Adjust(400, 0.0f);
            host.Height = DpiSupport.Adjust(250, 0.0f);
            // The using block disposes the host after the dialog closes. Changes are applied only
            // on OK, so Cancel discards any edits made in the control.
            using (host)
            {
                string caption = string.Format("{0} - {1}", CommandBarButton.FromID(e.Id).Caption, singleSelectedObject);
                if (DialogBox.Show(host, caption) != System.Windows.Forms.DialogResult.OK)
                    return;
                mechanismPoses.ApplyChanges();
            }
        }

        private static void EditPoseBtn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Selection.SelectedObjects.SingleSelectedObject is Mechanism;
        }

        /// <summary>
        /// With no mechanism selected, the popup keeps whatever enable mode it last had. A robot
        /// whose task sits under an IRC5 controller gets EnabledIfObject, and anything else is
        /// forced disabled.
        /// </summary>
        private static void UpdateCfgMenuEnabled()
        {
            Mechanism singleSelectedObject = Selection.SelectedObjects.SingleSelectedObject as Mechanism;
            if (singleSelectedObject == null)
                return;
            CommandBarPopup commandBarPopup = CommandBarPopup.FromID("RobotConfigurationsMenu");
            if (singleSelectedObject.MechanismType != MechanismType.Robot || singleSelectedObject.Task == null || !(singleSelectedObject.Task.Parent is RsIrc5Controller))
                commandBarPopup.Enabled = CommandBarPopupEnableMode.AlwaysDisabled;
            else
                commandBarPopup.Enabled = CommandBarPopupEnableMode.EnabledIfObject;
        }

        private static void cfgGroup_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
        {
            Mechanism singleSelectedObject = Selection.SelectedObjects.SingleSelectedObject as Mechanism;
            // Same robot-on-IRC5 condition as UpdateCfgMenuEnabled, so the list is built only when
            // the popup can be enabled.
            if (singleSelectedObject == null || singleSelectedObject.MechanismType != MechanismType.Robot || singleSelectedObject.Task == null || !(singleSelectedObject.Task.Parent is RsIrc5Controller))
                return;
            try
            {
                ConfigurationData configuration = singleSelectedObject.GetConfiguration();
                // The async configuration query is waited on synchronously here, because the menu
                // must be filled before this handler returns.
                List<ConfigurationData> list = Enumerable.ToList(singleSelectedObject.GetAllConfigurationsAsync(false).PumpingResult(-1));
                // The current configuration is inserted at the front if the solver list lacks it,
                // so it is always offered.
                if (!Enumerable.Contains(list, configuration, ConfigurationData.CompareCfg))
                    list.Insert(0, configuration);
                // Entries are sorted by ConfigurationDistance from the current configuration, so
                // the nearest ones come first. The boolean from CompareCfg flags the entry equal
                // to the current configuration. Each tag carries both mechanism and configuration
                // for the execute handler.
                foreach (ConfigurationData configurationData in Enumerable.OrderBy(list, c => c, new ConfigurationDistance(configuration)))
                    e.AddItem(configurationData.ToString(), new MoveMechanismCommands.MechCfg()
                    {
                        mech = singleSelectedObject,
                        cfg = configurationData
                    }, (System.Drawing.Image)null, ConfigurationData.CompareCfg.Equals(configurationData, configuration), true);
            }
            catch
            {
            }
        }

        private static void cfgList_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
        {
        }

        /// <summary>
        /// Casts the tag built in cfgGroup_DisplayCommandGroup. The joint change is wrapped in one
        /// undo step named after the mechanism and configuration, and the finally ends the step
        /// even if SetJointValues throws.
        /// </summary>
        private static void cfgGroup_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
        {
            MoveMechanismCommands.MechCfg tag = (MoveMechanismCommands.MechCfg)e.Tag;
            try
            {
                Project.UndoContext.BeginUndoStep(string.Format("{0}: {1}", tag.mech, tag.cfg.ToString()));
                tag.mech.SetJointValues(tag.cfg.GetJointValues(), true);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Produces "system name: caption: " when an IRC5 controller is an ancestor, else just
        /// "caption: ". It is used as the first part of every precondition and identifier log line.
        /// </summary>
        private static string MakeLogPrefix(ProjectObject po, string cmdId)
        {
            RsIrc5Controller parentOfType = po.GetParentOfType<RsIrc5Controller>();
            return (parentOfType != null ? VcUtils.GetSystemNameFromController(parentOfType) + ": " : "") + MoveMechanismCommands.GetCaption(cmdId) + ": ";
        }

        private static string GetCaption(string cmdId)
        {
            // The caption is looked up by command id, with ampersands removed.
            return UIEnvironment.CommandBarControls[cmdId].Caption.Replace("&", "");
        }

        /// <summary>
        /// Checks run in this order: connection, execution state, then RAPID errors when fullCheck
        /// is set. A missing or disconnected controller returns false without logging anything. A
        /// running task logs and returns false.
        /// </summary>
        private static async Task<bool> CheckAndLogTaskPreconditions(string cmdId, RsTask task, bool fullCheck)
        {
            string msgPrefix = MakeLogPrefix(task, cmdId);
            RobControllerConnection connection = (task.Parent as RsIrc5Controller)?.GetControllerConnection();
            if (connection == null || !connection.IsConnected)
                return false;
            if (await connection.Rapid.GetTaskExecutionState(task.Name) == RobExecutionState.Running)
            {
                RapidHelper.LogTaskExecuting(msgPrefix, task.Name);
                return false;
            }
            if (!fullCheck)
                return true;
            bool noRapidErrors = true;
            // Only syntax and semantic results block the move; any other result counts as no
            // error.
            switch (await RapidHelper.CheckRapidErrors(task))
            {
                case RapidHelper.RAPIDError.Syntax:
                    RapidHelper.LogRapidSyntaxError(msgPrefix, task.Name);
                    noRapidErrors = false;
                    break;
                case RapidHelper.RAPIDError.Semantic:
                    RapidHelper.LogRapidSemanticError(msgPrefix, task.Name, false);
                    noRapidErrors = false;
                    break;
            }
            return noRapidErrors;
        }

        /// <summary>
        /// Pairs a mechanism with one configuration, so the execute handler needs no selection
        /// lookup.
        /// </summary>
        private struct MechCfg
        {
            public Mechanism mech;
            public ConfigurationData cfg;
        }
    }
}
