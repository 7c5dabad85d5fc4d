// Stand-in for the host program's API: list view column sorting of the system pool list.
using System;

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallSystempoolLib
{
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>Sorts a list view by the clicked column, toggling the order on a second click.</summary>
	public class ListViewColumnSorter : IComparer
	{
		private int _column;
		private SortOrder _order = SortOrder.Ascending;

		public static void Attach(ListView listView)
		{
			var sorter = new ListViewColumnSorter();
			listView.ListViewItemSorter = sorter;
			listView.ColumnClick += (s, e) =>
			{
				sorter._order = e.Column == sorter._column && sorter._order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
				sorter._column = e.Column;
				listView.Sort();
			};
		}

		public int Compare(object x, object y)
		{
			string a = Text((ListViewItem)x);
			string b = Text((ListViewItem)y);
			int c = string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
			return _order == SortOrder.Descending ? -c : c;
		}

		private string Text(ListViewItem item)
		{
			return _column < item.SubItems.Count ? item.SubItems[_column].Text : string.Empty;
		}
	}
}
