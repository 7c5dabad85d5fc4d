// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.StationLogic
{
	public enum CommandBarPopupEnableMode
	{
		AlwaysDisabled, EnabledIfObject
	}

	public partial class ComponentServices
	{
		public static void CanImport(object p0, object p1) { }
		public static global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Stations.GraphicComponent> ImportComponent(object p0) { return default; }
		public static global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Stations.GraphicComponent> ImportComponent(object p0, object p1) { return default; }
		public static global::System.Threading.Tasks.Task<global::ABB.Robotics.RobotStudio.Stations.GraphicComponent> ImportComponent(object p0, object p1, object p2, object p3) { return default; }
		public static global::System.Threading.Tasks.Task<dynamic> ImportComponents(object p0) { return default; }
		public static global::System.Threading.Tasks.Task<dynamic> ImportComponents(object p0, object p1) { return default; }
	}

}
