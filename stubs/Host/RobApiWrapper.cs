// Stand-in for the host program's API (draft)
using System;

namespace RobApiWrapper
{
	public partial class MastershipBase
	{
		public virtual bool CanTakeMastershipAutomatically { get; set; }
		public virtual bool GetStopAtBreakpoints() => default;
		public virtual void ReleaseMastership(global::ABB.Robotics.RobotStudio.Stations.MastershipToken mastershipToken) { }
		public virtual global::ABB.Robotics.RobotStudio.Stations.MastershipToken RequestMastership(global::ValleTia.RobMastershipResource resource) => default;
		public virtual void SetStopAtBreakpoints(bool value) { }
		public global::ValleTia.RapidServices.SystemToken system { get; set; }
		public dynamic System { get; set; }
	}

	public partial class MastershipBase_System
	{
		public dynamic ClientId { get; set; }
		public dynamic Url { get; set; }
	}

	public partial class RobController
	{
		public RobController(object p0) { }
		public void GetCurrentMaster(object p0, object p1, ref global::ABB.Robotics.RobotStudio.Stations.RobMastershipStatus p2, ref global::ABB.Robotics.RobotStudio.Stations.RobLoginInfo p3, ref bool p4) { }
	}

}
