// Stand-in for the host program's API: controller systems (system information, used media) and RobotWare installations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Systems
{
	public enum DetailLevels
	{
		LowDetail
	}

	/// <summary>What the host reports when a freehand move in the graphics ends.</summary>
	public class AfterFreehandEventArgs : EventArgs
	{
		public GraphicComponent Object { get; set; }
		public Matrix4 OriginalGlobalMatrix { get; set; }
		public bool JogMode { get; set; }
		/// <summary>Set by a handler to put the object back where it was.</summary>
		public bool ResetFreehand { get; set; }
	}

	/// <summary>A component (e.g. a robot library) of an installed distribution package.</summary>
	public class PackageComponent
	{
		public PackageComponent(DistributionPackage package, string fullPath)
		{
			Package = package;
			FullPath = fullPath;
		}

		public DistributionPackage Package { get; }
		public string FullPath { get; }
	}

	/// <summary>An installed RobotWare: an RPK product (RobotWare 6 and later) or an installation media.</summary>
	public class RobotWareInfo
	{
		public RobMediaVersion Version { get; set; }
		public RpkInfo RpkInfo { get; set; }
		public RobInstallMedia RobInstallMedia { get; set; }
		public bool IsRpkBased => RpkInfo != null;

		public override string ToString() => "RobotWare " + Version;
	}

	/// <summary>A controller system as stored in its folder (system.xml): id, name, RobotWare version, products, options and the configuration its virtual controller starts with.</summary>
	public class SystemInfo
	{
		public const string FileName = "system.xml";

		public string SystemId { get; set; }
		public string SystemName { get; set; }
		public RobMediaVersion RobotWareVersion { get; set; }
		public List<MediaProduct> Products { get; } = new List<MediaProduct>();
		public List<string> Options { get; } = new List<string>();

		/// <summary>Tasks, mechanical unit groups, mechanical units (type, joints) and manipulators (units, library type, axes).</summary>
		public VcConfigurationData Configuration { get; } = new VcConfigurationData();

		public void Save(string systemPath)
		{
			Directory.CreateDirectory(systemPath);
			var cfg = Configuration;
			new XElement("System",
				new XAttribute("id", SystemId ?? string.Empty),
				new XAttribute("name", SystemName ?? Path.GetFileName(systemPath)),
				new XAttribute("robotWare", RobotWareVersion?.ToString() ?? string.Empty),
				Products.Select(p => new XElement("Product", new XAttribute("id", p.Id ?? string.Empty), new XAttribute("version", p.Version ?? string.Empty))),
				Options.Select(o => new XElement("Option", new XAttribute("id", o))),
				cfg.Tasks.Select(t => new XElement("Task", new XAttribute("name", t.Name), new XAttribute("motion", t.IsMotionTask), new XAttribute("group", t.MechUnitGroup ?? string.Empty))),
				cfg.MechUnitGroups.Select(g => new XElement("MechUnitGroup", new XAttribute("name", g.Key), new XAttribute("units", string.Join(",", g.Value)))),
				cfg.MechUnits.Values.Select(u => new XElement("MechUnit", new XAttribute("name", u.Name), new XAttribute("type", u.Type), new XAttribute("joints", string.Join(",", u.JointNames)), new XAttribute("arms", string.Join(",", u.Arms)))),
				cfg.MechanismData.Manipulators.Select(m => new XElement("Manipulator", new XAttribute("units", string.Join(",", m.MechUnitNames)), new XAttribute("libraryType", m.LibraryType ?? string.Empty), new XAttribute("axes", m.NumAxis))))
				.Save(Path.Combine(systemPath, FileName));
		}

		/// <summary>Copies the configuration into a virtual controller's, replacing what it held.</summary>
		public void ApplyConfiguration(VcConfigurationData target)
		{
			target.Options.Clear();
			target.Tasks.Clear();
			target.MechUnitGroups.Clear();
			target.MechUnits.Clear();
			target.MechanismData.Manipulators.Clear();
			target.Options.AddRange(Options);
			target.Tasks.AddRange(Configuration.Tasks.Select(t => new VcConfigurationData.CfgTask { Name = t.Name, IsMotionTask = t.IsMotionTask, MechUnitGroup = t.MechUnitGroup }));
			foreach (var g in Configuration.MechUnitGroups)
				target.MechUnitGroups[g.Key] = g.Value.ToList();
			foreach (var u in Configuration.MechUnits.Values)
			{
				var unit = new VcConfigurationData.CfgMechUnit(u.Name) { Type = u.Type };
				unit.JointNames.AddRange(u.JointNames);
				unit.Arms.AddRange(u.Arms);
				target.MechUnits[u.Name] = unit;
			}
			foreach (var m in Configuration.MechanismData.Manipulators)
			{
				var manipulator = new VcConfigurationData.CfgManipulator { LibraryType = m.LibraryType, NumAxis = m.NumAxis };
				manipulator.MechUnitNames.AddRange(m.MechUnitNames);
				target.MechanismData.Manipulators.Add(manipulator);
			}
		}

		public static SystemInfo Load(string systemPath)
		{
			var file = Path.Combine(systemPath, FileName);
			if (!File.Exists(file))
				return null;
			var root = XElement.Load(file);
			RobMediaVersion.TryParse((string)root.Attribute("robotWare"), out var version);
			var info = new SystemInfo { SystemId = (string)root.Attribute("id"), SystemName = (string)root.Attribute("name"), RobotWareVersion = version };
			info.Products.AddRange(root.Elements("Product").Select(p => new MediaProduct { Id = (string)p.Attribute("id"), Version = (string)p.Attribute("version") }));
			info.Options.AddRange(root.Elements("Option").Select(o => (string)o.Attribute("id")));
			var cfg = info.Configuration;
			cfg.Tasks.AddRange(root.Elements("Task").Select(t => new VcConfigurationData.CfgTask { Name = (string)t.Attribute("name"), IsMotionTask = (bool)t.Attribute("motion"), MechUnitGroup = NullIfEmpty((string)t.Attribute("group")) }));
			foreach (var g in root.Elements("MechUnitGroup"))
				cfg.MechUnitGroups[(string)g.Attribute("name")] = Split((string)g.Attribute("units")).ToList();
			foreach (var u in root.Elements("MechUnit"))
			{
				var unit = new VcConfigurationData.CfgMechUnit((string)u.Attribute("name")) { Type = (RobMechUnitType)Enum.Parse(typeof(RobMechUnitType), (string)u.Attribute("type")) };
				unit.JointNames.AddRange(Split((string)u.Attribute("joints")));
				unit.Arms.AddRange(Split((string)u.Attribute("arms")));
				cfg.MechUnits[unit.Name] = unit;
			}
			foreach (var m in root.Elements("Manipulator"))
			{
				var manipulator = new VcConfigurationData.CfgManipulator { LibraryType = (string)m.Attribute("libraryType"), NumAxis = (int)m.Attribute("axes") };
				manipulator.MechUnitNames.AddRange(Split((string)m.Attribute("units")));
				cfg.MechanismData.Manipulators.Add(manipulator);
			}
			return info;
		}

		/// <summary>The model a robot option (abb.robotics.robotware.robots.…) drives: the installed model whose template brings
		/// the option; null for any other option.</summary>
		internal static string RobotModel(string option) =>
			IsRobotOption(option)
				? TemplateSystems.TemplateStoreRpk.ModelTemplates.FirstOrDefault(t => TemplateSystems.TemplateStoreRpk.GetFeatures(t.Value.Items)
					.Any(f => string.Equals(f.OptionID, option, StringComparison.OrdinalIgnoreCase))).Key
				: null;

		/// <summary>Whether the option is a robot option (abb.robotics.robotware.robots.…); the n-th robot option of a system is robot n's.</summary>
		internal static bool IsRobotOption(string option) => option.StartsWith("abb.robotics.robotware.robots.", StringComparison.OrdinalIgnoreCase);

		static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

		static IEnumerable<string> Split(string list) => (list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>A product (media) a system uses; DistTitle/DistVersion name the distribution package that holds it, when known.</summary>
	public class MediaProduct
	{
		public string Id { get; set; }
		public string Version { get; set; }
		public string DistTitle { get; set; }
		public string DistVersion { get; set; }

		public override string ToString() => Id + " " + Version;
	}

	public class MissingMedia
	{
		public MissingMedia(MediaProduct product) { Product = product; }

		public MediaProduct Product { get; }

		public override string ToString() => Product?.ToString();
	}

	public static class SystemHelper
	{
		/// <summary>The system information read so far, by system folder.</summary>
		public static Dictionary<string, SystemInfo> Systems { get; } = new Dictionary<string, SystemInfo>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The system's information (from its system.xml), or null when the folder holds no system.</summary>
		public static SystemInfo GetSystemInfo(string systemPath)
		{
			if (string.IsNullOrEmpty(systemPath))
				return null;
			if (!Systems.TryGetValue(systemPath, out var info))
			{
				info = SystemInfo.Load(systemPath);
				if (info != null)
					Systems[systemPath] = info;
			}
			return info;
		}

		/// <summary>The products the system uses that are not installed (no known product with that id and version).</summary>
		public static IEnumerable<MissingMedia> GetMissingMedia(string systemPath)
		{
			var info = GetSystemInfo(systemPath);
			if (info == null)
				return Enumerable.Empty<MissingMedia>();
			return info.Products
				.Where(p => !RpkInfo.KnownProducts.Any(k => string.Equals(k.ProductInformation?.ProductIdentity?.Id, p.Id, StringComparison.OrdinalIgnoreCase) &&
					(p.Version == null || string.Equals(k.ProductInformation?.ProductIdentity?.Version?.ToString(), p.Version))))
				.Select(p => new MissingMedia(p))
				.ToList();
		}

		public static Task<MissingMedia[]> EnsureUsedMedia(string systemPath) => Task.FromResult(GetMissingMedia(systemPath).ToArray());

		/// <summary>Adds a main module (MainModule, with an empty main procedure) to every motion task of the controller.</summary>
		public static Task AddMainModule(RobControllerConnection connection)
		{
			foreach (var task in connection.ConfigData.Tasks.Where(t => t.IsMotionTask))
			{
				if (!connection.Rapid.Modules.TryGetValue(task.Name, out var modules))
					connection.Rapid.Modules[task.Name] = modules = new List<RobModuleInfo>();
				if (!modules.Any(m => string.Equals(m.Name, "MainModule", StringComparison.OrdinalIgnoreCase)))
					modules.Add(new RobModuleInfo { Name = "MainModule", IsSystemModule = false });
			}
			return Task.CompletedTask;
		}
	}
}
