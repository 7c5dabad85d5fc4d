// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Systems.ReplaceRobotOptions
{
	public partial class ProgressDialog
	{
		public global::System.Threading.CancellationToken CancellationToken { get; set; }
		public dynamic Close() { return default; }
		public void SetProgress(object p0) { }
		public void SetState(object p0) { }
		public static global::System.Threading.Tasks.Task<global::RobotStudio.Services.Systems.ReplaceRobotOptions.ProgressDialog> ShowThreaded(object p0) { return default; }
		public bool SupportsCancel { get; set; }
		public bool SupportsProgress { get; set; }
	}

}
