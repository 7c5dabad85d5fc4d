// Stand-in for the host program's API: controller references, installed packages and library loading.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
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
		/// <summary>The libraries that can be loaded, per file path (library files are not read here).</summary>
		public static Dictionary<string, GraphicComponent> Files { get; } = new Dictionary<string, GraphicComponent>(System.StringComparer.OrdinalIgnoreCase);

		public GraphicComponentLibrary(string fileName, GraphicComponent rootComponent)
		{
			FileName = fileName;
			RootComponent = rootComponent;
		}

		public string FileName { get; }
		public GraphicComponent RootComponent { get; }

		/// <summary>The library, or null when the file is not known.</summary>
		public static Task<GraphicComponentLibrary> LoadAsync(string fileName) =>
			Task.FromResult(fileName != null && Files.TryGetValue(fileName, out var root) ? new GraphicComponentLibrary(fileName, root) : null);
	}

	public interface IRobInstallMedia3
	{
		void GetBuildTag(out string buildTag);
		void GetSubRevision(out ushort subRevision);
	}
}
