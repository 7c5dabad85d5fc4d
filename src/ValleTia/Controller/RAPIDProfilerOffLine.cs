/*
 * Switches the RAPID profiler on for a controller, pointing it at a spy log in the system's HOME
 * folder. It also reports whether the controller's RobotWare version supports starting the RAPID
 * spy.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.RapidCommands;
using RobotStudio.API.Internal;
using System.Resources;
using System.Windows.Forms;

namespace ValleTia.Controller
{
    internal class RAPIDProfilerOffLine
    {
        static string _SpyFile = "spy.log";
        public static bool Activated(string systemId)
        {
            return RAPIDProfiler.Activated(systemId);
        }
        public static void Activate(RsIrc5Controller ctrl)
        {
            // When the profiler is already active for this system, the spy is stopped before the
            // profiler is pointed at the log file again.
            if (Activated(ctrl.SystemId))
            {
                StopRapidSpy(ctrl);
                RAPIDProfiler.Activate(ctrl.SystemId, ctrl.SystemPath + "\\HOME\\" + _SpyFile);
            }
            else
            {
                // The spy writes to the "ctrl:" path, while the profiler reads the same file
                // through SystemPath + "\HOME\spy.log".
                StartRapidSpy(ctrl, "ctrl:" + _SpyFile);
                RAPIDProfiler.Activate(ctrl.SystemId, ctrl.SystemPath + "\\HOME\\" + _SpyFile);
            }
        }

        public static bool RapidSpyActivationAvailable(RsIrc5Controller ctrl)
        {
            Interop.LgVCHelper.ILgVCHelper helper = StationVCManager.GetVCHelper(ctrl);
            try
            {

                uint major, minor;
                helper.GetRobotWareVersion(out major, out minor);

                // Availability requires RobotWare at least 5.14: 5.13 returns false, 5.14 returns
                // true, and 6.0 returns true because its major version is above 5.
                return (major > 5) || ((major == 5) && (minor >= 0xE));
            }
            catch
            {
                // Any failure, including a missing helper, is treated as not available.
                return false;
            }
        }

        static void StartRapidSpy(RsIrc5Controller ctrl, string spyFile)
        {
            Interop.LgVCHelper.ILgVCHelper helper = StationVCManager.GetVCHelper(ctrl);
            helper.StartRapidSpy(spyFile);
        }

        static void StopRapidSpy(RsIrc5Controller ctrl)
        {
            Interop.LgVCHelper.ILgVCHelper helper = StationVCManager.GetVCHelper(ctrl);
            helper.StopRapidSpy();
        }


    }
}
