// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Systems.SystemBuilder
{
	public partial class LicenseHelper
	{
		public static global::RobotStudio.UI.Controller.SystemBuilder.LicenseInformation GetVirtualLicense(object p0) { return default; }
	}

	public partial class SystemBuilderFactory
	{
		public static dynamic GetSystemBuilder(object p0) { return default; }
	}

	public partial class SystemBuilderRpkBase
	{
		public static void AddOptions(object p0, object p1) { }
		public static void AddProduct(object p0, object p1) { }
		public global::System.Threading.Tasks.Task CreateVirtualController(object p0, object p1, object p2) { return default; }
		public static global::System.Threading.Tasks.Task<string> UnpackRequiredProductsAsync(object p0) { return default; }
	}

	public partial class SystemBuilderRW6 : global::RobotStudio.Services.Systems.SystemBuilder.SystemBuilderRpkBase
	{
		public SystemBuilderRW6() { }
	}

	public partial class SystemBuilderRW7 : global::RobotStudio.Services.Systems.SystemBuilder.SystemBuilderRpkBase
	{
		public SystemBuilderRW7() { }
	}

	public partial class SystemBuilderFactory_GetSystemBuilder
	{
		public global::System.Threading.Tasks.Task PrepareSystem() => default;
	}

}
