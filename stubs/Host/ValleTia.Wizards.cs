// Stand-in for the host program's API: items of the extended list view.
using System.Windows.Forms;

namespace ValleTia.Wizards
{
	public class ExtendedListViewItem : ListViewItem
	{
		public ExtendedListViewItem(string text, int imageIndex, object tag) : base(text, imageIndex)
		{
			Tag = tag;
		}
	}
}
