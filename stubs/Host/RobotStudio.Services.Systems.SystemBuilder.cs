// Stand-in for the host program's API: building virtual controller systems from RPK products and options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RIM;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Controller.SystemBuilder;
using RobotStudio.UI.Packages;
using ValleTia.RAPIDSync.Services;

namespace RobotStudio.Services.Systems.SystemBuilder
{
	public static class LicenseHelper
	{
		/// <summary>The virtual (simulation) licence of a product.</summary>
		public static LicenseInformation GetVirtualLicense(RpkInfo product) => new LicenseInformation(product.ProductInformation?.ProductIdentity?.Id, true);
	}

	public static class SystemBuilderFactory
	{
		public static SystemBuilderRpkBase GetSystemBuilder(RobotWareInfo robotWare) =>
			robotWare.Version != null && robotWare.Version.Major >= 7 ? (SystemBuilderRpkBase)new SystemBuilderRW7() : new SystemBuilderRW6();
	}

	/// <summary>Puts a system together (products, options) and writes it to a system folder (its system.xml).</summary>
	public abstract class SystemBuilderRpkBase
	{
		/// <summary>Adds RobotWare, the required products and the options to the system.</summary>
		public Task PrepareSystem(ControllerSystem2 system, RpkInfo robotWare, List<ProductInfo> products, List<OptionInfo> features)
		{
			if (robotWare != null)
				AddProduct(system, robotWare.ProductInformation);
			foreach (var p in products)
			{
				RobMediaVersion.TryParse(p.Version, out var version);
				AddProduct(system, new ProductInformation { ProductIdentity = new ProductIdentity { Id = p.Id, Version = version } });
			}
			AddOptions(system, features);
			return Task.CompletedTask;
		}

		public static void AddProduct(ControllerSystem2 system, ProductInformation product)
		{
			if (!system.GetProducts().Contains(product))
				system.GetProducts().Add(product);
		}

		/// <summary>Adds the options the system does not have yet (a robot option once per robot).</summary>
		public static void AddOptions(ControllerSystem2 system, IEnumerable<OptionInfo> options)
		{
			var selected = system.SelectedSettings2.Options;
			foreach (var o in options.Where(o => !selected.Any(s => string.Equals(s.OptionID, o.OptionID, StringComparison.OrdinalIgnoreCase) && s.RobotNumber == o.RobotNumber)).ToList())
				selected.Add(new OptionManager.Option(o.OptionID, o.OptionID) { RobotNumber = o.RobotNumber });
		}

		/// <summary>The folder the system's products are unpacked to (the RobotWare product's unpacked folder's parent), or null.</summary>
		public static Task<string> UnpackRequiredProductsAsync(ControllerSystem2 system)
		{
			var robotWare = RpkInfo.KnownProducts.FirstOrDefault(k => k.IsRobotWare && system.GetProducts().Contains(k.ProductInformation));
			return Task.FromResult(robotWare?.UnpackedDirectory?.Parent?.FullName);
		}

		/// <summary>Creates the system folder and its system.xml (new id, RobotWare version, products, options) with one motion
		/// task and one robot unit per robot option, in the order of their robots (T_ROB1 drives ROB_1, …), each driving the
		/// option's model with the joints of its installed robot (rob1_1, …).</summary>
		public Task CreateVirtualController(ControllerSystem2 system, string systemPath, string unpackedProductsPath)
		{
			if (Directory.Exists(systemPath) && Directory.EnumerateFileSystemEntries(systemPath).Any())
				throw new IOException("The system folder is not empty: " + systemPath);
			var robotWare = RpkInfo.KnownProducts.FirstOrDefault(k => k.IsRobotWare && system.GetProducts().Contains(k.ProductInformation));
			var info = new SystemInfo
			{
				SystemId = Guid.NewGuid().ToString(),
				SystemName = system.SystemName,
				RobotWareVersion = robotWare?.ProductInformation?.ProductIdentity?.Version,
			};
			info.Products.AddRange(system.GetProducts().Select(p => new MediaProduct { Id = p.ProductIdentity?.Id, Version = p.ProductIdentity?.Version?.ToString() }));
			info.Options.AddRange(system.SelectedSettings2.Options.OrderBy(o => o.RobotNumber).Select(o => o.OptionID));
			var cfg = info.Configuration;
			foreach (var model in info.Options.Select(SystemInfo.RobotModel).Where(m => m != null))
			{
				string n = (cfg.Tasks.Count + 1).ToString(), unit = "ROB_" + n;
				cfg.Tasks.Add(new VcConfigurationData.CfgTask { Name = "T_ROB" + n, IsMotionTask = true, MechUnitGroup = "rob" + n });
				cfg.MechUnitGroups["rob" + n] = new List<string> { unit };
				var mechUnit = cfg.MechUnits[unit] = new VcConfigurationData.CfgMechUnit(unit) { Type = RobMechUnitType.Robot };
				int joints = (GraphicComponentLibrary.Load(LibraryOf(model)) as Mechanism)?.NumActiveJoints ?? 0;
				mechUnit.JointNames.AddRange(Enumerable.Range(1, joints).Select(i => "rob" + n + "_" + i));
				mechUnit.Arms.AddRange(mechUnit.JointNames);
				var manipulator = new VcConfigurationData.CfgManipulator { LibraryType = model, NumAxis = joints };
				manipulator.MechUnitNames.Add(unit);
				cfg.MechanismData.Manipulators.Add(manipulator);
			}
			info.Save(systemPath);
			SystemHelper.Systems[systemPath] = info;
			return Task.CompletedTask;
		}

		/// <summary>The library file the host's library map names for the model, or null.</summary>
		static string LibraryOf(string model)
		{
			var map = XElement.Load(Path.Combine(ValleTia.GUISupport.AppConfiguration.DataDirectory, "LibraryMapping", "MechunitLibraryMap.xml"));
			string library = (string)map.Elements().FirstOrDefault(e => string.Equals((string)e.Attribute("type"), model, StringComparison.OrdinalIgnoreCase))?.Attribute("library");
			return library == null ? null : Path.Combine(ValleTia.GUISupport.AppConfiguration.ABBLibraryDirectory, library);
		}
	}

	public class SystemBuilderRW6 : SystemBuilderRpkBase
	{
	}

	public class SystemBuilderRW7 : SystemBuilderRpkBase
	{
	}
}
