// Stand-in for the host program's API: the dialog that configures a library from its LibraryTypes entry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using RobotStudio.API.Internal;
using ValleTia.GUISupport;

namespace RobotStudio.UI.Modeling
{
	/// <summary>Lets the user pick a variant of a library type; on OK FilePaths holds the chosen variant's files (the first variant: the dialog's default).</summary>
	public class LibraryConfig : IDisposable
	{
		private readonly XElement _libraryType;

		public LibraryConfig(XElement libraryType)
		{
			_libraryType = libraryType;
		}

		public IEnumerable<string> FilePaths { get; private set; } = Enumerable.Empty<string>();

		/// <summary>Text replacements for the library's templates.</summary>
		public Dictionary<string, string> Replacements { get; } = new Dictionary<string, string>();

		public DialogResult ShowDialog(IWin32Window owner)
		{
			var result = HostDialogs.Answer("Library configuration", (string)_libraryType?.Attribute("name") ?? _libraryType?.Name.LocalName, DialogResult.Cancel);
			if (result == DialogResult.OK)
			{
				var variant = _libraryType?.Elements(LibraryTypesXml.Namespace + "Variant").FirstOrDefault();
				FilePaths = variant == null ? Enumerable.Empty<string>() : variant.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			}
			return result;
		}

		public void Dispose() { }
	}
}
