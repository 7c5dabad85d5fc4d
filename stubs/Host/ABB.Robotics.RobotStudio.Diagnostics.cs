// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Diagnostics
{
	public partial class ApplicationLogger
	{
		public static void LogException(object p0) { }
		public static void LogException(object p0, object p1) { }
		public static void LogException(object p0, object p1, object p2) { }
		public static void LogExceptionOnce(object p0, object p1) { }
	}

	public interface ILgVCConfiguration
	{
		void GetJointLimits(object p0, object p1, ref double p2, ref double p3);
		global::Interop.LgVCHelper.BaseFrameType GetMechUnitBaseFrameType(object p0);
		string[] GetMechUnitGroups();
		string[] GetMechUnitsInGroup(object p0);
		string GetRobotSingleName(object p0);
	}

	public interface ILgVCExternalAxis : global::ABB.Robotics.RobotStudio.Stations.IExternalAxis
	{
		void GetManipulator(object p0, ref string p1, ref dynamic p2, ref global::Interop.LgVCHelper.Matrix4d p3, ref dynamic p4, ref dynamic p5);
		string[] GetMechUnitGroups();
		string[] GetMechUnitsInGroup(object p0);
		int GetNumOfManipulators();
		void GetTrackType(object p0, ref double p1, ref string p2);
	}

}
