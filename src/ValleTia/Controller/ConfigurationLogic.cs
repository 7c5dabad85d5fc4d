namespace ValleTia.Controller
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Globalization;
	using Microsoft.Win32;

	using System.Xml;
	using System.Xml.XPath;
	using System.Xml.Xsl;

	using ABB.Robotics.Math;
	using ABB.Robotics.RobotStudio;
	using ABB.Robotics.RobotStudio.Controllers;
	using ABB.Robotics.RobotStudio.Environment;
	using ABB.Robotics.RobotStudio.Stations;
	using ABB.Robotics.RobotStudio.Stations.Forms;
	using ABB.Robotics.RobInstallAPI.Interop.RobInstallMediaLib;
	using ABB.Robotics.RobInstallAPI.Interop.RobInstallMediapoolLib;
	using ABB.Robotics.RobInstallAPI.Interop.RobInstallSystemLib;
	using ValleTia.AttachmentManager;
	using ValleTia.GUISupport;
	using Interop.LgVCHelper;
	using RobotStudio.Services.Controller;

	/// <summary>
	/// Builds controller systems from the mechanisms of a station.
	/// 
	/// Constraints:
	/// 
	/// 1. Maximum number of TCP Robots attached to the controller = 4.
	/// 2. Maximum number of Task supported is 6.
	/// 3. Maximum number of IRBP attched to the controller = 2.
	/// 4. Maximum number of Tracks per Task = 3.
	/// 5. Maximum number of Tracks with IRBPs = 1.
	/// 6. Maximum number of IRBPs with Tracks = 2.
	/// </summary>
	public class ConfigurationLogic
	{
		#region Internal Enum
		internal const int MAX_NO_OF_TCP_ROBOTS = 4;
		internal const int MAX_NO_OF_MOTION_TASKS = 6;
		internal const int MAX_NO_OF_IRBP = 2;
		internal const int MAX_NO_OF_TRACKS_PER_TASK = 3;
		internal const int MAX_NO_OF_TRACKS_WITH_IRBPS = 1;
		internal const int MAX_NO_OF_IRBPS_WITH_TRACKS = 2;
		internal const int MAX_NO_OF_DYNAMIC_TRACKS = 1;
		internal const int MAX_NO_OF_PAINT_ROBOTS = 1;
		internal const string PAINT_SYSTEM = "paint";

		public enum SystemStatus
		{
			Valid = 0,
			MaxNoTCPRobotsExceeded = -1,
			TCPRobotsTasksDiffers = -2,
			MaxNoPositionersExceeded = -3,
			MaxNoTracksExceeded = -4,
			MaxNoTracksAndPositionerExceeded = -5,
			CombinationOfTracksPositionersNotSupported = -6,
			MaxOneTCPRobotInTask = -7,
			MaxNoTracksPerTaskExceeded = -8,
			CombinationRobotsPositionersNotSupported = -9,
			NoTCPRobot = -10,
			CombinationNotSupported = -11,
			MaxNoPaintRobotsExceeded = -12,
			TrackMediaUnavailable = -13,
			MechanismNotSupported = -14
		};

		private enum SystemType
		{
			Clean = 0,
			MultiMoveCoordinated = 1,		// Bit 0 = 1
			MultiMoveIndependent = 2,		// Bit 1 = 2
			ExternalAxis = 4,				// Bit 2 = 4
			Arc = 8,						// Bit 3 = 8 
			MultipleAxisPositioner = 16		// Bit 4 = 16
		};

		private struct RWPaths
		{
			public List<string> RWversions;
			public List<string> paths;
		}
		#endregion

		#region private members
		private XmlDocument m_MappingDoc = new XmlDocument();
		private int m_systemType;
		private ConfigurationLogic.SystemType m_MultiMoveOption;
		private List<List<Mechanism>> m_TasksMechanisms = new List<List<Mechanism>>(MAX_NO_OF_MOTION_TASKS);
		private List<Mechanism> m_listOfAddedMechanisms = new List<Mechanism>();
		private List<string> m_listValidDynamicTracks = new List<string>(MAX_NO_OF_TCP_ROBOTS);
		private string m_strSystemXML;
		IRobInstallMedia m_RobInstallMedia;
		IRobInstallSystem m_RobInstallSystem;
		private IRobInstallMediapool m_RobInstallMediapool;
		private string m_SystemPath;
		private string m_RobotWarePath;
		private string m_MediaPoolPath = string.Empty;

		public class ProgramVersion
		{
			public ushort Major;
			public ushort Minor;
			public ushort Build;
			public ushort Rev;
			public ushort SubRev;
		}

		private ProgramVersion m_RwVersion = new ProgramVersion();

		private Dictionary<Mechanism, string[]> _dicMechSupportedRWs = new Dictionary<Mechanism, string[]>();
		private Dictionary<string, RWPaths> _dicMediapoolsRWs = new Dictionary<string, RWPaths>();
		#endregion

		#region Constructor

		/// <summary>
		/// (Default)Constructor.
		/// </summary>
		public ConfigurationLogic()
		{
			try
			{

				LoadSystemBuildFile();
				LoadUserDefinedMedia();
				m_listValidDynamicTracks.Add("IRBT4004");
				m_listValidDynamicTracks.Add("IRBT6004");
				m_listValidDynamicTracks.Add("IRBT7004");
			}
			catch (System.Exception ex)
			{
				ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex, true);
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates a system at the given path from the current task representation.
		/// </summary>
		/// <param name="systemPath">The path of the system to create.</param>
		/// <param name="robotwarePath">The path of the RobotWare media.</param>
		public void CreateSystem(string systemPath, string robotwarePath)
		{

			if (Directory.Exists(systemPath))
			{
				throw new DirectoryExistsException();
			}

			m_SystemPath = systemPath;
			m_RobotWarePath = robotwarePath;

			// Create a system
			m_RobInstallSystem = new RobInstallSystemClass();
			m_RobInstallMedia = new RobInstallMediaClass();
			m_RobInstallMedia.InitMedia(m_RobotWarePath);


			// The paint flag decides which owner the signatures and the virtual controller key are
			// taken from. The key must be chosen before CreateSystem, because CreateSystem needs
			// it.
			bool usePaintKey = IsPaintSystem();
			int ControlModuleSignature = 0;
			int DriveModuleSignature = 0;
			GetLatestSignatures(usePaintKey, ref DriveModuleSignature, ref ControlModuleSignature);
			string vcKey;
			GetVCKey(ControlModuleSignature, usePaintKey, out vcKey);

			
			m_RobInstallSystem.CreateSystem(m_SystemPath, vcKey, robotwarePath);
			// The RobotWare version is read here because the option setters compare it against
			// 5.11 and skip options that those versions no longer need.
			GetRWVersion();	


			// Get the type of system to be built
			if (!GetSystemType())
			{
				return;
			}

			// Add DMs
			AddDriveModules();

			// Get default values from system
			m_RobInstallSystem.GetSystemOptions(out m_strSystemXML);

			// Set system options
			SetSystemOptions();
			// The option XML is edited in memory by the setters above. This pushes it back to the
			// system.
			SetSystemOptions(m_strSystemXML);

			// Set external axis
			AddExternalOptions();
			SetExtOptions();
			SetSystemOptions(m_strSystemXML);
		}

		public void CreateSystemFromKeyFile(string keyPath, string systemPath, string robotwarePath)
		{
			string keyString = string.Empty;
			string installPath = string.Empty;

			try
			{
				installPath = keyPath;
				GetKeyString(installPath, out keyString);

				if (Directory.Exists(systemPath))
				{
					//remove any ReadOnly attributes in case any of them are still present
					RemoveReadOnlyAttribute(systemPath);
					Directory.Delete(systemPath, true);
				}

				this.m_SystemPath = systemPath;
				this.m_RobotWarePath = robotwarePath;

				// Create a system
				m_RobInstallSystem = new RobInstallSystemClass();
				m_RobInstallMedia = new RobInstallMediaClass();
				m_RobInstallMedia.InitMedia(robotwarePath);

				// The key file itself decides between a paint and a standard system, because there
				// is no task representation to inspect in this path.
				bool usePaintKey = IsPaintDriveModule(installPath); //can only create a paint system from an install path anyway
				int ControlModuleSignature = 0;
				int DriveModuleSignature = 0;
				GetLatestSignatures(usePaintKey, ref DriveModuleSignature, ref ControlModuleSignature);
				string vcKey;
				GetVCKey(ControlModuleSignature, usePaintKey, out vcKey);

				//create a system no matter what
				m_RobInstallSystem.CreateSystem(this.m_SystemPath, vcKey, robotwarePath);

				// Add DMs
				m_RobInstallSystem.AddDriveModule(keyString, (ushort)1);
			}
			catch (System.Exception)
			{
				throw new SystemNotCreatedException();
			}
		}
		/// <summary>
		/// Deletes the system folder and resets the cached system data.
		/// </summary>
		/// <param name="systemPath">The path of the system which should be deleted.</param>
		/// <param name="deleteInternalChache">True to also clear the task representation.</param>
		public void DeleteSystem(string systemPath, bool deleteInternalChache)
		{
			// empty installation folder
			if (Directory.Exists(systemPath))
			{
				Directory.Delete(systemPath, true);
			}

			if (deleteInternalChache)
			{
				m_TasksMechanisms.Clear();
			}
			m_systemType = 0;
			m_listOfAddedMechanisms.Clear();
		}

		/// <summary>
		/// Task numbers are 1-based. Missing tasks up to taskNo are padded with empty lists, so
		/// adding to task 3 of an empty representation creates tasks 1 and 2 as well.
		/// </summary>
		public void AddMechanismToTask(Mechanism mech, int taskNo)
		{
			while (m_TasksMechanisms.Count < taskNo)
			{
				m_TasksMechanisms.Add(new List<Mechanism>());
			}

			m_TasksMechanisms[taskNo - 1].Add(mech);
		}

		public void ResetCachedData()
		{
			_dicMediapoolsRWs.Clear();
			_dicMechSupportedRWs.Clear();
		}

		public void GetAllRWProgramsInMediaPool(string path, out string[] robotWareVersions, out string[] paths)
		{
			// Results are cached per media pool path until ResetCachedData is called, so media
			// installed later is not seen until then.
			if (_dicMediapoolsRWs.ContainsKey(path))
			{
				robotWareVersions = _dicMediapoolsRWs[path].RWversions.ToArray();
				paths = _dicMediapoolsRWs[path].paths.ToArray();
				return;
			}
			List<string> Programs = new List<string>();
			List<string> pathprograms = new List<string>();

			if (m_RobInstallMediapool == null)
			{
				m_RobInstallMediapool = new RobInstallMediapoolClass();
			}

			uint i;
			uint uiCount = 0;
			RobInstallMediapoolEnumItems enumItem = null;

			try
			{
				m_RobInstallMediapool.SetMediapoolPath(path);
				// A failure here leaves uiCount at 0, so an empty or invalid pool path returns two
				// empty arrays and caches them.
				m_RobInstallMediapool.GetEnumMediapoolItemsByType(ProgramType.PROGRAM_ROBOTWARE, out enumItem, out uiCount);
			}
			catch (System.Exception)
			{
				//empty mediapool path
			}
			for (i = 0; i < uiCount; ++i)
			{
				RobInstallMediapoolItem itemCD;
				uint uiFetched;
				enumItem.Next(1, out itemCD, out uiFetched);

				if (uiFetched != 1)
				{
					break;
				}

				string strTitle;
				string strPath;
				itemCD.GetPath(out strPath);

				IRobInstallMedia media = new RobInstallMediaClass();
				media.InitMedia(strPath);

				IRobInstallMedia3 media3 = media as IRobInstallMedia3;
				RobInstallProgramInfo info;
				ushort subrev;
				string buildtag;

				media.GetProgramInfoEx(out info);
				media3.GetSubRevision(out subrev);
				media3.GetBuildTag(out buildtag);

				// Only programs with a major of at least 5 and a minor of at least 7 are listed.
				if (info.wMajor >= 5 && info.wMinor >= 7)
				{
					// The title is formatted as "title major.minor.rev[.subrev]_build", for
					// example "RobotWare 5.15.01_1234". With a build tag it gets a ".tag" suffix,
					// and the sub-revision appears only when it is above 0.
					strTitle = string.Format(subrev > 0
						? "{0} {1}.{2:00}.{3:00}.{4:00}_{5}"
						: "{0} {1}.{2:00}.{3:00}_{5}", info.bstrTitle, info.wMajor, info.wMinor, info.wRevision,
						subrev, info.wBuild);
					if (!string.IsNullOrEmpty(buildtag))
					{
						strTitle =  strTitle + "." + buildtag;
					}
					Programs.Add(strTitle);
					pathprograms.Add(strPath);
				}
			}

			robotWareVersions = Programs.ToArray();
			paths = pathprograms.ToArray();
			var rwPaths = new RWPaths();
			rwPaths.paths = pathprograms;
			rwPaths.RWversions = Programs;
			_dicMediapoolsRWs[path] = rwPaths;
		}

		public MultiMoveOption GetMultiMoveOption()
		{
			if (IsSelected("descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-1 MultiMove Coordinated']"))
			{
				return MultiMoveOption.Coordinated;
			}
			if (IsSelected("descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-2 MultiMove Independent']"))
			{
				return MultiMoveOption.Independent;
			}
			return MultiMoveOption.None;
		}

		/// <summary>
		/// Only robots have supported RobotWare paths, and other mechanism types get an empty
		/// array. Results are cached per mechanism until ResetCachedData is called.
		/// </summary>
		public string[] GetSupportedRWs(Mechanism mech)
		{
			var paths = new List<string>();
			if (mech.MechanismType != MechanismType.Robot)
			{
				return paths.ToArray();
			}
			if (_dicMechSupportedRWs.ContainsKey(mech))
			{
				return _dicMechSupportedRWs[mech];
			}
			var mngKey = GetKeyString(mech);
			if (string.IsNullOrEmpty(mngKey))
			{
				return paths.ToArray();
			}
			if (m_RobInstallSystem == null)
			{
				m_RobInstallSystem = new RobInstallSystemClass();
			}
			var signatures = string.Empty;
			uint ucount;
			uint ExtensionLevel;
			try
			{
				m_RobInstallSystem.GetKeystringInfo(mngKey, out ucount, out ExtensionLevel,
					out signatures);
			}
			catch (System.Exception)
			{
				return paths.ToArray();
			}
			uint i;
			// The extension level from the key string is used as the signature for the media pool
			// search, truncated to a ushort.
			var signum = (ushort) ExtensionLevel;
			RobInstallMediapoolEnumItems enumItem;
			try
			{
				// This relies on m_RobInstallMediapool having been created by an earlier call to
				// GetAllRWProgramsInMediaPool.
				m_RobInstallMediapool.GetEnumMediapoolItemsBySignature(signum, out enumItem, out i);
			}
			catch (System.Exception)
			{
				return paths.ToArray();
			}
			string path = string.Empty;
			enumItem.Reset();
			while (true)
			{
				RobInstallMediapoolItem itemCD;
				uint uiFetched;
				try
				{
					enumItem.Next(1, out itemCD, out uiFetched);
				}
				catch (System.Exception)
				{
					break;
				}
				if ((itemCD == null) || (uiFetched == 0))
				{
					break;
				}

				itemCD.GetPath(out path);
				paths.Add(path);
			}
			_dicMechSupportedRWs[mech] = paths.ToArray();
			return paths.ToArray();
		}

		/// <summary>
		/// A valid name is 1 to 55 characters long and uses letters and digits. '_', '.' and '-'
		/// are allowed only in neither the first nor the last position, so "a_b" passes and "_ab"
		/// or "ab-" fail. An empty name returns false, but a name of 56 characters or more throws.
		/// </summary>
		public static bool IsValidSystemName(string systemName)
		{
			int length;
			if (String.IsNullOrEmpty(systemName))
			{
				return false;
			}

			//Names of 56 characters or more are rejected
			length = systemName.Length;
			if (length >= 56)
			{
				throw new ArgumentOutOfRangeException("systemName");
			}

			for (int i = 0; i < length; i++)
			{

				if (('A' <= systemName[i] && systemName[i] <= 'Z') ||
				    ('a' <= systemName[i] && systemName[i] <= 'z') ||
				    ('0' <= systemName[i] && systemName[i] <= '9') ||
				    (0 < i && i < length - 1 && (systemName[i] == '_' || systemName[i] == '.' || systemName[i] == '-')))
				{
					// Valid character.
				}
				else
				{
					// Invalid character.
					return false;
				}

			}

			// The name complies with the above name rules.
			return true;
		}

		/// <summary>
		/// The name is also rejected when a directory or a file with that name already exists under
		/// systemPath.
		/// </summary>
		public static bool IsValidSystemName(string systemPath, string systemName)
		{
			if (!ConfigurationLogic.IsValidSystemName(systemName))
			{
				return false;
			}

			// Make sure there isn't an existing directory or file with the same name.
			string SystemPath = String.Format("{0}\\{1}", systemPath, systemName);
			if (Directory.Exists(SystemPath) || File.Exists(SystemPath))
			{
				return false;
			}

			// The system name is valid and unique.
			return true;
		}

		public void GetSystemOptions(out string xml)
		{
			xml = m_strSystemXML;
		}

		public void SetSystemOptions(string xml)
		{
			m_strSystemXML = xml;
			try
			{
				m_RobInstallSystem.SetSystemOptions(m_strSystemXML);
			}
			catch (System.Exception)
			{
				//bad internal xml file somethign wrong in the setup
			}
		}

		/// <summary>
		/// The HTML is written to a temporary file, and the caller owns the returned stream and
		/// must close it. If the transform fails, the stream holds whatever was written before the
		/// error.
		/// </summary>
		public void GetSystemOptionsAsHTML(out FileStream fs)
		{

			string xml;
			this.m_RobInstallSystem.GetSystemInfo(out xml);

			//load the xml
			XmlDocument doc = new XmlDocument();
			// A null resolver stops the document from loading external entities or DTDs.
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			//transform the xml using the stylesheet
			XslCompiledTransform xslt = new XslCompiledTransform();
			string xslfilepath = AppConfiguration.FindLocalizedFile(Path.Combine(AppConfiguration.DataDirectory, "XSL"),
				"SystemProperties.xsl");
			if (!File.Exists(xslfilepath))
			{
				throw new FileNotFoundException();
			}
			xslt.Load(xslfilepath);

			//Select the System Properties Nodes
			XmlNode xmlnodeSystemProperties = doc.SelectSingleNode("SystemProperties");
			string temp = Path.GetTempFileName();
			StreamWriter writer = new StreamWriter(temp);

			try
			{
				xslt.Transform(xmlnodeSystemProperties, null, writer);
			}
			catch
			{
				//just catch it ,no need to alert the user for html errors
			}
			// return the file that has been written to
			writer.Close();
			fs = new FileStream(temp, FileMode.Open);
		}
		#endregion

		#region Public Internal Methods

		/// <summary>
		/// Checks if the Mechanical unit is supported.
		/// </summary>
		/// <param name="mech"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		public bool IsLibraryMediaAvailable(Mechanism mech, out SystemStatus status)
		{
			// A supported mechanism with no mapped model name returns false with status still
			// Valid. Only unsupported mechanisms and dynamic tracks without media set a specific
			// status.
			status = SystemStatus.Valid;
			string name = GetModelName(mech);
			if (IsNotSupportedMechanism(mech))
			{
				status = SystemStatus.MechanismNotSupported;
				return false;
			}

			if (IsDynamicTrack(mech))
			{
				if (!IsDynamicTrackMediaAvailable(mech))
				{
					status = SystemStatus.TrackMediaUnavailable;
					return false;
				}
				return true;
			}

			return name != string.Empty;
		}

		/// <summary>
		/// Add Media to the Media Pool for the Config Wizard
		/// </summary>
		/// <param name="path">Path of external axis option, track: folder containing the program "extkey.kxt",
		/// positioner: File .kxt</param>
		/// <param name="mech">Mechanism</param>
		public void AddMedia(Mechanism mech, string path)
		{
			if (mech == null)
			{
				throw new ArgumentNullException("mech");
			}
			XmlDocument doc = GetUserMediaFile();
			string extension = Path.GetExtension(path);
			// A mechanism with exactly one active joint is recorded as a track, and any other as
			// an irbp.
			bool active = (mech.GetActiveJoints().Length == 1) ? true : false;

			XmlElement library = doc.CreateElement("Library");
			XmlAttribute attrib1 = doc.CreateAttribute("name");
			attrib1.Value = GetModelName(mech);
			if (string.IsNullOrEmpty(attrib1.Value))
			{
				attrib1.Value = mech.ModelName.ToUpper();
			}
			library.Attributes.Append(attrib1);
			XmlAttribute attrib2 = doc.CreateAttribute("type");
			attrib2.Value = active ? "track" : "irbp";
			library.Attributes.Append(attrib2);

			XmlElement extopt_single = doc.CreateElement("extopt_single");
			// A ".cfg" path goes only into cfgfile, and any other path goes into all three extopt
			// entries. The unused elements are left empty, not omitted.
			extopt_single.InnerText = extension == ".cfg" ? "" : path;
			library.AppendChild(extopt_single);

			XmlElement extopt_single_2_tasks = doc.CreateElement("extopt_single_2_tasks");
			extopt_single_2_tasks.InnerText = extension == ".cfg" ? "" : path;
			library.AppendChild(extopt_single_2_tasks);

			XmlElement extopt_multi = doc.CreateElement("extopt_multi");
			extopt_multi.InnerText = extension == ".cfg" ? "" : path;
			library.AppendChild(extopt_multi);

			XmlElement cfgfile = doc.CreateElement("cfgfile");
			cfgfile.InnerText = extension == ".cfg" ? path : "";
			library.AppendChild(cfgfile);

			XPathNavigator navMapDoc = doc.CreateNavigator();
			navMapDoc.MoveToRoot();

			XmlNode node = doc.SelectSingleNode("Mapping/ExternalAxis");
			node.AppendChild(library);

			XmlNode importNode = m_MappingDoc.ImportNode(library, true);
			XmlNode n = GetMappingNode("Mapping/ExternalAxis");
			n.AppendChild(importNode);

			SaveUserMediaFile(doc);
		}

		/// <summary>
		/// Checks the task representation against the system constraints.
		/// </summary>
		/// <returns></returns>
		public SystemStatus IsSystemValid()
		{
			//Check Constraints
			if (GetNoTCPRobots() > MAX_NO_OF_TCP_ROBOTS)
			{
				return SystemStatus.MaxNoTCPRobotsExceeded;
			}

			// A paint system must hold exactly one robot, which must be the only TCP robot. Its
			// only allowed external axis is at most one paint track, and it can have no
			// positioners.
			if (GetNoPaintRobots() > 0)
			{
				if (GetNoPaintRobots() != MAX_NO_OF_PAINT_ROBOTS)
				{
					return SystemStatus.MaxNoPaintRobotsExceeded;
				}
				if (GetNoTCPRobots() != MAX_NO_OF_PAINT_ROBOTS)
				{
					return SystemStatus.CombinationNotSupported;
				}

				int noPositioners = 0;
				int noTracks = 0;
				int noPaintTracks = 0;
				GetNoEax(out noPositioners, out noTracks);
				noPaintTracks = GetNoPaintTracks();

				if (noTracks != noPaintTracks)
				{
					return SystemStatus.CombinationNotSupported;
				}

				if (noPaintTracks > 0)
				{
					if (noPaintTracks != MAX_NO_OF_PAINT_ROBOTS)
					{
						return SystemStatus.MaxNoTracksExceeded;
					}
					if ((noTracks != MAX_NO_OF_PAINT_ROBOTS) || (noPositioners != 0))
					{
						return SystemStatus.CombinationNotSupported;
					}
				}

				if (noPositioners > 0)
				{
					return SystemStatus.CombinationNotSupported;
				}
			}
			else
			{
				// Paint tracks are allowed only in systems with a paint robot.
				if (GetNoPaintTracks() != 0)
				{
					return SystemStatus.CombinationNotSupported;
				}
			}

			// All six task slots are checked. Indices past the last task count as empty in the
			// per-task helpers.
			for (int i = 0; i < MAX_NO_OF_MOTION_TASKS; i++)
			{
				// Only the first four task indices are checked for more than one TCP robot.
				if (i < MAX_NO_OF_TCP_ROBOTS && TaskGetNoTCPRobot(i) > 1)
				{
					return SystemStatus.MaxOneTCPRobotInTask;
				}

				// Get number of tracks and positioners in task
				int noPositioners = 0;
				int noTracks = 0;
				TaskGetNoEax(i, out noPositioners, out noTracks);

				int noDynTracks = 0;
				TaskGetNoDynTracks(i, out noDynTracks);

				if (noTracks > MAX_NO_OF_TRACKS_PER_TASK)
				{
					return SystemStatus.MaxNoTracksPerTaskExceeded;
				}

				// Check that the number of track DMs avaliable on the robot controlling the track(TCP robot) is
				// greater than or equal to number of tracks otherwise return error.
				if (TaskGetNoTCPRobot(i) == 1)
				{
					Mechanism robot = null;
					foreach (Mechanism mech in m_TasksMechanisms[i])
					{
						if (mech.MechanismType == MechanismType.Robot)
						{	
							robot = mech;
						}
					}
					// The robot's size sets how many track drive modules it can drive: small
					// allows 3, medium 2 and anything else 1.
					if (noTracks > GetNoOfDriveModuleAvailable(robot))
					{
						return SystemStatus.MaxNoTracksExceeded;
					}
				}

				if (noDynTracks > MAX_NO_OF_DYNAMIC_TRACKS)
				{
					return SystemStatus.MaxNoTracksExceeded;
				}

				// A dynamic track is accepted only in the first task, and that task must also hold
				// its matching robot family: IRBT4004 with IRB44 or IRB46, IRBT6004 with IRB66,
				// and IRBT7004 with IRB76.
				if (noDynTracks == MAX_NO_OF_DYNAMIC_TRACKS && i > 0)
				{
					return SystemStatus.CombinationNotSupported;
				}

				if (noDynTracks == MAX_NO_OF_DYNAMIC_TRACKS && i == 0 )
				{
					Mechanism robot = null;
					Mechanism track = null;
					foreach (Mechanism mech in m_TasksMechanisms[0])
					{
						if (mech.MechanismType == MechanismType.Robot)
						{
							robot = mech;
						}
						else if ( mech.MechanismType == MechanismType.ExternalAxis)
						{
							foreach (string vtrack in m_listValidDynamicTracks)
							{
								if (mech.ModelName.StartsWith(vtrack, StringComparison.OrdinalIgnoreCase))
								{
									track = mech;
								}
							}
						}
					}
					
					if (robot == null || track == null)
					{
						return SystemStatus.CombinationNotSupported;
					}

					if (!IsDynamicTrackMediaAvailable(track))
					{
						return SystemStatus.TrackMediaUnavailable;
					}

					bool valid = false;
					if (track.ModelName.StartsWith("IRBT4004", StringComparison.OrdinalIgnoreCase) &&
						robot.ModelName.StartsWith("IRB44", StringComparison.OrdinalIgnoreCase))
					{
						valid = true;
					}
					else if (track.ModelName.StartsWith("IRBT4004", StringComparison.OrdinalIgnoreCase) &&
						robot.ModelName.StartsWith("IRB46", StringComparison.OrdinalIgnoreCase))
					{
						valid = true;
					}
					else if (track.ModelName.StartsWith("IRBT6004", StringComparison.OrdinalIgnoreCase) &&
						robot.ModelName.StartsWith("IRB66", StringComparison.OrdinalIgnoreCase))
					{
						valid = true;
					}
					else if (track.ModelName.StartsWith("IRBT7004", StringComparison.OrdinalIgnoreCase) &&
						robot.ModelName.StartsWith("IRB76", StringComparison.OrdinalIgnoreCase))
					{
						valid = true;
					}

					if (valid == false)
					{
						return SystemStatus.CombinationNotSupported;
					}
				}
			}

			int TotalNoPositioners = 0;
			int TotalNoTracks = 0;
			GetNoEax(out TotalNoPositioners, out TotalNoTracks);

			if (TotalNoPositioners > MAX_NO_OF_IRBP)
			{
				return SystemStatus.MaxNoPositionersExceeded;
			}

			// Check that the Total number of Tracks does not exceed MAX_NO_OF_TRACKS_PER_TASK *
			// number of TCP Robots.
			if (TotalNoTracks > MAX_NO_OF_TRACKS_PER_TASK * GetNoTCPRobots())
			{
				return SystemStatus.MaxNoTracksExceeded;
			}

			// Two or more tracks together with more than two positioners are rejected.
			if (TotalNoTracks > MAX_NO_OF_TRACKS_WITH_IRBPS && TotalNoPositioners > MAX_NO_OF_IRBPS_WITH_TRACKS)
			{
				return SystemStatus.MaxNoTracksAndPositionerExceeded;
			}
			// Exactly one track with one or two positioners needs a mapping entry whose type lists
			// all of those types, as built by BuildMultiMechSearchString.
			if (TotalNoTracks == MAX_NO_OF_TRACKS_WITH_IRBPS && TotalNoPositioners > 0 && TotalNoPositioners <= MAX_NO_OF_IRBP)
			{
				// valid if all positioners are of the same type
				string[] types = GetPositionerType();

				if (!IsMultipleMechanismsMediaAvailable(types))
				{
					return SystemStatus.CombinationOfTracksPositionersNotSupported;
				}
			}
			//positioner doesn't require extopt- positioner speed errors if system without track
			if (TotalNoTracks == 0 && TotalNoPositioners> MAX_NO_OF_IRBP)
			{
				return SystemStatus.MaxNoPositionersExceeded;
			}

			// The number of positioners allowed depends on the task layout. With one robot, a
			// single positioner allows at most 2 tasks. With two robots, a single positioner
			// requires exactly 3 tasks. With more than one robot, there can be at most one
			// positioner.
			if (GetNoTCPRobots() == 1)
			{
				if (TotalNoPositioners == 1 && m_TasksMechanisms.Count > 2)
				{
					return SystemStatus.CombinationRobotsPositionersNotSupported;
				}
			}
			else if (GetNoTCPRobots() == 2)
			{
				if (TotalNoPositioners == 1 && m_TasksMechanisms.Count != 3)
				{
					return SystemStatus.CombinationRobotsPositionersNotSupported;
				}
			}

			if (GetNoTCPRobots() > 1)
			{
				if (TotalNoPositioners > 1)
				{
					return SystemStatus.CombinationRobotsPositionersNotSupported;
				}
			}

			return SystemStatus.Valid;
		}

		/// <summary>
		/// Loads the configuration files of the external axes into the virtual controller.
		/// </summary>
		/// <param name="irc5ctrl"></param>
		/// <param name="bRestartNeeded"></param>
		public void LoadConfigurationFiles(RsIrc5Controller irc5ctrl, out bool bRestartNeeded)
		{
			AddConfigurationFiles(irc5ctrl, out bRestartNeeded);
		}

		public Mechanism[] GetSystemMechanisms()
		{
			return m_listOfAddedMechanisms.ToArray();
		}

		public string GetLatestRobotWarePath()
		{
			string mp = GetMediaPoolPath();
			string[] rwversions, paths;
			int idx = -1;
			int major = -1, minor = -1, rever = -1, subrev = -1, build = -1;

			GetAllRWProgramsInMediaPool(mp, out rwversions, out paths);
			char[] separators = new char[] { ' ', '.', '_' };
			int i = 0;
			foreach (string rw in rwversions)
			{
				string[] tokens = rw.Split(separators);
				if ((tokens.Length >= 5 && Convert.ToInt32(tokens[1]) > major) ||
					(Convert.ToInt32(tokens[1]) == major && Convert.ToInt32(tokens[2]) > minor) ||
						(Convert.ToInt32(tokens[1]) == major && Convert.ToInt32(tokens[2]) == minor && Convert.ToInt32(tokens[3]) > rever) ||
							(Convert.ToInt32(tokens[1]) == major && Convert.ToInt32(tokens[2]) == minor && Convert.ToInt32(tokens[3]) == rever && Convert.ToInt32(tokens[4]) > subrev))
				{
					major = Convert.ToInt32(tokens[1]);
					minor = Convert.ToInt32(tokens[2]);
					rever = Convert.ToInt32(tokens[3]);
					subrev = Convert.ToInt32(tokens[4]);
					idx = i;
				}
				++i;
			}
			// An empty pool, or a pool with no matching titles, returns an empty string.
			if (idx > -1)
			{
				return paths[idx];
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns true if the mechanism is a TCP robots, otherwise false.
		/// </summary>
		/// <param name="mech"></param>
		/// <returns></returns>
		public bool IsTCPRobot(Mechanism mech)
		{
			// The robot must be in the mapping table, otherwise InvalidMechanismException is
			// thrown. Non-robots always return false.
			if (mech.MechanismType == MechanismType.Robot)
			{
				string modelName = GetModelName(mech);
				string mappingEle = string.Format("Mapping/Robot/Library[@name='{0}']", modelName);
				XmlNode robLib = GetMappingNode(mappingEle);
				if (robLib == null)
				{
					throw new InvalidMechanismException();
				}

				foreach (XmlAttribute att in robLib.Attributes)
				{
					if (att.LocalName == "type" && att.InnerText == "tcprobot")
					{
						return true;
					}
				}
			}

			return false;
		}

		public enum EaxType
		{
			Invalid = -1,
			Irbp = 1,
			Track = 2,
		}

		public EaxType GetEaxType(Mechanism eax)
		{
			if (eax.MechanismType == MechanismType.ExternalAxis)
			{
				string modelName = GetModelName(eax);
				string mappingEle = string.Format("Mapping/ExternalAxis/Library[@name='{0}']", modelName);
				XmlNode eaxLib = GetMappingNode(mappingEle);
				if (eaxLib == null)
				{
					throw new InvalidMechanismException();
				}
				foreach (XmlAttribute att in eaxLib.Attributes)
				{
					if (att.LocalName == "type")
					{
						// The type is matched by prefix, so any type starting with "irbp" counts
						// as a positioner and any type starting with "track" counts as a track.
						if (att.InnerText.StartsWith("irbp"))
						{
							return EaxType.Irbp;
						}
						
						if (att.InnerText.StartsWith("track"))
						{
							return EaxType.Track;
						}
					}
				}
			}
			return EaxType.Invalid;
		}


		/// <summary>
		/// Mechanisms are sorted into TCP robots, positioners, dynamic tracks (by model prefix) and
		/// other tracks, and are then placed into 1-based tasks. The representation is cleared when
		/// the result is not Valid. It is also left cleared, or partly filled, when a track or
		/// dynamic-track limit error returns before validation.
		/// </summary>
		public SystemStatus BuildTaskRepresentation(List<Mechanism> list)
		{
			List<Mechanism> robots = new List<Mechanism>();
			List<Mechanism> tracks = new List<Mechanism>();
			List<Mechanism> irbps = new List<Mechanism>();
			List<Mechanism> dyntracks = new List<Mechanism>();

			foreach (Mechanism mech in list)
			{
				if (IsTCPRobot(mech))
				{
					robots.Add(mech);
					continue;
				}
				if (GetEaxType(mech) == EaxType.Irbp)
				{
					irbps.Add(mech);
					continue;
				}
				else
				{
					bool isDynTrack = false;
					string model = GetModelName(mech);
					foreach (string track in m_listValidDynamicTracks)
					{
						if (model.StartsWith(track))
						{
							dyntracks.Add(mech);
							isDynTrack = true;
						}
					}
					if (!isDynTrack)
					{
						tracks.Add(mech);
					}
				}
			}

			int iTask = 1;
			int nAxes = tracks.Count + irbps.Count;

			// These two checks come before the reset, so on these errors the previous
			// representation is kept.
			if (robots.Count == 0)
			{
				return SystemStatus.NoTCPRobot;
			}
			if (robots.Count > MAX_NO_OF_TCP_ROBOTS)
			{
				return SystemStatus.MaxNoTCPRobotsExceeded;
			}

			// Reset RobotStudio defined system
			m_TasksMechanisms.Clear();
			m_systemType = (int)SystemType.Clean;
			m_listOfAddedMechanisms.Clear();

			//dynamic track doesnt require /did not add cfg and no drive module
			if (nAxes == 0 && dyntracks.Count == 0)
			{
				foreach (Mechanism tcpRobot in robots)
				{
					AddMechanismToTask(tcpRobot, iTask++);
				}
			}
			else if (robots.Count == 1)
			{
				// All mechanisms should go in one task
				AddMechanismToTask(robots[0], iTask);

				foreach (Mechanism irbp in irbps)
				{
					AddMechanismToTask(irbp, iTask);
				}

				int count = 0;
				// One robot: the first three tracks share task 1, and every track after that moves
				// to the next task. With 5 tracks, tracks 1 to 3 go to task 1, track 4 to task 2
				// and track 5 to task 3. More than six tasks returns MaxNoTracksExceeded.
				foreach (Mechanism track in tracks)
				{
					if (++count > MAX_NO_OF_TRACKS_PER_TASK)
						iTask++;
					if (iTask > MAX_NO_OF_MOTION_TASKS)
					{
						return SystemStatus.MaxNoTracksExceeded;
					}
					AddMechanismToTask(track, iTask);
				}
				
				if (dyntracks.Count > MAX_NO_OF_DYNAMIC_TRACKS)
				{
					return SystemStatus.MaxNoTracksExceeded;
				}

				foreach (Mechanism track in dyntracks)
				{
					// Dynamic tracks always go into task 1, next to the robot they run with.
					AddMechanismToTask(track, 1);
				}
			}
			else if (robots.Count >= 1)
			{
				// Add robots and dynamic tracks which need a task each
				foreach (Mechanism tcpRobot in robots)
				{
					AddMechanismToTask(tcpRobot, iTask++);
				}
				if (dyntracks.Count > MAX_NO_OF_DYNAMIC_TRACKS)
				{
					return SystemStatus.MaxNoTracksExceeded;
				}

				if (dyntracks.Count == MAX_NO_OF_DYNAMIC_TRACKS)
				{
					AddMechanismToTask(dyntracks[0], 1);
				}

				// Now add IRBPs to existing tasks
				foreach (Mechanism irbp in irbps)
				{
					AddMechanismToTask(irbp, iTask);
				}

				int count = 0;
				foreach (Mechanism track in tracks)
				{
					if (++count > MAX_NO_OF_TRACKS_PER_TASK)
						iTask++;
					if (iTask > MAX_NO_OF_MOTION_TASKS)
					{
						return SystemStatus.MaxNoTracksExceeded;
					}
					AddMechanismToTask(track, iTask);
				}
			}
			else
			{
				return SystemStatus.CombinationNotSupported;
			}

			SystemStatus status = IsSystemValid();
			if (status != SystemStatus.Valid)
			{
				m_TasksMechanisms.Clear();
				m_systemType = (int)SystemType.Clean;
				m_listOfAddedMechanisms.Clear();
			}

			return status;
		}

		/// <summary>
		/// The lists are copied into mechs, which is appended to, not cleared. Pass an empty list.
		/// </summary>
		public void GetTaskRepresentation(ref List<List<Mechanism>> mechs)
		{
			for (int i = 0; i < m_TasksMechanisms.Count; i++)
			{
				mechs.Add(new List<Mechanism>());
				foreach (Mechanism mech in m_TasksMechanisms[i])
				{
					mechs[i].Add(mech);
				}
			}
		}

		/// <summary>
		/// Get the maximum number of tcp robots supported.
		/// </summary>
		public int MaxNumberTCPRobots
		{
			get { return MAX_NO_OF_TCP_ROBOTS; }
		}

		/// <summary>
		/// Get the maximum number of tasks supported.
		/// </summary>
		public int MaxNumberTasks
		{
			get { return MAX_NO_OF_MOTION_TASKS; }
		}

		/// <summary>
		/// Get the Mechanical Unit type.
		/// </summary>
		/// <param name="mechanism">The mechanism.</param>
		/// <returns></returns>
		public string GetMechUnitType(Mechanism mechanism)
		{
			if (mechanism == null)
			{
				throw new ArgumentException();
			}

			string modelName = GetModelName(mechanism);
			string mappingLibrary = mechanism.MechanismType == MechanismType.Robot
									? "Mapping/Robot/Library[@name='{0}']" 
									: "Mapping/ExternalAxis/Library[@name='{0}']";

			string mappingEle = string.Format(mappingLibrary, modelName);
			XmlNode node = GetMappingNode(mappingEle);

			// The mechanism may have been added through user media since construction, so the user
			// media is merged once more before failing.
			if (node == null)
			{
				this.LoadUserDefinedMedia();
			}

			node = GetMappingNode(mappingEle);
			if (node == null)
			{
				throw new InvalidMechanismException();
			}

			return node.Attributes["type"].InnerText;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Returns false and deletes the system folder when the representation is not valid, and
		/// the cached task lists are kept. The result is a bit mask. For example, 2 tasks with one
		/// positioner give MultiMoveCoordinated (1) + ExternalAxis (4) + Arc (8) = 13.
		/// </summary>
		private bool GetSystemType()
		{
			int noPositioners = 0;
			int noTracks = 0;
			GetNoEax(out noPositioners, out noTracks);

			m_systemType = (int)SystemType.Clean;

			// Check that the system is valid
			if (IsSystemValid() != SystemStatus.Valid)
			{
				DeleteSystem(m_SystemPath, false);
				return false;
			}

			// Any multi-task system is set to coordinated MultiMove, so the independent bit is
			// never chosen here.
			if (GetNoTasks() > 1)
			{
				m_MultiMoveOption = ConfigurationLogic.SystemType.MultiMoveCoordinated;
			}

			m_systemType = GetNoTasks() > 1 ? (int)m_MultiMoveOption : (int)SystemType.Clean;
			m_systemType += (noPositioners + noTracks) > 0 ? (int)SystemType.ExternalAxis : (int)SystemType.Clean;
			m_systemType += noPositioners > 0 ? (int)SystemType.Arc : (int)SystemType.Clean;
			m_systemType += IsMultipleAxisOptionNeeded() ? (int)SystemType.MultipleAxisPositioner : (int)SystemType.Clean;

			return true;
		}

		/// <summary>
		/// Adds one drive module for each task that holds a robot.
		/// </summary>
		private void AddDriveModules()
		{
			// Drive module IDs start at 1 and go up by one for each task that has a robot. Only
			// the first robot in a task is added.
			ushort ID = 1;
			for (int i = 0; i < m_TasksMechanisms.Count; i++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[i])
				{
					if (mech.MechanismType == MechanismType.Robot)
					{
						string diskName = GetKeyString(mech);
						if (string.IsNullOrEmpty(diskName))
						{
							throw new InvalidMechanismException();
						}

						m_RobInstallSystem.AddDriveModule(diskName, ID++);
						m_listOfAddedMechanisms.Add(mech);
						break;
					}
				}
			}
		}

		// Gets the highest drive module (even) and control module (odd) signatures of the media,
		// using the paint or the system owner depending on usePaintKey.
		void GetLatestSignatures(bool usePaintKey, ref int DriveModuleSignature, ref int ControlModuleSignature)
		{
			string pVal = string.Empty;
			uint len = 0;
			// Media that supports the second interface is asked for the drive module signatures of
			// the paint or the system owner. Other media only report the plain program signatures.
			IRobInstallMedia2 rim2 = m_RobInstallMedia as IRobInstallMedia2;
			if (rim2 != null)
			{
				GetLatestSignatures2(usePaintKey, out pVal, out len);
			}
			else
			{
				m_RobInstallMedia.GetProgramSignatureNr(out pVal, out len);
			}
			// A trailing comma is added so the loop also finds the end of the last number. Without
			// it, the last signature would never be parsed.
			pVal += ",";
			int pos1 = 0;
			int pos2 = 0;
			while (true)
			{
				pos2 = pVal.IndexOf(',', pos1);
				if (pos2 < 0)
				{
					break;
				}
				int value = Convert.ToInt32(pVal.Substring(pos1, pos2 - pos1));
				int i;
				Math.DivRem(value, 2, out i);
				// Both signatures start at 0, so an odd-only or even-only list leaves the other
				// signature at 0.
				if (i == 0 && value > DriveModuleSignature)
				{
					DriveModuleSignature = value;
				}
				else if (i != 0 && value > ControlModuleSignature)
				{
					ControlModuleSignature = value;
				}
				pos1 = pos2 + 1;
			}
		}

		// Gets the drive module signatures of the media for the paint or the system owner.
		void GetLatestSignatures2(bool usePaint, out string signatures, out uint count)
		{
			signatures = string.Empty;
			count = 0;
			IRobInstallMedia2 rim2 = m_RobInstallMedia as IRobInstallMedia2;
			if (rim2 == null)
			{
				throw new SystemNotCreatedException();
			}
			RobInstallOwner owner = usePaint ? RobInstallOwner.PAINT
											 : RobInstallOwner.SYS;
			rim2.GetRWProgramSignatureNr2(RobInstallKeyType.ROBWARE_KEYTYPE_DRIVE_MODULE,
					owner, out signatures, out count);
		}

		void GetVCKey(int signature, bool usePaint, out string key)
		{
			RobInstallOwner owner = usePaint ? RobInstallOwner.PAINT
											 : RobInstallOwner.SYS;
			// The control module signature must fit a ushort, or Convert.ToUInt16 throws an
			// OverflowException.
			m_RobInstallMedia.GetVCKey(Convert.ToUInt16(signature), owner, out key); 
		}

		private int GetNoTasks()
		{
			return m_TasksMechanisms.Count;
		}

		/// <summary>
		/// Gets the number of positioners and tracks in the system.
		/// </summary>
		/// <param name="noPositioners"></param>
		/// <param name="noTracks"></param>
		private void GetNoEax(out int noPositioners, out int noTracks)
		{
			noPositioners = noTracks = 0;
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				int noPositioner;
				int noTrack;
				TaskGetNoEax(iTask, out noPositioner, out noTrack);
				noPositioners += noPositioner;
				noTracks += noTrack;
			}
		}

		/// <summary>
		/// Gets the number of positioners and tracks in a task.
		/// </summary>
		/// <param name="taskNo"></param>
		/// <param name="noPositioners"></param>
		/// <param name="noTracks"></param>
		private void TaskGetNoEax(int taskNo, out int noPositioners, out int noTracks)
		{
			noPositioners = noTracks = 0;

			// An index past the end, or an empty task, gives zero counts. Callers can therefore
			// probe up to MAX_NO_OF_MOTION_TASKS safely.
			if (taskNo >= m_TasksMechanisms.Count || m_TasksMechanisms[taskNo].Count == 0)
			{
				return;
			}

			EaxType etype;
			foreach (Mechanism mech in m_TasksMechanisms[taskNo])
			{
				etype = GetEaxType(mech);
				if (etype == EaxType.Irbp)
				{
					noPositioners += 1;
					continue;
				}
				if (etype == EaxType.Track)
				{
					noTracks += 1;
				}
			}
		}

		private int GetNoDynTracks()
		{
			int total = 0;
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				int noTrack;
				TaskGetNoDynTracks(iTask, out noTrack);
				total += noTrack;
			}
			return total;
		}

		private void TaskGetNoDynTracks(int taskNo, out int noTracks)
		{
			noTracks = 0;
			if (taskNo >= m_TasksMechanisms.Count || m_TasksMechanisms[taskNo].Count == 0)
			{
				return;
			}
			foreach (Mechanism mech in m_TasksMechanisms[taskNo])
			{
				if (IsDynamicTrack(mech))
				{
					noTracks += 1;
				}
			}
		}

		private bool IsDynamicTrack(Mechanism mech)
		{
			EaxType etype = GetEaxType(mech);
			if (etype == EaxType.Track)
			{
				string model = GetModelName(mech);
				foreach (string track in m_listValidDynamicTracks)
				{
					if (model.StartsWith(track))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the number of TCP robots.
		/// </summary>
		/// <returns></returns>
		private int GetNoTCPRobots()
		{
			int noTCPRobots = 0;
			for (int i = 0; i < m_TasksMechanisms.Count; i++)
			{
				noTCPRobots += TaskGetNoTCPRobot(i);
			}

			return noTCPRobots;
		}

		private int TaskGetNoTCPRobot(int taskNo)
		{
			if (taskNo >= m_TasksMechanisms.Count || m_TasksMechanisms[taskNo].Count == 0)
			{
				return 0;
			}
			int noTCPRobots = 0;
			foreach (Mechanism mech in m_TasksMechanisms[taskNo])
			{
				if (IsTCPRobot(mech))
				{
					noTCPRobots++;
				}
			}
			return noTCPRobots;
		}
		
		
		/// <summary>
		/// Checks if the system needs the Multiple Axis Positioner option to be selected
		/// </summary>
		/// <returns></returns>
		private bool IsMultipleAxisOptionNeeded()
		{
			// Check the system for Multiple axis positioners
			for (int taskIdx = 0; taskIdx < m_TasksMechanisms.Count; taskIdx++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[taskIdx])
				{
					// Any external axis with more than one active joint counts as a multiple axis
					// positioner.
					if ( (mech.MechanismType == MechanismType.ExternalAxis) && (mech.GetActiveJoints().Length > 1) )
					{
						return true;
					}
				}
			}
			return false;
		}

		private string[] GetPositionerType()
		{
			List<string> types = new List<string>();
			for (int i = 0; i < m_TasksMechanisms.Count; i++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[i])
				{
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						string modelName = GetModelName(mech);
						string mappingEle = string.Format(
							"Mapping/ExternalAxis/Library[@name='{0}']",
							modelName);
						XmlNode eaxLib = GetMappingNode(mappingEle);
						if (eaxLib == null)
						{
							throw new InvalidMechanismException();
						}

						foreach (XmlAttribute att in eaxLib.Attributes)
						{
							if (att.LocalName == "type")
							{
								types.Add(att.InnerText);
							}
						}
					}
				}
			}
			return types.ToArray();
		}
		/// <summary>
		/// Selects the system options that match the system type.
		/// </summary>
		private void SetSystemOptions()
		{
			// Options are applied in this order. MultiMove coordinated and independent each first
			// reset the whole "Motion coordination part 1" subgroup.
			if ((m_systemType & (int)SystemType.ExternalAxis) > 0)
			{
				AddExternalAxisOptions();
			}
			if ((m_systemType & (int)SystemType.MultiMoveCoordinated) > 0)
			{
				AddMultiMoveCoordinatedOptions();
			}
			if ((m_systemType & (int)SystemType.MultiMoveIndependent) > 0)
			{
				AddMultiMoveIndependentOptions();
			}
			if ((m_systemType & (int)SystemType.Arc) > 0)
			{
				AddArcOption();
			}
			if ((m_systemType & (int)SystemType.MultipleAxisPositioner) > 0)
			{
				AddMultiAxisOption();
			}
		}

		private void AddExternalAxisOptions()
		{
			ChangeValue("descendant::RW/MainGroups/Group[Title='Hardware']/GroupItem[LineSelectionDescription='709-x DeviceNet']",
								  "1");
			ResetValues("descendant::RW/SubGroups/Group[Title='Master/Slave']");
			ChangeValue("descendant::RW/SubGroups/Group[Title='Master/Slave']/GroupItem[LineSelectionDescription='709-1 Master/Slave Single']",
							  "1");
			// From RobotWare 5.11 onwards, Logical Cross Connections is not selected, and neither
			// is Multiple Axis Positioner in AddMultiAxisOption.
			if (m_RwVersion.Major >= 5 && m_RwVersion.Minor >= 11)
			{
				return;
			}
			ChangeValue("descendant::RW/MainGroups/Group[Title='I/O control']/GroupItem[LineSelectionDescription='621-1 Logical Cross Connections']",
							  "1");
		}

		private void AddMultiMoveCoordinatedOptions()
		{
			ResetValues("descendant::RW/SubGroups/Group[Title='Motion coordination part 1']");
			ChangeValue("descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-1 MultiMove Coordinated']",
							  "1");
		}

		private void AddMultiMoveIndependentOptions()
		{
			ResetValues("descendant::RW/SubGroups/Group[Title='Motion coordination part 1']");
			ChangeValue("descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-2 MultiMove Independent']",
						"1");
		}

		private void AddArcOption()
		{
			ChangeValue("descendant::RW/MainGroups/Group[Title='Application arc']/GroupItem[LineSelectionDescription='633-1 Arc']",
						"1");
		}

		private void AddMultiAxisOption()
		{
			if (m_RwVersion.Major >= 5 && m_RwVersion.Minor >= 11)
			{
				return;
			}
			ChangeValue("descendant::RW/MainGroups/Group[Title='Motion coordination part 2']/GroupItem[LineSelectionDescription='605-1 Multiple Axis Positioner']",
							  "1");
		}

		/// <summary>
		/// The option XML string is parsed again on every call, so setters see each other's changes
		/// only because each one writes m_strSystemXML back. The value is set by replacing the
		/// "Selected" child, and an item without one is left unchanged.
		/// </summary>
		private void ChangeValue(string elementName, string val)
		{
			XmlDocument bastardDoc = new XmlDocument();
			bastardDoc.LoadXml(m_strSystemXML);
			XPathNavigator nav = bastardDoc.CreateNavigator();      // Used when selecting nodes
			XmlNode selectedEntry = bastardDoc.CreateNode(XmlNodeType.Element, "Selected", "");
			selectedEntry.InnerText = val;

			nav.MoveToRoot();
			string filePath = elementName;

			// Find the Selected subelement
			XmlNode parentNode = null;
			try
			{
				parentNode = bastardDoc.SelectSingleNode(filePath);
			}
			catch (System.Exception)
			{
				//trying to add option that has been 
				//renamed/or deleted from this release/or not supported
			}
			// An option missing from this release's tree is not found, and is left unset.
			if (parentNode == null)
				return;
			XmlNodeList nodeList = parentNode.ChildNodes;
			XmlNode myNode = null;
			foreach (XmlNode n in nodeList)
			{
				if (n.LocalName == "Selected")
				{
					myNode = n;
				}
			}

			if (myNode != null)
			{
				XmlNode oldEntry = parentNode.ReplaceChild(selectedEntry, myNode);
			}
			m_strSystemXML = bastardDoc.InnerXml;
		}

		private void ResetValues(string elementName)
		{
			XmlDocument bastardDoc = new XmlDocument();
			bastardDoc.LoadXml(m_strSystemXML);
			XPathNavigator nav = bastardDoc.CreateNavigator();      // Used when selecting nodes
			XmlNode selectedEntry = bastardDoc.CreateNode(XmlNodeType.Element, "Selected", "");
			selectedEntry.InnerText = "0";

			nav.MoveToRoot();
			string filePath = elementName;

			// Find the Selected subelement
			XmlNodeList nodeList = bastardDoc.SelectNodes(filePath);

			ReplaceNodeRec(nodeList);

			m_strSystemXML = bastardDoc.InnerXml;
		}

		private void ReplaceNodeRec(XmlNodeList nodeList)
		{
			foreach (XmlNode node in nodeList)
			{
				if (node.LocalName == "Selected")
				{
					node.InnerXml = "0";
				}
				if (node.HasChildNodes)
				{
					ReplaceNodeRec(node.ChildNodes);
				}
			}
		}

		private string GetValue(string expr)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(m_strSystemXML);
			XmlNode nav = doc.SelectSingleNode(expr);
			if (nav != null)
			{
				return nav.InnerText;
			}
			return string.Empty;
		}

		public bool IsSelected(string expr)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(m_strSystemXML);
			XmlNode nav = doc.SelectSingleNode(expr);
			if (nav != null)
			{
				foreach (XmlNode node in nav.ChildNodes)
				{
					if (node.LocalName == "Selected")
					{
						// The "Selected" text must be an integer, and any value above 0 counts as
						// selected.
						return (Convert.ToInt32(node.InnerText) > 0);
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Loads the mapping file.
		/// </summary>
		private void LoadSystemBuildFile()
		{
			string fileName = Path.Combine(AppConfiguration.DataDirectory, @"LibraryMapping\SystemBuildMap.xml");

			//Load the file
			if (!File.Exists(fileName))
			{
				throw new IOException(ControllerResource.CFG_WIZARD_MAPPING_FILE_NOT_FOUND + fileName);
			}
			// Only local files are read, because the resolver is off.
			m_MappingDoc.XmlResolver = null;
			m_MappingDoc.Load(fileName);
		}

		/// <summary>
		/// Gets the configuration user media file. If the file do not exist a file is created.
		/// </summary>
		/// <returns></returns>
		private static XmlDocument GetUserMediaFile()
		{
			// Open user media file, create one if not existing
			string fileName = Path.Combine(AppConfiguration.UserProjectDirectory, @"UserDefinedMedia.xml");
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			if (File.Exists(fileName))
			{
				doc.Load(fileName);
			}
			else
			{
				XmlElement mapping = doc.CreateElement("Mapping");
				XmlElement eax = doc.CreateElement("ExternalAxis");
				mapping.AppendChild(eax);
				doc.AppendChild(mapping);
			}
			return doc;
		}
		/// <summary>
		/// Save XML file
		/// </summary>
		/// <param name="doc"></param>
		private static void SaveUserMediaFile(XmlDocument doc)
		{
			// When the user project directory is missing, nothing is saved and no error is raised.
			if (Directory.Exists(AppConfiguration.UserProjectDirectory))
			{
				string fileName = Path.Combine(AppConfiguration.UserProjectDirectory, @"UserDefinedMedia.xml");
				doc.Save(fileName);
			}
		}

		/// <summary>
		/// Gets the XML node.
		/// </summary>
		/// <param name="expr"></param>
		/// <returns></returns>
		private XmlNode GetMappingNode(string expr)
		{
			XmlNode node = null;
			XPathNavigator nav = m_MappingDoc.CreateNavigator();
			nav.MoveToRoot();
			node = m_MappingDoc.SelectSingleNode(expr);
			return node;
		}

		/// <summary>
		/// Checks if multiple mechanisms shares the same MediaPool
		/// </summary>
		/// <param name="types"></param>
		/// <returns></returns>
		private bool IsMultipleMechanismsMediaAvailable(string[] types)
		{
			string search = BuildMultiMechSearchString(types);

			string mappingEle = string.Format("Mapping/ExternalAxis/Library[@type='{0}']", search);
			XmlNode node = GetMappingNode(mappingEle);

			return (!(node == null));
		}

		/// <summary>
		/// Adds the external axis options needed by the system.
		/// </summary>
		private void AddExternalOptions()
		{
			int noEax, noTracks;
			GetNoEax(out noEax, out noTracks);

			int noTasks = this.GetNoTasks();
			int noTCPRobot = this.GetNoTCPRobots();
			int noDynamicTracks = this.GetNoDynTracks();
			int noPaintTracks = this.GetNoPaintTracks();

			// The branch is chosen from the counts. A paint track takes priority, then a dynamic
			// track without positioners, then a single positioner in 1 or 3 tasks, then a single
			// positioner in 2 tasks, and finally mixed track and positioner sets. Any other mix,
			// including two or more tracks without positioners, adds no option.
			if (noEax == 0 && noDynamicTracks == 0 && noTracks == 0)
			{
				return;
			}
			if (noTracks > 1 && noEax == 0)
			{
				return;
			}

			if (noPaintTracks == 1 && noTracks == 1 && noEax == 0)
			{
				AddPaintTrack();
			}
			//dyntrack are not dependent on drivemodule and cfg 
			else if (noDynamicTracks == MAX_NO_OF_DYNAMIC_TRACKS && noEax == 0)
			{
				AddSingleMechExternalOption();
			}
			else if ( (noEax == 1 && noTracks == 0)
					 && ((noTasks == 1) || (noTasks == 3)))
			{
				// Single Task, single mech
				AddSingleMechExternalOption();
			}
			else if (noEax == 1 && noTracks == 0 && noTasks == 2 && noTCPRobot == 1)
			{
				// Two tasks, single mech on TCP task
				AddTwoTaskSingleMechExternalOption();
			}
			else if ((noTracks == 1 && noEax == 1) ||
				 (noTracks == MAX_NO_OF_TRACKS_WITH_IRBPS 
					&& noEax == MAX_NO_OF_IRBP) ||
				 (noTracks == 0 && noEax == MAX_NO_OF_IRBP))
			{
				// Track + IRBP, or only IRBPs in the system
				// Multiple mechanisms in the system, handle media pool selection
				string[] types = GetPositionerType();
				AddMultipleMechExternalOption(types);
			}
			else
			{
				return;
			}

			// Additional options change the option tree, so the XML is re-read from the system.
			m_RobInstallSystem.GetSystemOptions(out m_strSystemXML);
		}

		/// <summary>
		/// Adds the external axis option of each external axis.
		/// </summary>
		private void AddSingleMechExternalOption()
		{
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						string modelName = GetModelName(mech);

                        string mappingEle = string.Format(
							"Mapping/ExternalAxis/Library[@name='{0}']/extopt_",
							modelName);
						// The "single" entry is used for a task with a TCP robot and the "multi"
						// entry for a task without one.
						mappingEle += TaskGetNoTCPRobot(iTask) > 0 ? "single" : "multi";

						XmlNode eaxLib = GetMappingNode(mappingEle);
						if (eaxLib == null)
						{
							throw new InvalidMechanismException();
						}

						string key = string.Empty;
						string content = string.Empty;
						// The mapping text is either a key file path, a media pool folder that
						// holds extkey.kxt, or a raw key string of a program that was installed as
						// a package.
						if (!File.Exists(eaxLib.InnerText))
						{
							string path = string.Empty;
							try
							{
								content = GetMediaPoolPath(eaxLib.InnerText);
								path = Path.Combine(content, "extkey.kxt");
							}
							catch (System.Exception)
							{
								//package is not installed, probably trying to build a system without a track
								//kxt path for example could be xyz_cfg rather than xyz_cfg\app
							}
							//we can still use extkey files from older programs as long as the signature number hasnt changed
							if (File.Exists(path)) //not installed as a package
							{
								GetKeyString(path, out key);
							}
							else //mightve been installed as a package
							{
								key = eaxLib.InnerText;
								//we still need to build the ext_opt manually, so get the path
								GetProgramMatchingExtKeyInMediaPool(key, out content);
							}
						}
						else
						{
							content = Path.GetDirectoryName(eaxLib.InnerText);
							GetKeyString(eaxLib.InnerText, out key);
						}
						
						m_RobInstallSystem.AddAdditionalOption(key, content);
						m_listOfAddedMechanisms.Add(mech);
					}
				}
			}
		}

		/// <summary>
		/// Adds the external axis option of each external axis
		/// when it shares the TCP robot's task in a two task system.
		/// </summary>
		private void AddTwoTaskSingleMechExternalOption()
		{
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						string modelName = GetModelName(mech);
						string mappingEle = string.Format(
							"Mapping/ExternalAxis/Library[@name='{0}']/extopt_single_2_tasks",
							modelName);
						XmlNode eaxLib = GetMappingNode(mappingEle);
						if (eaxLib == null)
						{
							throw new InvalidMechanismException();
						}

						string key = string.Empty;
						string content;
						if (!File.Exists(eaxLib.InnerText))
						{
							content = GetMediaPoolPath(eaxLib.InnerText);
							string path = Path.Combine(content, "extkey.kxt");
							// Case for cfgkit 
							if (File.Exists(path))
							{
								GetKeyString(path, out key);
							}
							else
							{
								// If there is no extkey.kxt, the fixed "XX-XXXXX_TRACK.kxt" name
								// is tried. If neither exists, the option is added with an empty
								// key.
								path = Path.Combine(content, "XX-XXXXX_TRACK.kxt");
								// Case for cfgkit 
								if (File.Exists(path))
								{
									GetKeyString(path, out key);
								}
							}
						}
						else
						{
							content = Path.GetDirectoryName(eaxLib.InnerText);
							GetKeyString(eaxLib.InnerText, out key);
						}
						m_RobInstallSystem.AddAdditionalOption(key, content);
						m_listOfAddedMechanisms.Add(mech);
					}
				}
			}
		}


		void SetExtOptions()
		{
			int noEax, noTracks;
			GetNoEax(out noEax, out noTracks);

			// Dynamic track options are set only when there are no positioners.
			if (noEax != 0)
			{
				return;
			}

			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						string model = GetModelName(mech);
						foreach (string track in m_listValidDynamicTracks)
						{
							if (model.StartsWith(track))
							{
								// The option tree is walked in steps: key type, then drive module,
								// then track name, then carriage type, then length. Each step
								// reads the RefSubGUID of the chosen item to find the next
								// subgroup, and a missing first GUID stops without changes.
								ChangeValue("descendant::EXT[ProgramNr='TRACK']/MainGroups/Group[Title='Key type']/GroupItem", "1");
								ChangeValue("descendant::EXT[ProgramNr='TRACK']/MainGroups/Group[Title='Drive module for Track Motion']/GroupItem", "1");
								string subGUID = GetValue("descendant::EXT[ProgramNr='TRACK']/MainGroups/Group[Title='Drive module for Track Motion']/GroupItem/RefSubGUID");
								if (string.IsNullOrEmpty(subGUID))
								{
									return;
								}
								string sTrack = GetDynamicTrackName(model);
								ResetValues(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']", subGUID));
								ChangeValue(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']/GroupItem[LineSelectionDescription='{1}']", subGUID, sTrack), "1");
								subGUID = GetValue(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']/GroupItem[LineSelectionDescription='{1}']/RefSubGUID", subGUID, sTrack));
								string sDyn = GetDynamicTrackType2(model);
								ResetValues(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']", subGUID));
								// The "Standard carriage" wording is tried first. If that item is
								// not found, the shorter wording is used instead.
								try
								{
									ChangeValue(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']/GroupItem[LineSelectionDescription='{1}']", subGUID, sDyn), "1");
								}
								catch (System.Exception)
								{
									sDyn = GetDynamicTrackType(model);
									ChangeValue(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']/GroupItem[LineSelectionDescription='{1}']", subGUID, sDyn), "1");

								}
								subGUID = GetValue(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']/GroupItem[LineSelectionDescription='{1}']/RefSubGUID", subGUID, sDyn));
								string sLen = GetDynamicTrackLength(sTrack, model);
								ResetValues(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']", subGUID));
								ChangeValue(string.Format("descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='{0}']/GroupItem[LineSelectionDescription='{1}']", subGUID, sLen), "1");
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The length is the fourth '_'-separated field of the model name, minus 0.1 for "IRBT
		/// 4004" and 0.3 otherwise. For "IRBT6004_X_90_5.3", 5.3 - 0.3 gives "5 m". The field is
		/// parsed with the invariant culture, so a decimal point is required.
		/// </summary>
		private string GetDynamicTrackLength(string trackName, string modelName)
		{
			int index1 = modelName.IndexOf("_", 0);
			int index2 = modelName.IndexOf("_", index1 + 1) + 1;
			int index3 = modelName.IndexOf("_", index2 + 1) + 1;
			int index4 = modelName.IndexOf("_", index3);
			if (index4 < 0)
			{
				index4 = modelName.Length;
			}

			double valueToSubtract = 0.3;
			if (string.Compare(trackName, "IRBT 4004", true) == 0)
			{
				valueToSubtract = 0.1;
			}
			string length = Convert.ToString(Convert.ToDouble(modelName.Substring(index3, index4 - index3), CultureInfo.InvariantCulture) - valueToSubtract, CultureInfo.InvariantCulture);
			return (length + " m");
		}

		/// <summary>
		/// The third '_'-separated field gives the carriage type: "0" or "D" means in line and "90"
		/// means rotated, and anything else gives an empty string. A model name with fewer than
		/// three underscores makes Substring throw.
		/// </summary>
		private string GetDynamicTrackType(string modelName)
		{
			// Return Type found in DB.
			int index1 = modelName.IndexOf("_", 0);
			int index2 = modelName.IndexOf("_", index1 + 1) + 1;
			int index3 = modelName.IndexOf("_", index2);
			string type = modelName.Substring(index2, index3 - index2);
			if (type == "0" || 0 == string.Compare(type, "D", true))
			{
				return ("In line");
			}
			else if (type == "90")
			{
				return ("Rotation 90 degrees");
			}
			return string.Empty;
		}

		private string GetDynamicTrackType2(string modelName)
		{
			// Return Type found in Extopt 1.0.0.15.
			int index1 = modelName.IndexOf("_", 0);
			int index2 = modelName.IndexOf("_", index1 + 1) + 1;
			int index3 = modelName.IndexOf("_", index2);
			string type = modelName.Substring(index2, index3 - index2);
			if (type == "0" || 0 == string.Compare(type, "D", true))
			{
				return ("Standard carriage In line");
			}
			else if (type == "90")
			{
				return ("Standard carriage Rotation 90 degrees");
			}
			return string.Empty;
		}

		private string GetDynamicTrackName(string modelName)
		{
			// The model name must contain '_', or Substring throws.
			string subName = modelName.Substring(0, modelName.IndexOf("_", 0));
			if (string.Compare(subName, "IRBT4004", true) == 0)
			{
				return ("IRBT 4004");
			}
			if (string.Compare(subName, "IRBT6004", true) == 0)
			{
				return ("IRBT 6004");
			}
			if (string.Compare(subName, "IRBT7004", true) == 0)
			{
				return ("IRBT 7004");
			}
			return string.Empty;
		}

		/// <summary>
		/// Non-track types keep their order and any track goes last, so {"track","irbp_a","irbp_b"}
		/// becomes "irbp_a,irbp_b,track". The result must match a mapping type attribute exactly.
		/// </summary>
		private static string BuildMultiMechSearchString(string[] types)
		{
			string search = string.Empty;
			bool bFound = false;
			foreach (string type in types)
			{
				if (type == "track")
				{
					bFound = true;
					continue;
				}
				search += (search.Length > 0 ? "," + type : type);
			}
			if (bFound)
			{
				search += ",track";
			}
			return search;
		}
		/// <summary>
		/// Logic to add multiple mechanisms cfg file option.
		/// </summary>
		private void AddMultipleMechExternalOption(string[] types)
		{
			string search = BuildMultiMechSearchString(types);
			int noTasks = GetNoTasks();
			string mappingEle = string.Format("Mapping/ExternalAxis/Library[@type='{0}']/extopt_",
									search);
			// A one-task system uses "extopt_single" and any other count uses
			// "extopt_single_2_tasks". One option covers all external axes, which are all marked
			// as added.
			mappingEle += noTasks == 1 ? "single" : "single_2_tasks";
			XmlNode node = GetMappingNode(mappingEle);
			if (node == null)
			{
				throw new InvalidMechanismException();
			}
			string key = string.Empty;
			string path = GetMediaPoolPath(node.InnerText);
			GetKeyString(path + @"\extkey.kxt", out key);
			m_RobInstallSystem.AddAdditionalOption(key, path);

			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						m_listOfAddedMechanisms.Add(mech);
					}
				}
			}
		}



		/// <summary>
		/// Writes and loads the cfg files of the tracks into the virtual controller.
		/// </summary>
		/// <param name="irc5ctrl"></param>
		/// <param name="bRestartNeeded"></param>
		private void AddConfigurationFiles(RsIrc5Controller irc5ctrl, out bool bRestartNeeded)
		{
			bRestartNeeded = false;
			int noTracks = 0;
			int noPositioners = 0;
			GetNoEax(out noPositioners, out noTracks);

			// cfg files are written only for track-only systems; any positioner skips this.
			if (noTracks == 0)
			{
				return;
			}

			if (noPositioners > 0)
			{
				return;
			}

			ILgVCHelper VCHelper = StationVCManager.GetVCHelper(irc5ctrl);

			string installPath = "";
			CreateInstallFolder(out installPath);

			int nDM = 0;
			List<List<string>> cfgfilesMapping = new List<List<string>>(m_TasksMechanisms.Count);

			// Go through all tasks, checking for external axes with a cfg file.
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				int noKeys = 0;
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					int noPos;
					int noTrack;
					TaskGetNoEax(iTask, out noPos, out noTrack);
					int noAllPos;
					int noAllTracks;
					GetNoEax(out noAllPos, out noAllTracks);
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						// Get the cfg file of the external axis.
						string modelName = GetModelName(mech);
						string mappingEle = string.Format(
							"Mapping/ExternalAxis/Library[@name='{0}']/cfgfile", modelName);
						XmlNode eaxLib = GetMappingNode(mappingEle);
						string cfgPath = eaxLib.InnerText;

						if (!string.IsNullOrEmpty(cfgPath))
						{
							if (string.IsNullOrEmpty(Path.GetPathRoot(cfgPath)))
							{
								// nDM counts cfg-based tracks across all tasks and names the files
								// moc1.cfg, moc2.cfg and so on. From the second track on, the
								// source file "x.cfg" becomes "x_TaskN.cfg".
								++nDM;
								noKeys++;
								string filename = cfgPath;

								if (nDM > 1)
								{
									// Add ordering for multiple track cfgfiles
									filename = Path.ChangeExtension(filename, null);
									filename = filename + "_Task" + nDM + ".cfg";
								}

								string srcpath = Path.Combine(AppConfiguration.ABBLibraryDirectory, "Tracks");
								srcpath = Path.Combine(srcpath, filename);
								if (!File.Exists(srcpath))
								{
									throw new FileNotFoundException();
								}
								string dstpath = installPath + @"\moc" + nDM + ".cfg";

								string cfgcontent = File.ReadAllText(srcpath);
								// Renumber the drive module settings when the task holds several tracks
								if (noTrack > 1)
								{

									// Update track settings for each task
									// "logical_axis 7"
									cfgcontent = cfgcontent.Replace("logical_axis 7",
										string.Format("logical_axis {0}", (noKeys + 6)));
									// "-drive_module X" "moc" "track" -Drive_module_1"
									cfgcontent = cfgcontent.Replace(
										string.Format("-drive_module {0}", nDM), "-drive_module 1");
									// "-use_drive_module "drive_module_X" "M7DMX""
									cfgcontent = cfgcontent.Replace(
										string.Format("-use_drive_module \"drive_module_{0}\"", nDM),
										"-use_drive_module \"drive_module_1\"");
									// "-use_trafo "trafo_dmX""
									cfgcontent = cfgcontent.Replace(
										string.Format("-use_trafo \"trafo_dm{0}\"", nDM),
										"-use_trafo \"trafo_dm1\"");
									// "-use_dc_link "dc_link_dmX""
									cfgcontent = cfgcontent.Replace(
										string.Format("-use_dc_link \"dc_link_dm{0}\"", nDM),
										"-use_dc_link \"dc_link_dm1\"");
									// "-use_drive_unit "M7DMX""
									cfgcontent = cfgcontent.Replace(
										string.Format("-use_drive_unit \"M7DM{0}\"", nDM),
										string.Format("-use_drive_unit \"M{0}DM1\"", noKeys + 6));
								}
								else if (TaskGetNoTCPRobot(iTask) == 0 && noAllTracks == 1)
								{
									// single track in a task without TCP robot
									cfgcontent = cfgcontent.Replace(
										string.Format("-drive_module {0}", nDM), "-drive_module 1");
									// "-use_drive_module "drive_module_X" "M7DMX""
									cfgcontent = cfgcontent.Replace(
										string.Format("-use_drive_module \"drive_module_{0}\"", nDM),
										"-use_drive_module \"drive_module_1\"");
									// "-use_trafo "trafo_dmX""
									cfgcontent = cfgcontent.Replace(
										string.Format("-use_trafo \"trafo_dm{0}\"", nDM),
										"-use_trafo \"trafo_dm1\"");
									// "-use_dc_link "dc_link_dmX""
									cfgcontent = cfgcontent.Replace(
										string.Format("-use_dc_link \"dc_link_dm{0}\"", nDM),
										"-use_dc_link \"dc_link_dm1\"");
								}

								// Write new file to installation
								StreamWriter sw = File.CreateText(dstpath);
								sw.Write(cfgcontent);
								sw.Close();
								cfgPath = dstpath;
								if (TaskGetNoTCPRobot(iTask) == 0) 
								{
									string progPath;
									// Task indices 0 to 3 map to drv1 to drv4, and indices 4 and 5
									// map to drv1 and drv2 again.
									progPath = iTask >= MAX_NO_OF_TCP_ROBOTS ? (iTask - 3).ToString() : (iTask + 1).ToString();
									// load the drive module cfg file directly when a track is using a task with no robot
									string dmcfg = m_RobotWarePath +
												   string.Format(@"\robots\drv{0}_lib\drvcfg\EXT_DRIVE_{1}T_DM{2}.cfg",
													   progPath,
													   (noKeys + 6),
													   progPath);
									VCHelper.LoadCfgFile(dmcfg, VCCfgLoadMode.cnfIOlist);
								}
							}
							// A cfg path with a root is loaded as it is, without being copied or
							// renumbered.
							VCHelper.LoadCfgFile(cfgPath, VCCfgLoadMode.cnfIOlist);
							bRestartNeeded = true;

							m_listOfAddedMechanisms.Add(mech);
							while (cfgfilesMapping.Count <= iTask)
							{
								cfgfilesMapping.Add(new List<string>());
							}
							cfgfilesMapping[iTask].Add(cfgPath);
						}
					}
				}
			}

			if (noPositioners > 0 || nDM == 0)
			{
				return;
			}

			// Multi-task systems also get a SYS.cfg with the mechanical unit groups.
			if (m_TasksMechanisms.Count == 1)
			{
				//single task systems have no sys cfg file.
				return;
			}

			bool bSeparateTask = false;

			// tasks without a TCP robot need their own task configuration
			for (int i = 0; i < m_TasksMechanisms.Count; i++)
			{
				if (TaskGetNoTCPRobot(i) == 0)
				{
					bSeparateTask = true;
				}
			}

			BuildMechUnitGroupAndTask(VCHelper, installPath, cfgfilesMapping, bSeparateTask);
		}

		/// <summary>
		/// Gets the key string of a mechanism by looking up in the mapping table.
		/// </summary>
		/// <param name="mech">The mechanism.</param>
		/// <returns>The key string, or an empty string if none is mapped.</returns>
		private string GetKeyString(Mechanism mech)
		{
			string modelName = GetModelName(mech);

			string mappingEle = string.Format("Mapping/Robot/Library[@name='{0}']/key", modelName);

			// Systems with external axes use the "key_eax" entry, so m_systemType must already be
			// set.
			if ((m_systemType & (int)SystemType.ExternalAxis) > 0)
			{
				mappingEle += "_eax";
			}

			XmlNode key = GetMappingNode(mappingEle);
			if (key == null)
			{
				return string.Empty;
			}
			return key.InnerText;
		}

		private static void GetKeyString(string path, out string key)
		{
			key = string.Empty;
			// The key is the first non-empty line. An empty file gives an empty key, and a missing
			// file throws.
			StreamReader sr = new StreamReader(path);
			while (sr.Peek() > 0)
			{
				string line = sr.ReadLine();
				if (!string.IsNullOrEmpty(line))
				{
					key = line;
					sr.Close();
					return;
				}
			}
			sr.Close();

		}

		/// <summary>
		/// Gets the path of a external axis option in the MediaPool.
		/// </summary>
		/// <param name="extOptName">The name of the external option.</param>
		/// <returns></returns>
		private string GetMediaPoolPath(string extOptName)
		{
			string path = GetMediaPoolPath() + "\\" + extOptName;

			if (!Directory.Exists(path))
			{
				throw new IOException(ControllerResource.MAPPING_FILE_NOT_FOUND + path);
			}

			return path;
		}

		/// <summary>
		/// Gets the path of the MediaPool.
		/// </summary>
		/// <returns></returns>
		private string GetMediaPoolPath()
		{
			// The registry path is cached after the first read. With no registry key, an empty
			// string is returned and the read is tried again on each call.
			if (m_MediaPoolPath.Length > 0)
			{
				return m_MediaPoolPath;
			}

			RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ABB\Robotics IT\RobotWareOS\");
			if (Key != null)
			{
				string path = Key.GetValue("MediaPool").ToString();
				if (!Directory.Exists(path))
				{
					throw new IOException(ControllerResource.MAPPING_FILE_NOT_FOUND + path);
				}

				m_MediaPoolPath = path;
			}

			return m_MediaPoolPath;
		}

		/// <summary>
		/// Converts a matrix type to a CmMatrix type.
		/// </summary>
		/// <param name="mat"></param>
		/// <param name="cmat"></param>
		static void ConvertMatrixToCmMatrix(Matrix4 mat, ref Matrix4d cmat)
		{
			// Rotation entries are copied unchanged. Translation goes from meters to millimeters,
			// so 0.5 becomes 500.
			cmat.x.x = mat.x.x;
			cmat.x.y = mat.x.y;
			cmat.x.z = mat.x.z;
			cmat.x.w = mat.x.w;

			cmat.y.x = mat.y.x;
			cmat.y.y = mat.y.y;
			cmat.y.z = mat.y.z;
			cmat.y.w = mat.y.w;

			cmat.z.x = mat.z.x;
			cmat.z.y = mat.z.y;
			cmat.z.z = mat.z.z;
			cmat.z.w = mat.z.w;

			cmat.t.x = mat.t.x * 1000;
			cmat.t.y = mat.t.y * 1000;
			cmat.t.z = mat.t.z * 1000;
			cmat.t.w = mat.t.w;
		}

		/// <summary>
		/// Updates the BaseFrameInfo for each mechanization unit in the station.
		/// </summary>
		/// <param name="systempath"></param>
		/// <param name="bRestartNeeded"></param>
		public static void UpdateBaseFrames(string systempath, out bool bRestartNeeded)
		{
			bRestartNeeded = false;
			RsIrc5Controller cmIrc5Ctrl = StationVCManager.GetControllerFromSystemPath(systempath);
			ILgVCHelper VCHelper = StationVCManager.GetVCHelper(cmIrc5Ctrl);
			LgVCConfiguration conf = VCHelper.Config;
			List<RsMechanicalUnit> mechunits = new List<RsMechanicalUnit>(cmIrc5Ctrl.MechanicalUnits.Count);
			//Find the Top mechanicalUnit which contains base frame info.
			foreach (RsMechanicalUnit mechunit in cmIrc5Ctrl.MechanicalUnits)
			{
				RsMechanicalUnit baseFrameMech = mechunit.GetBaseFrameMovedBy();
				if (baseFrameMech != null) mechunits.Add(baseFrameMech);
			}

			foreach (RsMechanicalUnit mechunit in cmIrc5Ctrl.MechanicalUnits)
			{
				if (!mechunits.Contains(mechunit)) mechunits.Add(mechunit);
			}

			foreach (RsMechanicalUnit mechunit in mechunits)
			{
				Mechanism mech = mechunit.Mechanism;
				if (!VcManager.IsBaseFrameUpdated(cmIrc5Ctrl, mech))
				{
					bRestartNeeded = true;
					CmMechUnitErrorType errorType=0;
					try
					{
						errorType = conf.GetErrorType(mechunit.Name);
					}
					catch (System.Exception)
					{
						//arms without any current base frame info will not be able to be updated.
					}
					BaseFrameType type = conf.GetMechUnitBaseFrameType(mechunit.Name);
					//if MechUnit is an Arm use current arm setting.
					if (errorType == CmMechUnitErrorType.NoCmMechUnitError &&
					  mechunit.MechanicalUnitType == MechanicalUnitType.Robot && (type == BaseFrameType.FloorFrame || type == BaseFrameType.TableUnitFrame))
					{
						SetArmPose(VCHelper, mech, mechunit);
					}
					else
					{
						//base frame type is supplied by PTbaseframe type.
						SetBaseFrame(cmIrc5Ctrl, mechunit);
					}
				}
			}

			//For special setups where a model has been mounted ON another model 
			//e.g. IRB 2400+IRBT 6002+IRBP B CURVE
			//then the VC cfg file will contain a "BaseFrameMovedBy" value
			//To let the VC figure out the mounting we can use the same API as the VC CFG
		 
			bool baseFrameMovedBySet = HandleBaseFrameMovedBy(cmIrc5Ctrl, VCHelper);
			//BaseFrameMovedBy setup changes also require a restart.
			bRestartNeeded = bRestartNeeded ? true : baseFrameMovedBySet;
		}

		/// <summary>
		/// Sets the base frame.
		/// </summary>
		/// <param name="cmIrc5Ctrl"></param>
		/// <param name="mechunit"></param>
		static void SetBaseFrame(RsIrc5Controller cmIrc5Ctrl,RsMechanicalUnit mechunit)
		{
			//obtain the calibration position.
			Matrix4 TCPMatrix;
			Matrix4 GlobalMatrix;
			VcManager.GetCurrentMechUnitCalibPosition(mechunit, out TCPMatrix);
			//There can be special setups when there is a hierarchy of
			//mechanical units i.e. in 6.02 and B-Curve. These should also be adjusted.
			RsMechanicalUnit baseFrameParent = mechunit.GetBaseFrameMovedBy();
			Matrix4 baseFrameParentMatrix;
			if (baseFrameParent != null)
			{
				if (baseFrameParent.MechanicalUnitType == MechanicalUnitType.Robot ||
					baseFrameParent.MechanicalUnitType == MechanicalUnitType.ExternalAxis)
				{
					VcManager.GetCurrentMechUnitCalibPosition(baseFrameParent, out baseFrameParentMatrix);
					// When the unit is moved by another unit, the calibration pose is made
					// relative to that carrier.
					TCPMatrix = baseFrameParentMatrix.Inverse() * TCPMatrix;
				}
			}

			// Get Task's Frame
			Matrix4 TaskMatrix = mechunit.Mechanism.Task.Frame.Inverse();

			// Update BaseFrame by performing task position*calibposition
			GlobalMatrix = TaskMatrix *   TCPMatrix;
			//Workaround to filter unwanted decimals
			GlobalMatrix = GlobalMatrix.CleanRigid();

			// Create a Frame and initialize it with the global position
			Frame baseFrame = new Frame();
			baseFrame.Transform.Matrix = GlobalMatrix;

			// Update platbaseinfo with the BaseFrame.
			mechunit.SetBaseFrame(baseFrame.Transform, false);
		}

		/// <summary>
		/// Sets the arm position.
		/// </summary>
		/// <param name="vchlp"></param>
		/// <param name="mech"></param>
		/// <param name="mechunit"></param>
		static void SetArmPose(ILgVCHelper vchlp, Mechanism mech, RsMechanicalUnit mechunit)
		{
			Matrix4d TCPmatrix = new Matrix4d();
			Matrix4 matrix = new Matrix4();

			// Get Task's Frame
			Matrix4 TaskMatrix = mechunit.Mechanism.Task.Frame.Inverse();

			int[] axisIndex = mechunit.GetMechanismJointIndex();

			for (int i = 0; i < axisIndex.Length; ++i)
			{
				Matrix4 targetMatrix = Matrix4.Identity;
				for (int g = 0; g < mech.GraphicComponents.Count; g++)
				{
					int parentIndex = -1;
					// The graphic component whose parent joint is i gives that axis's link
					// transform. Identity is used if none is found.
					bool bGetParentJoint = mech.GetParentJoint(mech.GraphicComponents[g], out parentIndex);
					if (bGetParentJoint && parentIndex == i)
					{
						targetMatrix = mech.GraphicComponents[g].Transform.Matrix;
						break;
					}
				}

				//Obtain the calibration position.
				matrix = mech.GetCalibrationPosition(axisIndex[i]);
				// Calculate TCP matrix by performing task matrix*global position*target matrix*calibpos
				matrix = TaskMatrix * mechunit.Mechanism.Transform.GlobalMatrix * targetMatrix * matrix;
				//convert matrix to the expected matrix in VC.
				ConvertMatrixToCmMatrix(matrix, ref TCPmatrix);

				try
				{
					vchlp.SetArmPosition(mechunit.Name, i, TCPmatrix);
				}
				catch (System.Exception)
				{
					//should only get to here for systems with multiple arms (e.g. 6.02) and two baseframes.
					//arms informatino will have been alerady updated as a main arm
					break;
				}
			}
		}

		/// <summary>
		/// Handles special setups when a mechanical unit should be mounted on top of an other mechanical unit.
		/// E.g. IRB6002->IRBT 6002 or IRB 2400->IRBT6002 & IRBP B CURVE
		/// </summary>
		/// <param name="irc5ctrl"></param>
		/// <param name="vchlp"></param>
		static bool HandleBaseFrameMovedBy(RsIrc5Controller irc5ctrl, ILgVCHelper vchlp)
		{
			bool bSave = false;
			foreach (RsMechanicalUnit mechunit in irc5ctrl.MechanicalUnits)
			{
				// Only the first attached child is linked to its carrier.
				object[] child = AttachmentSupport.GetAttachedChildren(mechunit.Mechanism, false);
				if (child.Length > 0)
				{
					foreach (RsMechanicalUnit mechunit2 in irc5ctrl.MechanicalUnits)
					{
						if (child[0] == mechunit2.Mechanism)
						{
							vchlp.SetBaseFrameMovedBy(mechunit2.Name, mechunit.GetRobotSingleName());
							bSave = true;
						}
					}
				}
			}
			return bSave;
		}

		/// <summary>
		/// Creates the install folder of the system.
		/// </summary>
		private void CreateInstallFolder(out string path)
		{
			// Create installation folder if it does not exist
			path = m_SystemPath + @"\INTERNAL\CFGWIZARD";
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Builds one MechUnitGroup for each task and, if requested, the "NORMAL"
		/// tasks, and loads them into the controller.
		/// </summary>
		/// <param name="VCHelper"></param>
		/// <param name="path"></param>
		/// <param name="mechList"></param>
		/// <param name="useSeparateTask"></param>
		private void BuildMechUnitGroupAndTask(ILgVCHelper VCHelper,
							   string path, List<List<string>> mechList, bool useSeparateTask)
		{

			StringBuilder mechunitGroups = new StringBuilder("SYS:CFG_1.0:5:0::\n#\nMECHANICAL_UNIT_GROUP:\n");
			int subGroupId = 1;
			// Sub-group IDs run across all tasks, so the names are TRACK, TRACK2, TRACK3 and so
			// on, in task order.
			for (int i = 0; i < mechList.Count; ++i)
			{
				int task = i + 1;
				string taskNo = task.ToString();
				mechunitGroups.Append(String.Format("-Name \"rob{0}\"  -Robot \"{1}\"",
												taskNo, TaskGetNoTCPRobot(i) == 0 ? "" : String.Format("ROB_{0}", taskNo)));

				for (int j = 0; j < mechList[i].Count; ++j)
				{
					mechunitGroups.Append(String.Format(" -MechanicalUnit_{0} \"{1}\"\\\n",
												subGroupId.ToString(),
												subGroupId == 1
											? "TRACK"
											: String.Format("TRACK{0}", subGroupId))
												);

					subGroupId++;
				}

				mechunitGroups.Append(String.Format(" -UseMotionPlanner \"motion_planner_{0}\"\n\n", taskNo));
			}

			// Add all task configuration for multiple mech systems except combinations with IRBT on TCP robot task
			if (useSeparateTask)
			{
				mechunitGroups.Append(String.Format("CAB_TASKS:\n "));
				for (int i = 0; i < mechList.Count; ++i)
				{
					string taskNo = (i + 1).ToString();
					mechunitGroups.Append(String.Format(
						"-Name \"{0}\"", TaskGetNoTCPRobot(i) == 0 ? String.Format("T_TRACK{0}", taskNo) : String.Format("T_ROB{0}", taskNo)));
					mechunitGroups.Append(String.Format(
						" -Type \"NORMAL\" -UseMechanicalUnitGroup  \"rob{0}\" -MotionTask\n", taskNo));
				}
			}

			path += @"\SYS.cfg";
			StreamWriter sw = new StreamWriter(path);
			sw.Write(mechunitGroups);
			sw.Close();

			// Loads the cfg file at cold startup, can be loaded at warmstart as well
			VCHelper.LoadCfgFile(path, VCCfgLoadMode.cnfIOlist);
		}


		private void LoadUserDefinedMedia()
		{
			XmlDocument doc = GetUserMediaFile();
			XPathNavigator navMapDoc = doc.CreateNavigator();
			navMapDoc.MoveToRoot();

			XmlNode node = doc.SelectSingleNode("Mapping/ExternalAxis");
			XmlNode n = GetMappingNode("Mapping/ExternalAxis");
			// User entries are appended after the built-in ones, so a duplicate name resolves to
			// the built-in entry first.
			if (node != null && n != null)
			{
				foreach (XmlNode child in node.ChildNodes)
				{
					XmlNode importNode = m_MappingDoc.ImportNode(child, true);
					n.AppendChild(importNode);
				}
			}
		}

		/// <summary>
		/// Recursively remove the ReadOnly attributes where present so that directories can be deleted.
		/// </summary>
		/// <param name="path"></param>
		private void RemoveReadOnlyAttribute(string path)
		{
			//exit if the given directory doesn't exist
			if (!Directory.Exists(path))
			{
				return;
			}

			DirectoryInfo di = new DirectoryInfo(path);
			di.Attributes = FileAttributes.Normal;
			string[] EntryStringArray = Directory.GetFileSystemEntries(path);
			foreach (string entry in EntryStringArray)
			{
				if (Directory.Exists(entry))
				{
					RemoveReadOnlyAttribute(entry);
				}
				else
				{
					//the current item is a file, so take off ReadOnly attribute if present.
					FileInfo fi = new FileInfo(entry);
					fi.Attributes = FileAttributes.Normal;
				}
			}
		}

		/// <summary>
		/// Checks if the model name, or the model name without a numbered suffix, is mapped.
		/// </summary>
		/// <param name="mappingType"></param>
		/// <param name="modelName"></param>
		/// <returns></returns>
		private bool CheckModelName(string mappingType, ref string modelName)
		{
			if (GetMappingNode(string.Format(mappingType, modelName)) != null)
				return true;

			// Copy suffixes are stripped only when the full name is not mapped, so "IRB140__02"
			// falls back to "IRB140" and "IRB140_02" does too.
			if (new System.Text.RegularExpressions.Regex("(__[0-9][0-9])$").Match(modelName).Success)
			{
				string strippedModelName = modelName.Substring(0, modelName.Length - 4);
				if (GetMappingNode(string.Format(mappingType, strippedModelName)) != null)
				{
					modelName = strippedModelName;
					return true;
				}
			}
			else if (new System.Text.RegularExpressions.Regex("(_[0-9][0-9])$").Match(modelName).Success)
			{
				string strippedModelName = modelName.Substring(0, modelName.Length - 3);
				if (GetMappingNode(string.Format(mappingType, strippedModelName)) != null)
				{
					modelName = strippedModelName;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the Model name.
		/// </summary>
		/// <param name="mechanism">The mechanism.</param>
		/// <returns></returns>
		private string GetModelName(Mechanism mechanism)
		{
			if (mechanism == null)
			{
				throw new ArgumentException();
			}

			// The lookup order is the model name, then the library file name, then the mechanism
			// name, all in upper case, and an empty string is returned when none is mapped.
			string mappingType = mechanism.MechanismType == MechanismType.Robot
								? "Mapping/Robot/Library[@name='{0}']" : "Mapping/ExternalAxis/Library[@name='{0}']";

			string modelName = mechanism.ModelName.ToUpper();
			if (CheckModelName(mappingType, ref modelName))
			{
				return modelName;
			} 

			if (mechanism.Library != null)
			{
				modelName = Path.GetFileNameWithoutExtension(mechanism.Library.FileInfo.FullName).ToUpper();
				if (CheckModelName(mappingType, ref modelName))
				{
					return modelName;
				} 
			}

			modelName = mechanism.Name.ToUpper();
			if (CheckModelName(mappingType, ref modelName))
			{
				return modelName;
			}

			return string.Empty;
		}

		private int GetNoOfDriveModuleAvailable(Mechanism mech)
		{
			string modelName = GetModelName(mech);

			string mappingEle = string.Format("Mapping/Robot/Library[@name='{0}']/size", modelName);

			XmlNode key = GetMappingNode(mappingEle);
			if (key == null)
			{
				throw new InvalidMechanismException();
			}
			if (key.InnerText == "small")
			{
				return 3;
			}
			if (key.InnerText == "medium")
			{
				return 2;
			}
			return 1;
		}

		private void GetRWVersion()
		{
			if (m_RobInstallMedia == null || m_RwVersion == null)
			{//seems this can be called at creation
				return;
			}
			string title = string.Empty;
			string type = string.Empty;
			string buildTag = string.Empty;
			m_RobInstallMedia.GetProgramInfo(out m_RwVersion.Major, out m_RwVersion.Minor,
												out m_RwVersion.Rev, out m_RwVersion.Build,
												out title, out type, out buildTag);
		}

		private bool IsPaintSystem()
		{
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.Robot)
					{
						string modelName = GetModelName(mech);
						string mappingEle = string.Format(
							"Mapping/Robot/Library[@name='{0}']/paint", modelName);
						XmlNode paint = GetMappingNode(mappingEle);
						if (paint != null)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private int GetNoPaintRobots()
		{
			int count = 0;
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.Robot)
					{
						string modelName = GetModelName(mech);
						string mappingEle = string.Format(
							"Mapping/Robot/Library[@name='{0}']/paint",
							modelName);
						XmlNode paint = GetMappingNode(mappingEle);
						if (paint != null)
						{
							count++;
						}
					}
				}
			}
			return count;
		}

		private bool IsPaintDriveModule(string path)
		{
			StreamReader sr = new StreamReader(path);
			while (sr.Peek() > 0)
			{
				string line = sr.ReadLine();
				if (!string.IsNullOrEmpty(line))
				{
					// A key file whose non-empty line equals "paint", in any case, marks a paint
					// drive module.
					if (0 == string.Compare(line, PAINT_SYSTEM, true))
					{
						sr.Close();
						return true;
					}
				}
			}
			sr.Close();
			return false;
		}

		private int GetNoPaintTracks()
		{
			int count = 0;
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						string modelName = GetModelName(mech);
						string mappingEle = string.Format(
							"Mapping/ExternalAxis/Library[@name='{0}']/paint",
							modelName);
						XmlNode paint = GetMappingNode(mappingEle);
						if (paint != null)
						{
							count++;
						}
					}
				}
			}
			return count;
		}

		private void AddPaintTrack()
		{
			for (int iTask = 0; iTask < m_TasksMechanisms.Count; iTask++)
			{
				foreach (Mechanism mech in m_TasksMechanisms[iTask])
				{
					if (mech.MechanismType == MechanismType.ExternalAxis)
					{
						string modelName = GetModelName(mech);

						string mappingEle = string.Format(
							"Mapping/ExternalAxis/Library[@name='{0}']/paint",
							modelName);

						XmlNode paint = GetMappingNode(mappingEle);
						if (paint != null)
						{
							m_listOfAddedMechanisms.Add(mech);
						}
					}
				}
			}
		}

		private void GetProgramMatchingExtKeyInMediaPool(string KeyString, out string ProgramPath)
		{
			if (m_RobInstallSystem == null)
			{
				m_RobInstallSystem = new RobInstallSystemClass();
			}

			ProgramPath = string.Empty;
			string signatures;
			uint count;
			uint ExtensionLevel;
			try
			{
				m_RobInstallSystem.GetKeystringInfo(KeyString, out count, out ExtensionLevel, out signatures);
			}
			catch (System.Exception)
			{
				return;
			}
			if (signatures.Length == 0)
			{
				return;
			}
			uint uiCount;
			RobInstallMediapoolEnumItems enumItem;

			ProgramType ptype;
			ptype = ProgramType.ROBWARE_ADDIN;
			try
			{
				m_RobInstallMediapool.GetEnumMediapoolItemsByTitle(ptype,signatures, out enumItem, out uiCount);
			}
			catch (System.Exception)
			{
				return;
			}
			string path = string.Empty;
			ushort old_major=0, old_minor=0, old_revision=0, old_build=0;
			enumItem.Reset();
			while (true)
			{
				RobInstallMediapoolItem itemCD;
				uint uiFetched;
				try
				{
					enumItem.Next(1, out itemCD, out uiFetched);
				}
				catch (System.Exception)
				{
					break;
				}

				if (itemCD == null || uiFetched == 0)
				{
					break;
				}
				bool bPriority = false;

				ushort new_major;
				itemCD.GetMajor(out new_major);
				ushort new_minor;
				itemCD.GetMinor(out new_minor);
				ushort new_revision;
				itemCD.GetRevision(out new_revision);
				ushort new_build;
				itemCD.GetBuild(out new_build);
				// The candidate replaces the kept one when its version, compared from major down
				// to build, is greater than the kept one.
				if (new_major != old_major) bPriority = new_major > old_major;
				else if (new_minor != old_minor) bPriority = new_minor > old_minor;
				else if (new_revision != old_revision) bPriority = new_revision > old_revision;
				else bPriority = new_build > old_build;
				if (bPriority)
				{
					old_major = new_major;
					old_minor = new_minor;
					old_revision = new_revision;
					old_build = new_build;
					itemCD.GetPath(out path);
				}
			}
			ProgramPath = path;
		}

		private bool IsDynamicTrackMediaAvailable(Mechanism mech)
		{
			string modelName = GetModelName(mech);
			string mappingEle = string.Format("Mapping/ExternalAxis/Library[@name='{0}']/extopt_single",
									modelName);
			XmlNode node = GetMappingNode(mappingEle);
			if (node == null)
			{
				throw new InvalidMechanismException();
			}

			string key = string.Empty;
			string content = string.Empty;
			// A file path taken as-is leaves content and key empty here, so the result is false.
			if (!File.Exists(node.InnerText))
			{
				string path = string.Empty;
				try
				{
					content = GetMediaPoolPath(node.InnerText);
					path = Path.Combine(content, "extkey.kxt");
				}
				catch (System.Exception)
				{
					//package not installed
				}
				//we can still use extkey files from older programs as long as the signature number hasnt changed
				if (File.Exists(path)) //not installed as a package
				{
					GetKeyString(path, out key);
				}
				else //mightve been installed as a package
				{
					key = node.InnerText;
					//we still need to build the ext_opt manually, so get the path
					GetProgramMatchingExtKeyInMediaPool(key, out content);
				}
			}

			if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(key))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks if a mechanism is not supported. 
		/// Mechanisms which can only be used together with certain Motion mechanisms are
		/// not suppored and may only be instantiated as static mechanism in the same rapidtask.
		/// </summary>
		/// <param name="mech"></param>
		/// <returns></returns>
		private bool IsNotSupportedMechanism(Mechanism mech)
		{
			if (mech == null)
				throw new ArgumentNullException();

			// Model names are matched by prefix, ignoring case.
			if (mech.ModelName.StartsWith("FlexTrack_", StringComparison.OrdinalIgnoreCase) ||
				mech.ModelName.StartsWith("FlexPLP_", StringComparison.OrdinalIgnoreCase))
			{
				//FlexTrack and FlexPLP are always mounted on a IRBT
				return true;
			}
			else
				return false;
		}
		#endregion

		#region Exceptions
		/// <summary>
		/// DirectoryExistsException, a exception thrown when the system directory already exists.
		/// </summary>
		[Serializable]
		internal class DirectoryExistsException : System.Exception
		{
			public DirectoryExistsException()
			{
			}

			/// <summary>
			/// This constructor is needed for serialization, i.e. across app domain boundaries.
			/// </summary>
			/// <param name="info"></param>
			/// <param name="ctx"></param>
			protected DirectoryExistsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctx)
			  : base(info, ctx) { }
		}

		/// <summary>
		/// Thrown when a mechanism is not found in the mapping table.
		/// </summary>
		public class InvalidMechanismException : System.Exception
		{
			public InvalidMechanismException()
			{
			}
		}
		#endregion
	}
}
