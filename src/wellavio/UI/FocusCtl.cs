/*
 * Collects the TextBox and Label controls inside a container, searching children first, into a
 * single list and attaches a key handler to each one. goNext moves a DataGrid to its next row and
 * calls a callback when the position cannot advance. AcceptChanges copies the text of the listed
 * controls into the current row.
 */
using System;
using System.Windows.Forms; 
using System.Collections;
using System.Data;
using wellavio.Util;
namespace wellavio.UI
{
	public partial class FocusCtl
	{
		private ArrayList arrControls;
		private Control vThis;

		public FocusCtl(Control vthis)
		{
			vThis = vthis;			
			arrControls = new ArrayList();
		}

		#region vs 设计器对象事件添加

		/// <summary>
		/// Duplicates are skipped, so whichever registration comes first decides the handler. A
		/// control with a Text binding gets KeyTab_KeyOP, and any other gets
		/// KeyTab_KeyOP_BindingText. Controls passed through Binding have their DataBindings
		/// cleared first, so they count as unbound.
		/// </summary>
		public void addControl(Control vc){
			for(int i=0;i<vc.Controls.Count;i++)  addControl(vc.Controls[i]);
			//是不是 文本框或label
			if(vc is TextBox || vc is Label)
			if(!arrControls.Contains(vc)){
				System.Windows.Forms.Binding bd = vc.DataBindings["Text"];
				if(bd!= null) {
					arrControls.Add(vc);
					vc.KeyDown +=new KeyEventHandler(KeyTab_KeyOP);
				}else{ 
					arrControls.Add(vc);
					vc.KeyDown +=new KeyEventHandler(KeyTab_KeyOP_BindingText);
				}
			}
		}
		#endregion 
		#region 私有控制
		private Control getNextControl(Control vc){
			return getNextControl(vc,true);
		}
		
		#endregion

		//移动聚焦索引
		public delegate void NewRow();
		/// <summary>
		/// Writes each registered control bound to vc's DataView into its current row; any failure
		/// is swallowed.
		/// </summary>
		private void AcceptChanges(Control vc){
			// This lookup sits outside the try block, so a control with no bindings throws here
			// instead of being ignored.
			BindingManagerBase cm=vc.BindingContext[vc.DataBindings[0].DataSource];
 			try{ 
				DataRow dr = ((DataRowView) cm.Current).Row;
				for(int i=0;i<arrControls.Count;i++){
					Control c = (Control)arrControls[i];
					if(c is TextBox || c is Label){
						System.Windows.Forms.Binding bd = c.DataBindings["Text"];
						if(bd==null || bd.DataSource!=vc.DataBindings[0].DataSource) continue;
						String column=bd.BindingMemberInfo.BindingField;
						dr[column]= c.Text;
					}
				}
			}catch{
			} 
		}
		/// <summary>
		/// CurrencyManager clamps Position to the last row, so an unchanged position means the grid
		/// is already at the end. For example, with 5 rows at position 4, setting 5 leaves 4 and
		/// vDoNewRow runs. An empty list stays at -1 and also triggers the callback.
		/// </summary>
		public static void goNext(Control vc,NewRow vDoNewRow){ 
			if(vc.GetType() == typeof(DataGrid)){
				DataGrid dg = (DataGrid)vc;
				BindingManagerBase bmb = vc.BindingContext[dg.DataSource]; 
				int index = bmb.Position; 
				dg.UnSelect (index);
				//顺序聚焦
				bmb.Position+=1;	
				if(index==bmb.Position) vDoNewRow(); // 在增加了一行
				 
			}else  wellavio.Util.MessageBox.Show("焦点控制模块出错！goNext(Control vc,NewRow vDoNewRow) vc 必须是表格了"); 
		}
	}
}
