// Stand-in for the host program's API: internal services (configuration, files, documents, attachments, DPI, templates).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.Services.Systems;

namespace RobotStudio.API.Internal
{
	/// <summary>The application's folders, as set in ValleTia.GUISupport.AppConfiguration.</summary>
	public static class ApiConfiguration
	{
		public static string ABBLibraryDirectory
		{
			get => ValleTia.GUISupport.AppConfiguration.ABBLibraryDirectory;
			set => ValleTia.GUISupport.AppConfiguration.ABBLibraryDirectory = value;
		}

		public static string DataDirectory
		{
			get => ValleTia.GUISupport.AppConfiguration.DataDirectory;
			set => ValleTia.GUISupport.AppConfiguration.DataDirectory = value;
		}
	}

	public static class ApiServices
	{
		public static ControllerApi Controller { get; } = new ControllerApi();
		public static GuiApi Gui { get; } = new GuiApi();
	}

	/// <summary>Controller changes made through the API; each applies to the station objects at once.</summary>
	public class ControllerApi
	{
		/// <summary>Writes the signal through the controller's connection (an input is simulated); false when the controller is not running, or the signal is missing or locked.</summary>
		public async Task<bool> SetIOValue(RsIrc5Controller controller, string signalName, double value, bool isInput, bool pulse)
		{
			var connection = controller?.GetControllerConnection();
			if (connection == null || string.IsNullOrEmpty(signalName))
				return false;
			try
			{
				var properties = await connection.IO.GetIOSignalProperties(signalName);
				var signalValue = new RobIOSignalValue { IsDigital = properties.LogicalValue.IsDigital };
				if (signalValue.IsDigital)
					signalValue.DigitalValue = (uint)value;
				else
					signalValue.AnalogValue = (float)value;
				await connection.IO.WriteIOSignal(signalName, RobIOSignalWriteMode.LogicalValue, signalValue, new RobIOSignalWriteArguments(), isInput, pulse);
				return true;
			}
			catch (RobApiException)
			{
				return false;
			}
		}

		public Task ChangeMechanismInMechanicalUnits(RsIrc5Controller controller, Mechanism mechanism, IEnumerable<string> mechanicalUnitNames)
		{
			var names = new HashSet<string>(mechanicalUnitNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
			foreach (RsMechanicalUnit mu in controller.MechanicalUnits)
				if (names.Contains(mu.Name))
					mu.Mechanism = mechanism;
			return Task.CompletedTask;
		}

		public Task SetBaseFrame(RsMechanicalUnit mechanicalUnit, Matrix4 baseFrame, bool moveMechanism) =>
			mechanicalUnit.SetBaseFrameAsync(baseFrame, moveMechanism);

		/// <summary>An empty name clears the unit that moves the base frame.</summary>
		public Task SetBaseFrameMovedByAsync(RsMechanicalUnit mechanicalUnit, string movedByName)
		{
			mechanicalUnit.BaseFrameMovedBy = string.IsNullOrEmpty(movedByName) ? null : movedByName;
			return Task.CompletedTask;
		}
	}

	/// <summary>Station-level GUI actions; they change Project.ActiveProject.</summary>
	public class GuiApi
	{
		public List<string> OpenedProjects { get; } = new List<string>();

		public void CreateEmptyStation()
		{
			Project.ActiveProject = new Station();
		}

		public Task CloseStation(bool save)
		{
			Project.ActiveProject = null;
			return Task.CompletedTask;
		}

		/// <summary>No station file can be read here: a new station named after the file becomes active.</summary>
		public Task OpenProject(string fileName)
		{
			OpenedProjects.Add(fileName);
			Project.ActiveProject = new Station { Name = Path.GetFileNameWithoutExtension(fileName) };
			return Task.CompletedTask;
		}
	}

