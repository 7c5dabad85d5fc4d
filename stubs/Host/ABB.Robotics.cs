// Stand-in for the host program's API: process timer events.
using System;

namespace ABB.Robotics
{
	public class ProcessTimerEnableChangedEventArgs : EventArgs
	{
		public ProcessTimerEnableChangedEventArgs(bool enabled) { Enabled = enabled; }

		public bool Enabled { get; }
	}
}
