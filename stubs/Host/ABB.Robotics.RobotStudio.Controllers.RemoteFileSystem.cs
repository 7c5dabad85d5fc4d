// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Controllers.RemoteFileSystem
{
	public partial class CfgParser
	{
		public CfgParser(object p0, object p1) { }
		public dynamic Parse() { return default; }
	}

	public partial class CfgParser_Parse
	{
		public void ReplaceTypeAttributes() { }
		public void ReplaceTypeInstances() { }
		public string Serialize() => default;
	}

}
