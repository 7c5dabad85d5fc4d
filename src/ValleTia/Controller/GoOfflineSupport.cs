/*
 * Adapts the RobotStudio station API for going offline: it makes sure a station exists, starts a
 * virtual controller from a system path and returns its system id, hands out a disposable station
 * lock, and syncs a controller into the station.
 */
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API;
using RobotStudio.API.Internal;

namespace ValleTia.Controller
{
    class GoOfflineSupport : IGoOfflineToStation
    {
        public void EnsureStation()
        {
            // An existing active station is kept; an empty one is created only when none is open.
            if (Station.ActiveStation == null)
            {
                ApiServices.Gui.CreateEmptyStation();
            }
        }

        public async Task<string> StartStationController(string systemPath)
        {
            var controller =
                await StationVirtualControllerManager.StartNewController(systemPath,
                    VirtualControllerRestartMode.NoRestart, null, true, null);
            return controller.SystemId;
        }

        public System.IDisposable LockStation()
        {
            return StationOperation.Lock();
        }

        public async Task SyncToStation(string systemId)
        {
            var controller = Station.ActiveStation?.Irc5Controllers.FirstOrDefault(c => c.SystemId == systemId);
            // With no active station or no controller matching the system id, nothing is synced
            // and no error is raised.
            if (controller != null) await SynchHelper.SyncAll(controller, SyncDirection.ToStation);
        }
    }
}
