// Stand-in for the host program's API: controller resources that mastership is requested for.

namespace ValleTia
{
	public enum RobMastershipResource
	{
		Edit, Motions, MotionTasks, Configuration, CfgFileWrite, FileSystem
	}
}