	/// <summary>Reads the attachments of the active station.</summary>
	public static class AttachmentHelper
	{
		private static IEnumerable<Attachment> Attachments =>
			(Station.ActiveStation?.Attachments as IEnumerable<Attachment>) ?? Enumerable.Empty<Attachment>();

		/// <summary>Children attached to parent (or to a link of it); with recursive, their children too.</summary>
		public static ProjectObject[] GetAttachedChildren(ProjectObject parent, bool recursive = true)
		{
			var result = new List<ProjectObject>();
			var pending = new Queue<ProjectObject>();
			pending.Enqueue(parent);
			while (pending.Count > 0)
			{
				var current = pending.Dequeue();
				foreach (var a in Attachments.Where(a => a.AttachmentParent == current || a.AttachmentParent?.Parent == current))
				{
					if (result.Contains(a.AttachmentChild))
						continue;
					result.Add(a.AttachmentChild);
					if (recursive)
						pending.Enqueue(a.AttachmentChild);
				}
			}
			return result.ToArray();
		}

		public static ProjectObject GetAttachmentParent(object child) =>
			Attachments.FirstOrDefault(a => a.AttachmentChild == child)?.AttachmentParent;

		/// <summary>The physics setting restored when the attachment is undone.</summary>
		public static PhysicsMotionControl GetRestoreMotionControl(Attachment attachment) =>
			attachment != null && RestoreMotionControls.TryGetValue(attachment, out var value) ? value : null;

		public static void SetRestoreMotionControl(Attachment attachment, PhysicsMotionControl value)
		{
			if (attachment != null)
				RestoreMotionControls[attachment] = value;
		}

		private static readonly Dictionary<Attachment, PhysicsMotionControl> RestoreMotionControls = new Dictionary<Attachment, PhysicsMotionControl>();
	}

	public enum ControllerRestartMode
	{
		Undefined, Warm, Boot
	}

	/// <summary>A document: where it is (a provider and a URL relative to it) and its title.</summary>
	public class DocumentInfo
	{
		public DocumentProvider Provider { get; set; }
		public string Url { get; set; }
		public string Title { get; set; }
	}

	public static class DocumentManager
	{
		/// <summary>The host's document providers: its "Robots" gallery over the installed robot libraries.</summary>
		public static List<DocumentProvider> Providers { get; } = new List<DocumentProvider>
		{
			new FileSystemDocumentProvider { Url = ApiConfiguration.ABBLibraryDirectory, GalleryMenu = "Robots", GalleryStyle = GalleryStyle.Flat, DisplayName = "Robots" }
		};

		/// <summary>Lists the folder named by the spec: one callback per sub-folder, one per file.</summary>
		public static void BrowseSync(ABB.Robotics.RobotStudio.Documents.BrowseSpec spec, Action<FolderInfo> folderFound, Action<DocumentInfo> documentFound)
		{
			if (!(spec.Provider is FileSystemDocumentProvider provider))
				return;
			var directory = Path.Combine(provider.Url, spec.Url ?? string.Empty);
			if (!Directory.Exists(directory))
				return;
			foreach (var sub in Directory.GetDirectories(directory).OrderBy(d => d))
			{
				var url = Path.Combine(spec.Url ?? string.Empty, Path.GetFileName(sub));
				folderFound?.Invoke(new FolderInfo(provider, url, Path.GetFileName(sub)));
			}
			foreach (var file in Directory.GetFiles(directory, spec.Filter ?? "*").OrderBy(f => f))
				documentFound?.Invoke(new DocumentInfo { Provider = provider, Url = Path.Combine(spec.Url ?? string.Empty, Path.GetFileName(file)), Title = Path.GetFileNameWithoutExtension(file) });
		}
	}

	public class DocumentProvider
	{
		public bool Available { get; set; } = true;
		public string DisplayName { get; set; }
		public string GalleryMenu { get; set; }
		public GalleryStyle GalleryStyle { get; set; }
	}

