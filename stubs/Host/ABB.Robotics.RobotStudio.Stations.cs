// Stand-in for the host program's API: station services (controller events, sync log messages, controller software products and templates, controller enums).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Controllers;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;

namespace ABB.Robotics.RobotStudio.Stations
{
	// ---- levels, formats and controller enums ----

	public enum FeatureLevel
	{
		Basic, Pro
	}

	public enum ProjectFormat
	{
		Rsx, Rsstn
	}

	public enum VirtualControllerRestartMode
	{
		Default, Warm, ColdStart, ColdConfigured, Initialize, NoRestart, NotStarted, PowerOn, Recovery, Reset, Restart, Automatic
	}

	public enum SyncDirection
	{
		ToController, ToStation, SystemToStation
	}

	public enum RobBaseFrameType
	{
		eBase, eTrack, eConveyor, eConveyorGroup, Conveyor, ConveyorPinned
	}

	public enum RobMechUnitType
	{
		Robot, RobArm, Positioner, External
	}

	public enum RobCtrlType
	{
		PhysicalFs
	}

	public enum RobExecutionState
	{
		Stopped, Running
	}

	public enum RobHResult
	{
		FileAccessNotBackupAndRestore, FromWin32Error101E
	}

	[Flags]
	public enum RobModuleAttributes
	{
		None = 0, SysModule = 1
	}

	public class RobModuleInfo
	{
		public string Name { get; set; }

		public bool IsSystemModule { get; set; }
	}

	public class RobLoginInfo
	{
	}

	public struct RobMastershipStatus
	{
	}

	/// <summary>Mastership of a controller resource, handed out by a MastershipBase.</summary>
	public class MastershipToken
	{
		public MastershipToken(global::RobApiWrapper.MastershipBase owner, global::ValleTia.RobMastershipResource resource, bool granted)
		{
			Owner = owner;
			Resource = resource;
			Granted = granted;
		}

		public global::RobApiWrapper.MastershipBase Owner { get; }

		public global::ValleTia.RobMastershipResource Resource { get; }

		/// <summary>Whether the controller granted it (false: held locally while another client has it).</summary>
		public bool Granted { get; }
	}

	public enum RobIOSignalLogicalState
	{
		Unlocked, Locked
	}

	public enum RobIOUnitLogicalState
	{
		Connected, Disconnected
	}

	public enum RobIOSignalSearchMethod
	{
		ByType
	}

	public enum RobIOSignalWriteMode
	{
		LogicalValue
	}

	public class RobIOSignalSearchProperties
	{
		public RobIOSignalSearchMethod Method { get; set; }
	}

	public class RobIOSignalWriteArguments
	{
	}

	public class RobIOSignalProperties
	{
		public RobIOSignalLogicalState LogicalState { get; set; }

		public global::RobotStudio.Services.RobApi.Retained.RobIOSignalValue LogicalValue { get; set; }
	}

	public class RobIOUnitProperties
	{
		public RobIOUnitLogicalState LogicalState { get; set; }
	}

	public enum TPEventType
	{
		TP_INSTRUCTION, TP_READ, TP_CLOSE
	}

	public enum VCCfgLoadMode
	{
		cnfIOlist
	}

	public enum VCElogType
	{
		elogError, elogWarning
	}

	/// <summary>Keeps the controller configuration service loaded; the plug-in only holds a reference to it.</summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class KeepRobCfgBSOinMemCoClass
	{
	}

	// ---- RAPID synchronisation ----

	public enum SyncLogMessageSeverity
	{
		Info, Warning, Error, FatalError, Information = Info
	}

	public enum SyncLogMessageId
	{
		IdentifierTooLong = 4057
	}

	/// <summary>One message of a synchronisation run: an id (a SyncLogMessageId value), a severity and the text arguments.</summary>
	public class SyncLogMessage
	{
		public SyncLogMessage(int id, SyncLogMessageSeverity severity, params string[] stringArguments)
		{
			Id = id;
			Severity = severity;
			StringArguments = new List<string>(stringArguments);
		}

		public int Id { get; }

		public SyncLogMessageSeverity Severity { get; }

		public List<string> StringArguments { get; }
	}

