// Stand-in for the host program's API: the controller connection (RAPID, I/O, motion, mastership, backup) and RobotWare versions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.RobApi.Configuration;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.UI.Controller;
using ValleTia;

namespace RobotStudio.Services.RobApi
{
	public enum RobControllerState
	{
		Init, Motoroff, Motoron, GuardStop, EmergencyStop, SysFail
	}

	public enum PackageComponentType
	{
		Library, Robot
	}

	[Flags]
	public enum VCPathError
	{
		None = 0, ERR_ILLEGALPATH = 1, ERR_NETRESOURCE = 2, ERR_ILLEGALPATHCONCAT = 4
	}

	public interface ITemplateItem
	{
	}

	public class RobApiException : Exception
	{
		public RobApiException(string message, RobHResult robHResult)
			: base(message)
		{
			RobHResult = robHResult;
		}

		public RobHResult RobHResult { get; }
	}

	/// <summary>Keeps every controller exception logged, in order.</summary>
	public static class RobApiLogger
	{
		public static List<RobApiException> Logged { get; } = new List<RobApiException>();

		public static void LogRobApiException(string systemId, RobCtrlType controllerType, RobApiException exception) => Logged.Add(exception);
	}

	public class IOSignalChangedEventArgs : EventArgs
	{
		public IOSignal Signal { get; set; }
	}

	/// <summary>An object of a controller picked in the controller browser (e.g. one of its tasks).</summary>
	public class ControllerObjectReference
	{
		public ControllerObjectReference(string systemIdString, ControllerObjectType objectType, string name)
		{
			SystemIdString = systemIdString;
			ObjectType = objectType;
			Name = name;
		}

		public string SystemIdString { get; }
		public ControllerObjectType ObjectType { get; }
		public string Name { get; }
	}

	/// <summary>A RobotWare version (major.minor.revision).</summary>
	public class RobMediaVersion : IComparable<RobMediaVersion>
	{
		public RobMediaVersion(int major, int minor)
			: this(major, minor, 0)
		{
		}

		public RobMediaVersion(int major, int minor, int revision)
		{
			Major = major;
			Minor = minor;
			Revision = revision;
		}

		public int Major { get; }
		public int Minor { get; }
		public int Revision { get; }

		/// <summary>Reads "major.minor[.revision]".</summary>
		public static bool TryParse(string text, out RobMediaVersion version)
		{
			version = null;
			var parts = (text ?? string.Empty).Split('.');
			var numbers = new int[3];
			if (parts.Length < 2 || parts.Length > 3)
				return false;
			for (int i = 0; i < parts.Length; i++)
				if (!int.TryParse(parts[i], out numbers[i]))
					return false;
			version = new RobMediaVersion(numbers[0], numbers[1], numbers[2]);
			return true;
		}

		public int CompareTo(RobMediaVersion other)
		{
			if (other is null)
				return 1;
			int c = Major.CompareTo(other.Major);
			if (c == 0)
				c = Minor.CompareTo(other.Minor);
			return c != 0 ? c : Revision.CompareTo(other.Revision);
		}

		static int Compare(RobMediaVersion a, RobMediaVersion b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);

		public static bool operator <(RobMediaVersion a, RobMediaVersion b) => Compare(a, b) < 0;
		public static bool operator >(RobMediaVersion a, RobMediaVersion b) => Compare(a, b) > 0;
		public static bool operator <=(RobMediaVersion a, RobMediaVersion b) => Compare(a, b) <= 0;
		public static bool operator >=(RobMediaVersion a, RobMediaVersion b) => Compare(a, b) >= 0;
		public static bool operator ==(RobMediaVersion a, RobMediaVersion b) => Compare(a, b) == 0;
		public static bool operator !=(RobMediaVersion a, RobMediaVersion b) => Compare(a, b) != 0;

