// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Controller.GandalfOptions
{
	public partial class GandalfOptionsDialog
	{
		public static void ShowDialog(object p0, object p1) { }
	}

}
