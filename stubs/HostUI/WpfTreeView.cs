// Stand-in for the host program's WPF tree view (the plug-in's XAML names this assembly).
using System.Windows;
using System.Windows.Controls;
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio.UI
{
	/// <summary>A list view that shows a tree model's nodes as rows, with the GridView columns set in XAML.</summary>
	public class WpfTreeView : ListView
	{
		private TreeModel _treeModel;

		public TreeModel TreeModel
		{
			get => _treeModel;
			set
			{
				_treeModel = value;
				ItemsSource = value?.Root?.Children;
			}
		}

		/// <summary>The node shown by the row that holds element, or null.</summary>
		public object GetObjectFromElement(DependencyObject element)
		{
			var item = ItemsControl.ContainerFromElement(this, element) as ListViewItem;
			return item?.Content;
		}

		/// <summary>Sizes each column to its content.</summary>
		public void AdjustColumnWidths(bool includeHeaders)
		{
			if (View is GridView grid)
			{
				foreach (var column in grid.Columns)
				{
					column.Width = 0;
					column.Width = double.NaN;
				}
			}
		}
	}
}