		public override bool Equals(object obj) => obj is RobMediaVersion v && Compare(this, v) == 0;
		public override int GetHashCode() => (Major * 397 + Minor) * 397 + Revision;
		public override string ToString() => $"{Major}.{Minor}.{Revision}";
	}

	public static class RobInstall
	{
		/// <summary>Longest system path a virtual controller accepts.</summary>
		public const int MaxSystemPathLength = 200;

		/// <summary>Checks a folder for new systems: invalid characters, a network (UNC) path, or a path too long for a system in it.</summary>
		public static VCPathError CheckVCPath(string path, bool pathIncludesSystemName, RobMediaVersion robotWareVersion)
		{
			var error = VCPathError.None;
			if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				error |= VCPathError.ERR_ILLEGALPATH;
			else if (path.StartsWith(@"\\") || path.StartsWith("//"))
				error |= VCPathError.ERR_NETRESOURCE;
			if (path != null && path.Length + (pathIncludesSystemName ? 0 : 40) > MaxSystemPathLength)
				error |= VCPathError.ERR_ILLEGALPATHCONCAT;
			return error;
		}

		/// <summary>A system name is 1-40 letters, digits, '_' or '-', starting with a letter or digit.</summary>
		public static bool IsValidSystemName(string name) =>
			!string.IsNullOrEmpty(name) && name.Length <= 40 && char.IsLetterOrDigit(name[0]) && name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-');
	}

	/// <summary>A selector of a system template (e.g. a robot variant): a caption, items to pick and the picked index.</summary>
	public class SelectorInfo : ITemplateItem
	{
		readonly SelectorInfo _original;
		int _selection;

		public SelectorInfo(string id, string caption, IEnumerable<SelectorItem> items)
		{
			Id = id;
			Caption = caption;
			Items = items.ToList();
		}

		/// <summary>A view of another selector; selecting here selects there too.</summary>
		protected SelectorInfo(SelectorInfo original)
		{
			_original = original;
			Id = original.Id;
			Caption = original.Caption;
			Items = original.Items;
			_selection = original.GetSelection();
		}

		public string Id { get; }
		public string Caption { get; }
		public List<SelectorItem> Items { get; }

		public int GetSelection() => _original?.GetSelection() ?? _selection;

		public void SetSelection(int index)
		{
			if (index < 0 || index >= Items.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			_selection = index;
			_original?.SetSelection(index);
		}
	}

	public class SelectorItem
	{
		public string Caption { get; set; }
		public string DisplayName { get; set; }
		public List<OptionInfo> Features { get; } = new List<OptionInfo>();
	}

	public class RobControllerInfo
	{
		public string SystemId { get; set; }
		public string SystemName { get; set; }
	}

	public class RobTaskInfo
	{
		public RobTaskInfo(string name) { Name = name; }

		public string Name { get; }
	}

	public class RobRapidError
	{
		public bool SyntaxError { get; set; }
		public bool SemanticError { get; set; }
	}

	/// <summary>
	/// The connection to a running virtual controller. VcManager creates it when the controller starts, keeps its
	/// retained state in line with the controller helper, and disconnects it when the controller stops.
	/// </summary>
	public class RobControllerConnection
	{
		bool _isConnected;

		public RobControllerConnection(string systemId, string systemPath, VcConfigurationData configData, RobConfiguration configuration)
		{
			ControllerInfo = new RobControllerInfo { SystemId = systemId, SystemName = Path.GetFileName(systemPath) };
			SystemPath = systemPath;
			ConfigData = configData;
			Configuration = configuration;
			Controller = new RobControllerDomain(this);
			Rapid = new RobRapidDomain(this);
			IO = new RobIODomain(this);
			Motion = new RobMotionDomain();
			MastershipHelper = new RobMastershipHelper(this);
			Retained = new RobRetained(this);
		}

