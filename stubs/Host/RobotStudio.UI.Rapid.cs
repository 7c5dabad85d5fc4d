// Stand-in for the host program's API: RAPID editing services (autosave, program check).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;

namespace RobotStudio.UI.Rapid
{
	/// <summary>Autosaved copies of edited RAPID modules, per controller connection.</summary>
	public static class RapidAutoSaveManager
	{
		public static Dictionary<RobControllerConnection, List<string>> AutosavedFiles { get; } = new Dictionary<RobControllerConnection, List<string>>();

		public static void DiscardAllAutosavedFiles(RobControllerConnection connection)
		{
			if (connection == null || !AutosavedFiles.TryGetValue(connection, out var files))
				return;
			foreach (var file in files.Where(File.Exists))
				File.Delete(file);
			AutosavedFiles.Remove(connection);
		}
	}

	/// <summary>Program checks of RAPID tasks; the errors found per connection and task are kept in Errors.</summary>
	public static class RapidDebugManager
	{
		public static Dictionary<(RobControllerConnection Connection, string TaskName), List<string>> Errors { get; } = new Dictionary<(RobControllerConnection, string), List<string>>();

		/// <summary>True when the task's program has no errors.</summary>
		public static Task<bool> CheckProgram(RobControllerConnection connection, string taskName, bool showErrors, bool activateTask) =>
			Task.FromResult(!(Errors.TryGetValue((connection, taskName), out var errors) && errors.Count > 0));
	}
}
