// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.UI
{
	public partial class CollectionChangedEventArgs
	{
	}

	public enum ControllerMappingState
	{
		Mapped, NotMapped
	}

	public partial class RobotWareHelper
	{
		public static global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::RobotStudio.Services.Systems.RobotWareInfo>> GetRobotWaresAsync() { return default; }
		public static dynamic SelectCompatibleRobotWare(object p0, object p1) { return default; }
	}

	public partial class UIServices
	{
		public static NaturalOrderComparer NaturalOrderSort { get; } = new NaturalOrderComparer();

		/// <summary>Orders strings with their digit runs compared as numbers: "di2" before "di10".</summary>
		public class NaturalOrderComparer : global::System.Collections.Generic.IComparer<string>, global::System.Collections.IComparer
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

	public partial class WpfCheckedTreeNode : global::ABB.Robotics.RobotStudio.UI.WpfTreeNode
	{
		public WpfCheckedTreeNode() { }
		public dynamic Children { get; set; }
		public bool DelayPopulate { get; set; }
		public global::System.Windows.Media.ImageSource Image { get; set; }
		public bool IsChecked { get; set; }
		public bool IsExpanded { get; set; }
		public void OnPropertyChanged(object p0) { }
		public dynamic Parent { get; set; }
		public bool StartExpanded { get; set; }
		public global::RobotStudio.API.Internal.ProjectObject Tag { get; set; }
		public string Text { get; set; }
	}

	public partial class WpfTreeModel
	{
		public WpfTreeModel() { }
		public event global::System.Action<dynamic> Populate;
		public global::ABB.Robotics.RobotStudio.UI.WpfTreeNode Root { get; set; }
	}

	public partial class WpfTreeNode
	{
		public global::ABB.Robotics.RobotStudio.UI.WpfTreeNode_Children Children { get; set; }
		public global::ABB.Robotics.RobotStudio.UI.WpfTreeNode_Descendants Descendants() { return default; }
		public bool IsExpanded { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask Tag { get; set; }
		public string Text { get; set; }
	}


	public partial class WpfCheckedTreeNode_Children : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.UI.WpfTreeNode>
	{
		public void Add() { }
		public global::ActiproSoftware.Text.DisplayOrder DisplayOrder { get; set; }
	}

	public partial class WpfCheckedTreeNode_Parent
	{
		public dynamic Parent { get; set; }
	}

	public partial class WpfCheckedTreeNode_Parent_Parent
	{
		public dynamic Text { get; set; }
	}

	public partial class WpfTreeNode_Children : global::System.Collections.Generic.List<dynamic>
	{
		public global::ActiproSoftware.Text.DisplayOrder DisplayOrder { get; set; }
	}

	public partial class WpfTreeNode_Descendants : global::System.Collections.Generic.List<dynamic>
	{
	}

}
