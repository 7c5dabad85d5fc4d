// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Parameters
{
	public partial class WpfUtils
	{
		public static bool ShowDialog(object p0, object p1) { return default; }
	}

}
