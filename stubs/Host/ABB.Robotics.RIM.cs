// Stand-in for the host program's API: a controller system being put together (products, options, licences).
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RIM
{
	public class ControllerSystem2
	{
		private readonly List<ProductInformation> _products = new List<ProductInformation>();

		public ControllerSystem2(string systemName, string description)
		{
			SystemName = systemName;
			Description = description;
		}

		public string SystemName { get; }

		public string Description { get; }

		/// <summary>The options chosen for the system.</summary>
		public SystemSettings SelectedSettings2 { get; } = new SystemSettings();

		public List<global::RobotStudio.UI.Controller.SystemBuilder.LicenseInformation> Licenses { get; } = new List<global::RobotStudio.UI.Controller.SystemBuilder.LicenseInformation>();

		/// <summary>The products of the system; adding to this list adds a product.</summary>
		public List<ProductInformation> GetProducts()
		{
			return _products;
		}

		public void AddLicense(global::RobotStudio.UI.Controller.SystemBuilder.LicenseInformation license)
		{
			Licenses.Add(license);
		}

		/// <summary>A paint system is one with a paint product.</summary>
		public bool IsPaintSystem()
		{
			return _products.Any(p => p.ProductIdentity?.Id?.IndexOf("Paint", StringComparison.OrdinalIgnoreCase) >= 0);
		}
	}

	public class SystemSettings
	{
		public List<global::RobotStudio.UI.Packages.OptionManager.Option> Options { get; } = new List<global::RobotStudio.UI.Packages.OptionManager.Option>();
	}
}
