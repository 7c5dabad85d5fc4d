// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.API
{
	public interface IGoOfflineToStation
	{
	}

}
