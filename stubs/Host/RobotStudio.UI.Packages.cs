// Stand-in for the host program's API: system options and package installation.
using System.Collections.Generic;
using System.Linq;
using RobotStudio.API.Internal.ExtensionManagement;
using ValleTia.GUISupport;

namespace RobotStudio.UI.Packages
{
	public static class OptionManager
	{
		/// <summary>A system option selected in a controller system.</summary>
		public class Option
		{
			public Option(string optionId, string displayName)
			{
				OptionID = optionId;
				OptionDisplayName = displayName;
			}

			public string OptionID { get; }
			public string OptionDisplayName { get; }

			/// <summary>The robot a robot option is for; 0 for an option of the whole system.</summary>
			public int RobotNumber { get; set; }
		}
	}

	/// <summary>Package installation with a progress dialog; installs through ExtensionManager.Instance.</summary>
	public static class PackageUI
	{
		public static void ModalInstallPackages(IEnumerable<InstallablePackageVersion> packages, bool silentInstall)
		{
			foreach (var package in packages.ToList())
				ExtensionManager.Instance.Install(package);
		}

		/// <summary>Offers the packages; the one chosen (the first, the dialog's default, when the offer is accepted) is installed.</summary>
		public static void ModalSelectAndInstallPackage(IEnumerable<InstallablePackageVersion> packages, string caption)
		{
			var list = packages.ToList();
			if (HostDialogs.Answer("Select package", caption, System.Windows.Forms.DialogResult.Cancel) == System.Windows.Forms.DialogResult.OK && list.Count > 0)
				ExtensionManager.Instance.Install(list[0]);
		}
	}
}
