/*
 * Static helpers for virtual controllers in the active station: they find a controller by system
 * path, system ID or the current selection, read its execution and system-failure state through
 * its controller connection, and rename a system by moving its folder. Renaming relies on
 * SetSuspendPostRestartHandling being set by the owner of post-restart handling. When it is null
 * the rename still runs, just without suspending that handling.
 */
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ValleTia.Controller
{
    public class VcUtils
    {
        /// <summary>
        /// Set by the station controller manager; turns its post-restart handling off (true) and on
        /// again (false) for code that restarts a controller by itself.
        /// </summary>
        public static Action<bool> SetSuspendPostRestartHandling { get; set; }

        /// <summary>
        /// Gives the system a new name: the controller is stopped, its system folder is moved to a
        /// sibling folder of that name and the controller is started again from there. The start is
        /// not followed by post-restart handling.
        /// </summary>
        public static async Task RenameController(RsIrc5Controller controller, string newName, CancellationToken ct)
        {
            string oldPath = controller.SystemPath;
            string newPath = Path.Combine(Path.GetDirectoryName(oldPath), newName);
            // The same folder, compared case-insensitively, means there is nothing to do, and the
            // controller is not stopped.
            if (string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Suspended before stopping. The finally block turns handling back on even when
            // stopping, moving or starting throws or cancellation is requested.
            SetSuspendPostRestartHandling?.Invoke(true);
            try
            {
                await RobVcFactory.StopVCKindlyAndThenHard(controller.SystemId, true);
                // Cancellation is only checked here, after the stop, so a cancel at this point
                // leaves the controller stopped in its old folder.
                ct.ThrowIfCancellationRequested();
                // Directory.Move throws if a folder of the new name already exists; the controller
                // then stays stopped with its old path.
                Directory.Move(oldPath, newPath);
                // SystemPath is updated before the start so the warm start runs from the moved
                // folder.
                controller.SystemPath = newPath;
                await controller.StartAsync(VirtualControllerRestartMode.Warm);
            }
            finally
            {
                SetSuspendPostRestartHandling?.Invoke(false);
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive path match and returns the first matching controller, or
        /// null when there is no active station or no match.
        /// </summary>
        public static RsIrc5Controller GetControllerFromSystemPath(string systemPath)
        {
            Station activeStation = Station.ActiveStation;
            if (activeStation == null)
            {
                return null;
            }

            foreach (RsIrc5Controller controller in activeStation.Irc5Controllers)
            {
                if (controller.SystemPath == systemPath)
                {
                    return controller;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetControllerFromSystemPath, keyed by system ID.
        /// </summary>
        public static RsIrc5Controller GetControllerFromSystemId(string systemId)
        {
            Station activeStation = Station.ActiveStation;
            if (activeStation == null)
            {
                return null;
            }

            foreach (RsIrc5Controller controller in activeStation.Irc5Controllers)
            {
                if (controller.SystemId == systemId)
                {
                    return controller;
                }
            }
            return null;
        }

        public static string GetSystemNameFromController(RsIrc5Controller controller)
        {
            return Path.GetFileName(controller.SystemPath);
        }

        public static RsIrc5Controller GetSelectedController()
        {
            Station activeStation = Station.ActiveStation;
            // Without an active station there is no selection to inspect, and the method ends up
            // returning null below.
            object selectedObject = activeStation != null ? ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject : null;
            if (selectedObject is RsIrc5Controller)
            {
                return (RsIrc5Controller)selectedObject;
            }

            if (selectedObject is RsTask)
            {
                return ((RsTask)selectedObject).Parent as RsIrc5Controller;
            }

            if (selectedObject is ControllerObjectReference)
            {
                // A controller reference resolves only if a station controller has the same system
                // ID; otherwise null is returned without trying the fallbacks below.
                return GetControllerFromSystemId(((ControllerObjectReference)selectedObject).SystemIdString);
            }

            if (activeStation == null || activeStation.Irc5Controllers.Count == 0)
            {
                return null;
            }

            // Only the controller and rapid tabs can select controller in multi-context
            if (UIEnvironment.ActiveRibbonTab.Id != "Controller" && UIEnvironment.ActiveRibbonTab.Id != "RAPID")
            {
                return activeStation.Irc5Controllers[0];
            }

            // On the Controller and RAPID tabs, the first station controller is only used when it
            // is unambiguous: one station controller and one controller reference.
            int noOfControllerRefs = ABB.Robotics.RobotStudio.Controllers.ControllerManager.ControllerReferences.Count;
            if (activeStation.Irc5Controllers.Count == 1 && noOfControllerRefs == 1)
            {
                return activeStation.Irc5Controllers[0];
            }
            return null;
        }

        public static RobControllerExecutionState GetExecutionState(RsIrc5Controller ctrl)
        {
            var controllerConnection = ctrl.GetControllerConnection();
            if (controllerConnection == null)
            {
                // A missing connection gives Unknown rather than an exception.
                return RobControllerExecutionState.Unknown;
            }
            return controllerConnection.GetRetained().Rapid.ControllerExecutionState;
        }

        public static bool IsControllerInSysFail(RsIrc5Controller ctrl)
        {
            var controllerConnection = ctrl.GetControllerConnection();
            if (controllerConnection == null)
            {
                // A missing connection reports false, the same as a controller that is not in
                // system failure.
                return false;
            }
            return controllerConnection.GetRetained().State.ControllerState == RobControllerState.SysFail;
        }
    }
}
