// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.API.Internal
{
	public partial class ApiConfiguration
	{
		public static string ABBLibraryDirectory { get; set; }
		public static string DataDirectory { get; set; }
	}

	public partial class ApiServices
	{
		public static dynamic Controller { get; set; }
		public static dynamic Gui { get; set; }
	}

	public partial class AttachmentHelper
	{
		public static object[] GetAttachedChildren(object p0) { return default; }
		public static object[] GetAttachedChildren(object p0, object p1) { return default; }
		public static global::RobotStudio.API.Internal.ProjectObject GetAttachmentParent(object p0) { return default; }
		public static dynamic GetRestoreMotionControl(object p0) { return default; }
		public static void SetRestoreMotionControl(object p0, object p1) { }
	}

	public enum ControllerRestartMode
	{
		Boot, Undefined, Warm
	}

	public partial class DocumentInfo
	{
	}

	public partial class DocumentManager
	{
		public static void BrowseSync(object p0, object p1, object p2) { }
		public static dynamic Providers { get; set; }
	}

	public partial class DocumentProvider
	{
		public bool Available { get; set; }
		public dynamic DisplayName { get; set; }
		public string GalleryMenu { get; set; }
		public global::RobotStudio.API.Internal.GalleryStyle GalleryStyle { get; set; }
	}

	public partial class DpiSupport
	{
		public static int Adjust(object p0) { return default; }
		public static int Adjust(object p0, object p1) { return default; }
		public static global::System.Drawing.Size SmallImageSize { get; set; }
	}

	public partial class FileServices
	{
		public static void CopyDirectory(object p0, object p1, object p2) { }
		public static void CopyFile(object p0, object p1, object p2) { }
		public static string FindFile(object p0, object p1) { return default; }
		public static string GetTempDirectory() { return default; }
		public static void TryDeleteDirectory(object p0) { }
	}

	public partial class FileSystemDocumentProvider
	{
		public global::RobotStudio.API.Internal.GalleryStyle GalleryStyle { get; set; }
		public string Url { get; set; }
	}

	public partial class FolderInfo
	{
		public FolderInfo(object p0, object p1, object p2) { }
		public global::RobotStudio.API.Internal.FileSystemDocumentProvider Provider { get; set; }
		public string Url { get; set; }
	}

	public enum GalleryStyle
	{
		Flat
	}

	public interface IMechanismLink
	{
	}

	public partial class LibInfo
	{
		public string Caption { get; set; }
		public global::System.Drawing.Image Image { get; set; }
	}

	public partial class LibInfoCache
	{
		public static global::RobotStudio.API.Internal.LibInfo GetLibInfo(object p0) { return default; }
	}

	public partial class LibraryTypesXml
	{
		public static dynamic Namespace { get; set; }
		public static global::System.Xml.IXmlNamespaceResolver NamespaceManager { get; set; }
		public static global::System.Xml.Linq.XDocument TryLoad(object p0, object p1) { return default; }
	}

	public partial class Metrics
	{
		public static int MdiButtonDist { get; set; }
		public static int MdiButtonSize { get; set; }
	}

	public enum MultiMoveType
	{
		MultiMoveOff, MultiMoveOn
	}

	public partial class OptionInfo
	{
		public dynamic OptionID { get; set; }
	}

	public partial class ProjectObject
	{
		public dynamic Attributes { get; set; }
		public dynamic FindInternalParent(global::System.Action<object> p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller GetInternalParentOfType(object p0) { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller GetParentOfType() { return default; }
		public string ModuleName { get; set; }
		public string Name { get; set; }
		public global::RobotStudio.API.Internal.ProjectObject Parent { get; set; }
		public static event global::System.Action<object, global::ABB.Robotics.RobotStudio.Stations.ProjectObjectChangedEventArgs> ProjectObjectChanged;
	}

	public partial class RAPIDProfiler
	{
		public static void Activate(object p0, object p1) { }
		public static bool Activated(object p0) { return default; }
	}

	public partial class RsWorkObject : global::ABB.Robotics.RobotStudio.RsDataDeclaration
	{
		public string Name { get; set; }
		public bool RobotHold { get; set; }
		public dynamic UserFrame { get; set; }
		public string UserFrameMechanicalUnit { get; set; }
		public bool UserFrameProgrammed { get; set; }
	}



	public partial class SolutionFolders
	{
		public static string ControllerData { get; set; }
		public static string LegacyBackups { get; set; }
		public static string VirtualControllers { get; set; }
	}

	public partial class ThemeColors
	{
		public static global::System.Drawing.Pen BorderPen { get; set; }
	}

	public partial class TreeModel : global::ABB.Robotics.RobotStudio.UI.WpfTreeModel
	{
		public dynamic GetSelectedObjects() { return default; }
	}

	public partial class WinFormsThemeHelper
	{
		public static void RegisterControl(object p0) { }
	}

	public partial class ApiServices_Controller
	{
		public global::System.Threading.Tasks.Task ChangeMechanismInMechanicalUnits() => default;
		public global::System.Threading.Tasks.Task SetBaseFrame() => default;
		public global::System.Threading.Tasks.Task SetBaseFrameMovedByAsync() => default;
		public global::System.Threading.Tasks.Task<bool> SetIOValue() => default;
	}

	public partial class ApiServices_Gui
	{
		public global::System.Threading.Tasks.Task CloseStation() => default;
		public void CreateEmptyStation() { }
		public global::System.Threading.Tasks.Task OpenProject() => default;
	}

	public partial class OptionInfo_OptionID
	{
		public bool Contains() => default;
	}

	public partial class ProjectObject_Attributes
	{
		public void Add() { }
		public bool ContainsAttributeKey() => default;
		public string this[object key] { get => default; set { } }
	}

	public partial class RsWorkObject_UserFrame
	{
		public global::ABB.Robotics.Math.Matrix4 GlobalMatrix { get; set; }
	}

	public partial class TemplateSystems
	{
		public static dynamic TemplateStore { get; set; }
		public static dynamic TemplateStoreRpk { get; set; }
	}

}
