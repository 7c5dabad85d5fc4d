// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.API.Internal.ExtensionManagement
{
	public partial class ExtensionManager
	{
		public static dynamic Instance { get; set; }
	}

	public partial class InstallablePackageVersion
	{
		public dynamic PackageId { get; set; }
	}

	public partial class ExtensionManager_Instance
	{
		public global::System.Collections.Generic.IEnumerable<global::RobotStudio.Services.Systems.PackageComponent> GetComponentsByType() => default;
		public bool IsInstalled() => default;
		public dynamic PackagesLatestCompatibleVersion { get; set; }
		// ?? Updated event System.Action<object, System.EventArgs>
	}

	public partial class ExtensionManager_Instance_PackagesLatestCompatibleVersion_Item
	{
		public string Directory { get; set; }
		public dynamic Identity { get; set; }
	}

	public partial class ExtensionManager_Instance_PackagesLatestCompatibleVersion_Item_Identity
	{
		public string Name { get; set; }
	}

	public partial class InstallablePackageVersion_PackageId
	{
		public dynamic Name { get; set; }
		public dynamic Version { get; set; }
	}

}
