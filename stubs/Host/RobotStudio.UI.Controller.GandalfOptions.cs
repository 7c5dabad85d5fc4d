// Stand-in for the host program's API: the system options dialog.
using System.Collections.Generic;
using ABB.Robotics.RIM;
using ValleTia.GUISupport;

namespace RobotStudio.UI.Controller.GandalfOptions
{
	public static class GandalfOptionsDialog
	{
		/// <summary>Shows the options of system grouped by the given platters (recorded in HostDialogs; options are changed in the system itself).</summary>
		public static void ShowDialog(ControllerSystem2 system, IEnumerable<string> platters)
		{
			HostDialogs.Answer("Options", string.Join(", ", platters), System.Windows.Forms.DialogResult.OK);
		}
	}
}
