// Stand-in for the host program's API: main window, tool windows, status bar and the command bar (buttons, groups, popups, events).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio.Environment
{
	/// <summary>The host's user interface: main window, windows, status bar, command bar controls and context menus.</summary>
	public static class UIEnvironment
	{
		private static readonly Dictionary<string, CommandBarPopup> _contextMenus = new Dictionary<string, CommandBarPopup>();

		static IWin32Window _mainWindow;

		/// <summary>The host's main window; once it is set, the user (ValleTia.GUISupport.HostDialogs) answers the dialogs shown.</summary>
		public static IWin32Window MainWindow
		{
			get => _mainWindow;
			set { _mainWindow = value; ValleTia.GUISupport.HostDialogs.Shown.GetType(); }
		}

		public static WindowCollection Windows { get; } = new WindowCollection();

		public static StatusBar StatusBar { get; } = new StatusBar();

		public static CommandBarControlCollection CommandBarControls { get; } = new CommandBarControlCollection();

		public static RibbonTab ActiveRibbonTab { get; set; } = new RibbonTab("Home");

		public static event EventHandler Exited;

		/// <summary>The context menu shown for objects of a type, keyed by the type name; made on first use.</summary>
		public static CommandBarPopup GetContextMenu(string id)
		{
			if (!_contextMenus.TryGetValue(id, out CommandBarPopup menu))
			{
				menu = new CommandBarPopup(id);
				_contextMenus.Add(id, menu);
			}
			return menu;
		}

		public static CommandBarPopup GetContextMenu(Type objectType)
		{
			return GetContextMenu(objectType.Name);
		}

		/// <summary>Closes every window and raises Exited, as the host does when it shuts down.</summary>
		public static void Exit()
		{
			foreach (Window w in Windows.ToList())
			{
				w.Close();
			}
			Exited?.Invoke(null, EventArgs.Empty);
		}
	}

	public class RibbonTab
	{
		public RibbonTab(string id)
		{
			Id = id;
		}

		public string Id { get; }
	}

	/// <summary>A window of the host: an id, a caption and the control it shows.</summary>
	public class Window
	{
		public Window(string id)
			: this(id, null)
		{
		}

		public Window(string id, Control control)
		{
			Id = id;
			Control = control;
		}

		public string Id { get; }

		public string Caption { get; set; }

		public Control Control { get; set; }

		public bool Visible { get; set; } = true;

		/// <summary>Where the window was docked; None for a tabbed or floating window.</summary>
		public DockStyle DockStyle { get; set; }

		public event EventHandler Closed;

		/// <summary>Removes the window from UIEnvironment.Windows and raises Closed.</summary>
		public void Close()
		{
			if (UIEnvironment.Windows.Remove(this))
			{
				Closed?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>A dockable window; the plug-in subclasses it for its own tool windows.</summary>
	public class ToolWindow : Window
	{
		private readonly Dictionary<string, bool> _tabVisibility = new Dictionary<string, bool>();

		public ToolWindow(string id)
			: base(id)
		{
		}

		public ToolWindow(string id, Control control)
			: base(id, control)
		{
		}

		/// <summary>Whether this window is the selected tab of its group.</summary>
		public bool ActiveTab { get; set; }

		/// <summary>The window's own menu.</summary>
		public CommandBarPopup Menu { get; } = new CommandBarPopup(null);

		public Size PreferredSize { get; set; }

		/// <summary>Sets whether the window stays shown while the given ribbon tab is active.</summary>
		public void SetTabVisibility(string ribbonTabId, bool visible)
		{
			_tabVisibility[ribbonTabId] = visible;
		}
	}

	public class WindowCollection : Collection<Window>
	{
		/// <summary>The window with the given id, or null.</summary>
		public Window this[string id]
		{
			get { return this.FirstOrDefault(w => w.Id == id); }
		}

		/// <summary>The window that shows the control (itself or inside its control), or null.</summary>
		public Window this[Control control]
		{
			get { return this.FirstOrDefault(w => w.Control != null && (w.Control == control || w.Control.Contains(control))); }
		}

		public List<T> FindWindows<T>() where T : Window
		{
			return this.OfType<T>().ToList();
		}

		public void AddDocked(Window window, DockStyle dockStyle)
		{
			window.DockStyle = dockStyle;
			Add(window);
		}

		/// <summary>Adds the window as a tab beside the given window (or on its own when that is null).</summary>
		public void AddTabbed(Window window, ToolWindow neighbour)
		{
			window.DockStyle = neighbour?.DockStyle ?? DockStyle.None;
			Add(window);
			if (window is ToolWindow tw)
			{
				tw.ActiveTab = true;
			}
		}
	}

	public class StatusBar
	{
		public ObservableCollection<StatusBarPane> Panes { get; } = new ObservableCollection<StatusBarPane>();
	}

	public class StatusBarPane
	{
		public string Text { get; set; }

		public Color BackColor { get; set; } = SystemColors.Control;

		public Color ForeColor { get; set; } = SystemColors.ControlText;

		public bool AutoSize { get; set; }

		/// <summary>Whether the pane shows on ribbon tabs that have not set their own visibility.</summary>
		public bool DefaultTabVisibility { get; set; } = true;

		public event EventHandler Click;

		/// <summary>Raises Click, as a mouse click on the pane does.</summary>
		public void PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>The host's folder picker (answered through ValleTia.GUISupport.HostDialogs).</summary>
	public class ShellFolderBrowser
	{
		public string Title { get; set; }

		public string SelectedPath { get; set; }

		/// <summary>Shortcut folders offered beside the tree.</summary>
		public List<string> Places { get; } = new List<string>();

		public void AddPlaces(params string[] places)
		{
			Places.AddRange(places.Where(p => !string.IsNullOrEmpty(p)));
		}

		public void SetPlaces(params string[] places)
		{
			Places.Clear();
			AddPlaces(places);
		}

		/// <summary>The folder comes from ValleTia.GUISupport.HostDialogs.FileNames (none queued: Cancel).</summary>
		public DialogResult ShowDialog(IWin32Window owner)
		{
			global::ValleTia.GUISupport.HostDialogs.Shown.Add("Folder: " + Title);
			if (global::ValleTia.GUISupport.HostDialogs.FileNames.Count == 0)
			{
				return DialogResult.Cancel;
			}
			SelectedPath = global::ValleTia.GUISupport.HostDialogs.FileNames.Dequeue();
			return DialogResult.OK;
		}
	}

	/// <summary>Attachments of the active station, read from Station.Attachments.</summary>
	public static class AttachmentSupport
	{
		private static IEnumerable<Attachment> Attachments
		{
			get { return (IEnumerable<Attachment>)Station.ActiveStation?.Attachments ?? Enumerable.Empty<Attachment>(); }
		}

		/// <summary>The objects attached to parent; with recursive, also what is attached to those.</summary>
		public static object[] GetAttachedChildren(ProjectObject parent, bool recursive)
		{
			var children = new List<object>();
			var queue = new Queue<ProjectObject>();
			queue.Enqueue(parent);
			while (queue.Count > 0)
			{
				ProjectObject p = queue.Dequeue();
				foreach (Attachment a in Attachments.Where(a => a.AttachmentParent == p).ToList())
				{
					if (children.Contains(a.AttachmentChild))
					{
						continue;
					}
					children.Add(a.AttachmentChild);
					if (recursive)
					{
						queue.Enqueue(a.AttachmentChild);
					}
				}
			}
			return children.ToArray();
		}

		/// <summary>The object the child is attached to, or null.</summary>
		public static object GetAttachmentParent(object child)
		{
			return Attachments.FirstOrDefault(a => a.AttachmentChild == child)?.AttachmentParent;
		}

		/// <summary>Removes the attachments whose parent is the given object.</summary>
		public static void DetachFirstLevelChilds(ProjectObject parent)
		{
			foreach (Attachment a in Attachments.Where(a => a.AttachmentParent == parent).ToList())
			{
				Station.ActiveStation.Attachments.Remove(a);
			}
		}
	}

	public enum CancelUndoStepType
	{
		Rollback, Silent
	}

	// ---- command bar ----

	/// <summary>A control of the command bar (ribbon, menus, galleries), known by its id.</summary>
	public class CommandBarControl
	{
		public CommandBarControl(string id)
		{
			Id = id;
			Caption = id;
		}

		public string Id { get; }

		/// <summary>The text shown; starts as the id.</summary>
		public string Caption { get; set; }

		public Image Image { get; set; }

		public object Tag { get; set; }
	}

	/// <summary>All command bar controls by id (UIEnvironment.CommandBarControls).</summary>
	public class CommandBarControlCollection : IEnumerable<CommandBarControl>
	{
		private readonly Dictionary<string, CommandBarControl> _controls = new Dictionary<string, CommandBarControl>();

		/// <summary>The control with the id, or null.</summary>
		public CommandBarControl this[string id]
		{
			get { return _controls.TryGetValue(id, out CommandBarControl c) ? c : null; }
		}

		public bool Contains(string id)
		{
			return _controls.ContainsKey(id);
		}

		/// <summary>Registers a control; an id can be used once.</summary>
		public void Add(CommandBarControl control)
		{
			_controls.Add(control.Id, control);
		}

		/// <summary>The control with the id, made and registered on first use.</summary>
		internal T FromID<T>(string id, Func<string, T> create) where T : CommandBarControl
		{
			if (_controls.TryGetValue(id, out CommandBarControl c))
			{
				return c as T ?? throw new ArgumentException(string.Format("Command bar control '{0}' is a {1}, not a {2}.", id, c.GetType().Name, typeof(T).Name), nameof(id));
			}
			T made = create(id);
			_controls.Add(id, made);
			return made;
		}

		public IEnumerator<CommandBarControl> GetEnumerator()
		{
			return _controls.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>A command button. The host asks its handlers for the state (UpdateUI), the tooltip (Track) and runs it (Execute).</summary>
	public class CommandBarButton : CommandBarControl
	{
		public CommandBarButton(string id)
			: base(id)
		{
		}

		public static CommandBarButton FromID(string id)
		{
			return UIEnvironment.CommandBarControls.FromID(id, i => new CommandBarButton(i));
		}

		public event UpdateCommandUIEventHandler UpdateCommandUI;

		public event ExecuteCommandEventHandler ExecuteCommand;

		public event TrackCommandBarControlEventHandler TrackCommandBarControl;

		/// <summary>Whether a plug-in has attached a handler to the command.</summary>
		public bool IsHandled => ExecuteCommand != null || UpdateCommandUI != null;

		/// <summary>Raises UpdateCommandUI with fresh arguments (enabled, unchecked, visible) and returns them.</summary>
		public UpdateCommandUIEventArgs UpdateUI()
		{
			var e = new UpdateCommandUIEventArgs(Id);
			UpdateCommandUI?.Invoke(this, e);
			return e;
		}

		/// <summary>Raises ExecuteCommand and returns the completion task a handler set (a completed task when none did).</summary>
		public Task Execute()
		{
			var e = new ExecuteCommandEventArgs(Id);
			ExecuteCommand?.Invoke(this, e);
			return e.CompletionTask ?? Task.CompletedTask;
		}

		/// <summary>Raises TrackCommandBarControl, as hovering the button does, and returns the arguments.</summary>
		public TrackCommandBarControlEventArgs Track()
		{
			var e = new TrackCommandBarControlEventArgs(Id);
			TrackCommandBarControl?.Invoke(this, e);
			return e;
		}
	}

	/// <summary>A group of buttons made by its handler each time it is shown (DisplayCommandGroup).</summary>
	public class CommandBarButtonGroup : CommandBarControl
	{
		public CommandBarButtonGroup(string id)
			: base(id)
		{
		}

		public static CommandBarButtonGroup FromID(string id)
		{
			return UIEnvironment.CommandBarControls.FromID(id, i => new CommandBarButtonGroup(i));
		}

		public event DisplayCommandGroupEventHandler DisplayCommandGroup;

		public event CommandGroupExecuteCommandEventHandler ExecuteCommand;

		public event TrackCommandBarControlEventHandler TrackCommandBarControl;

		/// <summary>Raises DisplayCommandGroup and returns the items the handlers added.</summary>
		public IList<CommandGroupItem> Display()
		{
			var e = new DisplayCommandGroupEventArgs(Id);
			DisplayCommandGroup?.Invoke(this, e);
			return e.Items;
		}

		/// <summary>Raises ExecuteCommand for the item with the given tag.</summary>
		public void Execute(object tag)
		{
			ExecuteCommand?.Invoke(this, new CommandGroupExecuteCommandEventArgs(Id, tag));
		}

		public TrackCommandBarControlEventArgs Track()
		{
			var e = new TrackCommandBarControlEventArgs(Id);
			TrackCommandBarControl?.Invoke(this, e);
			return e;
		}
	}

	/// <summary>A command bar item that hosts a WinForms control.</summary>
	public class CommandBarCustomControl : CommandBarControl
	{
		public CommandBarCustomControl(string id)
			: base(id)
		{
		}

		public Control Control { get; set; }
	}

	/// <summary>A section header in a gallery.</summary>
	public class CommandBarHeader : CommandBarControl
	{
		public CommandBarHeader(string id)
			: base(id)
		{
		}
	}

	/// <summary>A menu: its controls, its enabled mode and the UpdateContent event raised before it opens.</summary>
	public class CommandBarPopup : CommandBarControl
	{
		public CommandBarPopup(string id)
			: base(id)
		{
		}

		public static CommandBarPopup FromID(string id)
		{
			return UIEnvironment.CommandBarControls.FromID(id, i => new CommandBarPopup(i));
		}

		public List<CommandBarControl> Controls { get; } = new List<CommandBarControl>();

		public global::ValleTia.StationLogic.CommandBarPopupEnableMode Enabled { get; set; }

		public event EventHandler UpdateContent;

		internal void OnUpdateContent()
		{
			UpdateContent?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>A popup that shows a gallery of buttons grouped under headers.</summary>
	public class CommandBarGalleryPopup : CommandBarPopup
	{
		public CommandBarGalleryPopup(string id)
			: base(id)
		{
		}

		public static new CommandBarGalleryPopup FromID(string id)
		{
			return UIEnvironment.CommandBarControls.FromID(id, i => new CommandBarGalleryPopup(i));
		}

		public List<CommandBarControl> GalleryControls { get; } = new List<CommandBarControl>();
	}

	public static class EventDispatcher
	{
		/// <summary>Raises the popup's UpdateContent, as the host does before showing it.</summary>
		public static void RaiseUpdateContent(CommandBarPopup popup)
		{
			popup.OnUpdateContent();
		}
	}

	public class UpdateCommandUIEventArgs : EventArgs
	{
		public UpdateCommandUIEventArgs(string id)
		{
			Id = id;
		}

		public string Id { get; }

		public bool Enabled { get; set; } = true;

		public bool Checked { get; set; }

		public bool Visible { get; set; } = true;
	}

	public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

	public class ExecuteCommandEventArgs : EventArgs
	{
		public ExecuteCommandEventArgs(string id)
		{
			Id = id;
		}

		public string Id { get; }

		/// <summary>Set by a handler whose work goes on after it returns; the host tracks it.</summary>
		public Task CompletionTask { get; set; }
	}

	public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

	public class TrackCommandBarControlEventArgs : EventArgs
	{
		public TrackCommandBarControlEventArgs(string id)
		{
			Id = id;
		}

		public string Id { get; }

		/// <summary>Why the command is disabled, shown in its tooltip.</summary>
		public string DisabledReason { get; set; }
	}

	public delegate void TrackCommandBarControlEventHandler(object sender, TrackCommandBarControlEventArgs e);

	/// <summary>One item a DisplayCommandGroup handler added.</summary>
	public class CommandGroupItem
	{
		public string Caption { get; set; }

		public object Tag { get; set; }

		public Image Image { get; set; }

		public bool Checked { get; set; }

		public bool Enabled { get; set; } = true;
	}

	public class DisplayCommandGroupEventArgs : EventArgs
	{
		public DisplayCommandGroupEventArgs(string id)
		{
			Id = id;
		}

		public string Id { get; }

		public List<CommandGroupItem> Items { get; } = new List<CommandGroupItem>();

		public void AddItem(string caption, object tag)
		{
			Items.Add(new CommandGroupItem { Caption = caption, Tag = tag });
		}

		public void AddItem(string caption, object tag, Image image, bool isChecked, bool enabled)
		{
			Items.Add(new CommandGroupItem { Caption = caption, Tag = tag, Image = image, Checked = isChecked, Enabled = enabled });
		}
	}

	public delegate void DisplayCommandGroupEventHandler(object sender, DisplayCommandGroupEventArgs e);

	public class CommandGroupExecuteCommandEventArgs : EventArgs
	{
		public CommandGroupExecuteCommandEventArgs(string id, object tag)
		{
			Id = id;
			Tag = tag;
		}

		public string Id { get; }

		/// <summary>The tag of the chosen item.</summary>
		public object Tag { get; }
	}

	public delegate void CommandGroupExecuteCommandEventHandler(object sender, CommandGroupExecuteCommandEventArgs e);
}
