/*
 * Wraps a WinForms StatusBar so callers can append panels sized to their text, each with a
 * tooltip, and remove all panels.
 */
namespace wellavio.UI
{
	public class StatusBar
	{
		System.Windows.Forms.StatusBar _StatusBar;
		public StatusBar(System.Windows.Forms.StatusBar vStatusBar)
		{
			_StatusBar = vStatusBar;
		}

		#region Add
		/// <summary>
		/// 添加状态栏面板
		/// </summary>
		public void Add(string text)
		{
			// The single-argument form uses the text as the tooltip too.
			this.Add( text, text);
		}
		public void Add(string text, string toolTipText)
		{
			System.Windows.Forms.StatusBarPanel panel = new System.Windows.Forms.StatusBarPanel();
			panel.Text = text;
			panel.ToolTipText = toolTipText;
			// Contents sizing makes each panel as wide as its text.
			panel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this._StatusBar.Panels.Add(panel);
		}
		#endregion

		#region Clear
		/// <summary>
		/// 清空状态栏
		/// </summary>
		public void Clear()
		{
			this._StatusBar.Panels.Clear();
		}
		#endregion
	}
}
