// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallMediaLib
{
	public enum ProgramType
	{
		kControllerProgram, PROGRAM_ROBOTWARE, ROBWARE_ADDIN
	}

}
