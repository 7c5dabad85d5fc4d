// Stand-in for the host program's API: UI helpers and the WPF tree model.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using ActiproSoftware.Text;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;

namespace ABB.Robotics.RobotStudio.UI
{
	/// <summary>A change of a host collection: what was added or removed.</summary>
	public class CollectionChangedEventArgs : EventArgs
	{
		public CollectionChangeAction Action { get; set; }
		public object Element { get; set; }
	}

	public enum ControllerMappingState
	{
		NotMapped, Mapped
	}

	/// <summary>The RobotWare versions installed on this machine.</summary>
	public static class RobotWareHelper
	{
		public static List<RobotWareInfo> InstalledRobotWares { get; } = ABB.Robotics.RobotStudio.Stations.RpkInfo.KnownProducts.Where(p => p.IsRobotWare)
			.Select(p => new RobotWareInfo { Version = p.ProductInformation.ProductIdentity.Version, RpkInfo = p }).ToList();

		public static Task<List<RobotWareInfo>> GetRobotWaresAsync() => Task.FromResult(InstalledRobotWares.ToList());

		/// <summary>The latest RobotWare with the same major and minor version as version, or null.</summary>
		public static RobotWareInfo SelectCompatibleRobotWare(IEnumerable<RobotWareInfo> robotWares, RobMediaVersion version)
		{
			if (robotWares == null || version == null)
				return null;
			return robotWares
				.Where(rw => rw.Version != null && rw.Version.Major == version.Major && rw.Version.Minor == version.Minor)
				.OrderBy(rw => rw.Version.Revision)
				.LastOrDefault();
		}
	}

	public static class UIServices
	{
		public static NaturalOrderComparer NaturalOrderSort { get; } = new NaturalOrderComparer();

		/// <summary>Orders strings with their digit runs compared as numbers: "di2" before "di10".</summary>
		public class NaturalOrderComparer : IComparer<string>, System.Collections.IComparer
		{
			public int Compare(object x, object y) => Compare(x as string, y as string);

			public int Compare(string x, string y)
			{
				if (x == null || y == null) return string.CompareOrdinal(x, y);
				int i = 0, j = 0;
				while (i < x.Length && j < y.Length)
				{
					if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
					{
						int si = i, sj = j;
						while (i < x.Length && char.IsDigit(x[i])) i++;
						while (j < y.Length && char.IsDigit(y[j])) j++;
						string a = x.Substring(si, i - si).TrimStart('0'), b = y.Substring(sj, j - sj).TrimStart('0');
						int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
						if (c != 0) return c;
					}
					else
					{
						int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
						if (c != 0) return c;
						i++; j++;
					}
				}
				return (x.Length - i).CompareTo(y.Length - j);
			}
		}
	}

	/// <summary>A tree model whose rows are WpfTreeNodes under Root. Expanding a DelayPopulate node raises Populate once.</summary>
	public class WpfTreeModel : TreeModel
	{
		public WpfTreeModel()
		{
			Root = new WpfTreeNode { OwnerModel = this, IsExpanded = true };
		}

		public WpfTreeNode Root { get; }

		/// <summary>Raised when a DelayPopulate node is expanded for the first time; the handler fills its children.</summary>
		public event Action<WpfTreeNode> Populate;

		/// <summary>Raised when nodes are added or removed or a node is expanded or collapsed.</summary>
		public event EventHandler StructureChanged;

		internal void OnPopulate(WpfTreeNode node) => Populate?.Invoke(node);
		internal void OnStructureChanged() => StructureChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>The children of a tree node; adding sets the child's Parent.</summary>
	public class WpfTreeNodeCollection : ObservableCollection<WpfTreeNode>
	{
		private readonly WpfTreeNode _owner;

		public WpfTreeNodeCollection(WpfTreeNode owner)
		{
			_owner = owner;
		}

		public DisplayOrder DisplayOrder { get; set; }

		protected override void InsertItem(int index, WpfTreeNode item)
		{
			item.Parent = _owner;
			base.InsertItem(index, item);
			_owner.Model?.OnStructureChanged();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
			_owner.Model?.OnStructureChanged();
		}

		protected override void ClearItems()
		{
			foreach (var item in this)
				item.Parent = null;
			base.ClearItems();
			_owner.Model?.OnStructureChanged();
		}
	}

	public class WpfTreeNode : INotifyPropertyChanged
	{
		private string _text;
		private bool _isExpanded;
		private bool _populated;
		private ImageSource _image;

		public WpfTreeNode()
		{
			Children = new WpfTreeNodeCollection(this);
		}

		public WpfTreeNodeCollection Children { get; }
		public WpfTreeNode Parent { get; internal set; }
		public object Tag { get; set; }

		/// <summary>The model whose Root this node is under, or null while the node is detached.</summary>
		public WpfTreeModel Model
		{
			get
			{
				var node = this;
				while (node.Parent != null)
					node = node.Parent;
				return node.OwnerModel;
			}
		}

		internal WpfTreeModel OwnerModel { get; set; }

		public string Text
		{
			get => _text;
			set { _text = value; OnPropertyChanged(nameof(Text)); }
		}

		public ImageSource Image
		{
			get => _image;
			set { _image = value; OnPropertyChanged(nameof(Image)); }
		}

		/// <summary>Children are filled by the model's Populate handler when the node is first expanded.</summary>
		public bool DelayPopulate { get; set; }

		/// <summary>The node is shown expanded from the start.</summary>
		public bool StartExpanded
		{
			get => IsExpanded;
			set => IsExpanded = value;
		}

		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				if (_isExpanded == value)
					return;
				_isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
				var model = Model;
				if (value && DelayPopulate && !_populated && model != null)
				{
					_populated = true;
					model.OnPopulate(this);
				}
				model?.OnStructureChanged();
			}
		}

		/// <summary>All nodes below this one, depth first.</summary>
		public IEnumerable<WpfTreeNode> Descendants()
		{
			foreach (var child in Children.ToList())
			{
				yield return child;
				foreach (var d in child.Descendants())
					yield return d;
			}
		}

		public IEnumerable<T> Descendants<T>() where T : WpfTreeNode => Descendants().OfType<T>();

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>A node with a check box. Checking a node checks its subtree; a parent whose children differ becomes undetermined (null).</summary>
	public class WpfCheckedTreeNode : WpfTreeNode
	{
		private bool? _isChecked = false;

		public bool? IsChecked
		{
			get => _isChecked;
			set
			{
				SetChecked(value);
				if (value.HasValue)
					foreach (var child in Descendants<WpfCheckedTreeNode>())
						child.SetChecked(value);
				for (var parent = Parent as WpfCheckedTreeNode; parent != null; parent = parent.Parent as WpfCheckedTreeNode)
				{
					var states = parent.Children.OfType<WpfCheckedTreeNode>().Select(c => c.IsChecked).Distinct().ToList();
					parent.SetChecked(states.Count == 1 ? states[0] : null);
				}
			}
		}

		private void SetChecked(bool? value)
		{
			if (_isChecked == value)
				return;
			_isChecked = value;
			OnPropertyChanged(nameof(IsChecked));
		}
	}
}
