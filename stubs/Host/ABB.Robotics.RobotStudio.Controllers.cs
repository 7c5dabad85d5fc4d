// Stand-in for the host program's API: controller references, installed packages and library loading.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;

namespace ABB.Robotics.RobotStudio.Controllers
{
	/// <summary>The controllers the host knows (connected or virtual) and the one selected in the controller browser.</summary>
	public static class ControllerManager
	{
		public static ControllerReferenceCollection ControllerReferences { get; } = new ControllerReferenceCollection();
		public static List<VirtualControllerReference> VirtualControllerReferences { get; } = new List<VirtualControllerReference>();
		public static ControllerReference SelectedControllerObject { get; set; }

		/// <summary>Raised when a reference is removed from ControllerReferences.</summary>
		public static event ControllerReferenceChangedEventHandler ControllerRemoved;

		internal static void OnControllerRemoved(ControllerReference reference) =>
			ControllerRemoved?.Invoke(null, new ControllerReferenceChangedEventArgs { Controller = reference });
	}

	/// <summary>A controller known to the host, found by its system id.</summary>
	public class ControllerReference
	{
		public ControllerReference(string systemId, RobControllerConnection connection)
		{
			SystemId = systemId;
			RobControllerConnection = connection;
		}

		public string SystemId { get; }
		public string SystemPath { get; set; }
		public RobControllerConnection RobControllerConnection { get; set; }
		public ActiproSoftware.Text.ControllerType ControllerType { get; set; }
	}

	/// <summary>Controller references; removing one raises ControllerManager.ControllerRemoved.</summary>
	public class ControllerReferenceCollection : Collection<ControllerReference>
	{
		/// <summary>The reference with that system id, or null.</summary>
		public ControllerReference this[string systemId] => this.FirstOrDefault(r => r.SystemId == systemId);

		protected override void RemoveItem(int index)
		{
			var item = this[index];
			base.RemoveItem(index);
			ControllerManager.OnControllerRemoved(item);
		}
	}

	/// <summary>An installed distribution package: its identity, folder, components and load errors.</summary>
	public class DistributionPackage
	{
		public DistributionPackage(PackageIdentity identity, string directory)
		{
			Identity = identity;
			Directory = directory;
		}

		public PackageIdentity Identity { get; }
		public string Directory { get; }
		public Dictionary<PackageComponentType, List<PackageComponent>> Components { get; } = new Dictionary<PackageComponentType, List<PackageComponent>>();
		public List<string> Errors { get; } = new List<string>();

		public void AddError(string message) => Errors.Add(message);

		public override string ToString() => Identity.ToString();
	}

	/// <summary>A library file's root component.</summary>
	public class GraphicComponentLibrary
	{
		static readonly Dictionary<string, GraphicComponent> _loaded = new Dictionary<string, GraphicComponent>(System.StringComparer.OrdinalIgnoreCase);

		public GraphicComponentLibrary(string fileName, GraphicComponent rootComponent)
		{
			FileName = fileName;
			RootComponent = rootComponent;
		}

		public string FileName { get; }
		public GraphicComponent RootComponent { get; }

		/// <summary>The library, or null when the file is no robot library.</summary>
		public static Task<GraphicComponentLibrary> LoadAsync(string fileName)
		{
			var root = Load(fileName);
			return Task.FromResult(root == null ? null : new GraphicComponentLibrary(fileName, root));
		}

		/// <summary>
		/// The root component of the library file, read once: a zip whose PIM.xml describes a robot mechanism (MechanismType 2)
		/// by its model name, kinematics flags and number of joints, which becomes a robot of that model with as many rotational
		/// joints and a flange tool0 (library files hold no geometry here). Null when the file is missing or holds no robot.
		/// </summary>
		internal static GraphicComponent Load(string fileName)
		{
			if (fileName == null || !File.Exists(fileName))
				return null;
			if (_loaded.TryGetValue(fileName, out var root))
				return root;
			XElement pim;
			try
			{
				using (var zip = ZipFile.OpenRead(fileName))
				using (var stream = zip.GetEntry("PIM.xml")?.Open())
					pim = stream == null ? null : XElement.Load(stream);
			}
			catch (InvalidDataException)
			{
				return null;
			}
			string Value(XElement parent, string name)
			{
				var e = parent?.Descendants().FirstOrDefault(d => d.Name.LocalName == name);
				return e == null ? null : (string)e.Attribute("Value") ?? e.Value;
			}
			var def = pim?.Descendants().FirstOrDefault(e => e.Name.LocalName == "MechanismDef" && Value(e, "MechanismType") == "2");
			if (def == null)
				return null;
			string fk = (string)def.Descendants().FirstOrDefault(e => e.Name.LocalName == "ForwardKinematics")?.Attribute("ID");
			var dh = pim.Descendants().FirstOrDefault(e => e.Name.LocalName == "ForwardKinematicsDH" && (string)e.Attribute("ID") == fk);
			int.TryParse(Value(dh, "NumActiveKJoints"), out int joints);
			int.TryParse(Value(def, "KinFlags"), out int flags);
			var builder = new MechanismBuilder(MechanismType.Robot) { ModelName = Value(def, "ModelName"), KinematicsFlags = (KinematicsFlags)flags, BaseLink = "L0" };
			builder.AddLink("L0", null);
			for (int i = 1; i <= joints; i++)
			{
				builder.AddLink("L" + i, null);
				builder.AddJoint("J" + i, "L" + (i - 1), "L" + i, Vector3.ZeroVector, new Vector3(0, 0, 1), ValleTia.GUISupport.JointType.Rotational);
			}
			builder.AddFlange("tool0", "L" + joints, Matrix4.Identity, false);
			var robot = builder.CompileMechanism();
			robot.Library = new Project { Name = robot.ModelName, FileInfo = new FileInfo(fileName) };
			return _loaded[fileName] = robot;
		}
	}

	public interface IRobInstallMedia3
	{
		void GetBuildTag(out string buildTag);
		void GetSubRevision(out ushort subRevision);
	}
}