	/// <summary>A RAPID instruction split into tokens.</summary>
	public class RasSentence
	{
		public RasSentence(IEnumerable<RasToken> tokens)
		{
			Tokens = tokens.ToList();
		}

		public List<RasToken> Tokens { get; }

		/// <summary>The first identifier token: the instruction name.</summary>
		public void GetInstructionNameTokenData(out RasToken.TokenType type, out string name)
		{
			RasToken t = Tokens.FirstOrDefault(x => x.Type == RasToken.TokenType.Identifier);
			type = t?.Type ?? RasToken.TokenType.Identifier;
			name = t?.Strings.FirstOrDefault();
		}
	}

	public class RasToken
	{
		public enum TokenType
		{
			Identifier, Keyword, Literal, BasicParserPoint, BasicParserExpression
		}

		public enum TokenCategory
		{
			Word, Value, Point
		}

		public RasToken(TokenType type, params string[] strings)
		{
			Type = type;
			Strings = strings.ToList();
		}

		public TokenType Type { get; }

		public List<string> Strings { get; }

		public static TokenCategory GetCategory(TokenType type)
		{
			switch (type)
			{
				case TokenType.BasicParserPoint:
					return TokenCategory.Point;
				case TokenType.Literal:
				case TokenType.BasicParserExpression:
					return TokenCategory.Value;
				default:
					return TokenCategory.Word;
			}
		}
	}

	// ---- controller services ----

	/// <summary>Tells the RAPID editor about controllers that start, disconnect or go away.</summary>
	public class RapidCommandHandler
	{
		public static RapidCommandHandler Instance { get; } = new RapidCommandHandler();

		/// <summary>The offline controllers the RAPID editor works with, by system id.</summary>
		public Dictionary<string, global::ValleTia.RapidServices.SystemToken> OfflineControllers { get; } = new Dictionary<string, global::ValleTia.RapidServices.SystemToken>();

		public void OnOfflineControllerStarted(SystemId systemId, global::ValleTia.RapidServices.SystemToken token)
		{
			OfflineControllers[systemId.ToString()] = token;
		}

		public void OnControllerDisconnected(SystemId systemId)
		{
			OfflineControllers.Remove(systemId.ToString());
		}

		public void OnControllerRemoved(SystemId systemId)
		{
			OfflineControllers.Remove(systemId.ToString());
		}
	}

	public static class RestartHandler
	{
		/// <summary>Set by the plug-in: starts the station controller of a virtual controller reference (reference, whether the user asked).</summary>
		public static Func<global::RobotStudio.Services.Controller.VirtualControllerReference, bool, Task> DoStartStationController { get; set; }

		/// <summary>Set by the plug-in: whether the station controller a controller reference names can be restarted in that mode.</summary>
		public static Func<global::RobotStudio.Services.RobApi.ControllerObjectReference, global::ValleTia.Framework.RobRestartMode, bool> CanRestartStationController { get; set; }

		/// <summary>Set by the plug-in: restarts (or, ShutdownStart, shuts down) the station controller a controller reference names.</summary>
		public static Func<global::RobotStudio.Services.RobApi.ControllerObjectReference, global::ValleTia.Framework.RobRestartMode, Task> RestartStationController { get; set; }

		/// <summary>What the host's restart command does for a station controller: false when the plug-in does not allow it, else restarts it.</summary>
		public static async Task<bool> RestartAsync(global::RobotStudio.Services.RobApi.ControllerObjectReference ctrlRef, global::ValleTia.Framework.RobRestartMode mode)
		{
			if (CanRestartStationController == null || RestartStationController == null || !CanRestartStationController(ctrlRef, mode))
				return false;
			await RestartStationController(ctrlRef, mode);
			return true;
		}
	}

	/// <summary>Virtual teach pendant windows, by system id.</summary>
	public static class VfpLauncher
	{
		public static HashSet<string> OpenSystems { get; } = new HashSet<string>();

		public static Task CloseVFP(string systemId)
		{
			return CloseVFP(systemId, false);
		}

		/// <summary>Closes the virtual teach pendant of the system, if one is open.</summary>
		public static Task CloseVFP(this string systemId, bool waitForExit)
		{
			OpenSystems.Remove(systemId);
			return Task.CompletedTask;
		}
	}

