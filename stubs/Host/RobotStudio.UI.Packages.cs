// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Packages
{
	public partial class OptionManager
	{
		public class Option
		{
			public dynamic OptionDisplayName { get; set; }
			public dynamic OptionID { get; set; }
		}
	}

	public partial class PackageUI
	{
		public static void ModalInstallPackages(object p0, object p1) { }
		public static void ModalSelectAndInstallPackage(object p0, object p1) { }
	}

	public partial class Option_OptionID
	{
		public bool EndsWith() => default;
		public bool StartsWith() => default;
	}

}
