// Stand-in for the host program's API: reading, merging and writing controller configuration (.cfg) files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ABB.Robotics.RobotStudio.Services.RobApi.DataTypes;

namespace ABB.Robotics.RobotStudio.Controllers.RemoteFileSystem
{
	/// <summary>
	/// Parses a configuration file: a header line ("MOC:CFG_1.0:6:0::"), then types ("ARM:") separated by "#" lines,
	/// each holding instances of "-attribute value" pairs; an instance ends at a blank line, a line ending in "\" continues it.
	/// </summary>
	public class CfgParser
	{
		readonly string _text;
		readonly bool _strict;

		/// <param name="strict">When true a line that is no type, attribute or separator throws; else it is skipped.</param>
		public CfgParser(string text, bool strict)
		{
			_text = text ?? string.Empty;
			_strict = strict;
		}

		public CfgFile Parse()
		{
			var file = new CfgFile();
			CfgType type = null;
			var pending = new StringBuilder();
			int lineNo = 0;

			void Flush()
			{
				var text = pending.ToString().Trim();
				pending.Clear();
				if (text.Length == 0)
					return;
				if (type == null)
				{
					if (_strict)
						throw new FormatException("Instance outside a type near line " + lineNo);
					return;
				}
				type.Instances.Add(CfgInstance.FromText(text));
			}

			bool continued = false;
			foreach (var raw in _text.Replace("\r\n", "\n").Split('\n'))
			{
				lineNo++;
				var trimmed = raw.Trim();
				if (file.Header == null && trimmed.Length > 0)
				{
					file.Header = trimmed;
					continue;
				}
				bool wasContinued = continued;
				continued = trimmed.EndsWith("\\");
				if (wasContinued && trimmed.Length > 0)
				{
					pending.Append(' ').Append(trimmed.TrimEnd('\\'));
					continue;
				}
				if (trimmed.Length == 0)
				{
					Flush();
					continue;
				}
				if (trimmed.StartsWith("#"))
				{
					Flush();
					type = null;
					continue;
				}
				if (trimmed.StartsWith("-"))
				{
					Flush();
					pending.Append(trimmed.TrimEnd('\\'));
					continue;
				}
				if (trimmed.EndsWith(":"))
				{
					Flush();
					type = new CfgType(trimmed.TrimEnd(':'));
					file.Types.Add(type);
					continue;
				}
				if (_strict)
					throw new FormatException("Unexpected text at line " + lineNo + ": " + trimmed);
			}
			Flush();
			return file;
		}
	}

	/// <summary>A parsed configuration file (one domain).</summary>
	public class CfgFile
	{
		public string Header { get; set; }

		/// <summary>The domain named by the header (e.g. "MOC").</summary>
		public string Domain => Header?.Split(':')[0];

		public List<CfgType> Types { get; } = new List<CfgType>();

		public CfgType this[string typeName] => Types.FirstOrDefault(t => string.Equals(t.Name, typeName, StringComparison.OrdinalIgnoreCase));

		/// <summary>
		/// For the settings' types, each instance that also exists in <paramref name="other"/> takes the other's attributes,
		/// except the attributes excluded for that instance, which keep their values here.
		/// </summary>
		public void ReplaceTypeAttributes(CfgFile other, ReplaceSettings settings)
		{
			foreach (var typeName in settings.Types)
			{
				var mine = this[typeName];
				var theirs = other[typeName];
				if (mine == null || theirs == null)
					continue;
				foreach (var instance in mine.Instances)
				{
					var source = theirs[instance.Name];
					if (source == null)
						continue;
					var kept = settings.GetExclusions(instance.Name)
						.Select(a => new KeyValuePair<string, string>(a, instance[a]))
						.Where(p => instance.Has(p.Key))
						.ToList();
					instance.Attributes.Clear();
					instance.Attributes.AddRange(source.Attributes);
					foreach (var p in kept)
						instance[p.Key] = p.Value;
				}
			}
		}

		/// <summary>The instances of the given types are replaced by the other file's (a type missing there ends up empty).</summary>
		public void ReplaceTypeInstances(CfgFile other, IEnumerable<string> typeNames)
		{
			foreach (var typeName in typeNames)
			{
				var theirs = other[typeName];
				var mine = this[typeName];
				if (mine == null)
				{
					if (theirs == null)
						continue;
					Types.Add(mine = new CfgType(theirs.Name));
				}
				mine.Instances.Clear();
				if (theirs != null)
					mine.Instances.AddRange(theirs.Instances.Select(i => i.Clone()));
			}
		}

		public string Serialize()
		{
			var sb = new StringBuilder();
			sb.Append(Header ?? string.Empty).Append("\r\n");
			foreach (var type in Types)
			{
				sb.Append("#\r\n").Append(type.Name).Append(":\r\n");
				foreach (var instance in type.Instances)
					sb.Append("\r\n      ").Append(instance.ToText()).Append("\r\n");
			}
			return sb.ToString();
		}
	}

	public class CfgType
	{
		public CfgType(string name) { Name = name; }

		public string Name { get; }
		public List<CfgInstance> Instances { get; } = new List<CfgInstance>();

		/// <summary>The instance with that -name, or null.</summary>
		public CfgInstance this[string name] => Instances.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>One instance: its attributes in file order (a flag attribute has a null value).</summary>
	public class CfgInstance
	{
		public List<KeyValuePair<string, string>> Attributes { get; } = new List<KeyValuePair<string, string>>();

		public string Name => this["name"];

		public bool Has(string attribute) => Attributes.Any(a => string.Equals(a.Key, attribute, StringComparison.OrdinalIgnoreCase));

		/// <summary>The attribute's value, or null; setting adds or replaces it.</summary>
		public string this[string attribute]
		{
			get => Attributes.FirstOrDefault(a => string.Equals(a.Key, attribute, StringComparison.OrdinalIgnoreCase)).Value;
			set
			{
				int i = Attributes.FindIndex(a => string.Equals(a.Key, attribute, StringComparison.OrdinalIgnoreCase));
				var pair = new KeyValuePair<string, string>(i >= 0 ? Attributes[i].Key : attribute, value);
				if (i >= 0)
					Attributes[i] = pair;
				else
					Attributes.Add(pair);
			}
		}

		public CfgInstance Clone()
		{
			var c = new CfgInstance();
			c.Attributes.AddRange(Attributes);
			return c;
		}

		static readonly Regex Token = new Regex(@"-(?<key>[A-Za-z_]\w*)(?:\s+(?:""(?<value>[^""]*)""|(?<value>-?\d[^\s]*|[^\s""\\-][^\s]*)))?");

		/// <summary>Reads "-attribute value" pairs (a value may be quoted; an attribute without value is a flag).</summary>
		public static CfgInstance FromText(string text)
		{
			var instance = new CfgInstance();
			foreach (Match m in Token.Matches(text))
				instance.Attributes.Add(new KeyValuePair<string, string>(m.Groups["key"].Value, m.Groups["value"].Success ? m.Groups["value"].Value : null));
			return instance;
		}

		/// <summary>Numbers are written as they are, other values quoted.</summary>
		public string ToText() => string.Join(" ", Attributes.Select(a => "-" + a.Key + (a.Value == null ? "" :
			double.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? " " + a.Value : " \"" + a.Value + "\"")));
	}
}
