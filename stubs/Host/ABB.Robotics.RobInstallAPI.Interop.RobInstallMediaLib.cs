// Stand-in for the host program's API: RobInstall media program types.

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallMediaLib
{
	public enum ProgramType
	{
		PROGRAM_ROBOTWARE, ROBWARE_ADDIN, kControllerProgram
	}
}
