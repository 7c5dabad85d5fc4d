// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.RapidCommands
{
	public partial class RobServicesHelper
	{
		public static global::RobotStudio.Services.Controller.ILgRobController GetRobController(object p0) { return default; }
		public static dynamic RobServices { get; set; }
	}

	public partial class RobServicesHelper_RobServices
	{
		public void BlockTimer() { }
		public void WaitForCmdCompletion() { }
	}

}
