// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.GUISupport
{
	public partial class AppConfiguration
	{
		public static string ABBLibraryDirectory { get; set; }
		public static string ApplicationName { get; set; }
		public static string DataDirectory { get; set; }
		public static global::ABB.Robotics.RobotStudio.Stations.FeatureLevel FeatureLevel { get; set; }
		public static string FindLocalizedFile(object p0) { return default; }
		public static string FindLocalizedFile(object p0, object p1) { return default; }
		public static string GetDocumentFolder(object p0, object p1) { return default; }
		public static string UserProjectDirectory { get; set; }
		public static dynamic UserRobotStudioDirectory { get; set; }
		public static string UserSystemsDirectory { get; set; }
	}

	public partial class CommonException : global::System.Exception
	{
		public CommonException(object p0) { }
	}

	public partial class DialogBox
	{
		public static global::System.Windows.Forms.DialogResult Show(object p0) { return default; }
		public static global::System.Windows.Forms.DialogResult Show(object p0, object p1) { return default; }
	}

	public enum FolderType
	{
		Systems, VirtualSystems
	}

	public interface IDialogPage
	{
	}

	public enum JointType
	{
		Angular, External, Linear, Rotational
	}

	public partial class Messages
	{
		public static void MessageBoxError(object p0) { }
		public static void MessageBoxInformation(object p0) { }
		public static global::System.Windows.Forms.DialogResult MessageBoxQuestion(object p0) { return default; }
		public static global::System.Windows.Forms.DialogResult MessageBoxWarningYesNo(object p0) { return default; }
	}

	public partial class ProgressPane
	{
		public static void OnProgress(object p0) { }
		public static void RemoveProgressBar() { }
		public static void SetText(object p0) { }
		public static void SetupProgressBar(object p0, object p1) { }
	}

	public enum ProjectFileTypes
	{
		Libraries, Library, RobotStudioStationPackedFiles
	}

	public partial class RsRobTarget : global::RobotStudio.API.Internal.RsWorkObject
	{
		public RsRobTarget() { }
		public bool IsInline { get; set; }
		public string ModuleName { get; set; }
		public string Name { get; set; }
	}

	public partial class ShellOpenFileDialog
	{
		public ShellOpenFileDialog() { }
		public void AddPlaces(object p0, object p1) { }
		public dynamic FileName { get; set; }
		public string InitialDirectory { get; set; }
		public void SetFilter(object p0) { }
		public global::System.Windows.Forms.DialogResult ShowDialog(object p0) { return default; }
	}

	public partial class ShellOpenProjectDialog : global::ABB.Robotics.RobotStudio.Stations.ShellFileDialog
	{
		public ShellOpenProjectDialog(object p0) { }
		public string DefaultFileName { get; set; }
		public string FileName { get; set; }
		public bool MultiSelect { get; set; }
		public global::System.Windows.Forms.DialogResult ShowDialog(object p0) { return default; }
		public string Title { get; set; }
	}

	public partial class ShellTaskDialog
	{
		public static void ShowErrorMessage(object p0) { }
		public static void ShowInfoMessage(object p0) { }
		public static global::System.Windows.Forms.DialogResult ShowMessage(object p0, object p1, object p2) { return default; }
		public static global::System.Windows.Forms.DialogResult ShowMessage(object p0, object p1, object p2, object p3) { return default; }
		public static global::System.Windows.Forms.DialogResult ShowQuestionYesNo(object p0) { return default; }
		public static global::System.Windows.Forms.DialogResult ShowQuestionYesNoCancel(object p0) { return default; }
	}

	public partial class SmartComponent : global::ABB.Robotics.RobotStudio.Stations.GraphicComponent
	{
		public dynamic IOSignals { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Mechanism RoleObject { get; set; }
	}

	public partial class TaskHelper
	{
		public static global::ABB.Robotics.RobotStudio.Stations.Mechanism GetMechanismMovingTaskFrame(object p0) { return default; }
	}

	public partial class SmartComponent_IOSignals
	{
		public int Count { get; set; }
	}

}
