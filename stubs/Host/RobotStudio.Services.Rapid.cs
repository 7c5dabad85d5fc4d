// Stand-in for the host program's API: RAPID task contexts, symbols and synchronisation between station and controller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RapidSync;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Rapid
{
	public enum ControllerObjectType
	{
		Task
	}

	public enum RapidStorageType
	{
		None, Const, Var, Pers, TaskPers
	}

	public enum RapidSymbolDataDeclarationKind
	{
		Constant, Variable, Persistent, TaskPersistent, Alias, Macro
	}

	/// <summary>A RAPID symbol: its name and where it is declared (RAPID/task/module).</summary>
	public class RapidSymbol
	{
		public RapidSymbol(string name, RapidUrl url)
		{
			Name = name;
			Url = url;
		}

		public string Name { get; }
		public RapidUrl Url { get; }
		/// <summary>True for a LOCAL declaration; null when not known.</summary>
		public bool? Local { get; set; }
	}

	public class RapidSymbolDataDeclaration : RapidSymbol
	{
		public RapidSymbolDataDeclaration(string name, RapidUrl url, string dataType, RapidSymbolDataDeclarationKind kind)
			: base(name, url)
		{
			DataType = dataType;
			Kind = kind;
		}

		public string DataType { get; }
		public RapidSymbolDataDeclarationKind Kind { get; }
		/// <summary>0 for a scalar, else the array's number of dimensions.</summary>
		public int NumDimensions { get; set; }
	}

	public class RapidSymbolRoutine : RapidSymbol
	{
		public RapidSymbolRoutine(string name, RapidUrl url) : base(name, url) { }

		public List<string> Parameters { get; } = new List<string>();
	}

	public class RapidSymbolProcedure : RapidSymbolRoutine
	{
		public RapidSymbolProcedure(string name, RapidUrl url) : base(name, url) { }
	}

	/// <summary>The symbols of a task (filled by whoever loads the task's program).</summary>
	public class RapidSymbolTable
	{
		public List<RapidSymbol> Symbols { get; } = new List<RapidSymbol>();

		public IEnumerable<RapidSymbol> GetAllTaskSymbols() => Symbols.ToList();

		/// <summary>The symbol seen from a location: one declared in that module, else a non-local one of the same task.</summary>
		public RapidSymbol FindSymbolFromLocation(string name, RapidUrl location)
		{
			var named = Symbols.Where(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(s.Url?.TaskName, location.TaskName, StringComparison.OrdinalIgnoreCase)).ToList();
			return named.FirstOrDefault(s => string.Equals(s.Url.ModuleName, location.ModuleName, StringComparison.OrdinalIgnoreCase))
				?? named.FirstOrDefault(s => s.Local != true);
		}
	}

	/// <summary>A module of a task as a code document.</summary>
	public class RapidCodeDocument
	{
		public RapidCodeDocument(string moduleName) { CurrentSnapshot = new RapidCodeSnapshot(moduleName); }

		public RapidCodeSnapshot CurrentSnapshot { get; }
	}

	public class RapidCodeSnapshot
	{
		readonly string _moduleName;

		public RapidCodeSnapshot(string moduleName) { _moduleName = moduleName; }

		public string GetModuleName() => _moduleName;
	}

	/// <summary>A RAPID task of a controller: its symbol table and its modules as code documents.</summary>
	public class RapidTaskContext
	{
		protected RapidTaskContext()
		{
		}

		public RapidTaskContext(RobControllerConnection connection, string taskName)
		{
			RobControllerConnection = connection;
			TaskUrl = new RapidUrl(new[] { "RAPID", taskName });
		}

		public RobControllerConnection RobControllerConnection { get; }
		public RapidUrl TaskUrl { get; protected set; }
		public RapidSymbolTable SymbolTable { get; } = new RapidSymbolTable();

		/// <summary>The symbol table is built at once (nothing to wait for).</summary>
		public Task BaseSymbolTableComplete { get; } = Task.CompletedTask;

		/// <summary>One document per module the task has on the controller.</summary>
		public IEnumerable<RapidCodeDocument> GetCodeDocuments()
		{
			if (RobControllerConnection == null || TaskUrl?.TaskName == null || !RobControllerConnection.Rapid.Modules.TryGetValue(TaskUrl.TaskName, out var modules))
				return Enumerable.Empty<RapidCodeDocument>();
			return modules.Select(m => new RapidCodeDocument(m.Name)).ToList();
		}
	}

	/// <summary>
	/// Synchronises data and procedures of one task in one direction. The stand-in has no RAPID text to rewrite: it keeps
	/// what was synchronised (module/name) and, toward the controller, what was committed.
	/// </summary>
	public class RapidSyncOperation : IDisposable
	{
		readonly List<string> _pending = new List<string>();

		public RapidSyncOperation(RapidTaskContext context, SyncDirection direction)
		{
			Context = context;
			Direction = direction;
		}

		public RapidTaskContext Context { get; }
		public SyncDirection Direction { get; }
		public List<string> Synced { get; } = new List<string>();
		public List<string> Committed { get; } = new List<string>();
		public bool IsDisposed { get; private set; }

		public Task SyncDataAsync(RsTask task, string id, List<SyncLogMessage> logMessages)
		{
			Record(id);
			return Task.CompletedTask;
		}

		/// <summary>Synchronises a path procedure; progress goes from progressFrom to progressTo. False when the procedure is not in the station task.</summary>
		public Task<bool> SyncPathProcedureAsync(RsTask task, string id, List<SyncLogMessage> logMessages, Action<double> progress, double progressFrom, double progressTo)
		{
			var parts = id.Split('/');
			var name = parts[parts.Length - 1];
			if (Direction == SyncDirection.ToController && !task.PathProcedures.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
				return Task.FromResult(false);
			progress?.Invoke(progressFrom);
			Record(id);
			progress?.Invoke(progressTo);
			return Task.FromResult(true);
		}

		public Task CommitModuleChangesAsync()
		{
			Committed.AddRange(_pending);
			_pending.Clear();
			return Task.CompletedTask;
		}

		public void Dispose() => IsDisposed = true;

		void Record(string id)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(nameof(RapidSyncOperation));
			Synced.Add(id);
			_pending.Add(id);
		}
	}

	/// <summary>A procedure serialised to RAPID instruction sentences.</summary>
	public class RapidProcedureSeries
	{
		public RapidProcedureSeries(IRasSeries instructionSeries) { InstructionSeries = instructionSeries; }

		public IRasSeries InstructionSeries { get; }
	}

	public static class RapidSyncService
	{
		/// <summary>The station procedure's instructions as sentences: the instruction name, then each argument as a point token (name, value).</summary>
		public static RapidProcedureSeries SerializeRapidProcedure(RapidSyncOperation operation, RsTask task, string moduleName, string procedureName)
		{
			var path = task.FindPathProcedureFromModuleScope(procedureName, moduleName);
			var sentences = new List<RasSentence>();
			if (path != null)
			{
				foreach (var instruction in path.Instructions)
				{
					var tokens = new List<RasToken> { new RasToken(RasToken.TokenType.Identifier, instruction.Name) };
					if (instruction is RsMoveInstruction move)
						tokens.AddRange(move.InstructionArguments.Select(a => new RasToken(RasToken.TokenType.BasicParserPoint, a.Name, a.Value)));
					sentences.Add(new RasSentence(tokens));
				}
			}
			return new RapidProcedureSeries(new RasSeries(sentences));
		}
	}

	public static class ControllerWindowManager
	{
		/// <summary>Closes the host windows of the controller (windows whose id names its system id); true when none is left open.</summary>
		public static bool CloseAllControllerWindowsByCategory(ControllerReference controller)
		{
			if (controller == null)
				return true;
			global::RobotStudio.Services.Controller.ControllerWindowServices.CloseControllerWindows(controller.SystemId);
			return !ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows.Any(w => w.Id != null && controller.SystemId != null &&
				w.Id.IndexOf(controller.SystemId, StringComparison.OrdinalIgnoreCase) >= 0);
		}
	}

	public static class SearchHelper
	{
		/// <summary>True when every word of the filter occurs in the text (ignoring case); an empty filter matches all.</summary>
		public static bool FilterAll(string filter, string text)
		{
			if (string.IsNullOrWhiteSpace(filter))
				return true;
			text = text ?? string.Empty;
			return filter.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
		}
	}
}