	/// <summary>A provider whose documents are the files under Url.</summary>
	public class FileSystemDocumentProvider : DocumentProvider
	{
		public string Url { get; set; }
	}

	public class FolderInfo
	{
		public FolderInfo(DocumentProvider provider, string url, string displayName)
		{
			Provider = provider;
			Url = url;
			DisplayName = displayName;
		}

		public DocumentProvider Provider { get; }
		public string Url { get; }
		public string DisplayName { get; }
	}

	public enum GalleryStyle
	{
		Flat
	}

	public static class DpiSupport
	{
		/// <summary>Display scale (1 = 96 dpi).</summary>
		public static float Scale { get; set; } = 1f;

		public static int Adjust(int value) => (int)Math.Round(value * Scale);
		public static int Adjust(int value, float offset) => (int)Math.Round(value * Scale + offset);
		public static Size Adjust(Size size) => new Size(Adjust(size.Width), Adjust(size.Height));
		public static Size SmallImageSize => Adjust(new Size(16, 16));
	}

	public static class FileServices
	{
		public static void CopyDirectory(string source, string destination, bool overwrite)
		{
			Directory.CreateDirectory(destination);
			foreach (var file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
			foreach (var dir in Directory.GetDirectories(source))
				CopyDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)), overwrite);
		}

		public static void CopyFile(string source, string destination, bool overwrite)
		{
			var dir = Path.GetDirectoryName(destination);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.Copy(source, destination, overwrite);
		}

		/// <summary>The first file with that name under directory (searched recursively), or null.</summary>
		public static string FindFile(string directory, string fileName)
		{
			if (!Directory.Exists(directory))
				return null;
			var direct = Path.Combine(directory, fileName);
			if (File.Exists(direct))
				return direct;
			return Directory.GetFiles(directory, Path.GetFileName(fileName), SearchOption.AllDirectories).FirstOrDefault();
		}

