// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.Framework
{
	public enum RobRestartMode
	{
		ShutdownStart
	}

}
