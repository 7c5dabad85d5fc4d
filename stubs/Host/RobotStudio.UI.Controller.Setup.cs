// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Controller.Setup
{
	public partial class ExtendedListView : global::System.Windows.Forms.Control
	{
		public ExtendedListView() { }
		public void AutoResizeColumns(object p0) { }
		public bool CheckAncestors { get; set; }
		public bool CheckBoxes { get; set; }
		public bool CheckDescendants { get; set; }
		public dynamic CheckedItems { get; set; }
		public dynamic Columns { get; set; }
		public global::System.Windows.Forms.ColumnHeaderStyle HeaderStyle { get; set; }
		public bool HideSelection { get; set; }
		public event global::System.Action<object, global::System.Windows.Forms.ItemCheckedEventArgs> ItemChecked;
		public dynamic Items { get; set; }
		public bool MultiSelect { get; set; }
		public string Name { get; set; }
		public global::System.Windows.Forms.ImageList SmallImageList { get; set; }
		public bool UseCompatibleStateImageBehavior { get; set; }
		public global::System.Windows.Forms.View View { get; set; }
	}

	public partial class ExtendedListView_Columns
	{
		public void AddRange() { }
	}

	public partial class ExtendedListView_Items
	{
		public void Add() { }
		public void Clear() { }
	}

}