		/// <summary>Creates a new, empty temporary directory.</summary>
		public static string GetTempDirectory()
		{
			var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static void TryDeleteDirectory(string directory)
		{
			try
			{
				if (Directory.Exists(directory))
					Directory.Delete(directory, true);
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}
	}

	/// <summary>Marks a link of a mechanism (an attachment parent that is part of a mechanism).</summary>
	public interface IMechanismLink
	{
	}

	public class LibInfo
	{
		public string FileName { get; set; }
		public string Caption { get; set; }
		public Image Image { get; set; }
	}

	/// <summary>Library captions and images per file; a file not yet known gets its file name as caption.</summary>
	public static class LibInfoCache
	{
		public static Dictionary<string, LibInfo> Entries { get; } = new Dictionary<string, LibInfo>(StringComparer.OrdinalIgnoreCase);

		public static LibInfo GetLibInfo(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return null;
			if (Entries.TryGetValue(fileName, out var info))
				return info;
			if (!File.Exists(fileName))
				return null;
			return Entries[fileName] = new LibInfo { FileName = fileName, Caption = Path.GetFileNameWithoutExtension(fileName) };
		}
	}

	/// <summary>The LibraryTypes.xml format.</summary>
	public static class LibraryTypesXml
	{
		public static XNamespace Namespace { get; } = "urn:host-standin:librarytypes";

		/// <summary>Resolves the prefix "ns" to Namespace.</summary>
		public static IXmlNamespaceResolver NamespaceManager { get; } = CreateNamespaceManager();

		private static XmlNamespaceManager CreateNamespaceManager()
		{
			var manager = new XmlNamespaceManager(new NameTable());
			manager.AddNamespace("ns", Namespace.NamespaceName);
			return manager;
		}

		/// <summary>The document, or null when the file is missing or not XML (or, with validate, has another root namespace).</summary>
		public static XDocument TryLoad(string fileName, bool validate)
		{
			try
			{
				var doc = XDocument.Load(fileName);
				if (validate && doc.Root?.Name.Namespace != Namespace)
					return null;
				return doc;
			}
			catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
			{
				return null;
			}
		}
	}

	public static class Metrics
	{
		public static int MdiButtonSize { get; set; } = 14;
		public static int MdiButtonDist { get; set; } = 2;
	}

	public enum MultiMoveType
	{
		MultiMoveOff, MultiMoveOn
	}

	/// <summary>A system option (feature) of a RobotWare template.</summary>
	public class OptionInfo
	{
		public OptionInfo(string optionId)
		{
			OptionID = optionId;
		}

		public string OptionID { get; }

		/// <summary>The robot (1, 2, …) a robot option is for; 0 for an option of the whole system.</summary>
		public int RobotNumber { get; set; }
		public override string ToString() => OptionID;
	}

	/// <summary>The offline RAPID profiler: which systems have it on, and the log file each writes.</summary>
	public static class RAPIDProfiler
	{
		public static Dictionary<string, string> ActiveLogFiles { get; } = new Dictionary<string, string>();

		public static bool Activated(string systemId) => systemId != null && ActiveLogFiles.ContainsKey(systemId);

		public static void Activate(string systemId, string logFile)
		{
			ActiveLogFiles[systemId] = logFile;
		}
	}

	/// <summary>Folder names inside a station's solution folder.</summary>
	public static class SolutionFolders
	{
		public static string VirtualControllers { get; set; } = "Virtual Controllers";
		public static string ControllerData { get; set; } = "Controller Data";
		public static string LegacyBackups { get; set; } = "Backups";
	}

	public static class ThemeColors
	{
		public static Pen BorderPen { get; set; } = new Pen(SystemColors.ControlDark);
	}

	/// <summary>The tree model behind a host tree view: its selection.</summary>
	public class TreeModel
	{
		/// <summary>The selected rows, set by the view.</summary>
		public List<object> SelectedObjects { get; } = new List<object>();

		public object[] GetSelectedObjects() => SelectedObjects.ToArray();
	}

	/// <summary>Controls that follow the host theme.</summary>
	public static class WinFormsThemeHelper
	{
		public static List<System.Windows.Forms.Control> RegisteredControls { get; } = new List<System.Windows.Forms.Control>();

		public static void RegisterControl(System.Windows.Forms.Control control)
		{
			if (!RegisteredControls.Contains(control))
				RegisteredControls.Add(control);
		}
	}

	/// <summary>The template stores.</summary>
	public static class TemplateSystems
	{
		public static TemplateStore TemplateStore { get; } = new TemplateStore();
		public static RpkTemplateStore TemplateStoreRpk { get; } = new RpkTemplateStore();
	}

	/// <summary>System templates registered per RobotWare version.</summary>
	public class TemplateStore
	{
		public Dictionary<RobMediaVersion, List<object>> Templates { get; } = new Dictionary<RobMediaVersion, List<object>>();

		public IEnumerable<object> GetCompatibleTemplates(RobotWareInfo robotWare) =>
			robotWare?.Version != null && Templates.TryGetValue(robotWare.Version, out var list) ? list.ToArray() : new object[0];
	}

	/// <summary>The RPK template store (RobotStudio.Services.Systems.TemplateSystems.TemplateStoreRpk) seen as an object.</summary>
	public class RpkTemplateStore
	{
		/// <summary>The features the model's template adds for the given robot.</summary>
		public IEnumerable<OptionInfo> GetFeaturesFromTemplate(RobMediaVersion robotWareVersion, string modelName, int robotNumber)
		{
			var items = new List<ITemplateItem>();
			global::RobotStudio.Services.Systems.TemplateSystems.TemplateStoreRpk.GetTemplateItems(robotWareVersion, null, robotNumber, new[] { modelName }, Vector3.ZeroVector, items);
			return global::RobotStudio.Services.Systems.TemplateSystems.TemplateStoreRpk.GetFeatures(items).ToList();
		}
	}
}
