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
		Task, Controller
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
		public virtual IEnumerable<RapidCodeDocument> GetCodeDocuments()
		{
			if (RobControllerConnection == null || TaskUrl?.TaskName == null || !RobControllerConnection.Rapid.Modules.TryGetValue(TaskUrl.TaskName, out var modules))
				return Enumerable.Empty<RapidCodeDocument>();
			return modules.Select(m => new RapidCodeDocument(m.Name)).ToList();
		}
	}

	/// <summary>
	/// Synchronises data and procedures ("module/name") of one task in one direction. Toward the controller the station
	/// task's declaration or procedure becomes a symbol of the task context (in that module) when the module changes are
	/// committed; toward the station the context's symbol becomes (or updates) the station task's declaration or procedure.
	/// Synced lists what was synchronised, Committed what was committed to the controller.
	/// </summary>
	public class RapidSyncOperation : IDisposable
	{
		readonly List<string> _pending = new List<string>();
		readonly List<RapidSymbol> _pendingSymbols = new List<RapidSymbol>();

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
			Split(id, out var module, out var name);
			if (Direction == SyncDirection.ToController)
			{
				var decl = task.DataDeclarations.FirstOrDefault(d => Is(d.Name, name) && Is(d.ModuleName, module));
				if (decl != null)
					AddPending(task, decl);
				return Task.CompletedTask;
			}
			var symbol = FindSymbol<RapidSymbolDataDeclaration>(task, module, name);
			if (symbol != null)
			{
				var decl = task.DataDeclarations.FirstOrDefault(d => Is(d.Name, name) && Is(d.ModuleName, module));
				if (decl == null)
				{
					decl = NewDeclaration(symbol.DataType);
					decl.Name = symbol.Name;
					task.DataDeclarations.Add(decl);
				}
				decl.ModuleName = module;
				decl.Local = symbol.Local == true;
				decl.StorageType = ToStorage(symbol.Kind);
			}
			return Task.CompletedTask;
		}

		/// <summary>Synchronises a path procedure; progress goes from progressFrom to progressTo. False when the procedure is missing on the side it is read from.</summary>
		public Task<bool> SyncPathProcedureAsync(RsTask task, string id, List<SyncLogMessage> logMessages, Action<double> progress, double progressFrom, double progressTo)
		{
			Split(id, out var module, out var name);
			var path = task.PathProcedures.FirstOrDefault(p => Is(p.Name, name) && Is(p.ModuleName, module));
			var symbol = FindSymbol<RapidSymbolProcedure>(task, module, name);
			if (Direction == SyncDirection.ToController ? path == null : symbol == null)
				return Task.FromResult(false);
			progress?.Invoke(progressFrom);
			Record(id);
			if (Direction == SyncDirection.ToController)
			{
				_pendingSymbols.Add(new RapidSymbolProcedure(path.Name, Url(task, module)) { Local = path.Local });
				// The targets its move instructions name go with the path.
				foreach (var arg in path.Instructions.OfType<RsMoveInstruction>().SelectMany(m => m.InstructionArguments))
				{
					var target = task.FindDataDeclarationFromModuleScope(arg.Value, path.ModuleName);
					if (target is global::ValleTia.GUISupport.RsRobTarget || target is global::RobotStudio.Services.RapidLanguage.Symbols.RsJointTarget)
						AddPending(task, target);
				}
			}
			else if (path == null)
				task.PathProcedures.Add(new RsPathProcedure(symbol.Name) { ModuleName = module, Local = symbol.Local == true });
			progress?.Invoke(progressTo);
			return Task.FromResult(true);
		}

		/// <summary>Toward the controller: the pending symbols replace those of the same module and name, and their modules are loaded in the task.</summary>
		public Task CommitModuleChangesAsync()
		{
			Committed.AddRange(_pending);
			_pending.Clear();
			foreach (var symbol in _pendingSymbols)
			{
				Context.SymbolTable.Symbols.RemoveAll(s => Is(s.Name, symbol.Name) && Is(s.Url?.TaskName, symbol.Url.TaskName) && Is(s.Url?.ModuleName, symbol.Url.ModuleName));
				Context.SymbolTable.Symbols.Add(symbol);
				// A file's context writes the file only; the task's loaded modules stay as they are.
				var modules = Context.RobControllerConnection?.Rapid.Modules;
				if (modules == null || Context is global::ValleTia.EventRecorder.IsolatedRapidTaskContext)
					continue;
				if (!modules.TryGetValue(symbol.Url.TaskName, out var list))
					modules[symbol.Url.TaskName] = list = new List<RobModuleInfo>();
				if (!list.Any(m => Is(m.Name, symbol.Url.ModuleName)))
					list.Add(new RobModuleInfo { Name = symbol.Url.ModuleName });
			}
			_pendingSymbols.Clear();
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

		void AddPending(RsTask task, ABB.Robotics.RobotStudio.RsDataDeclaration decl) =>
			_pendingSymbols.Add(new RapidSymbolDataDeclaration(decl.Name, Url(task, decl.ModuleName), decl.DataType, ToKind(decl.StorageType)) { Local = decl.Local });

		T FindSymbol<T>(RsTask task, string module, string name) where T : RapidSymbol =>
			Context.SymbolTable.Symbols.OfType<T>().FirstOrDefault(s => Is(s.Name, name) && Is(s.Url?.TaskName, task.Name) && Is(s.Url?.ModuleName, module));

		static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		static void Split(string id, out string module, out string name)
		{
			int slash = id.IndexOf('/');
			module = slash < 0 ? null : id.Substring(0, slash);
			name = id.Substring(slash + 1);
		}

		static RapidUrl Url(RsTask task, string module) => new RapidUrl(new[] { "RAPID", task.Name, module });

		static ABB.Robotics.RobotStudio.RsDataDeclaration NewDeclaration(string dataType)
		{
			switch (dataType?.ToLowerInvariant())
			{
				case "tooldata": return new ABB.Robotics.RobotStudio.RsToolData();
				case "wobjdata": return new ABB.Robotics.RobotStudio.RsWorkObject();
				case "robtarget": return new global::ValleTia.GUISupport.RsRobTarget();
				case "jointtarget": return new global::RobotStudio.Services.RapidLanguage.Symbols.RsJointTarget();
				default: return new ABB.Robotics.RobotStudio.RsDataDeclaration { DataType = dataType };
			}
		}

		static RapidSymbolDataDeclarationKind ToKind(RapidStorageType storage)
		{
			switch (storage)
			{
				case RapidStorageType.Const: return RapidSymbolDataDeclarationKind.Constant;
				case RapidStorageType.Var: return RapidSymbolDataDeclarationKind.Variable;
				case RapidStorageType.TaskPers: return RapidSymbolDataDeclarationKind.TaskPersistent;
				default: return RapidSymbolDataDeclarationKind.Persistent;
			}
		}

		static RapidStorageType ToStorage(RapidSymbolDataDeclarationKind kind)
		{
			switch (kind)
			{
				case RapidSymbolDataDeclarationKind.Constant: return RapidStorageType.Const;
				case RapidSymbolDataDeclarationKind.TaskPersistent: return RapidStorageType.TaskPers;
				case RapidSymbolDataDeclarationKind.Persistent: return RapidStorageType.Pers;
				default: return RapidStorageType.Var;
			}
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
