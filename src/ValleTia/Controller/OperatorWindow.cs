/*
 * Opens one operator window per controller system, holding a TPControl, when a controller is added
 * and the ShowOperatorWindow option is on. It closes the matching window when that controller is
 * removed, and closes all such windows when the active project changes. Init must be called to
 * hook up these handlers.
 */
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Interop.LgVCHelper;
using RobotStudio.API.Internal;


namespace ValleTia.Controller
{
    internal class OperatorWindow : ToolWindow
    {
        private OperatorWindow(RsIrc5Controller ctrl)
            : base(null, new TPControl(ctrl))
        {
            // The window is hidden on these ribbon tabs.
            SetTabVisibility("Modeling", false);
            SetTabVisibility("Online", false);
            SetTabVisibility("AddIns", false);
            Caption = ctrl + ": " + ControllerResource.OperatorWindow;

        }

        /// <summary>
        /// Subscribes to controller and project events
        /// </summary>
        public static void Init()
        {
            StationVCManager.ControllerAddedEvent += new ControllerAddedToManagerEventHandler(StationVCManager_ControllerAddedEvent);
            StationVCManager.ControllerRemovedEvent += new ControllerRemovedFromManagerEventHandler(StationVCManager_ControllerRemovedEvent);
            Project.ActiveProjectChanged += new System.EventHandler(Project_ActiveProjectChanged);
        }

        private static void Project_ActiveProjectChanged(object sender, System.EventArgs e)
        {
            // All operator windows are closed, because they belong to controllers of the project
            // being left.
            foreach (OperatorWindow win in UIEnvironment.Windows.FindWindows<OperatorWindow>())
            {
                win.Close();
            }
        }

        private static void StationVCManager_ControllerAddedEvent(string systemPath)
        {
            // The option value is cast straight to bool, so it must be stored as a boolean.
            if ((bool)Options.GetValue("RobotStudio", "Rapid.ShowOperatorWindow"))
            {
                foreach (OperatorWindow win in UIEnvironment.Windows.FindWindows<OperatorWindow>())
                {
                    // A window is matched to its controller through the SystemPath of its
                    // TPControl. This check prevents a second window for the same system.
                    if (((TPControl)win.Control).Controller.SystemPath == systemPath)
                        return;
                }
                RsIrc5Controller ctrl = StationVCManager.GetControllerFromSystemPath(systemPath);
                if (ctrl != null)
                {
                    // The new window is docked as a tab together with the Output tool window.
                    UIEnvironment.Windows.AddTabbed(new OperatorWindow(ctrl), UIEnvironment.Windows["Output"] as ToolWindow);
                }
            }
        }

        private static void StationVCManager_ControllerRemovedEvent(string systemPath)
        {
            foreach (OperatorWindow win in UIEnvironment.Windows.FindWindows<OperatorWindow>())
            {
                if (((TPControl)win.Control).Controller.SystemPath == systemPath)
                    win.Close();
            }
        }

    }
}
