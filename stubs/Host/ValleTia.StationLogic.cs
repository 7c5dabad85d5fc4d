// Stand-in for the host program's API: importing library components into the active station.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.StationLogic
{
	public enum CommandBarPopupEnableMode
	{
		EnabledIfObject, AlwaysDisabled
	}

	/// <summary>Imports copies of the root components of library files (GraphicComponentLibrary.Load).</summary>
	public static class ComponentServices
	{
		/// <summary>Whether the document is a library that can be imported.</summary>
		public static bool CanImport(DocumentInfo document, bool checkFileType) =>
			document?.Provider is FileSystemDocumentProvider provider && GraphicComponentLibrary.Load(Path.Combine(provider.Url, document.Url)) != null;

		/// <summary>A copy of the library's root component, added to the active station with addToStation; null when the file is no library.</summary>
		public static GraphicComponent ImportComponent(string fileName, bool addToStation, string name, Station station)
		{
			var root = GraphicComponentLibrary.Load(fileName);
			if (root == null)
				return null;
			var component = root.CopyInstance();
			if (name != null)
				component.Name = name;
			station = station ?? Station.ActiveStation;
			if (addToStation && station != null)
				station.GraphicComponents.Add(component);
			return component;
		}

		public static Task<GraphicComponent> ImportComponent(string fileName, bool addToStation = true) =>
			Task.FromResult(ImportComponent(fileName, addToStation, null, null));

		public static Task<IEnumerable<GraphicComponent>> ImportComponents(IEnumerable<string> fileNames, bool addToStation = true) =>
			Task.FromResult<IEnumerable<GraphicComponent>>(fileNames.Select(f => ImportComponent(f, addToStation, null, null)).Where(c => c != null).ToList());
	}
}
