// Stand-in for the host program's API: access to the controllers' command services.
using System.Collections.Generic;
using RobotStudio.Services.Controller;

namespace ValleTia.RapidCommands
{
	public static class RobServicesHelper
	{
		public static RobServices RobServices { get; } = new RobServices();

		/// <summary>The command interface of each running controller, by system id.</summary>
		public static Dictionary<string, ILgRobController> Controllers { get; } = new Dictionary<string, ILgRobController>();

		public static ILgRobController GetRobController(string systemId) =>
			systemId != null && Controllers.TryGetValue(systemId, out var controller) ? controller : null;
	}

	/// <summary>The controllers' command service and the timer that polls controller state.</summary>
	public class RobServices
	{
		/// <summary>While non-zero the polling timer is blocked.</summary>
		public int TimerBlocked { get; private set; }

		public void BlockTimer(int block) => TimerBlocked = block;

		/// <summary>Returns when the commands sent have completed: here commands complete as they are sent, so at once.</summary>
		public void WaitForCmdCompletion() { }
	}
}
