/*
 * Wires the "ReplaceRobot" command button to a robot replacement workflow. The button's enabled
 * state and its disabled reason both come from TryGetRobot, which validates the project, the
 * selection and the owning controller. Executing the command validates again and shows a
 * ReplaceRobotWindow prefilled with the robot's number, RobotWare version and controller name. If
 * the dialog is confirmed, it closes the controller's windows, discards RAPID autosaves, and
 * passes the chosen library path, optional new controller name and features to RobotReplacer.
 * Register must run before any of the handlers is attached.
 */
using System.Linq;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using static ABB.Robotics.RobotStudio.Project;

using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.Parameters;
using RobotStudio.Services.Systems;

using static ABB.Robotics.RobotStudio.Selection;
using System.Windows;
using RobotStudio.UI.Controller;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations;
using System;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.UI.Rapid;

namespace ValleTia.Controller {
    internal static class ReplaceRobotCommands {
        public static void Register() {
            var Cmd = CommandBarButton.FromID("ReplaceRobot");
            Cmd.UpdateCommandUI += Cmd_UpdateCommandUI;
            Cmd.ExecuteCommand += Cmd_ExecuteCommand;
            Cmd.TrackCommandBarControl += Cmd_TrackCommandBarControl;
        }

        private static void Cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
            // Only the ReplaceRobot id is handled; for other ids, Enabled is left unchanged.
            if (e.Id == "ReplaceRobot") {
                e.Enabled = TryGetRobot(out _, out _);
            }
        }

        private static void Cmd_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e) {
            // A reason is set only when validation fails, so an enabled button gets none from
            // here.
            if(!TryGetRobot(out _, out string disabledReason)) {
                e.DisabledReason = disabledReason;
            }
        }

        private static void Cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
            // The async replacement is handed back through CompletionTask rather than awaited
            // here.
            e.CompletionTask = ReplaceRobot();
        }

        private async static System.Threading.Tasks.Task ReplaceRobot() {
            // Validate that we have a valid selection
            if (!TryGetRobot(out var robot, out _)) {
                return;
            }

            ReplaceRobotWindow replaceWindow = new(robot, GetRobotNumber(robot), GetRobotWareVersion(robot), GetControllerName(robot));
            var windowResult = WpfUtils.ShowDialog(replaceWindow, ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow);
            if (windowResult == true) {
                try {
                    // Close down RAPID reflection editor to avoid failing rename operation
                    RsIrc5Controller controller = GetController(robot);
                    // If the controller windows are not all closed, the replacement is abandoned
                    // without a message.
                    if (!ControllerWindowManager.CloseAllControllerWindowsByCategory(ControllerManager.ControllerReferences[controller.SystemId])) {
                        return;
                    }

                    // Discard all autosaved files
                    RapidAutoSaveManager.DiscardAllAutosavedFiles(controller.GetControllerConnection());

                    string libraryPath = replaceWindow.SelectedRobotVariant.LibraryPath;
                    // A null name means the controller is not renamed.
                    string renameController = replaceWindow.IsRenameChecked ? replaceWindow.ControllerName : null;
                    IEnumerable<OptionInfo> features = replaceWindow.GetFeatures();

                    RobotReplacer replacer = new(robot, libraryPath);
                    await replacer.Replace(GetController(robot).GetControllerConnection(), renameController, features);
                }
                catch (Exception exc) {
                    // Failures after the dialog was confirmed are caught and logged, so the
                    // returned completion task does not fault from them.
                    ApplicationLogger.LogException(ControllerResource.ReplaceRobotFailed, exc);
                }
            }
        }

        private static bool TryGetRobot(out Mechanism robot, out string disabledReason) {
            robot = null;
            
            // The checks run in a fixed order and the first one that fails supplies the disabled
            // reason; a project that has never been saved fails first.
            if (ActiveProject?.FileInfo == null) {
                disabledReason = ControllerResource.StationNeverSaved;
                return false;
            }

            // Make sure a single mechanism is selected
            if (!(SelectedObjects.SingleSelectedObject is Mechanism mech) || mech.MechanismType != MechanismType.RobotArm) {
                disabledReason = ControllerResource.RobotNotSelected;
                return false;
            }

            // Make sure the mechanism is attached to a controller
            Station station = Station.ActiveStation;
            RsIrc5Controller controller = station?.Irc5Controllers.FirstOrDefault(c => c.MechanicalUnits.Any(m => m.Mechanism == mech));
            if (!(controller?.ControllerConnection?.RobConnection is RobControllerConnection conn)) {
                disabledReason = ControllerResource.NoRobotController;
                return false;
            }

            // Note: the robot doesn't have to be attached to a task in order to be replaced. (the new robot will be attached instead, if attaching option is selected)
            // RobLinkManager.ReplaceRobotFromLibrary is able to work for controllers with a single motion task (includes cases where the controller doesn't have any motion tasks)
            if (mech.Task == null && controller.Tasks.Count() > 1) {
                disabledReason = ControllerResource.NoMotionTask;
                return false;
            }

            // This helper fills disabledReason itself through its out parameter, as the version
            // check below does through ref.
            if (!ControllerCommandHelper.CheckCtrlAvailability(conn, "UAS_BACKUP", false, true, true, out disabledReason)) {
                return false;
            }

            if (!ControllerCommandHelper.CheckCtrlVersion(conn, 6, 1, ref disabledReason)) {
                return false;
            }

            // Models whose names start with these prefixes are refused even when every controller
            // check has passed.
            if (mech.ModelName.StartsWith("IRB14000")) {
                disabledReason = ControllerResource.MultiMechanismRobotsNotSupported;
                return false;
            }

            if (mech.ModelName.StartsWith("IRB6620LX")) {
                disabledReason = ControllerResource.IRB6620LXNotSupported;
                return false;
            }

            robot = mech;
            // On success the reason is an empty string, not null.
            disabledReason = string.Empty;
            return true;
        }

        private static RobMediaVersion GetRobotWareVersion(Mechanism robot) {
            // Returns null if the robot has no controller or no system info is found.
            if (GetController(robot) is RsIrc5Controller controller) {
                return SystemHelper.GetSystemInfo(controller.SystemPath)?.RobotWareVersion;
            }

            return null;
        }

        private static string GetControllerName(Mechanism robot) {
            return GetController(robot)?.Name ?? string.Empty;
        }

        internal static RsIrc5Controller GetController(Mechanism robot) {
            // The controller that owns the robot's task is preferred; otherwise it returns the
            // first station controller with a mechanical unit that uses this mechanism, or null.
            return robot?.Task?.Parent as RsIrc5Controller
                ?? Station.ActiveStation?.Irc5Controllers.FirstOrDefault(c => c.MechanicalUnits.Any(m => m.Mechanism == robot));
        }

        private static int GetRobotNumber(Mechanism robot) {
            RsIrc5Controller controller = GetController(robot);

            if (controller == null) { 
                return 1;
            }

            // Only units of type Mech are counted, so the result is the robot's 1-based position
            // among them; for units [Mech A, Mech B] with B as the robot, IndexOf gives 1 and the
            // method returns 2.
            var mechs = controller.MechanicalUnits
                                  .Where(mu => mu.MechanicalUnitType == MechanicalUnitType.Mech)
                                  .Select(mu => mu.Mechanism)
                                  .ToList();

            int index = mechs.IndexOf(robot);

            // A robot with no controller, or one not found among the Mech units, defaults to
            // number 1.
            if (index == -1) {
                return 1;
            }
            else {
                return index + 1;
            }
        }
    }
}
