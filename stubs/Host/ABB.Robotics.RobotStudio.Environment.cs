// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Environment
{
	public partial class AttachmentSupport
	{
		public static void DetachFirstLevelChilds(object p0) { }
		public static object[] GetAttachedChildren(object p0, object p1) { return default; }
		public static object GetAttachmentParent(object p0) { return default; }
	}

	public enum CancelUndoStepType
	{
		Rollback, Silent
	}

	public partial class CommandBarButton
	{
		public dynamic Caption { get; set; }
		public void Execute() { }
		public event global::ABB.Robotics.RobotStudio.Stations.ExecuteCommandEventHandler ExecuteCommand;
		public static global::ABB.Robotics.RobotStudio.Environment.CommandBarButton FromID(object p0) { return default; }
		public event global::System.Action<object, global::RobotStudio.Services.Controller.TrackCommandBarControlEventArgs> TrackCommandBarControl;
		public event global::ABB.Robotics.RobotStudio.Stations.UpdateCommandUIEventHandler UpdateCommandUI;
	}

	public partial class ShellFolderBrowser
	{
		public ShellFolderBrowser() { }
		public void AddPlaces(object p0) { }
		public string SelectedPath { get; set; }
		public void SetPlaces(object p0, object p1) { }
		public global::System.Windows.Forms.DialogResult ShowDialog(object p0) { return default; }
		public dynamic Title { get; set; }
	}

	public partial class StatusBarPane
	{
		public StatusBarPane() { }
		public bool AutoSize { get; set; }
		public global::System.Drawing.Color BackColor { get; set; }
		public event global::System.EventHandler Click;
		public bool DefaultTabVisibility { get; set; }
		public global::System.Drawing.Color ForeColor { get; set; }
		public string Text { get; set; }
	}

	public partial class UIEnvironment
	{
		public static dynamic ActiveRibbonTab { get; set; }
		public static dynamic CommandBarControls { get; set; }
		public static event global::System.Action<object, global::System.EventArgs> Exited;
		public static global::ABB.Robotics.RobotStudio.Stations.CommandBarPopup GetContextMenu(object p0) { return default; }
		public static global::System.Windows.Forms.IWin32Window MainWindow { get; set; }
		public static dynamic StatusBar { get; set; }
		public static global::ABB.Robotics.RobotStudio.Environment.UIEnvironment_Windows Windows { get; set; }
	}

	public partial class Window
	{
		public string Caption { get; set; }
		public global::System.Windows.Forms.Integration.ElementHost Control { get; set; }
	}

	public partial class UIEnvironment_ActiveRibbonTab
	{
		public string Id { get; set; }
	}

	public partial class UIEnvironment_CommandBarControls
	{
		public global::ABB.Robotics.RobotStudio.Stations.Forms.CommandBarCustomControl this[object key] { get => default; set { } }
	}

	public partial class UIEnvironment_StatusBar
	{
		public dynamic Panes { get; set; }
	}

	public partial class UIEnvironment_StatusBar_Panes
	{
		public void Add() { }
	}

	public partial class UIEnvironment_Windows : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Environment.Window>
	{
		public void AddDocked() { }
		public void AddTabbed() { }
		public global::ABB.Robotics.RobotStudio.Environment.UIEnvironment_Windows_FindWindows FindWindows() => default;
		public global::ABB.Robotics.RobotStudio.Environment.Window this[object key] { get => default; set { } }
	}

	public partial class UIEnvironment_Windows_FindWindows : global::System.Collections.Generic.List<dynamic>
	{
	}

}
