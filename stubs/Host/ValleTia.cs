// Stand-in for the host program's API (draft)
using System;

namespace ValleTia
{
	public enum RobMastershipResource
	{
		CfgFileWrite, Configuration, Edit, FileSystem, Motions, MotionTasks
	}

}
