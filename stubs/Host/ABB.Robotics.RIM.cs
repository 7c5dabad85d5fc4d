// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RIM
{
	public partial class ControllerSystem2
	{
		public ControllerSystem2(object p0, object p1) { }
		public void AddLicense(object p0) { }
		public global::ABB.Robotics.RIM.ControllerSystem2_GetProducts GetProducts() { return default; }
		public bool IsPaintSystem() { return default; }
		public dynamic SelectedSettings2 { get; set; }
	}

	public partial class ControllerSystem2_GetProducts : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.ProductInformation>
	{
	}

	public partial class ControllerSystem2_SelectedSettings2
	{
		public global::ABB.Robotics.RIM.ControllerSystem2_SelectedSettings2_Options Options { get; set; }
	}

	public partial class ControllerSystem2_SelectedSettings2_Options : global::System.Collections.Generic.List<global::RobotStudio.UI.Packages.OptionManager.Option>
	{
	}

}
