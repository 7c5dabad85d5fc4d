// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Documents
{
	public partial class BrowseSpec
	{
		public BrowseSpec(object p0, object p1, object p2) { }
	}

	public delegate void CollectionChangedEventHandler(object sender, global::ABB.Robotics.RobotStudio.UI.CollectionChangedEventArgs e);

}
