// Stand-in for the host program's API: controller software media, media pool, system pool and system creation (RobInstall).
// A media is a folder with a media.xml:
//   <Media title="Controller" version="6.15.1.0" type="Base|AddIn" buildTag="" subRevision="0" signatures="2,3">
//     <Signatures owner="PAINT">4,5</Signatures>   (optional, per owner)
//     <VcKey owner="SYS" signature="3">key text</VcKey>
//     <RW>default system options</RW>
//   </Media>
// A system made by RobInstallSystemClass is a folder with a system.xml holding its key, media, drive modules, options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.RobInstallAPI.Interop.RobInstallMediaLib;
using ABB.Robotics.RobInstallAPI.Interop.RobInstallSystemLib;

namespace ABB.Robotics.RobotStudio.Stations
{
	public enum RobInstallOwner
	{
		SYS, PAINT
	}

	public enum RobInstallKeyType
	{
		ROBWARE_KEYTYPE_DRIVE_MODULE
	}

	public interface IRobInstallMedia2
	{
		void GetRWProgramSignatureNr2(RobInstallKeyType keyType, RobInstallOwner owner, out string signatures, out uint count);
	}

	public interface IRobInstallMediapool
	{
		void SetMediapoolPath(string path);

		void GetEnumMediapoolItemsByType(ProgramType type, out RobInstallMediapoolEnumItems items, out uint count);

		void GetEnumMediapoolItemsBySignature(ushort signature, out RobInstallMediapoolEnumItems items, out uint count);

		void GetEnumMediapoolItemsByTitle(ProgramType type, string title, out RobInstallMediapoolEnumItems items, out uint count);
	}

	public interface IRobInstallSystem
	{
		void CreateSystem(string systemPath, string vcKey, string mediaPath);

		void AddDriveModule(string key, ushort id);

		void AddAdditionalOption(string key, string path);

		void GetKeystringInfo(string key, out uint count, out uint extensionLevel, out string signatures);

		void GetSystemInfo(out string xml);

		void GetSystemOptions(out string xml);

		void SetSystemOptions(string xml);
	}

	/// <summary>What a key string unlocks: how many units, its extension level and the media signatures it fits.</summary>
	public class RobInstallKeyInfo
	{
		public uint Count { get; set; }

		public uint ExtensionLevel { get; set; }

		public string Signatures { get; set; } = string.Empty;
	}

	/// <summary>The media folders of a media pool directory.</summary>
	public class RobInstallMediapoolClass : IRobInstallMediapool
	{
		private List<RobInstallMediaClass> _media = new List<RobInstallMediaClass>();

		public void SetMediapoolPath(string path)
		{
			_media = Directory.GetDirectories(path)
				.Where(d => File.Exists(Path.Combine(d, RobInstallMediaClass.FileName)))
				.Select(d => { var m = new RobInstallMediaClass(); m.InitMedia(d); return m; })
				.ToList();
		}

		public void GetEnumMediapoolItemsByType(ProgramType type, out RobInstallMediapoolEnumItems items, out uint count)
		{
			Found(_media.Where(m => m.Type == type), out items, out count);
		}

		public void GetEnumMediapoolItemsBySignature(ushort signature, out RobInstallMediapoolEnumItems items, out uint count)
		{
			Found(_media.Where(m => m.Signatures(null).Contains(signature)), out items, out count);
		}

		public void GetEnumMediapoolItemsByTitle(ProgramType type, string title, out RobInstallMediapoolEnumItems items, out uint count)
		{
			Found(_media.Where(m => m.Type == type && string.Equals(m.Title, title, StringComparison.OrdinalIgnoreCase)), out items, out count);
		}

		private static void Found(IEnumerable<RobInstallMediaClass> media, out RobInstallMediapoolEnumItems items, out uint count)
		{
			items = new RobInstallMediapoolEnumItems(media.Select(m => new RobInstallMediapoolItem(m)).ToList());
			count = (uint)items.Count;
		}
	}

	/// <summary>A COM-style enumerator: Next hands out up to one item at a time.</summary>
	public class RobInstallMediapoolEnumItems
	{
		private readonly List<RobInstallMediapoolItem> _items;
		private int _pos;

		public RobInstallMediapoolEnumItems(List<RobInstallMediapoolItem> items)
		{
			_items = items;
		}

		public int Count => _items.Count;

		public void Next(uint count, out RobInstallMediapoolItem item, out uint fetched)
		{
			item = count > 0 && _pos < _items.Count ? _items[_pos++] : null;
			fetched = item == null ? 0u : 1u;
		}

		public void Reset()
		{
			_pos = 0;
		}
	}

	public class RobInstallMediapoolItem
	{
		private readonly RobInstallMediaClass _media;

		public RobInstallMediapoolItem(RobInstallMediaClass media)
		{
			_media = media;
		}

