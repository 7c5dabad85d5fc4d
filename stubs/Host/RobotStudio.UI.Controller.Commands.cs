// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Controller.Commands
{
	public partial class LogMessageActivatedEventArgs
	{
		public bool Handled { get; set; }
		public dynamic Message { get; set; }
	}

}
