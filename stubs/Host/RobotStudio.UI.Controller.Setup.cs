// Stand-in for the host program's API: the list view of the setup pages.
using System.Windows.Forms;

namespace RobotStudio.UI.Controller.Setup
{
	/// <summary>A list view whose items may form a hierarchy; checking can follow up (CheckAncestors) and down (CheckDescendants).</summary>
	public class ExtendedListView : ListView
	{
		public bool CheckAncestors { get; set; }
		public bool CheckDescendants { get; set; }
	}
}
