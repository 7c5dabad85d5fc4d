/*
 * Keeps one control's Visible equal to another's, copying the first control's value at
 * construction and on each of its VisibleChanged events.
 */
using System;

namespace wellavio.UI
{
	public class VisibleManager
	{
		private System.Windows.Forms.Control vM;
		private System.Windows.Forms.Control vS;
		public VisibleManager( System.Windows.Forms.Control vMc, System.Windows.Forms.Control vSc)
		{
			vM=vMc;
			vS=vSc;
			vS.Visible = vM.Visible;
			vMc.VisibleChanged +=new EventHandler(vM_VisibleChanged);
		}

		private void vM_VisibleChanged(object sender, EventArgs e)
		{
			vS.Visible = vM.Visible;
		}
	}
}
