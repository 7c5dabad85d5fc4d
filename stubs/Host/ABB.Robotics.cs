// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics
{
	public partial class ProcessTimerEnableChangedEventArgs : global::System.EventArgs
	{
		public bool Enabled { get; set; }
	}

}
