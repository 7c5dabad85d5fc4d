// Stand-in for the host program's API: the WPF tree view (assembly ABB.Robotics.RobotStudio.UI, which the plug-in's XAML names).
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio.UI
{
	/// <summary>
	/// A list view that shows a tree model's visible nodes as rows (children of expanded nodes follow their parent),
	/// with the GridView columns set in XAML. Double-clicking a row expands or collapses it; the selection is copied to the model.
	/// </summary>
	public class WpfTreeView : ListView
	{
		private TreeModel _treeModel;
		private readonly ObservableCollection<WpfTreeNode> _rows = new ObservableCollection<WpfTreeNode>();

		public WpfTreeView()
		{
			ItemsSource = _rows;
			SelectionChanged += (s, e) =>
			{
				if (_treeModel == null)
					return;
				_treeModel.SelectedObjects.Clear();
				_treeModel.SelectedObjects.AddRange(SelectedItems.Cast<object>());
			};
			MouseDoubleClick += (s, e) =>
			{
				if (SelectedItem is WpfTreeNode node)
					node.IsExpanded = !node.IsExpanded;
			};
		}

		public TreeModel TreeModel
		{
			get => _treeModel;
			set
			{
				if (_treeModel is WpfTreeModel oldModel)
					oldModel.StructureChanged -= Model_StructureChanged;
				_treeModel = value;
				if (_treeModel is WpfTreeModel newModel)
					newModel.StructureChanged += Model_StructureChanged;
				RefreshRows();
			}
		}

		private void Model_StructureChanged(object sender, System.EventArgs e) => RefreshRows();

		private void RefreshRows()
		{
			_rows.Clear();
			if (_treeModel is WpfTreeModel model)
				AddRows(model.Root);
		}

		private void AddRows(WpfTreeNode parent)
		{
			foreach (var child in parent.Children)
			{
				_rows.Add(child);
				if (child.IsExpanded)
					AddRows(child);
			}
		}

		/// <summary>The node shown by the row that holds element, or null.</summary>
		public object GetObjectFromElement(object element)
		{
			if (!(element is DependencyObject d))
				return null;
			var item = ItemsControl.ContainerFromElement(this, d) as ListViewItem;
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
