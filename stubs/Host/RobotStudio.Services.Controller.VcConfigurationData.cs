// Stand-in for the host program's API: a virtual controller's system configuration (tasks, mechanical units, arms, manipulators).
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Interop.LgVCHelper;

namespace RobotStudio.Services.Controller
{
	/// <summary>
	/// What a virtual controller's configuration holds. The collections are plain and start empty; whoever sets up a
	/// system fills them. Lookups of unknown names throw KeyNotFoundException, as a configuration read does.
	/// </summary>
	public class VcConfigurationData
	{
		public enum MultiMoveOptionType { None, MultiTask, MultiMove }

		public MultiMoveOptionType MultiMoveType { get; set; }
		public List<string> Options { get; } = new List<string>();
		public List<CfgTask> Tasks { get; } = new List<CfgTask>();
		public Dictionary<string, List<string>> MechUnitGroups { get; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, CfgMechUnit> MechUnits { get; } = new Dictionary<string, CfgMechUnit>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, CfgArm> Arms { get; } = new Dictionary<string, CfgArm>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, CfgConveyor> Conveyors { get; } = new Dictionary<string, CfgConveyor>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, CfgConnectedMechUnits> ConnectedMechUnits { get; } = new Dictionary<string, CfgConnectedMechUnits>(StringComparer.OrdinalIgnoreCase);
		public CfgMechanismData MechanismData { get; } = new CfgMechanismData();

		public class CfgTask
		{
			public string Name { get; set; }
			public bool IsMotionTask { get; set; }
			public string MechUnitGroup { get; set; }
		}

		public class CfgMechUnit
		{
			public CfgMechUnit(string name) { Name = name; }

			public string Name { get; }
			public RobMechUnitType Type { get; set; }
			public RobBaseFrameType BaseFrameType { get; set; } = RobBaseFrameType.eBase;
			public CmMechUnitErrorType ErrorType { get; set; }
			/// <summary>Name of the unit that moves this unit's base frame, or null.</summary>
			public string BaseFrameMovedBy { get; set; }
			/// <summary>The robot or single this unit belongs to.</summary>
			public string RobotOrSingleName { get; set; }
			public List<string> SingleNames { get; } = new List<string>();
			public List<string> Arms { get; } = new List<string>();
			public List<string> JointNames { get; } = new List<string>();
			public Vector3 Position { get; set; }
			public Quaternion Orientation { get; set; }
			/// <summary>The unit's base frame in the station, used as its mechanism position.</summary>
			public Matrix4 BaseFrame { get; set; } = Matrix4.Identity;
			/// <summary>The unit's calibration position.</summary>
			public Matrix4 CalibrationPosition { get; set; } = Matrix4.Identity;
			public bool UseArmPose { get; set; }
			/// <summary>Joint limits by joint index: lower, upper, offset.</summary>
			public Dictionary<int, double[]> JointLimits { get; } = new Dictionary<int, double[]>();
		}

		public class CfgArm
		{
			public string Name { get; set; }
			public string CustomLoad { get; set; }
			public Matrix4 Position { get; set; }
			/// <summary>The position last written by the controller helper (SetArmPosition), in controller units.</summary>
			public Matrix4d ControllerPosition { get; set; }
		}

		public class CfgConveyor
		{
			public string Name { get; set; }
		}

		public class CfgConnectedMechUnits
		{
			public List<string> MechUnits { get; } = new List<string>();
		}

		public class CfgManipulator
		{
			public List<string> MechUnitNames { get; } = new List<string>();
			public string LibraryType { get; set; }
			public int NumAxis { get; set; }
			public string MovedByMechUnitName { get; set; }
			public Matrix4d Position { get; set; }
		}

		public class CfgMechanismData
		{
			public List<CfgManipulator> Manipulators { get; } = new List<CfgManipulator>();
			/// <summary>Track units: length and type (the carried robot) by mechanical unit name.</summary>
			public Dictionary<string, KeyValuePair<double, string>> Tracks { get; } = new Dictionary<string, KeyValuePair<double, string>>(StringComparer.OrdinalIgnoreCase);

			public void GetTrackType(string mechUnitName, out double trackLength, out string trackType)
			{
				var track = Tracks[mechUnitName];
				trackLength = track.Key;
				trackType = track.Value;
			}
		}

		public string[] GetMechUnitArms(string mechUnitName) => MechUnits[mechUnitName].Arms.ToArray();
		public Matrix4 GetArmPosition(string mechUnitName, int armIndex) => Arms[MechUnits[mechUnitName].Arms[armIndex]].Position;
		public RobBaseFrameType GetMechUnitBaseFrameType(string mechUnitName) => MechUnits[mechUnitName].BaseFrameType;
		public string[] GetMechUnitJointNames(string mechUnitName) => MechUnits[mechUnitName].JointNames.ToArray();
		public int GetMechUnitNumJoints(string mechUnitName) => MechUnits[mechUnitName].JointNames.Count;
		public Vector3 GetMechUnitPosition(string mechUnitName) => MechUnits[mechUnitName].Position;
		public Quaternion GetMechUnitOrientation(string mechUnitName) => MechUnits[mechUnitName].Orientation;
		public RobMechUnitType GetMechUnitType(string mechUnitName) => MechUnits[mechUnitName].Type;
		public string GetRobotOrSingleName(string mechUnitName) => MechUnits[mechUnitName].RobotOrSingleName;
		public List<string> GetSingleNames(string mechUnitName) => MechUnits[mechUnitName].SingleNames;
		public bool IsMultiSingle(string mechUnitName) => MechUnits[mechUnitName].SingleNames.Count > 1;
		public bool UseArmPose(string mechUnitName) => MechUnits[mechUnitName].UseArmPose;

		/// <summary>The mechanical units of the task's mechanical unit group.</summary>
		public List<string> GetMechUnitNames(int taskIndex)
		{
			var group = Tasks[taskIndex].MechUnitGroup;
			return group != null && MechUnitGroups.TryGetValue(group, out var units) ? units.ToList() : new List<string>();
		}

		public void GetJointLimits(string mechUnitName, int joint, out double lowerLimit, out double upperLimit, out double offset)
		{
			var limits = MechUnits[mechUnitName].JointLimits[joint];
			lowerLimit = limits[0];
			upperLimit = limits[1];
			offset = limits[2];
		}
	}
}