		public void GetPath(out string path) { path = _media.Path; }

		public void GetMajor(out ushort major) { major = _media.Version.Major; }

		public void GetMinor(out ushort minor) { minor = _media.Version.Minor; }

		public void GetRevision(out ushort revision) { revision = _media.Version.Revision; }

		public void GetBuild(out ushort build) { build = _media.Version.Build; }
	}

	/// <summary>Creates and reads systems (system.xml in the system folder).</summary>
	public class RobInstallSystemClass : IRobInstallSystem
	{
		public const string FileName = "system.xml";

		private XDocument _system;
		private string _path;

		/// <summary>The key strings the host knows.</summary>
		public static Dictionary<string, RobInstallKeyInfo> KnownKeys { get; } = new Dictionary<string, RobInstallKeyInfo>();

		public void CreateSystem(string systemPath, string vcKey, string mediaPath)
		{
			var media = new RobInstallMediaClass();
			media.InitMedia(mediaPath);
			Directory.CreateDirectory(systemPath);
			_path = systemPath;
			_system = new XDocument(new XElement("System",
				new XAttribute("key", vcKey ?? string.Empty),
				new XAttribute("media", mediaPath),
				new XElement("Options", media.DefaultOptions)));
			Save();
		}

		public void InitSystem(string systemPath)
		{
			_path = systemPath;
			_system = XDocument.Load(Path.Combine(systemPath, FileName));
		}

		/// <summary>The folder of the system's program: its controller software media for the controller program.</summary>
		public void GetProgramPath(ProgramType type, string title, out string path)
		{
			path = type == ProgramType.kControllerProgram
				? (string)Root.Attribute("media")
				: Root.Elements("Option").Select(o => (string)o.Attribute("path")).FirstOrDefault(p => p != null && string.Equals(Path.GetFileName(p), title, StringComparison.OrdinalIgnoreCase));
			if (path == null)
			{
				throw new FileNotFoundException("The system has no program " + title + ".");
			}
		}

		public void AddDriveModule(string key, ushort id)
		{
			Root.Add(new XElement("DriveModule", new XAttribute("id", id), new XAttribute("key", key)));
			Save();
		}

		public void AddAdditionalOption(string key, string path)
		{
			Root.Add(new XElement("Option", new XAttribute("key", key), new XAttribute("path", path)));
			Save();
		}

		public void GetKeystringInfo(string key, out uint count, out uint extensionLevel, out string signatures)
		{
			if (key == null || !KnownKeys.TryGetValue(key, out RobInstallKeyInfo info))
			{
				throw new ArgumentException("Unknown key string.", nameof(key));
			}
			count = info.Count;
			extensionLevel = info.ExtensionLevel;
			signatures = info.Signatures;
		}

		public void GetSystemInfo(out string xml)
		{
			xml = Root.ToString();
		}

		public void GetSystemOptions(out string xml)
		{
			xml = Root.Element("Options").Elements().FirstOrDefault()?.ToString() ?? "<RW />";
		}

		public void SetSystemOptions(string xml)
		{
			Root.Element("Options").ReplaceNodes(XElement.Parse(xml));
			Save();
		}

		private XElement Root
		{
			get { return _system?.Root ?? throw new InvalidOperationException("No system: call CreateSystem or InitSystem first."); }
		}

		private void Save()
		{
			_system.Save(Path.Combine(_path, FileName));
		}
	}

	/// <summary>The systems of a system pool directory (its sub-folders).</summary>
	public class RobInstallSystempoolClass
	{
		private string _path;

		public void SetSystempoolPath(string path)
		{
			_path = path;
		}

		public void GetAllEnumSystempoolItems(out RobInstallSystempoolEnumItems items, out uint count)
		{
			items = new RobInstallSystempoolEnumItems(Directory.GetDirectories(_path).OrderBy(d => d).Select(d => new RobInstallSystempoolItem(d)).ToList());
			count = (uint)items.Count;
		}
	}

	public class RobInstallSystempoolEnumItems
	{
		private readonly List<RobInstallSystempoolItem> _items;
		private int _pos;

		public RobInstallSystempoolEnumItems(List<RobInstallSystempoolItem> items)
		{
			_items = items;
		}

		public int Count => _items.Count;

		public void Next(uint count, out RobInstallSystempoolItem item, out uint fetched)
		{
			item = count > 0 && _pos < _items.Count ? _items[_pos++] : null;
			fetched = item == null ? 0u : 1u;
		}
	}

	public class RobInstallSystempoolItem
	{
		private readonly string _path;

		public RobInstallSystempoolItem(string path)
		{
			_path = path;
		}

		public void GetName(out string name) { name = Path.GetFileName(_path); }

		public void GetPath(out string path) { path = _path; }
	}
}
