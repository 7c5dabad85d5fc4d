// Stand-in for the host program's API: a controller's configuration database (domains of types of instances of attributes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Controllers.RemoteFileSystem;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;

namespace RobotStudio.Services.RobApi.Configuration
{
	/// <summary>
	/// The configuration of one controller, one CfgFile per domain (EIO, MOC, SYS, …). Loading a .cfg file fills it,
	/// reads and writes work on what is held; an unknown domain, type or instance throws KeyNotFoundException.
	/// </summary>
	public class RobConfiguration : IRobConfiguration
	{
		readonly Dictionary<string, CfgFile> _domains = new Dictionary<string, CfgFile>(StringComparer.OrdinalIgnoreCase);

		public IEnumerable<string> Domains => _domains.Keys.ToList();

		public Task<string> GetAttributeValue(string domain, string type, string instance, string attribute, bool defaultIfMissing)
		{
			var inst = FindInstance(domain, type, instance);
			if (inst == null || !inst.Has(attribute))
			{
				if (!defaultIfMissing)
					throw new KeyNotFoundException($"{domain}/{type}/{instance}/{attribute}");
				return Task.FromResult<string>(null);
			}
			return Task.FromResult(inst[attribute] ?? string.Empty);
		}

		public Task<string> TryGetAttributeValue(string domain, string type, string instance, string attribute, bool defaultIfMissing)
		{
			var inst = FindInstance(domain, type, instance);
			return Task.FromResult(inst != null && inst.Has(attribute) ? inst[attribute] ?? string.Empty : null);
		}

		/// <summary>Sets an attribute (a number or other value in its invariant-culture text); a missing type or instance is created.</summary>
		public Task SetAttributeValue(string domain, string type, string instance, string attribute, object value)
		{
			if (!_domains.TryGetValue(domain, out var file))
				_domains[domain] = file = new CfgFile { Header = domain + ":CFG_1.0::" };
			var t = file[type];
			if (t == null)
				file.Types.Add(t = new CfgType(type));
			var inst = t[instance];
			if (inst == null)
			{
				t.Instances.Add(inst = new CfgInstance());
				inst["name"] = instance;
			}
			inst[attribute] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			return Task.CompletedTask;
		}

		public Task<string[]> GetInstanceNames(string domain, string type)
		{
			var t = FindType(domain, type) ?? throw new KeyNotFoundException($"{domain}/{type}");
			return Task.FromResult(t.Instances.Select(i => i.Name).ToArray());
		}

		public Task<string[]> TryGetInstanceNames(string domain, string type) =>
			Task.FromResult(FindType(domain, type)?.Instances.Select(i => i.Name).ToArray() ?? new string[0]);

		public Task Load(string filePath, RobCfgLoadMode mode)
		{
			LoadFile(filePath, mode);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Add and Replace put the file's instances in (an instance of the same name is replaced, the others stay),
		/// ReplaceAll replaces the whole domain.
		/// </summary>
		public void LoadFile(string filePath, RobCfgLoadMode mode)
		{
			var loaded = new CfgParser(File.ReadAllText(filePath), false).Parse();
			var domain = loaded.Domain ?? throw new InvalidDataException("No configuration header in " + filePath);
			if (mode == RobCfgLoadMode.ReplaceAll || !_domains.TryGetValue(domain, out var file))
			{
				_domains[domain] = loaded;
				return;
			}
			foreach (var type in loaded.Types)
			{
				var mine = file[type.Name];
				if (mine == null)
				{
					file.Types.Add(type);
					continue;
				}
				foreach (var inst in type.Instances)
				{
					mine.Instances.RemoveAll(i => i.Name != null && string.Equals(i.Name, inst.Name, StringComparison.OrdinalIgnoreCase));
					mine.Instances.Add(inst);
				}
			}
		}

		/// <summary>The instances of a type (empty when the domain or type is not there).</summary>
		public IEnumerable<CfgInstance> GetInstances(string domain, string type) => FindType(domain, type)?.Instances.ToList() ?? new List<CfgInstance>();

		public string Serialize(string domain) => _domains[domain].Serialize();

		CfgType FindType(string domain, string type) => _domains.TryGetValue(domain, out var file) ? file[type] : null;

		CfgInstance FindInstance(string domain, string type, string instance) => FindType(domain, type)?[instance];
	}
}
