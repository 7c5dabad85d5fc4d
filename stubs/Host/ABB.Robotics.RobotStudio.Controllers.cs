// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Controllers
{
	public partial class ControllerManager
	{
		public static dynamic ControllerReferences { get; set; }
		public static event global::RobotStudio.Services.Controller.ControllerReferenceChangedEventHandler ControllerRemoved;
		public static dynamic SelectedControllerObject { get; set; }
		public static dynamic VirtualControllerReferences { get; set; }
	}

	public partial class DistributionPackage
	{
		public void AddError(object p0) { }
	}

	public partial class GraphicComponentLibrary
	{
		public static global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Controllers.GraphicComponentLibrary_LoadAsync_Result> LoadAsync(object p0) { return default; }
	}

	public interface IRobInstallMedia3
	{
		void GetBuildTag(out string p0);
		void GetSubRevision(out ushort p0);
	}

	public partial class ControllerManager_ControllerReferences
	{
		public int Count { get; set; }
		public dynamic this[object key] { get => default; set { } }
	}

	public partial class ControllerManager_ControllerReferences_Item
	{
		public dynamic RobControllerConnection { get; set; }
	}

	public partial class ControllerManager_SelectedControllerObject
	{
		public global::ActiproSoftware.Text.ControllerType ControllerType { get; set; }
	}

	public partial class ControllerManager_VirtualControllerReferences
	{
		public void Add() { }
		public void Remove() { }
	}

	public partial class ControllerManager_VirtualControllerReferences_Item
	{
		public bool IsStationController { get; set; }
		public string SystemPath { get; set; }
	}

	public partial class GraphicComponentLibrary_LoadAsync_Result
	{
		public dynamic RootComponent { get; set; }
	}

	public partial class GraphicComponentLibrary_LoadAsync_Result_RootComponent
	{
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism CopyInstance() => default;
	}

}
