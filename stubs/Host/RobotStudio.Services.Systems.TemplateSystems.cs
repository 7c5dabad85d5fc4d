// Stand-in for the host program's API: the system template stores (what options, selectors, products and configuration a robot model brings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems.Gandalf;
using ValleTia.RAPIDSync.Services;

namespace RobotStudio.Services.Systems.TemplateSystems
{
	/// <summary>How a wizard lays out its buttons.</summary>
	public enum ButtonLayoutKind
	{
		Default
	}

	/// <summary>An option a template adds to a system.</summary>
	public class TemplateOption : ITemplateItem
	{
		public TemplateOption(OptionInfo option) { Option = option; }

		public OptionInfo Option { get; }
	}

	/// <summary>A robot model's template: its items (options and selectors), the products it needs and its configuration files.</summary>
	public class ModelTemplate
	{
		public RobMediaVersion MinRobotWareVersion { get; set; }
		public List<ITemplateItem> Items { get; } = new List<ITemplateItem>();
		public List<ProductInfo> Products { get; } = new List<ProductInfo>();
		public List<string> ConfigurationFiles { get; } = new List<string>();
	}

	/// <summary>The host's installed controller software and its templates (Data/RobotWare/Installed.xml), read when first asked.</summary>
	internal static class Installation
	{
		internal static XElement Root { get; } = XElement.Load(Path.Combine(ValleTia.GUISupport.AppConfiguration.DataDirectory, "RobotWare", "Installed.xml"));

		internal static RobMediaVersion Version => RobMediaVersion.TryParse((string)Root.Attribute("version"), out var version) ? version : null;

		/// <summary>The installed controller software as a known product.</summary>
		internal static RpkInfo RobotWare()
		{
			var rpk = new RpkInfo { IsRobotWare = true };
			rpk.ProductInformation.ProductIdentity = new ProductIdentity { Id = (string)Root.Attribute("id"), Version = Version };
			return rpk;
		}

		/// <summary>The options of a template element.</summary>
		internal static List<ITemplateItem> Options(XElement template) =>
			template.Elements("Option").Select(o => (ITemplateItem)new TemplateOption(new OptionInfo((string)o.Attribute("id")))).ToList();

		internal static Dictionary<string, ModelTemplate> ModelTemplates()
		{
			var templates = new Dictionary<string, ModelTemplate>(StringComparer.OrdinalIgnoreCase);
			foreach (var element in Root.Elements("ModelTemplate"))
			{
				var template = templates[(string)element.Attribute("model")] = new ModelTemplate { MinRobotWareVersion = Version };
				template.Items.AddRange(Options(element));
			}
			return templates;
		}
	}

	/// <summary>The RPK template store: the installed templates (ModelTemplates and BaseTemplates).</summary>
	public static class TemplateStoreRpk
	{
		public static Dictionary<string, ModelTemplate> ModelTemplates { get; } = Installation.ModelTemplates();

		/// <summary>Base templates by name (e.g. "Multimove").</summary>
		public static Dictionary<string, List<ITemplateItem>> BaseTemplates { get; } =
			Installation.Root.Elements("BaseTemplate").ToDictionary(b => (string)b.Attribute("name"), Installation.Options, StringComparer.OrdinalIgnoreCase);

		public static bool ModelHasTemplate(RobMediaVersion robotWareVersion, string modelName) => Find(robotWareVersion, modelName) != null;

		/// <summary>
		/// Adds the template items of the models to items (and their products to products), robot options for the robot
		/// robotNumber; true when every model had a template. The helper (the caller's mechanism classification) and the
		/// rotation do not change the stored items.
		/// </summary>
		public static bool GetTemplateItems(RobMediaVersion robotWareVersion, object mechanismHelper, int robotNumber, IEnumerable<string> modelNames, Vector3 rotation,
			List<ITemplateItem> items, List<ProductInfo> products = null)
		{
			bool all = true;
			foreach (var name in modelNames)
			{
				var template = Find(robotWareVersion, name);
				if (template == null)
				{
					all = false;
					continue;
				}
				items.AddRange(template.Items.Select(i => i is TemplateOption o && SystemInfo.IsRobotOption(o.Option.OptionID)
					? new TemplateOption(new OptionInfo(o.Option.OptionID) { RobotNumber = robotNumber }) : i));
				products?.AddRange(template.Products.Where(p => !products.Any(q => q.Id == p.Id && q.Version == p.Version)));
			}
			return all;
		}

		/// <summary>The base template's items, or null when there is no such base template.</summary>
		public static IEnumerable<ITemplateItem> GetItemsFromBaseTemplate(RobMediaVersion robotWareVersion, string name, Dictionary<string, string> attributes = null) =>
			BaseTemplates.TryGetValue(name, out var items) ? items.ToList() : null;

		/// <summary>The options of the items: plain options and the features of each selector's selected item.</summary>
		public static IEnumerable<OptionInfo> GetFeatures(IEnumerable<ITemplateItem> items)
		{
			foreach (var item in items)
			{
				if (item is TemplateOption option)
					yield return option.Option;
				else if (item is SelectorInfo selector && selector.GetSelection() >= 0 && selector.GetSelection() < selector.Items.Count)
					foreach (var f in selector.Items[selector.GetSelection()].Features)
						yield return f;
			}
		}

		/// <summary>Removes repeated options (same id), keeping the first.</summary>
		public static void FilterOptions(List<OptionInfo> options)
		{
			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			options.RemoveAll(o => !seen.Add(o.OptionID));
		}

		public static IEnumerable<ConfigurationFile> GetCfgFilesFromTemplate(IEnumerable<string> modelNames, RobotWareInfo robotWare, int taskNumber) =>
			modelNames.Select(n => Find(robotWare?.Version, n)).Where(t => t != null).SelectMany(t => t.ConfigurationFiles).Distinct().Select(f => new ConfigurationFile(f)).ToList();

		static ModelTemplate Find(RobMediaVersion robotWareVersion, string modelName) =>
			modelName != null && ModelTemplates.TryGetValue(modelName, out var t) && (t.MinRobotWareVersion == null || robotWareVersion >= t.MinRobotWareVersion) ? t : null;
	}

	/// <summary>Template lookups by model name: the features of its template and the kind of group child it is.</summary>
	public static class TemplateSystemsGandalf
	{
		/// <summary>Kind of group child ("motorUnit", "gearUnit", "rttBobin", …) by model name.</summary>
		public static Dictionary<string, string> GroupChildTypes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static string GetGroupChildType(string modelName) => modelName != null && GroupChildTypes.TryGetValue(modelName, out var type) ? type : null;

		/// <summary>The features of the model's template (TemplateStoreRpk), with selectors at their selection when useSelections is set, else at their first item.</summary>
		public static IEnumerable<Feature> GetFeaturesFromTemplate(RobMediaVersion robotWareVersion, string modelName, bool useSelections, int robotNumber)
		{
			var items = new List<ITemplateItem>();
			TemplateStoreRpk.GetTemplateItems(robotWareVersion, null, robotNumber, new[] { modelName }, Vector3.ZeroVector, items);
			var features = new List<Feature>();
			foreach (var item in items)
			{
				if (item is TemplateOption option)
					features.Add(new Feature(option.Option.OptionID));
				else if (item is SelectorInfo selector && selector.Items.Count > 0)
				{
					int index = useSelections ? selector.GetSelection() : 0;
					if (index >= 0 && index < selector.Items.Count)
						features.AddRange(selector.Items[index].Features.Select(f => new Feature(f.OptionID)));
				}
			}
			return features;
		}
	}
}
