// Stand-in for the host program's API: options section events of the controller services.

namespace Interop.LgRobServices
{
	public delegate void SectionChangedEventHandler(object sender, global::ABB.Robotics.RobotStudio.SectionChangedEventArgs e);
}
