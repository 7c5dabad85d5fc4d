// Stand-in for the host program's API (draft)
using System;

namespace Interop.LgRobServices
{
	public partial class _ILgVCHelperEvents_Event
	{
	}

	public delegate void SectionChangedEventHandler(object sender, global::ABB.Robotics.RobotStudio.SectionChangedEventArgs e);

}
