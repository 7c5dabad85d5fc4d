// Stand-in for the host program's API: the application log and the virtual controller's configuration interfaces.
using System;
using System.Collections.Generic;
using Interop.LgVCHelper;

namespace ABB.Robotics.RobotStudio.Diagnostics
{
	/// <summary>Keeps every logged exception in Entries, in order, so that a host program can print them.</summary>
	public static class ApplicationLogger
	{
		public class Entry
		{
			public string Message { get; set; }
			public Exception Exception { get; set; }
			public bool ShowInLogWindow { get; set; }
		}

		public static List<Entry> Entries { get; } = new List<Entry>();

		public static void LogException(Exception exception) => LogException(null, exception, true);
		public static void LogException(Exception exception, bool showInLogWindow) => LogException(null, exception, showInLogWindow);
		public static void LogException(string message, Exception exception) => LogException(message, exception, true);

		public static void LogException(string message, Exception exception, bool showInLogWindow)
		{
			Entries.Add(new Entry { Message = message ?? exception?.Message, Exception = exception, ShowInLogWindow = showInLogWindow });
		}

		/// <summary>Logs an exception; with writeToLogWindowOnlyOnce the log window shows a given message only the first time.</summary>
		public static void LogExceptionOnce(Exception exception, bool writeToLogWindowOnlyOnce)
		{
			bool seen = Entries.Exists(e => e.Exception != null && e.Exception.GetType() == exception.GetType() && e.Exception.Message == exception.Message);
			LogException(null, exception, !(writeToLogWindowOnlyOnce && seen));
		}
	}

	/// <summary>The system configuration read from a running virtual controller.</summary>
	public interface ILgVCConfiguration
	{
		void GetJointLimits(string mechUnitName, int joint, ref double lowerLimit, ref double upperLimit);
		BaseFrameType GetMechUnitBaseFrameType(string mechUnitName);
		string[] GetMechUnitGroups();
		string[] GetMechUnitsInGroup(string group);
		string GetRobotSingleName(string mechUnitName);
	}

	/// <summary>The manipulators (mechanical units) of a running virtual controller.</summary>
	public interface ILgVCExternalAxis : ABB.Robotics.RobotStudio.Stations.IExternalAxis
	{
		int GetNumOfManipulators();
		void GetManipulator(int index, ref string[] mechUnitNames, ref string libraryType, ref Matrix4d position, ref int axes, ref string baseFrameMovedBy);
		string[] GetMechUnitGroups();
		string[] GetMechUnitsInGroup(string group);
		void GetTrackType(string mechUnitName, ref double trackLength, ref string carriedRobotName);
	}
}
