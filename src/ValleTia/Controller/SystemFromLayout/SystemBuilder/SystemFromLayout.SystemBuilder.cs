/*
 * Declares a message-less exception and the enums that describe system features, external axis
 * kinds, MultiMove modes and system validation results.
 */
using System;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.GUISupport;
using RobotStudio.UI.Controller;
using RobotStudio.UI.Modeling;
using RobotStudio.UI.Rapid;
using ValleTia.StationLogic;
using System.Windows;

namespace ValleTia.Controller.SystemFromLayout.SystemBuilder
{
    public class InvalidMechanismException : Exception
    {
        public InvalidMechanismException()
        {
        }
    }

    /// <summary>
    /// Each feature has its own bit, so features combine, e.g. MultiMoveCoordinated | ExternalAxis
    /// gives 0x05; Clean is zero, so HasFlag(Clean) is true for any value.
    /// </summary>
    [Flags]
    enum SystemType
    {
        Clean = 0x00,
        MultiMoveCoordinated = 0x01,
        MultiMoveIndependent = 0x02,
        ExternalAxis = 0x04,
        Arc = 0x08,
        MultipleAxisPositioner = 0x10
    }

    public enum ExternalAxisType
    {
        /// <summary>
        /// Named members start at 1 besides Invalid, so the default zero matches no named member.
        /// </summary>
        Invalid = -1,
        Irbp = 1,
        Track = 2
    }

    public enum MultiMoveOption
    {
        None,
        Coordinated,
        Independent
    }

    public enum SystemStatus
    {
        /// <summary>
        /// Valid is implicitly 0 and every failure code is negative, so any status below zero marks
        /// a failure.
        /// </summary>
        Valid,
        MaxNoTCPRobotsExceeded = -1,
        TCPRobotsTasksDiffers = -2,
        MaxNoPositionersExceeded = -3,
        MaxNoTracksExceeded = -4,
        MaxNoTracksAndPositionerExceeded = -5,
        CombinationOfTracksPositionersNotSupported = -6,
        MaxOneTCPRobotInTask = -7,
        MaxNoTracksPerTaskExceeded = -8,
        CombinationRobotsPositionersNotSupported = -9,
        NoTCPRobot = -10,
        CombinationNotSupported = -11,
        MaxNoPaintRobotsExceeded = -12,
        TrackMediaUnavailable = -13,
        MechanismNotSupported = -14
    }
}