	public static class RobVcFactory
	{
		/// <summary>The system ids of the virtual controllers that were stopped.</summary>
		public static List<string> StoppedSystems { get; } = new List<string>();

		public static Task StopVCKindlyAndThenHard(string systemId, bool waitForExit)
		{
			StoppedSystems.Add(systemId);
			return Task.CompletedTask;
		}
	}

	public static class VcProjectHelper
	{
		/// <summary>Restores a missing system folder from the backup folder, when there is one.</summary>
		public static Task RecreateOrRestoreProjectControllerIfNeeded(string systemPath, string backupFolder, bool askUserIfNeeded)
		{
			if (!Directory.Exists(systemPath) && !string.IsNullOrEmpty(backupFolder) && Directory.Exists(backupFolder))
			{
				CopyDirectory(backupFolder, systemPath);
			}
			return Task.CompletedTask;
		}

		private static void CopyDirectory(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
			{
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			}
			foreach (string d in Directory.GetDirectories(from))
			{
				CopyDirectory(d, Path.Combine(to, Path.GetFileName(d)));
			}
		}
	}

	public static class UsageLogger
	{
		public static List<string> Entries { get; } = new List<string>();

		public static void Log(string category, string action)
		{
			Entries.Add(category + ": " + action);
		}
	}

	public static class RobUtils
	{
		/// <summary>Drops a "prefix:" from a mechanical unit type, e.g. "LIB:tcprobot" gives "tcprobot".</summary>
		public static string StripMechUnitPrefix(string type)
		{
			int i = type?.LastIndexOf(':') ?? -1;
			return i < 0 ? type : type.Substring(i + 1);
		}
	}

	public static class RegexHelper
	{
		/// <summary>Matches the whole input against the pattern (case-insensitive) and gives the named groups.</summary>
		public static bool Match(string pattern, string input, out Dictionary<string, string> groups)
		{
			groups = new Dictionary<string, string>();
			Regex regex = new Regex("^(?:" + pattern + ")$", RegexOptions.IgnoreCase);
			System.Text.RegularExpressions.Match m = regex.Match(input ?? string.Empty);
			if (!m.Success)
			{
				return false;
			}
			foreach (string name in regex.GetGroupNames().Where(n => !int.TryParse(n, out _)))
			{
				groups[name] = m.Groups[name].Value;
			}
			return true;
		}
	}

	/// <summary>
	/// A boolean expression of comparisons (==, !=, &lt;, &gt;, &lt;=, &gt;=) between numbers or words, joined by
	/// &amp;&amp;, ||, ! and parentheses, e.g. "120 &gt;= 100 &amp;&amp; (A == a || B != C)".
	/// </summary>
	public class LogicExpression
	{
		private readonly List<string> _tokens;
		private readonly StringComparison _comparison;
		private int _pos;

		public LogicExpression(string expression, bool ignoreCase)
		{
			_tokens = Regex.Matches(expression, @"\s*(&&|\|\||==|!=|<=|>=|<|>|!|\(|\)|""[^""]*""|'[^']*'|[^\s&|=!<>()]+)")
				.Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToList();
			_comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
		}

		public bool Evaluate()
		{
			_pos = 0;
			bool value = Or();
			if (_pos != _tokens.Count)
			{
				throw new FormatException("Unexpected '" + _tokens[_pos] + "' in expression.");
			}
			return value;
		}

		private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;

		private string Next()
		{
			if (_pos >= _tokens.Count)
			{
				throw new FormatException("Expression ends too early.");
			}
			return _tokens[_pos++];
		}

		private bool Or()
		{
			bool v = And();
			while (Peek == "||")
			{
				Next();
				v = And() | v;
			}
			return v;
		}

		private bool And()
		{
			bool v = Unary();
			while (Peek == "&&")
			{
				Next();
				v = Unary() & v;
			}
			return v;
		}

