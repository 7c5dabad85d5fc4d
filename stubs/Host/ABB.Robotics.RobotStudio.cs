// Stand-in for the host program's API: projects, project objects, undo, selection, options, quantities and the log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio
{
	/// <summary>Named values attached to an object. Add replaces an existing value; a missing key reads as default.</summary>
	public class AttributeDictionary<TValue> : IEnumerable<KeyValuePair<string, TValue>>
	{
		readonly Dictionary<string, TValue> _values = new Dictionary<string, TValue>();

		public TValue this[string key]
		{
			get => _values.TryGetValue(key, out TValue v) ? v : default(TValue);
			set => _values[key] = value;
		}

		public void Add(string key, TValue value) => _values[key] = value;
		public bool Remove(string key) => _values.Remove(key);
		public bool ContainsAttributeKey(string key) => _values.ContainsKey(key);
		public TValue Get(string key) => this[key];
		public bool TryGetValue(string key, out TValue value) => _values.TryGetValue(key, out value);

		public bool TryGetValue<T>(string key, out T value)
		{
			if (_values.TryGetValue(key, out TValue v) && v is T t)
			{
				value = t;
				return true;
			}
			value = default(T);
			return false;
		}

		public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator() => _values.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Base of every object of a project (station, components, controllers, tasks, RAPID data).</summary>
	public class ProjectObject
	{
		public string Name { get; set; }
		public string UniqueId { get; set; } = Guid.NewGuid().ToString("B");
		public ProjectObject Parent { get; set; }
		public AttributeDictionary<object> Attributes { get; } = new AttributeDictionary<object>();

		/// <summary>Raised when the host reports a change of an object, e.g. a component's base frame was moved.</summary>
		public static event EventHandler<ProjectObjectChangedEventArgs> ProjectObjectChanged;

		public static void OnProjectObjectChanged(ProjectObject changedObject, ProjectObjectChangeType changeType) =>
			ProjectObjectChanged?.Invoke(changedObject, new ProjectObjectChangedEventArgs(changedObject, changeType));

		/// <summary>Objects this object holds directly (a station's components, a controller's tasks, …).</summary>
		protected internal virtual IEnumerable<ProjectObject> Children => Enumerable.Empty<ProjectObject>();

		/// <summary>Takes the child out of whichever collection of this object holds it.</summary>
		protected internal virtual bool RemoveChild(ProjectObject child) => false;

		public IEnumerable<ProjectObject> Descendants()
		{
			foreach (var child in Children)
			{
				yield return child;
				foreach (var d in child.Descendants())
					yield return d;
			}
		}

		/// <summary>First object up the parent chain (not this one) that matches.</summary>
		public ProjectObject FindInternalParent(Func<ProjectObject, bool> predicate)
		{
			for (var p = Parent; p != null; p = p.Parent)
				if (predicate(p))
					return p;
			return null;
		}

		public T GetInternalParentOfType<T>() where T : ProjectObject => GetInternalParentOfType<T>(false);

		public T GetInternalParentOfType<T>(bool includeSelf) where T : ProjectObject
		{
			for (var p = includeSelf ? this : Parent; p != null; p = p.Parent)
				if (p is T t)
					return t;
			return null;
		}

		public T GetParentOfType<T>() where T : ProjectObject => GetInternalParentOfType<T>(false);

		public override string ToString() => Name ?? base.ToString();
	}

	/// <summary>A collection of project objects that sets the parent of what it holds and reports additions and removals.</summary>
	public class ProjectObjectCollection<T> : Collection<T> where T : ProjectObject
	{
		readonly ProjectObject _owner;

		public ProjectObjectCollection(ProjectObject owner) { _owner = owner; }

		public event EventHandler<T> Added;
		public event EventHandler<T> Removed;

		public T this[string name] => this.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));

		public bool Contains(string name) => this[name] != null;

		public T[] ToArray() => this.ToList().ToArray();

		public int RemoveAll(Predicate<T> match)
		{
			var remove = this.Where(i => match(i)).ToList();
			foreach (var item in remove)
				Remove(item);
			return remove.Count;
		}

		protected override void InsertItem(int index, T item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			// An object is in one place: adding it elsewhere takes it out of its previous holder.
			if (item.Parent != null && item.Parent != _owner)
				item.Parent.RemoveChild(item);
			item.Parent = _owner;
			base.InsertItem(index, item);
			Added?.Invoke(_owner, item);
		}

		protected override void RemoveItem(int index)
		{
			T item = this[index];
			base.RemoveItem(index);
			if (item.Parent == _owner)
				item.Parent = null;
			Removed?.Invoke(_owner, item);
		}

		protected override void SetItem(int index, T item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			while (Count > 0)
				RemoveItem(Count - 1);
		}
	}

	/// <summary>A document: a station or a library. The active one is what the host shows.</summary>
	public class Project : ProjectObject
	{
		static Project s_activeProject;

		public static Project ActiveProject
		{
			get => s_activeProject;
			set
			{
				if (ReferenceEquals(s_activeProject, value))
					return;
				s_activeProject = value;
				ActiveProjectChanged?.Invoke(value, EventArgs.Empty);
			}
		}

		public static event EventHandler ActiveProjectChanged;

		public static ProjectUndoContext UndoContext { get; } = new ProjectUndoContext();

		/// <summary>The document the project was opened from (its title and place); null for a new project.</summary>
		public global::RobotStudio.API.Internal.DocumentInfo DocumentInfo { get; set; }

		/// <summary>The file the project was loaded from or saved to; null while unsaved.</summary>
		public System.IO.FileInfo FileInfo { get; set; }

		public SelectionCollection Selection => ABB.Robotics.RobotStudio.Selection.SelectedObjects;

		/// <summary>Writes a copy of the project file to the path (an empty file while the project is unsaved).</summary>
		public void SaveCopyAs(string fileName)
		{
			if (FileInfo != null && FileInfo.Exists)
				System.IO.File.Copy(FileInfo.FullName, fileName, true);
			else
				System.IO.File.WriteAllText(fileName, string.Empty);
		}
	}

	/// <summary>
	/// Undo steps of the active project. A step is open from BeginUndoStep to EndUndoStep; steps nest
	/// and only the outermost one is recorded. CancelUndoStep marks the open step so that its
	/// EndUndoStep records nothing.
	/// </summary>
	public class ProjectUndoContext
	{
		sealed class Step
		{
			public string Name;
			public bool Cancelled;
		}

		readonly Stack<Step> _open = new Stack<Step>();
		readonly List<string> _done = new List<string>();
		readonly List<string> _undone = new List<string>();

		public event EventHandler Undone;
		public event EventHandler Redone;

		public int Depth => _open.Count;
		public IReadOnlyList<string> UndoSteps => _done;

		public string CurrentUndoStepName
		{
			get => _open.Count > 0 ? _open.Peek().Name : null;
			set
			{
				if (_open.Count > 0)
					_open.Peek().Name = value;
			}
		}

		public void BeginUndoStep() => BeginUndoStep(null);
		public void BeginUndoStep(string name) => _open.Push(new Step { Name = name });

		public void CancelUndoStep(ABB.Robotics.RobotStudio.Environment.CancelUndoStepType type)
		{
			if (_open.Count == 0)
				throw new InvalidOperationException("No undo step is open.");
			_open.Peek().Cancelled = true;
		}

		public void EndUndoStep()
		{
			if (_open.Count == 0)
				throw new InvalidOperationException("No undo step is open.");
			Step step = _open.Pop();
			if (_open.Count == 0 && !step.Cancelled)
			{
				_done.Add(step.Name);
				_undone.Clear();
			}
		}

		public void Clear()
		{
			_done.Clear();
			_undone.Clear();
		}

		public bool Undo()
		{
			if (_done.Count == 0)
				return false;
			_undone.Add(_done[_done.Count - 1]);
			_done.RemoveAt(_done.Count - 1);
			Undone?.Invoke(this, EventArgs.Empty);
			return true;
		}

		public bool Redo()
		{
			if (_undone.Count == 0)
				return false;
			_done.Add(_undone[_undone.Count - 1]);
			_undone.RemoveAt(_undone.Count - 1);
			Redone?.Invoke(this, EventArgs.Empty);
			return true;
		}
	}

	public class SelectedObjectEventArgs : EventArgs
	{
		public SelectedObjectEventArgs(object selectedObject) { SelectedObject = selectedObject; }
		public object SelectedObject { get; }
	}

	/// <summary>The objects selected in the host.</summary>
	public class SelectionCollection : Collection<object>
	{
		public event EventHandler<SelectedObjectEventArgs> ObjectAdded;
		public event EventHandler<SelectedObjectEventArgs> ObjectRemoved;

		public object SingleSelectedObject => Count == 1 ? this[0] : null;

		protected override void InsertItem(int index, object item)
		{
			base.InsertItem(index, item);
			ObjectAdded?.Invoke(this, new SelectedObjectEventArgs(item));
		}

		protected override void RemoveItem(int index)
		{
			object item = this[index];
			base.RemoveItem(index);
			ObjectRemoved?.Invoke(this, new SelectedObjectEventArgs(item));
		}

		protected override void SetItem(int index, object item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			while (Count > 0)
				RemoveItem(Count - 1);
		}
	}

	public static class Selection
	{
		public static SelectionCollection SelectedObjects { get; } = new SelectionCollection();
	}

	/// <summary>Guards a station change; nested locks are counted.</summary>
	public static class StationOperation
	{
		public static int LockCount { get; private set; }

		public static IDisposable Lock() => Lock(true);

		public static IDisposable Lock(bool lockUserInterface)
		{
			LockCount++;
			return new Releaser();
		}

		sealed class Releaser : IDisposable
		{
			bool _disposed;

			public void Dispose()
			{
				if (_disposed)
					return;
				_disposed = true;
				LockCount--;
			}
		}
	}

	public enum LogMessageSeverity
	{
		Information, Warning, Error
	}

	public class LogMessage
	{
		public LogMessage(string text) : this(text, null, LogMessageSeverity.Information) { }
		public LogMessage(string text, LogMessageSeverity severity) : this(text, null, severity) { }
		public LogMessage(string text, string category) : this(text, category, LogMessageSeverity.Information) { }

		public LogMessage(string text, string category, LogMessageSeverity severity) : this(text, category, null, severity) { }

		/// <summary>A message with a longer description shown on request.</summary>
		public LogMessage(string text, string category, string description, LogMessageSeverity severity)
		{
			Text = text;
			Category = category;
			Description = description;
			Severity = severity;
			TimeStamp = DateTime.Now;
		}

		public string Text { get; }
		public string Category { get; }
		public string Description { get; }
		public LogMessageSeverity Severity { get; }
		public DateTime TimeStamp { get; }

		/// <summary>Whether activating the message in the output window does something.</summary>
		public virtual bool CanActivate => false;

		public override string ToString() => Text;
	}

	/// <summary>The host's output window: AddMessage keeps every message in Messages.</summary>
	public static class Logger
	{
		public static List<LogMessage> Messages { get; } = new List<LogMessage>();

		public static event EventHandler LogMessageActivated;
		public static event EventHandler<global::RobotStudio.UI.Controller.Commands.LogMessageActivatedEventArgs> MessageActivated;

		public static void AddMessage(LogMessage message) => Messages.Add(message);
		public static void AddMessage(string text) => AddMessage(new LogMessage(text));
		public static void AddMessage(string text, LogMessageSeverity severity) => AddMessage(new LogMessage(text, severity));
	}

	public class SectionChangedEventArgs : EventArgs
	{
		public SectionChangedEventArgs(string section) { Section = section; }
		public string Section { get; }
	}

	/// <summary>The host's option store: values by section and name, starting from the host's defaults for its own
	/// switches (off); SetValue raises SectionChanged.</summary>
	public static class Options
	{
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
		{
			{ "RobotStudio/Controller.VIRCPanel", false },
			{ "RobotStudio/Rapid.ShowOperatorWindow", false },
			{ "RobotStudio/VFP.AlwaysOnTop", false },
			{ "RobotStudio/VFP.EnableTransperancy", false },
			{ "RobotStudio/SyncDataPath.ModuleName", "Module1" },
			{ "RobotStudio/SyncDataTarget.ModuleName", "Module1" },
			{ "RobotStudio/SyncDataToolData.ModuleName", "Module1" },
			{ "RobotStudio/SyncDataWorkObject.ModuleName", "Module1" },
		};

		public static event global::Interop.LgRobServices.SectionChangedEventHandler SectionChanged;

		public static object GetValue(string section, string name) =>
			s_values.TryGetValue(section + "/" + name, out object value) ? value : null;

		public static void SetValue(string section, string name, object value)
		{
			s_values[section + "/" + name] = value;
			SectionChanged?.Invoke(null, new SectionChangedEventArgs(section));
		}
	}

	public enum BuiltinQuantity
	{
		None, Length, Angle, Rotation, Time, TimeSec
	}

	/// <summary>A physical quantity and the unit it is shown in.</summary>
	public class Quantity
	{
		static readonly Dictionary<BuiltinQuantity, Quantity> s_builtin = new Dictionary<BuiltinQuantity, Quantity>
		{
			{ BuiltinQuantity.None, new Quantity(new MeasuringUnit(string.Empty, 1, 2)) },
			{ BuiltinQuantity.Length, new Quantity(new MeasuringUnit("mm", 1000, 2)) },
			{ BuiltinQuantity.Angle, new Quantity(new MeasuringUnit("deg", 180 / System.Math.PI, 2)) },
			{ BuiltinQuantity.Rotation, new Quantity(new MeasuringUnit("deg", 180 / System.Math.PI, 2)) },
			{ BuiltinQuantity.Time, new Quantity(new MeasuringUnit("s", 1, 2)) },
			{ BuiltinQuantity.TimeSec, new Quantity(new MeasuringUnit("s", 1, 1)) },
		};

		public Quantity(MeasuringUnit activeMeasuringUnit) { ActiveMeasuringUnit = activeMeasuringUnit; }

		public MeasuringUnit ActiveMeasuringUnit { get; set; }

		public static Quantity Angle => s_builtin[BuiltinQuantity.Angle];
		public static Quantity Length => s_builtin[BuiltinQuantity.Length];
		public static Quantity None => s_builtin[BuiltinQuantity.None];

		public static Quantity GetBuiltinQuantity(BuiltinQuantity quantity) => s_builtin[quantity];
	}

	/// <summary>The controller configuration read through the virtual controller helper (COM class interface).</summary>
	public interface LgVCConfiguration : ABB.Robotics.RobotStudio.Diagnostics.ILgVCConfiguration
	{
		ABB.Robotics.RobotStudio.Stations.Forms.CmMechUnitErrorType GetErrorType(string mechUnitName);
		global::RobotStudio.API.Internal.MultiMoveType GetMultiMoveOption();
		int GetNumTasks();
		void GetTaskInfo(int index, out string taskName, out bool ignored);
	}

	public enum RobControllerInfoType
	{
		SystemObject, SystemOptions
	}

	public static class RobotStudioAPI
	{
		public static string DataDirectory { get; set; } = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
	}

	/// <summary>The online package service; this stand-in has no connection to it, so nothing is found.</summary>
	public static class RobotStudioServicesPackages
	{
		public static Task<global::RobotStudio.API.Internal.ExtensionManagement.InstallablePackageVersion> FindPackageByTitle(string title, string version) =>
			Task.FromResult<global::RobotStudio.API.Internal.ExtensionManagement.InstallablePackageVersion>(null);

		public static Task<global::RobotStudio.API.Internal.ExtensionManagement.InstallablePackageVersion> FindPackageForComponent(ABB.Robotics.RobotStudio.Stations.PackageComponentInfo component) =>
			Task.FromResult<global::RobotStudio.API.Internal.ExtensionManagement.InstallablePackageVersion>(null);
	}

	/// <summary>A RAPID data declaration of a task.</summary>
	public class RsDataDeclaration : ProjectObject
	{
		/// <summary>The RAPID data type name (tooldata, wobjdata, robtarget, num, …).</summary>
		public string DataType { get; set; }
		public bool Local { get; set; }
		public string ModuleName { get; set; }
		public global::RobotStudio.Services.Rapid.RapidStorageType StorageType { get; set; }
	}

	public class RsWorkObject : RsDataDeclaration
	{
		public RsWorkObject() { DataType = "wobjdata"; }

		public bool RobotHold { get; set; }
		public Transform UserFrame { get; } = new Transform(null);
		public bool UserFrameProgrammed { get; set; }
		public string UserFrameMechanicalUnit { get; set; }
	}

	public class RsToolData : RsDataDeclaration
	{
		public RsToolData() { DataType = "tooldata"; }

		public bool RobotHold { get; set; }
		public Transform Frame { get; } = new Transform(null);
	}

	public class ConveyorLayout
	{
		public List<ABB.Robotics.RobotStudio.Stations.Forms.ConveyorConnection> ConveyorConnections { get; } = new List<ABB.Robotics.RobotStudio.Stations.Forms.ConveyorConnection>();
	}

	public class Conveyor : GraphicComponent
	{
		public ConveyorLayout Layout { get; } = new ConveyorLayout();

		protected override GraphicComponent CreateCopy() => new Conveyor();
	}

	public interface IHasIOSignals
	{
		IOSignalCollection IOSignals { get; }
		event IOSignalChangedEventHandler IOSignalChanged;
		event IOSignalChangedEventHandler IOSignalValueChanged;
	}

	/// <summary>A wizard: shows one of its pages at a time; the buttons raise Next/Back/Finish/Cancel/Help.</summary>
	public class AdvancedWizard : System.Windows.Forms.Control
	{
		int _current = -1;
		bool _backEnabled = true, _nextEnabled = true, _cancelEnabled = true, _finishEnabled = true, _helpButton;
		readonly System.Windows.Forms.Button _back = new System.Windows.Forms.Button { Text = "< Back" };
		readonly System.Windows.Forms.Button _next = new System.Windows.Forms.Button { Text = "Next >" };
		readonly System.Windows.Forms.Button _finish = new System.Windows.Forms.Button { Text = "Finish" };
		readonly System.Windows.Forms.Button _cancel = new System.Windows.Forms.Button { Text = "Cancel" };
		readonly System.Windows.Forms.Button _help = new System.Windows.Forms.Button { Text = "Help", Visible = false };

		/// <summary>The buttons sit in a row along the bottom, below the pages.</summary>
		public AdvancedWizard()
		{
			var row = new System.Windows.Forms.FlowLayoutPanel { Dock = System.Windows.Forms.DockStyle.Bottom, Height = 48, FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft, Padding = new System.Windows.Forms.Padding(6, 9, 6, 0) };
			row.Controls.AddRange(new System.Windows.Forms.Control[] { _help, _cancel, _finish, _next, _back });
			Controls.Add(row);
			_back.Click += (s, e) => PerformBack();
			_next.Click += (s, e) => PerformNext();
			_finish.Click += (s, e) => PerformFinish();
			_cancel.Click += (s, e) => PerformCancel();
			_help.Click += (s, e) => Help?.Invoke(this, EventArgs.Empty);
		}

		public List<WizardPage> WizardPages { get; } = new List<WizardPage>();
		public global::RobotStudio.Services.Systems.TemplateSystems.ButtonLayoutKind ButtonLayout { get; set; }
		public System.Windows.Forms.FlatStyle FlatStyle { get; set; }
		public bool BackButtonEnabled { get => _backEnabled; set => _back.Enabled = _backEnabled = value; }
		public bool NextButtonEnabled { get => _nextEnabled; set => _next.Enabled = _nextEnabled = value; }
		public bool CancelButtonEnabled { get => _cancelEnabled; set => _cancel.Enabled = _cancelEnabled = value; }
		public bool FinishButtonEnabled { get => _finishEnabled; set => _finish.Enabled = _finishEnabled = value; }
		public bool FinishButton { get; set; }
		public bool HelpButton { get => _helpButton; set => _help.Visible = _helpButton = value; }
		public bool ProcessKeys { get; set; }
		public bool CurrentPageIsFinishPage { get; set; }

		public WizardPage CurrentPage => _current >= 0 && _current < WizardPages.Count ? WizardPages[_current] : null;

		public event EventHandler<WizardEventArgs> Next;
		public event EventHandler<WizardEventArgs> Back;
		public event EventHandler Cancel;
		public event EventHandler Finish;
		public event EventHandler Help;
		public event EventHandler<PageChangedEventArgs> PageChanged;

		public void GoToPage(int index)
		{
			if (index < 0 || index >= WizardPages.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			int old = _current;
			_current = index;
			for (int i = 0; i < WizardPages.Count; i++)
				WizardPages[i].Visible = i == index;
			PageChanged?.Invoke(this, new PageChangedEventArgs { OldTabIndex = old, TabIndex = index });
		}

		public void PerformNext()
		{
			Next?.Invoke(this, new WizardEventArgs());
			if (_current + 1 < WizardPages.Count)
				GoToPage(_current + 1);
		}

		/// <summary>Raises Back, then shows the current page's PreviousPage.</summary>
		void PerformBack()
		{
			Back?.Invoke(this, new WizardEventArgs());
			if (CurrentPage != null)
				GoToPage(CurrentPage.PreviousPage);
		}

		/// <summary>Once shown, the wizard is on its first page.</summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			if (_current < 0 && WizardPages.Count > 0)
				GoToPage(0);
		}

		public void PerformFinish() => Finish?.Invoke(this, EventArgs.Empty);
		public void PerformCancel() => Cancel?.Invoke(this, EventArgs.Empty);
	}
}
