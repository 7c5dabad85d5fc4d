// Stand-in for the host program's API: instruction templates (the instructions an option adds to a task's instruction list).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Rapid.Language;

namespace RobotStudio.Services.Controller.InstructionTemplates
{
	/// <summary>An instruction template file: the instructions it defines (elements named …Instruction… with a name attribute).</summary>
	public class InstructionDefinitionDocument
	{
		InstructionDefinitionDocument(IEnumerable<string> instructionNames) { InstructionNames = instructionNames.ToList(); }

		public List<string> InstructionNames { get; }

		public static InstructionDefinitionDocument FromXml(XDocument document) =>
			new InstructionDefinitionDocument(document.Descendants()
				.Where(e => e.Name.LocalName.IndexOf("Instruction", StringComparison.OrdinalIgnoreCase) >= 0)
				.Select(e => (string)e.Attribute("name") ?? (string)e.Attribute("Name"))
				.Where(n => !string.IsNullOrEmpty(n))
				.Distinct(StringComparer.OrdinalIgnoreCase));

		/// <summary>
		/// Adds the instructions the task's controller knows (a symbol of its task context) to the task's instruction
		/// descriptions (replacing existing ones when overwrite is set); the others are reported missing.
		/// </summary>
		public InstructionTemplateResult Apply(RsTask task, bool overwrite)
		{
			var connection = (task.Parent as RsIrc5Controller)?.GetControllerConnection();
			var symbols = connection == null ? null : ControllerSymbolManager.GetTaskContext(connection, task.Name).SymbolTable;
			var missing = new List<string>();
			foreach (var name in InstructionNames)
			{
				if (symbols == null || !symbols.Symbols.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
				{
					missing.Add(name);
					continue;
				}
				bool exists = task.InstructionDescriptions.TryGetInstructionDescription(name, out var existing);
				if (exists && overwrite)
					task.InstructionDescriptions.Remove(existing);
				if (!exists || overwrite)
					task.InstructionDescriptions.Add(new RsInstructionDescription(name));
			}
			return new InstructionTemplateResult(missing);
		}
	}

	public class InstructionTemplateResult
	{
		public InstructionTemplateResult(IEnumerable<string> missingSymbols) { MissingSymbols = missingSymbols.ToList(); }

		public List<string> MissingSymbols { get; }
	}
}
