// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Services.RobApi.DataTypes
{
	public partial class ReplaceSettings
	{
		public ReplaceSettings(object p0, object p1, object p2, object p3, object p4) { }
		public void AddExclusion(object p0, object p1) { }
	}

}
