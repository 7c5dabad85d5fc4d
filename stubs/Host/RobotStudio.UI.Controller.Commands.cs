// Stand-in for the host program's API: activation of a message in the output window.
using System;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Controller.Commands
{
	/// <summary>A message the user activated; a handler that shows it sets Handled.</summary>
	public class LogMessageActivatedEventArgs : EventArgs
	{
		public LogMessage Message { get; set; }
		public bool Handled { get; set; }
	}
}
