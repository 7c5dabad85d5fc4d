// Stand-in for the host program's API: what a controller connection keeps of its controller (state, RAPID, I/O configuration).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Controllers.RemoteFileSystem;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi.Configuration;

namespace RobotStudio.Services.RobApi.Retained
{
	public static class RapidLanguageUtils
	{
		/// <summary>RAPID identifiers are at most 32 characters.</summary>
		public static int GetMaxRapidIdentifierLength(RobControllerConnection connection) => 32;
	}

	/// <summary>The retained view of a controller: its state, RAPID execution, I/O and configuration types.</summary>
	public class RobRetained
	{
		readonly RobControllerConnection _conn;

		internal RobRetained(RobControllerConnection conn) { _conn = conn; }

		public RobRetainedState State { get; } = new RobRetainedState();

		public RobRetainedRapid Rapid => new RobRetainedRapid(_conn);

		/// <summary>The I/O configuration, read from the controller's EIO domain.</summary>
		public Task<RobRetainedIOConfiguration> IOConfiguration => Task.FromResult(RobRetainedIOConfiguration.Read(_conn.Configuration));

		public Task<RobRetainedIOState> IOState => Task.FromResult(new RobRetainedIOState(_conn.Configuration));

		public Task<RobRetainedCfgType> GetCfgType(string domain, string type) =>
			Task.FromResult(new RobRetainedCfgType(_conn.Configuration.GetInstances(domain, type).Select(i => new RobRetainedCfgInstance(i))));
	}

	public class RobRetainedState
	{
		public RobControllerState ControllerState { get; set; } = RobControllerState.Init;
		public RobControllerOperatingMode OperatingMode { get; set; } = RobControllerOperatingMode.Unknown;
	}

	public class RobRetainedRapid
	{
		readonly RobControllerConnection _conn;

		internal RobRetainedRapid(RobControllerConnection conn) { _conn = conn; }

		public RobControllerExecutionState ControllerExecutionState => _conn.IsConnected ? _conn.Rapid.ExecutionState : RobControllerExecutionState.Unknown;

		public IEnumerable<RobTaskInfo> Tasks => _conn.ConfigData.Tasks.Select(t => new RobTaskInfo(t.Name)).ToList();
	}

	public class RobRetainedCfgType
	{
		public RobRetainedCfgType(IEnumerable<RobRetainedCfgInstance> instances) { Instances = instances.ToList(); }

		public List<RobRetainedCfgInstance> Instances { get; }
	}

	public class RobRetainedCfgInstance
	{
		readonly CfgInstance _instance;

		public RobRetainedCfgInstance(CfgInstance instance) { _instance = instance; }

		/// <summary>The attribute's value, or null when the instance does not have it.</summary>
		public string this[string attribute] => _instance[attribute];
	}

	public class RobIOSignalValue
	{
		public bool IsDigital { get; set; }
		public uint DigitalValue { get; set; }
		public float AnalogValue { get; set; }
	}

	public class RobRetainedIOUnit
	{
		public string Name { get; set; }
		public string Bus { get; set; }
	}

	public class RobRetainedIOSignal
	{
		public string Name { get; set; }
		public RobIOSignalType Type { get; set; }
		public string Unit { get; set; }
		/// <summary>The bits of the unit the signal uses.</summary>
		public List<int> UnitMap { get; } = new List<int>();
		public string Access { get; set; }
		public bool Inverted { get; set; }
		public float Min { get; set; }
		public float Max { get; set; }
	}

	/// <summary>Units (EIO_DEVICE or EIO_UNIT) and signals (EIO_SIGNAL) of the controller's EIO configuration.</summary>
	public class RobRetainedIOConfiguration
	{
		public List<RobRetainedIOUnit> Units { get; } = new List<RobRetainedIOUnit>();
		public List<RobRetainedIOSignal> Signals { get; } = new List<RobRetainedIOSignal>();

		public RobRetainedIOSignal GetSignal(string name) => Signals.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

		public List<RobRetainedIOSignal> GetAnalogDigitalSignals() => Signals.Where(s => s.Type != RobIOSignalType.GI && s.Type != RobIOSignalType.GO).ToList();

		public List<RobRetainedIOSignal> GetGroupSignals() => Signals.Where(s => s.Type == RobIOSignalType.GI || s.Type == RobIOSignalType.GO).ToList();

		public static RobRetainedIOConfiguration Read(RobConfiguration configuration)
		{
			var result = new RobRetainedIOConfiguration();
			foreach (var u in configuration.GetInstances("EIO", "EIO_DEVICE").Concat(configuration.GetInstances("EIO", "EIO_UNIT")))
				result.Units.Add(new RobRetainedIOUnit { Name = u.Name, Bus = u["Network"] ?? u["Bus"] });
			foreach (var s in configuration.GetInstances("EIO", "EIO_SIGNAL"))
			{
				Enum.TryParse(s["SignalType"], true, out RobIOSignalType type);
				var signal = new RobRetainedIOSignal
				{
					Name = s.Name,
					Type = type,
					Unit = s["Device"] ?? s["Unit"] ?? string.Empty,
					Access = s["Access"] ?? "Default",
					Inverted = s.Has("Invert"),
					Min = ParseFloat(s["MinLog"]),
					Max = ParseFloat(s["MaxLog"]),
				};
				signal.UnitMap.AddRange(ParseMap(s["DeviceMap"] ?? s["UnitMap"]));
				result.Signals.Add(signal);
			}
			return result;
		}

		static float ParseFloat(string text) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0;

		/// <summary>"0", "0-3" or "0,2,5-7".</summary>
		static IEnumerable<int> ParseMap(string map)
		{
			if (string.IsNullOrEmpty(map))
				yield break;
			foreach (var part in map.Split(','))
			{
				var range = part.Split('-');
				if (range.Length == 2 && int.TryParse(range[0].Trim(), out int from) && int.TryParse(range[1].Trim(), out int to))
				{
					for (int i = from; i <= to; i++)
						yield return i;
				}
				else if (int.TryParse(part.Trim(), out int bit))
					yield return bit;
			}
		}
	}

	/// <summary>The units' states: a unit configured to start deactivated is disconnected.</summary>
	public class RobRetainedIOState
	{
		readonly RobConfiguration _configuration;

		public RobRetainedIOState(RobConfiguration configuration) { _configuration = configuration; }

		public RobIOUnitProperties GetIOUnitProperties(string bus, string unitName)
		{
			var unit = _configuration.GetInstances("EIO", "EIO_DEVICE").Concat(_configuration.GetInstances("EIO", "EIO_UNIT"))
				.FirstOrDefault(u => string.Equals(u.Name, unitName, StringComparison.OrdinalIgnoreCase));
			if (unit == null)
				return null;
			var startup = unit["StateWhenStartup"];
			bool deactivated = string.Equals(startup, "Deactivated", StringComparison.OrdinalIgnoreCase) || string.Equals(startup, "Disabled", StringComparison.OrdinalIgnoreCase);
			return new RobIOUnitProperties { LogicalState = deactivated ? RobIOUnitLogicalState.Disconnected : RobIOUnitLogicalState.Connected };
		}
	}
}
