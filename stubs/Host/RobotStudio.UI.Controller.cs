// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Controller
{
	public partial class ControllerCommandHelper
	{
		public static bool CheckCtrlAvailability(object p0, object p1, object p2, object p3, object p4, out string p5) { p5 = default; return default; }
		public static bool CheckCtrlVersion(object p0, object p1, object p2, ref string p3) { return default; }
		public static string GetMissingMediaText(object p0, object p1) { return default; }
		public static void HandleVcStartException(object p0, object p1, object p2) { }
	}

	public partial class ControllerFileItem : global::ABB.Robotics.RobotStudio.Stations.Mechanism
	{
		public dynamic Connection { get; set; }
		public string ObjectType { get; set; }
		public dynamic Path { get; set; }
		public string SystemId { get; set; }
	}


	public partial class ListSystemsCtrl
	{
		public ListSystemsCtrl() { }
		public void AddControls(object p0) { }
		public global::System.Func<global::System.Threading.Tasks.Task> ApplyFunc { get; set; }
		public string Caption { get; set; }
		public dynamic CheckBoxIStart { get; set; }
		public void HideOptions() { }
		public bool IStart { get; set; }
		public global::System.Windows.Forms.Padding Padding { get; set; }
		public string SelectedSystem { get; set; }
	}

	public partial class RobIOSignalObject
	{
		public dynamic Name { get; set; }
	}

	public partial class Solution
	{
		public static string ActiveSolutionFolder { get; set; }
	}

	public partial class CreateVcCtrl_LocationModel
	{
		public void Init() { }
	}

	public partial class ListSystemsCtrl_CheckBoxIStart
	{
		public bool Checked { get; set; }
		// ?? CheckedChanged event System.EventHandler
	}

}
