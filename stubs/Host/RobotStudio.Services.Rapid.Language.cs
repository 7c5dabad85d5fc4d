// Stand-in for the host program's API: the symbol manager of a controller's RAPID tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Rapid.Language
{
	/// <summary>One manager per controller connection; it keeps one task context per task.</summary>
	public class ControllerSymbolManager
	{
		static readonly Dictionary<RobControllerConnection, ControllerSymbolManager> Managers = new Dictionary<RobControllerConnection, ControllerSymbolManager>();

		readonly RobControllerConnection _connection;
		readonly Dictionary<string, RapidTaskContext> _contexts = new Dictionary<string, RapidTaskContext>(StringComparer.OrdinalIgnoreCase);

		ControllerSymbolManager(RobControllerConnection connection) { _connection = connection; }

		public static ControllerSymbolManager GetManager(RobControllerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			if (!Managers.TryGetValue(connection, out var manager))
				Managers[connection] = manager = new ControllerSymbolManager(connection);
			return manager;
		}

		public static RapidTaskContext GetTaskContext(RobControllerConnection connection, string taskName)
		{
			var manager = GetManager(connection);
			if (!manager._contexts.TryGetValue(taskName, out var context))
				manager._contexts[taskName] = context = new RapidTaskContext(connection, taskName);
			return context;
		}

		/// <summary>Loads symbols the task hides from its table (e.g. instructions of installed options): each name becomes a procedure of the task.</summary>
		public Task HandleMissingHiddenSymbols(RapidTaskContext context, IEnumerable<string> missingSymbols)
		{
			foreach (var name in missingSymbols.ToList())
				if (!context.SymbolTable.Symbols.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
					context.SymbolTable.Symbols.Add(new RapidSymbolProcedure(name, new RapidUrl(new[] { "RAPID", context.TaskUrl.TaskName })));
			return Task.CompletedTask;
		}
	}
}
