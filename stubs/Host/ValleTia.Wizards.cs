// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.Wizards
{
	public partial class ExtendedListViewItem
	{
		public ExtendedListViewItem(object p0, object p1, object p2) { }
		public bool Checked { get; set; }
		public dynamic Tag { get; set; }
	}

}
