// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio
{
	public partial class InternalLogger
	{
		public static void AddDeveloperMessage(object p0, object p1) { }
	}

}
