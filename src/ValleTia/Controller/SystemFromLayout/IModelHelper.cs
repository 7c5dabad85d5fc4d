/*
 * Declares the helper that counts robots, tracks and drives for a layout task, and classifies a
 * mechanism as an external axis kind.
 */
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller.SystemFromLayout.Model;

namespace ValleTia.Controller.SystemFromLayout
{
    /// <summary>
    /// No member has the value zero, so default(ExternalAxisType) matches no named value.
    /// </summary>
    public enum ExternalAxisType
    {
        Invalid = -1,
        Irbp = 1,
        Track = 2
    }

    public interface IModelHelper
    {
        int GetTcpRobotCount();
        int GetPaintRobotCount();
        int GetDynamicTracksCount(SystemFromLayoutTask task);
        int GetPositionersDriveCount(SystemFromLayoutTask task);
        ExternalAxisType GetExternalAxisType(MechanismFacade mech);
        int GetAdditionalDriveCount(SystemFromLayoutTask task);


    }
}
