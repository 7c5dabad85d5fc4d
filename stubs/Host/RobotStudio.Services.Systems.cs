// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Systems
{
	public partial class AfterFreehandEventArgs
	{
		public bool JogMode { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism Object { get; set; }
		public global::ABB.Robotics.Math.Matrix4 OriginalGlobalMatrix { get; set; }
		public bool ResetFreehand { get; set; }
	}

	public enum DetailLevels
	{
		LowDetail
	}

	public enum Matrix3
	{
		Identity
	}

	public partial class PackageComponent
	{
		public string FullPath { get; set; }
		public dynamic Package { get; set; }
	}

	public partial class RobotWareInfo
	{
		public bool IsRpkBased { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RobInstallMedia RobInstallMedia { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RpkInfo RpkInfo { get; set; }
		public global::RobotStudio.Services.RobApi.RobMediaVersion Version { get; set; }
	}

	public partial class SystemHelper
	{
		public static global::System.Threading.Tasks.Task AddMainModule(object p0) { return default; }
		public static global::System.Threading.Tasks.Task<dynamic> EnsureUsedMedia(object p0) { return default; }
		public static dynamic GetMissingMedia(object p0) { return default; }
		public static dynamic GetSystemInfo(object p0) { return default; }
	}

	public partial class SystemHelper_EnsureUsedMedia_Result_Item
	{
		public dynamic Product { get; set; }
	}

	public partial class SystemHelper_EnsureUsedMedia_Result_Item_Product
	{
		public dynamic DistTitle { get; set; }
		public dynamic DistVersion { get; set; }
		public dynamic Id { get; set; }
		public dynamic Version { get; set; }
	}

	public partial class SystemHelper_GetSystemInfo
	{
		public global::RobotStudio.Services.RobApi.RobMediaVersion RobotWareVersion { get; set; }
	}

	public partial class TemplateSystems_TemplateStore
	{
		public dynamic GetCompatibleTemplates() => default;
	}

	public partial class TemplateSystems_TemplateStoreRpk
	{
		public global::System.Collections.Generic.IEnumerable<global::RobotStudio.API.Internal.OptionInfo> GetFeaturesFromTemplate() => default;
	}

}