		private bool Unary()
		{
			if (Peek == "!")
			{
				Next();
				return !Unary();
			}
			if (Peek == "(")
			{
				Next();
				bool v = Or();
				if (Next() != ")")
				{
					throw new FormatException("Missing ')' in expression.");
				}
				return v;
			}
			string left = Operand();
			string op = Peek;
			if (op != "==" && op != "!=" && op != "<" && op != ">" && op != "<=" && op != ">=")
			{
				if (bool.TryParse(left, out bool b))
				{
					return b;
				}
				throw new FormatException("'" + left + "' is not a condition.");
			}
			Next();
			string right = Operand();
			int cmp = double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out double l) && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out double r)
				? l.CompareTo(r)
				: string.Compare(left, right, _comparison);
			switch (op)
			{
				case "==": return cmp == 0;
				case "!=": return cmp != 0;
				case "<": return cmp < 0;
				case ">": return cmp > 0;
				case "<=": return cmp <= 0;
				default: return cmp >= 0;
			}
		}

		private string Operand()
		{
			string t = Next();
			return t.Length >= 2 && (t[0] == '"' || t[0] == '\'') ? t.Substring(1, t.Length - 2) : t;
		}
	}

	// ---- controller software products (RPK), templates and package info ----

	public class ProductIdentity
	{
		public string Id { get; set; }

		public RobMediaVersion Version { get; set; }
	}

	/// <summary>A product of a system (controller software or an add-in); equal when id and version are.</summary>
	public class ProductInformation
	{
		public string ProductDescription { get; set; }

		public ProductIdentity ProductIdentity { get; set; } = new ProductIdentity();

		public override bool Equals(object obj)
		{
			return obj is ProductInformation p && p.ProductIdentity?.Id == ProductIdentity?.Id && Equals(p.ProductIdentity?.Version?.ToString(), ProductIdentity?.Version?.ToString());
		}

		public override int GetHashCode()
		{
			return ProductIdentity?.Id?.GetHashCode() ?? 0;
		}
	}

	/// <summary>An unpacked controller software or add-in product package and the features (option ids) it provides.</summary>
	public class RpkInfo
	{
		/// <summary>The products the host knows (what RpkFinder searches): its installed controller software first.</summary>
		public static List<RpkInfo> KnownProducts { get; } = new List<RpkInfo> { global::RobotStudio.Services.Systems.TemplateSystems.Installation.RobotWare() };

		public ProductInformation ProductInformation { get; set; } = new ProductInformation();

		public global::RobotStudio.Services.Systems.PackageComponent PackageComponent { get; set; }

		public DirectoryInfo UnpackedDirectory { get; set; }

		/// <summary>True for the controller software itself, false for an add-in.</summary>
		public bool IsRobotWare { get; set; }

		public List<string> Features { get; } = new List<string>();

		/// <summary>Whether a known add-in product provides the feature.</summary>
		public static bool IsAddinFeature(string optionId)
		{
			return KnownProducts.Any(p => !p.IsRobotWare && p.Features.Contains(optionId));
		}
	}

	/// <summary>Finds the add-in products of a controller software version, or of a distribution package.</summary>
	public class RpkFinder
	{
		private readonly List<RpkInfo> _products;

		private RpkFinder(List<RpkInfo> products)
		{
			_products = products;
		}

		public static Task<RpkFinder> CreateAsync(RobMediaVersion robotWareVersion, DistributionPackage package)
		{
			IEnumerable<RpkInfo> products = RpkInfo.KnownProducts.Where(p => !p.IsRobotWare);
			if (package != null)
			{
				products = products.Where(p => p.PackageComponent?.Package == package);
			}
			else if (robotWareVersion != null)
			{
				products = products.Where(p => p.ProductInformation.ProductIdentity.Version?.ToString() == robotWareVersion.ToString());
			}
			return Task.FromResult(new RpkFinder(products.ToList()));
		}

		public IEnumerable<RpkInfo> GetProducts(string optionId)
		{
			return _products.Where(p => p.Features.Contains(optionId)).ToList();
		}
	}

	/// <summary>A system template in RPK form: the robot models it is made for and the system name it suggests.</summary>
	public class TemplateSystemRpk
	{
		public string DefaultSystemName { get; set; }

		public List<string> ModelNames { get; } = new List<string>();
	}

	/// <summary>The product settings of the host: the manifests of the loaded products.</summary>
	public class SettingsManager
	{
		public ProductSettings GetSettings2 { get; } = new ProductSettings();
	}

	public class ProductSettings
	{
		public List<ProductSetting> Products { get; } = new List<ProductSetting>();
	}

	public class ProductSetting
	{
		/// <summary>The product manifest (XML with Feature elements that carry an id attribute).</summary>
		public Stream ProductManifestStream { get; set; }
	}

	public static class ProductManifestReader
	{
		public static ProductManifest ProductManifestFileReader(Stream stream)
		{
			return new ProductManifest(XDocument.Load(stream));
		}
	}

	public class ProductManifest
	{
		private readonly XDocument _document;

		public ProductManifest(XDocument document)
		{
			_document = document;
		}

		/// <summary>The Feature element with the id, or null.</summary>
		public XElement GetFeatureInformation(string featureId)
		{
			return _document.Descendants().FirstOrDefault(e => e.Name.LocalName == "Feature" && (string)e.Attribute("id") == featureId);
		}
	}

	/// <summary>Identifies a package component (id and version) when looking for its package.</summary>
	public class PackageComponentInfo
	{
		public string Id { get; set; }

		public string Version { get; set; }
	}

	public static class OnlinePackageCache
	{
		/// <summary>The library packages the online store offers.</summary>
		public static List<InstallablePackageVersion> ModelPackages { get; } = new List<InstallablePackageVersion>();

		public static Task<IEnumerable<InstallablePackageVersion>> GetModelPackagesAsync(bool refreshIfOutdated)
		{
			return Task.FromResult<IEnumerable<InstallablePackageVersion>>(ModelPackages.ToList());
		}
	}

	/// <summary>Replaces the robot options of a system with those of a new robot.</summary>
	public static class RobotOptionReplacer
	{
		public enum InfoMessage
		{
			None, AddedVirtualLicense
		}

		/// <summary>
		/// The system (its system.xml) takes the new robot's robot option in place of the robot option of its robot (the n-th
		/// robot option for robot n), the manipulator of its n-th robot unit drives the new model, and the other new options
		/// are added.
		/// </summary>
		public static Task<InfoMessage> Replace(string systemPath, RobMediaVersion robotWareVersion, IEnumerable<OptionInfo> newRobotFeatures)
		{
			var system = SystemHelper.GetSystemInfo(systemPath) ?? throw new DirectoryNotFoundException(systemPath);
			var features = newRobotFeatures.ToList();
			var robot = features.FirstOrDefault(f => SystemInfo.RobotModel(f.OptionID) != null);
			if (robot != null)
			{
				int number = System.Math.Max(robot.RobotNumber, 1);
				var robotOptions = Enumerable.Range(0, system.Options.Count).Where(i => SystemInfo.IsRobotOption(system.Options[i])).ToList();
				if (number <= robotOptions.Count)
					system.Options[robotOptions[number - 1]] = robot.OptionID;
				else
					system.Options.Add(robot.OptionID);
				var cfg = system.Configuration;
				var manipulator = cfg.MechanismData.Manipulators
					.Where(m => m.MechUnitNames.Any(u => cfg.MechUnits.TryGetValue(u, out var unit) && unit.Type == RobMechUnitType.Robot)).ElementAtOrDefault(number - 1);
				if (manipulator != null)
					manipulator.LibraryType = SystemInfo.RobotModel(robot.OptionID);
			}
			system.Options.AddRange(features.Where(f => f != robot).Select(f => f.OptionID).Except(system.Options));
			system.Save(systemPath);
			return Task.FromResult(InfoMessage.None);
		}
	}

	/// <summary>A controller software media folder.</summary>
	public class RobInstallMedia
	{
		public string Path { get; set; }

		public RobMediaVersion Version { get; set; }
	}

	public static class ShowInstallationEditor
	{
		/// <summary>The system paths whose installation was opened for editing.</summary>
		public static List<string> EditedSystems { get; } = new List<string>();

		public static Task Invoke(System.Windows.Forms.IWin32Window owner, string systemPath)
		{
			EditedSystems.Add(systemPath);
			return Task.CompletedTask;
		}
	}
}
