// Stand-in for the host program's API: controller UI pieces (system list page, controller browser items, command checks).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.Services.RobApi;

namespace RobotStudio.UI.Controller
{
	/// <summary>Checks behind the controller commands.</summary>
	public static class ControllerCommandHelper
	{
		/// <summary>Grants the user lacks on a controller, by grant name (the default user of a virtual controller holds every grant).</summary>
		public static Dictionary<RobControllerConnection, HashSet<string>> DeniedGrants { get; } = new Dictionary<RobControllerConnection, HashSet<string>>();

		/// <summary>Whether the controller is connected and the user holds the grant; otherwise reason tells why not.</summary>
		public static bool CheckCtrlAvailability(RobControllerConnection connection, string grant, bool requireMastership, bool requireAuto, bool requireMotorsOff, out string reason)
		{
			reason = null;
			if (connection == null || !connection.IsConnected)
			{
				reason = "The controller is not connected.";
				return false;
			}
			if (grant != null && DeniedGrants.TryGetValue(connection, out var denied) && denied.Contains(grant))
			{
				reason = "The user does not hold the grant " + grant + ".";
				return false;
			}
			return true;
		}

		/// <summary>Whether the controller's RobotWare is major.minor or later; otherwise reason tells why not.</summary>
		public static bool CheckCtrlVersion(RobControllerConnection connection, int major, int minor, ref string reason)
		{
			if (connection != null && connection.CheckVersion(major, minor, 0))
				return true;
			reason = string.Format("RobotWare {0}.{1} or later is required.", major, minor);
			return false;
		}

		/// <summary>One line per missing medium.</summary>
		public static string GetMissingMediaText(string systemPath, IEnumerable<RobotStudio.Services.Systems.MissingMedia> missingMedia) =>
			string.Join(Environment.NewLine, missingMedia.Select(m => "- " + m));

		/// <summary>Logs the failure to start the controller at systemPath with the message shown to the user.</summary>
		public static void HandleVcStartException(string systemPath, string message, Exception exception)
		{
			ApplicationLogger.LogException(message + " (" + systemPath + ")", exception, true);
		}
	}

	/// <summary>A file shown in the controller browser.</summary>
	public class ControllerFileItem
	{
		public RobControllerConnection Connection { get; set; }

		/// <summary>Path of the file on the controller.</summary>
		public string Path { get; set; }

		/// <summary>The browser's kind of item, e.g. "ControllerFileItemRAPID" for a RAPID module.</summary>
		public string ObjectType { get; set; }

		public string SystemId { get; set; }
	}

	/// <summary>
	/// A page listing the systems in a folder; the chosen one is SelectedSystem. The "start" check box (CheckBoxIStart)
	/// and the controls added by AddControls are options under the list; HideOptions hides them. DialogBox runs ApplyFunc on OK.
	/// </summary>
	public class ListSystemsCtrl : UserControl
	{
		private readonly ListBox _systems = new ListBox { Dock = DockStyle.Fill };
		private readonly FlowLayoutPanel _options = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.TopDown };

		public ListSystemsCtrl()
		{
			CheckBoxIStart = new CheckBox { Text = "Start the controller", AutoSize = true };
			_options.Controls.Add(CheckBoxIStart);
			Controls.Add(_systems);
			Controls.Add(_options);
			_systems.SelectedIndexChanged += (s, e) => SelectedSystem = _systems.SelectedItem as string;
		}

		public string Caption { get; set; }
		public CheckBox CheckBoxIStart { get; }
		public bool IStart => CheckBoxIStart.Checked;
		public Func<Task> ApplyFunc { get; set; }

		/// <summary>The system folder chosen in the list.</summary>
		public string SelectedSystem { get; set; }

		public void AddControls(Control[] controls) => _options.Controls.AddRange(controls);

		public void HideOptions() => _options.Visible = false;
	}

	/// <summary>A signal found on a controller.</summary>
	public class RobIOSignalObject
	{
		public RobIOSignalObject(string name)
		{
			Name = name;
		}

		public string Name { get; }

		/// <summary>The signal's current value.</summary>
		public RobotStudio.Services.RobApi.Retained.RobIOSignalValue LogicalValue { get; set; }
	}

	public static class Solution
	{
		/// <summary>Folder of the active station's solution; null when the station has none.</summary>
		public static string ActiveSolutionFolder { get; set; }
	}
}
