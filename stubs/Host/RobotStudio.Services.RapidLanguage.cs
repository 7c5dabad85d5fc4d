// Stand-in for the host program's API: RAPID locations (RAPID/task/module).
using System;
using System.Linq;

namespace RobotStudio.Services.RapidLanguage
{
	/// <summary>A RAPID location: "RAPID", then the task, then the module.</summary>
	public class RapidUrl
	{
		readonly string[] _parts;

		public RapidUrl(string[] parts) { _parts = parts?.ToArray() ?? new string[0]; }

		public RapidUrl(RapidUrl other) : this(other?._parts) { }

		/// <summary>Reads "RAPID/task/module".</summary>
		public RapidUrl(string url) : this((url ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) { }

		public string TaskName => _parts.Length > 1 ? _parts[1] : null;
		public string ModuleName => _parts.Length > 2 ? _parts[2] : null;
		public bool IsValidRapidUrl => _parts.Length > 1 && string.Equals(_parts[0], "RAPID", StringComparison.OrdinalIgnoreCase);

		public override string ToString() => string.Join("/", _parts);
	}
}
