// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.RobApi.Configuration
{
	public partial class SelectTask
	{
		public SelectTask(object p0) { }
		public string GetSelectedTask() { return default; }
		public global::System.Windows.Forms.DialogResult ShowDialog(object p0) { return default; }
	}

}
