// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Rapid
{
	public partial class RapidAutoSaveManager
	{
		public static void DiscardAllAutosavedFiles(object p0) { }
	}

	public partial class RapidDebugManager
	{
		public static global::System.Threading.Tasks.Task CheckProgram(object p0, object p1, object p2, object p3) { return default; }
	}

}
