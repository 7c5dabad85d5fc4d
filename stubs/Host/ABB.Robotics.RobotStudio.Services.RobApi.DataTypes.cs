// Stand-in for the host program's API: settings for merging controller configuration files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ABB.Robotics.RobotStudio.Services.RobApi.DataTypes
{
	/// <summary>Which configuration types take their attributes from another file, and per instance which attributes do not.</summary>
	public class ReplaceSettings
	{
		readonly Dictionary<string, List<string>> _exclusions = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		public ReplaceSettings(params string[] types)
		{
			Types = types.ToList();
		}

		public List<string> Types { get; }

		public void AddExclusion(string instanceName, IEnumerable<string> attributes)
		{
			if (!_exclusions.TryGetValue(instanceName, out var list))
				_exclusions[instanceName] = list = new List<string>();
			list.AddRange(attributes);
		}

		public IEnumerable<string> GetExclusions(string instanceName) =>
			instanceName != null && _exclusions.TryGetValue(instanceName, out var list) ? list : Enumerable.Empty<string>();
	}
}
