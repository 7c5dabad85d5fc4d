// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallSystempoolLib
{
	public partial class ListViewColumnSorter
	{
		public static void Attach(object p0) { }
	}

}
