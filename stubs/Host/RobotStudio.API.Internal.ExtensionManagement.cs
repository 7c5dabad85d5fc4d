// Stand-in for the host program's API: extension (package) management.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ABB.Robotics.RobotStudio.Controllers;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;

namespace RobotStudio.API.Internal.ExtensionManagement
{
	/// <summary>The installed packages; Install adds one and raises Updated.</summary>
	public class ExtensionManager
	{
		public static ExtensionManager Instance { get; } = new ExtensionManager();

		/// <summary>Folder under which installed packages get their directory.</summary>
		public string PackagesDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "HostStandIn", "Packages");

		public List<DistributionPackage> InstalledPackages { get; } = new List<DistributionPackage>();

		/// <summary>The latest installed version of each package.</summary>
		public IEnumerable<DistributionPackage> PackagesLatestCompatibleVersion =>
			InstalledPackages.GroupBy(p => p.Identity.Name).Select(g => g.OrderBy(p => p.Identity.Version).Last()).ToList();

		public event EventHandler Updated;

		public bool IsInstalled(PackageIdentity packageId) =>
			InstalledPackages.Any(p => p.Identity.Equals(packageId));

		/// <summary>Components of the given type in the installed packages (latestOnly: only of each package's latest version).</summary>
		public IEnumerable<PackageComponent> GetComponentsByType(PackageComponentType type, bool latestOnly, bool includeDisabled)
		{
			var packages = latestOnly ? PackagesLatestCompatibleVersion : InstalledPackages;
			return packages.SelectMany(p => p.Components.TryGetValue(type, out var list) ? list : new List<PackageComponent>()).ToList();
		}

		public DistributionPackage Install(InstallablePackageVersion package)
		{
			var installed = InstalledPackages.FirstOrDefault(p => p.Identity.Equals(package.PackageId));
			if (installed == null)
			{
				installed = new DistributionPackage(package.PackageId, Path.Combine(PackagesDirectory, package.PackageId.Name, package.PackageId.Version?.ToString() ?? string.Empty));
				InstalledPackages.Add(installed);
				Updated?.Invoke(this, EventArgs.Empty);
			}
			return installed;
		}
	}

	/// <summary>A package name and version.</summary>
	public class PackageIdentity : IEquatable<PackageIdentity>
	{
		public PackageIdentity(string name, Version version)
		{
			Name = name;
			Version = version;
		}

		public string Name { get; }
		public Version Version { get; }

		public bool Equals(PackageIdentity other) =>
			other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Equals(Version, other.Version);

		public override bool Equals(object obj) => Equals(obj as PackageIdentity);
		public override int GetHashCode() => (Name?.ToUpperInvariant().GetHashCode() ?? 0) ^ (Version?.GetHashCode() ?? 0);
		public override string ToString() => Name + " " + Version;
	}

	/// <summary>A package version that can be installed from the online gallery.</summary>
	public class InstallablePackageVersion
	{
		public InstallablePackageVersion(PackageIdentity packageId)
		{
			PackageId = packageId;
		}

		public PackageIdentity PackageId { get; }
		public string Title { get; set; }

		/// <summary>Mechanical unit types (library types) the package provides models for.</summary>
		public string[] MechUnitTypes { get; set; }
	}
}
