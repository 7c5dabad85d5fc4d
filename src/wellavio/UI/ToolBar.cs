/*
 * Wraps a WinForms ToolBar and appends groups of buttons built from List entries, each with a
 * title and an image key. A title of "-" or empty makes a separator. Otherwise the key, ignoring
 * case, picks a fixed image index, and unknown keys get index 0. Each group added to a non-empty
 * bar starts with a separator.
 */
using System;
using System.Windows.Forms;

namespace wellavio.UI
{
	public class ToolBar
	{
		System.Windows.Forms.ToolBar _toolBar;
		public ToolBar( System.Windows.Forms.ToolBar vtoolBar)
		{
			_toolBar = vtoolBar;
		}

		#region CreateButton
		/// <summary>
		/// 按标题和图像创建按钮
		/// </summary>
		private System.Windows.Forms.ToolBarButton CreateButton( string vTitle)
		{
			// The key NONE matches no case, so these buttons get the default index 0.
			return CreateButton( vTitle, "NONE");
		}
		private System.Windows.Forms.ToolBarButton CreateButton( string vTitle, string vImage)
		{
			System.Windows.Forms.ToolBarButton btn = new System.Windows.Forms.ToolBarButton();
			if (vTitle.Equals("-") || vTitle.Equals(""))
				btn.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			else
			{
				btn.Text = vTitle;
				// vImage must be non-null because ToUpper is called on it; e.g. "print" maps to
				// index 8.
				switch (vImage.ToUpper())
				{
					case "NEW":
						btn.ImageIndex = 1;
						break;
					case "QUERY":
						btn.ImageIndex = 2;
						break;
					case "MODIFY":
						btn.ImageIndex = 3;
						break;
					case "PASS":
						btn.ImageIndex = 4;
						break;
					case "UNPASS":
						btn.ImageIndex = 5;
						break;
					case "COPY":
						btn.ImageIndex = 6;
						break;
					case "DEL":
						btn.ImageIndex = 7;
						break;
					case "PRINT":
						btn.ImageIndex = 8;
						break;
					default:
						btn.ImageIndex = 0;
						break;
				}
			}

			return btn;
		}
		#endregion

		#region Add
		/// <summary>
		/// 添加按钮栏
		/// </summary>
		public void Add( List[] vmss)
		{
			// A null array adds nothing, not even a separator.
			if (vmss!=null)
			{
				// A separator is added only when buttons already exist, so groups are divided but
				// the bar never begins with one.
				if (_toolBar.Buttons.Count > 0)
					_toolBar.Buttons.Add( this.CreateButton("-"));
				for( int i=0;i<vmss.Length;i++)
					_toolBar.Buttons.Add( this.CreateButton(vmss[i].Title, vmss[i].Image));
			}
		}
		#endregion

		#region Clear
		/// <summary>
		/// 清空按钮栏
		/// </summary>
		public void Clear()
		{
			this._toolBar.Buttons.Clear();
		}
		#endregion
	}
}
