// Stand-in for the host program's API: a controller software media folder (media.xml; the format is described in the Stations.RobInstall file).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallSystemLib
{
	using ABB.Robotics.RobInstallAPI.Interop.RobInstallMediaLib;
	using ABB.Robotics.RobInstallAPI.Interop.RobInstallMediapoolLib;
	using ABB.Robotics.RobotStudio.Stations;

	/// <summary>A controller software or add-in media folder, read from its media.xml.</summary>
	public class RobInstallMediaClass : IRobInstallMedia, IRobInstallMedia2, global::ABB.Robotics.RobotStudio.Controllers.IRobInstallMedia3
	{
		public const string FileName = "media.xml";

		private XElement _media;

		public string Path { get; private set; }

		public string Title => (string)Media.Attribute("title") ?? System.IO.Path.GetFileName(Path);

		public ProgramType Type => string.Equals((string)Media.Attribute("type"), "AddIn", StringComparison.OrdinalIgnoreCase) ? ProgramType.ROBWARE_ADDIN : ProgramType.PROGRAM_ROBOTWARE;

		/// <summary>major.minor.revision.build from the version attribute (missing parts are 0).</summary>
		public (ushort Major, ushort Minor, ushort Revision, ushort Build) Version
		{
			get
			{
				ushort[] p = ((string)Media.Attribute("version") ?? "0").Split('.').Select(ushort.Parse).Concat(new ushort[4]).Take(4).ToArray();
				return (p[0], p[1], p[2], p[3]);
			}
		}

		/// <summary>The options a new system starts with (the RW element).</summary>
		public XElement DefaultOptions => new XElement(Media.Element("RW") ?? new XElement("RW"));

		public void InitMedia(string path)
		{
			_media = XDocument.Load(System.IO.Path.Combine(path, FileName)).Root;
			Path = path;
		}

		/// <summary>The signatures of the owner (its Signatures element), else those of the signatures attribute.</summary>
		public List<ushort> Signatures(RobInstallOwner? owner)
		{
			string list = owner == null ? null : (string)Media.Elements("Signatures").FirstOrDefault(e => (string)e.Attribute("owner") == owner.ToString());
			list = list ?? (string)Media.Attribute("signatures") ?? string.Empty;
			return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => ushort.Parse(s.Trim())).ToList();
		}

		public void GetProgramInfo(out ushort major, out ushort minor, out ushort revision, out ushort build, out string title, out string type, out string buildTag)
		{
			(major, minor, revision, build) = Version;
			title = Title;
			type = Type.ToString();
			buildTag = (string)Media.Attribute("buildTag") ?? string.Empty;
		}

		public void GetProgramInfoEx(out global::RobotStudio.Services.Controller.RobInstallProgramInfo info)
		{
			var v = Version;
			info = new global::RobotStudio.Services.Controller.RobInstallProgramInfo { bstrTitle = Title, wMajor = v.Major, wMinor = v.Minor, wRevision = v.Revision, wBuild = v.Build };
		}

		public void GetProgramSignatureNr(out string signatures, out uint count)
		{
			List<ushort> s = Signatures(null);
			signatures = string.Join(",", s);
			count = (uint)s.Count;
		}

		public void GetRWProgramSignatureNr2(RobInstallKeyType keyType, RobInstallOwner owner, out string signatures, out uint count)
		{
			List<ushort> s = Signatures(owner);
			signatures = string.Join(",", s);
			count = (uint)s.Count;
		}

		/// <summary>The VcKey element of the owner and signature; there is none when the media has no such key.</summary>
		public void GetVCKey(ushort signature, RobInstallOwner owner, out string key)
		{
			key = (string)Media.Elements("VcKey").FirstOrDefault(e => (string)e.Attribute("owner") == owner.ToString() && (string)e.Attribute("signature") == signature.ToString())
				?? throw new KeyNotFoundException(string.Format("The media has no virtual controller key for {0} signature {1}.", owner, signature));
		}

		public void GetSubRevision(out ushort subRevision)
		{
			subRevision = ushort.Parse((string)Media.Attribute("subRevision") ?? "0");
		}

		public void GetBuildTag(out string buildTag)
		{
			buildTag = (string)Media.Attribute("buildTag") ?? string.Empty;
		}

		private XElement Media
		{
			get { return _media ?? throw new InvalidOperationException("Call InitMedia first."); }
		}
	}
}