		public RobControllerInfo ControllerInfo { get; }
		public string SystemPath { get; }
		public VcConfigurationData ConfigData { get; }
		public RobConfiguration Configuration { get; }
		public RobControllerDomain Controller { get; }
		public RobRapidDomain Rapid { get; }
		public RobIODomain IO { get; }
		public RobMotionDomain Motion { get; }
		public RobMastershipHelper MastershipHelper { get; }
		internal RobRetained Retained { get; }

		/// <summary>The controller's RobotWare version (from its system information when it connected).</summary>
		public RobMediaVersion RobotWareVersion { get; set; }

		public event EventHandler ConnectionStateChanged;

		public bool IsConnected
		{
			get => _isConnected;
			set
			{
				if (value == _isConnected)
					return;
				_isConnected = value;
				ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>True when the controller's RobotWare is at least major.minor.revision.</summary>
		public bool CheckVersion(int major, int minor, int revision) =>
			RobotWareVersion != null && RobotWareVersion >= new RobMediaVersion(major, minor, revision);

		public RobRetained GetRetained() => Retained;

		public RobBackupServices GetRobServices() => new RobBackupServices(this);

		public Task TryUnsubscribe(IEnumerable<uint> subscriptions)
		{
			foreach (var id in subscriptions.ToArray())
				IO.Subscriptions.Remove(id);
			return Task.CompletedTask;
		}

		internal void RequireConnected()
		{
			if (!IsConnected)
				throw new RobApiException("The controller is not connected.", default(RobHResult));
		}
	}

	public class RobControllerDomain
	{
		readonly RobControllerConnection _conn;

		internal RobControllerDomain(RobControllerConnection conn) { _conn = conn; }

		/// <summary>SystemOptions: &lt;SystemProperties&gt; with the options; SystemObject: &lt;System&gt; with the options as features.</summary>
		public Task<string> GetControllerInfoXml(RobControllerInfoType type)
		{
			_conn.RequireConnected();
			XElement root;
			if (type == RobControllerInfoType.SystemOptions)
				root = new XElement("SystemProperties",
					new XElement("System", new XAttribute("name", _conn.ControllerInfo.SystemName ?? string.Empty), new XAttribute("id", _conn.ControllerInfo.SystemId ?? string.Empty)),
					new XElement("Options", _conn.ConfigData.Options.Select(o => new XElement("Option", new XAttribute("name", o)))));
			else
				root = new XElement("System", new XAttribute("id", _conn.ControllerInfo.SystemId ?? string.Empty),
					new XElement("Features", _conn.ConfigData.Options.Select(o => new XElement("Feature", new XAttribute("id", o)))));
			return Task.FromResult(root.ToString());
		}

		public Task<bool> IsOptionPresent(string option) => Task.FromResult(_conn.ConfigData.Options.Contains(option, StringComparer.OrdinalIgnoreCase));
	}

	/// <summary>The controller's RAPID: its tasks (from the configuration), their modules and execution.</summary>
	public class RobRapidDomain
	{
		readonly RobControllerConnection _conn;

		internal RobRapidDomain(RobControllerConnection conn) { _conn = conn; }

		/// <summary>Modules loaded in each task, by task name.</summary>
		public Dictionary<string, List<RobModuleInfo>> Modules { get; } = new Dictionary<string, List<RobModuleInfo>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Persistent data written back to module text (task/module), in order.</summary>
		public List<string> SyncedPers { get; } = new List<string>();

		public RobControllerExecutionState ExecutionState { get; internal set; } = RobControllerExecutionState.Stopped;

		public Task<RobTaskInfo[]> GetTasks()
		{
			_conn.RequireConnected();
			return Task.FromResult(_conn.ConfigData.Tasks.Select(t => new RobTaskInfo(t.Name)).ToArray());
		}

		public Task<IEnumerable<RobModuleInfo>> GetModules(string taskName)
		{
			RequireTask(taskName);
			return Task.FromResult<IEnumerable<RobModuleInfo>>(Modules.TryGetValue(taskName, out var list) ? list.ToList() : new List<RobModuleInfo>());
		}

		public Task<RobModuleAttributes> GetModuleAttributes(string taskName, string moduleName)
		{
			RequireTask(taskName);
			var module = Modules.TryGetValue(taskName, out var list) ? list.FirstOrDefault(m => string.Equals(m.Name, moduleName, StringComparison.OrdinalIgnoreCase)) : null;
			if (module == null)
				throw new RobApiException($"Module {moduleName} not found in task {taskName}.", default(RobHResult));
			return Task.FromResult(module.IsSystemModule ? RobModuleAttributes.SysModule : RobModuleAttributes.None);
		}

		/// <summary>Errors of the program loaded in each task, by task name (none when a task is not listed).</summary>
		public Dictionary<string, RobRapidError> ProgramErrors { get; } = new Dictionary<string, RobRapidError>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Started while the program runs; a program with errors is only Loaded; else Ready.</summary>
		public Task<RobTaskState> GetTaskState(string taskName)
		{
			RequireTask(taskName);
			if (ExecutionState == RobControllerExecutionState.Running)
				return Task.FromResult(RobTaskState.Started);
			return Task.FromResult(ProgramErrors.TryGetValue(taskName, out var errors) && (errors.SyntaxError || errors.SemanticError) ? RobTaskState.Loaded : RobTaskState.Ready);
		}

		public Task<RobExecutionState> GetTaskExecutionState(string taskName)
		{
			RequireTask(taskName);
			return Task.FromResult(ExecutionState == RobControllerExecutionState.Running ? RobExecutionState.Running : RobExecutionState.Stopped);
		}

		/// <summary>The stand-in does not parse RAPID: a build reports the errors held in ProgramErrors.</summary>
		public Task<RobRapidError> Build(string taskName)
		{
			RequireTask(taskName);
			return Task.FromResult(ProgramErrors.TryGetValue(taskName, out var errors) ? errors : new RobRapidError());
		}

		public Task TrySyncPers(string taskName, string moduleName)
		{
			RequireTask(taskName);
			SyncedPers.Add(taskName + "/" + moduleName);
			return Task.CompletedTask;
		}

		void RequireTask(string taskName)
		{
			_conn.RequireConnected();
			if (!_conn.ConfigData.Tasks.Any(t => string.Equals(t.Name, taskName, StringComparison.OrdinalIgnoreCase)))
				throw new RobApiException($"Task {taskName} not found.", default(RobHResult));
		}
	}

	/// <summary>The controller's I/O: signal values (signals as configured in the EIO domain), writes and subscriptions.</summary>
	public class RobIODomain
	{
		readonly RobControllerConnection _conn;
		uint _nextSubscription = 1;

		internal RobIODomain(RobControllerConnection conn) { _conn = conn; }

		public Dictionary<string, RobIOSignalValue> Values { get; } = new Dictionary<string, RobIOSignalValue>(StringComparer.OrdinalIgnoreCase);
		public HashSet<string> LockedSignals { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		internal Dictionary<uint, KeyValuePair<string, Action<string, RobIOSignalValue, RobIOSignalLogicalState>>> Subscriptions { get; } =
			new Dictionary<uint, KeyValuePair<string, Action<string, RobIOSignalValue, RobIOSignalLogicalState>>>();

		public Task<RobIOSignalProperties> GetIOSignalProperties(string signalName)
		{
			var signal = GetSignal(signalName);
			return Task.FromResult(new RobIOSignalProperties { LogicalValue = GetValue(signal), LogicalState = GetState(signalName) });
		}

		public Task<uint> SubscribeOnIOSignal(string signalName, bool includeInitialValue, Action<string, RobIOSignalValue, RobIOSignalLogicalState> onChanged)
		{
			var signal = GetSignal(signalName);
			uint id = _nextSubscription++;
			Subscriptions[id] = new KeyValuePair<string, Action<string, RobIOSignalValue, RobIOSignalLogicalState>>(signal.Name, onChanged);
			if (includeInitialValue)
				onChanged(signal.Name, GetValue(signal), GetState(signal.Name));
			return Task.FromResult(id);
		}

		public Task<IEnumerable<RobIOSignalObject>> SearchIOSignals(RobIOSignalSearchProperties properties)
		{
			_conn.RequireConnected();
			return Task.FromResult<IEnumerable<RobIOSignalObject>>(RobRetainedIOConfiguration.Read(_conn.Configuration).Signals
				.Select(s => new RobIOSignalObject(s.Name) { LogicalValue = GetValue(s) }).ToList());
		}

		/// <summary>Sets a signal's value (a locked signal is refused) and calls its subscribers.</summary>
		public Task WriteIOSignal(string signalName, RobIOSignalWriteMode mode, RobIOSignalValue value, RobIOSignalWriteArguments arguments, bool allowSimulation, bool pulse)
		{
			var signal = GetSignal(signalName);
			if (LockedSignals.Contains(signal.Name))
				throw new RobApiException($"Signal {signal.Name} is locked.", default(RobHResult));
			// The stub ignores mode, arguments, allowSimulation and pulse, and only stores the
			// value. A pulse write therefore leaves the signal at the new value, while a real
			// pulse sets the signal and then returns it to its previous value.
			Values[signal.Name] = value;
			foreach (var sub in Subscriptions.Values.Where(s => string.Equals(s.Key, signal.Name, StringComparison.OrdinalIgnoreCase)).ToList())
				sub.Value(signal.Name, value, GetState(signal.Name));
			return Task.CompletedTask;
		}

		RobRetainedIOSignal GetSignal(string signalName)
		{
			_conn.RequireConnected();
			return RobRetainedIOConfiguration.Read(_conn.Configuration).GetSignal(signalName)
				?? throw new RobApiException($"Signal {signalName} not found.", default(RobHResult));
		}

		RobIOSignalValue GetValue(RobRetainedIOSignal signal) =>
			Values.TryGetValue(signal.Name, out var v) ? v : new RobIOSignalValue { IsDigital = signal.Type != ABB.Robotics.RobotStudio.Stations.Forms.RobIOSignalType.AI && signal.Type != ABB.Robotics.RobotStudio.Stations.Forms.RobIOSignalType.AO };

		RobIOSignalLogicalState GetState(string signalName) => LockedSignals.Contains(signalName) ? RobIOSignalLogicalState.Locked : RobIOSignalLogicalState.Unlocked;
	}

	/// <summary>Axis poses and base frames written to the controller, by mechanical unit.</summary>
	public class RobMotionDomain
	{
		public Dictionary<string, Dictionary<int, RobTypePose>> AxisPoses { get; } = new Dictionary<string, Dictionary<int, RobTypePose>>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, RobTypePose> BaseFrames { get; } = new Dictionary<string, RobTypePose>(StringComparer.OrdinalIgnoreCase);

		public Task SetAxisPose(string mechUnitName, int axis, RobTypePose pose)
		{
			if (!AxisPoses.TryGetValue(mechUnitName, out var poses))
				AxisPoses[mechUnitName] = poses = new Dictionary<int, RobTypePose>();
			poses[axis] = pose;
			return Task.CompletedTask;
		}

		public Task SetBaseFrame(string mechUnitName, RobTypePose pose)
		{
			BaseFrames[mechUnitName] = pose;
			return Task.CompletedTask;
		}
	}

	/// <summary>Runs an action while this client holds a mastership resource of the controller.</summary>
	public class RobMastershipHelper
	{
		readonly RobControllerConnection _conn;

		internal RobMastershipHelper(RobControllerConnection conn) { _conn = conn; }

		/// <summary>The resources held right now.</summary>
		public HashSet<RobMastershipResource> Held { get; } = new HashSet<RobMastershipResource>();

		public async Task ExecuteWithResourceAsync(RobMastershipResource resource, Func<Task> action, bool requestTakeWhenContended = false)
		{
			await ExecuteWithResourceAsync(resource, async () => { await action(); return true; }, requestTakeWhenContended);
		}

		/// <summary>
		/// In this stub no other client ever holds a resource, so requestTakeWhenContended is
		/// ignored and the action always runs at once. On a real controller, mastership can already
		/// be held by another client, such as the FlexPendant.
		/// </summary>
		public async Task<T> ExecuteWithResourceAsync<T>(RobMastershipResource resource, Func<Task<T>> action, bool requestTakeWhenContended = false)
		{
			_conn.RequireConnected();
			// Holding is re-entrant: an action that asks for a resource it already holds runs on.
			bool taken = Held.Add(resource);
			try
			{
				return await action();
			}
			finally
			{
				if (taken)
					Held.Remove(resource);
			}
		}
	}

	/// <summary>Backup and restore of the controller: its system folder plus its configuration as SYSPAR/&lt;domain&gt;.cfg and the backup information (BACKINFO).</summary>
	public class RobBackupServices
	{
		readonly RobControllerConnection _conn;

		internal RobBackupServices(RobControllerConnection conn) { _conn = conn; }

		public Task BackupAsync(string backupPath, CancellationToken cancellationToken)
		{
			_conn.RequireConnected();
			if (Directory.Exists(_conn.SystemPath))
				CopyDirectory(_conn.SystemPath, backupPath, cancellationToken);
			var syspar = Path.Combine(backupPath, "SYSPAR");
			Directory.CreateDirectory(syspar);
			foreach (var domain in _conn.Configuration.Domains)
				File.WriteAllText(Path.Combine(syspar, domain + ".cfg"), _conn.Configuration.Serialize(domain));
			// The backup's information: the controller's identity, and for RobotWare before 7 the system description.
			var backinfo = Path.Combine(backupPath, "BACKINFO");
			Directory.CreateDirectory(backinfo);
			File.WriteAllText(Path.Combine(backinfo, "controller.rsf"), "SystemId=" + _conn.ControllerInfo.SystemId + "\nSystemName=" + _conn.ControllerInfo.SystemName + "\n");
			if (!_conn.CheckVersion(7, 0, 0))
				File.WriteAllText(Path.Combine(backinfo, "rw6system.xml"), "<System id=\"" + _conn.ControllerInfo.SystemId + "\" name=\"" + _conn.ControllerInfo.SystemName + "\" />");
			return Task.CompletedTask;
		}

		/// <summary>Loads every SYSPAR/*.cfg of the backup, replacing the configuration, puts the backup's system.xml in the
		/// system folder and restarts the controller with the restored system.</summary>
		public Task RestoreAsync(string backupPath)
		{
			_conn.RequireConnected();
			var syspar = Path.Combine(backupPath, "SYSPAR");
			if (!Directory.Exists(syspar))
				throw new DirectoryNotFoundException(syspar);
			foreach (var file in Directory.GetFiles(syspar, "*.cfg"))
				_conn.Configuration.LoadFile(file, RobCfgLoadMode.ReplaceAll);
			var system = Path.Combine(backupPath, RobotStudio.Services.Systems.SystemInfo.FileName);
			if (File.Exists(system))
				File.Copy(system, Path.Combine(_conn.SystemPath, RobotStudio.Services.Systems.SystemInfo.FileName), true);
			return VcManager.RestartRestored(_conn);
		}

		static void CopyDirectory(string source, string target, CancellationToken ct)
		{
			Directory.CreateDirectory(target);
			foreach (var file in Directory.GetFiles(source))
			{
				ct.ThrowIfCancellationRequested();
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			}
			foreach (var dir in Directory.GetDirectories(source))
				CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)), ct);
		}
	}
}
