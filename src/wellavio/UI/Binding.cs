/*
 * Keeps one control's text and one column of a DataView's current row in step, in both directions.
 * The constructor clears the control's own bindings. It then listens to the navigation control's
 * currency manager for row moves, to the table's ColumnChanged and RowChanged events, and to Enter
 * and Leave on the control. Each write-back goes through updateDataSource, which sets the column
 * and then lets BindingLookup fill related columns in the same row.
 */
using System;
using System.Windows.Forms;
using wellavio.Util;
using wellavio.UI.Model;
using System.Data;
using wellavio.Persistent ;

namespace wellavio.UI{
	public class Binding
	{
		/// <summary>
		/// Acts only when the navigation control's type is exactly DataGrid, and uses the grid's
		/// own DataSource. The new instance stays reachable only through any event handlers it
		/// subscribes, not through the discarded local.
		/// </summary>
		public static void BindingText(Control vControl,Control vCtlNavigation,string dataMember){
			if(vCtlNavigation.GetType()==typeof(DataGrid)){
				DataGrid dg = (DataGrid)vCtlNavigation;
				Binding bind=new Binding(vControl,vCtlNavigation,dg.DataSource,dataMember);
			}
		} 
		 
		public static void BindingText(Control vControl,Control vCtlNavigation,object dataSource,string dataMember){
			Binding bind=new Binding(vControl,vCtlNavigation,dataSource,dataMember);
		} 
		
		private Control vc;
		private string column; //绑定的列名
		/// <summary>
		/// Stays null unless the navigation control's BindingContext already holds a manager for
		/// the data source. In that case typed text is never written back, and the change handlers
		/// skip their current-row check.
		/// </summary>
		private CurrencyManager myCurrencyManager;
		private BindingContext bc;
		private BindingLookup  bl; //查询函数对象
		//构造函数 vc：绑定的控件 vCtlNavigation：位置控制器 vds:数据源 vdataMember：绑定列名
		public Binding(Control vControl,Control vCtlNavigation ,object dataSource,string dataMember){ 
			try{
				vc=vControl;
				column = dataMember;
				bc = vCtlNavigation.BindingContext;
				//如果导航控件是DataGrid
				if(vCtlNavigation.GetType()==typeof(DataGrid)){
					DataGrid dg = (DataGrid)vCtlNavigation;
					dg.AllowSorting=false;//禁止排序
					if(dg.TableStyles.Count>0) dg.TableStyles[0].AllowSorting=false;
				} 
				bl= new BindingLookup(dataSource,dataMember); //建立查询函数对象
				//必须先破坏 约束 否则出现 绑定异常
				vControl.DataBindings.Clear();
				//如果数据源是DataView

				if(dataSource is DataView ){
					DataView dv=(DataView)dataSource;
					DataTable dt = dv.Table ;
					if(dt.Columns.Contains(dataMember)){
						// Checked with Contains so that no new manager is created, because
						// indexing bc directly would create one for a source it has not seen.
						if(vCtlNavigation.BindingContext.Contains(dataSource)){
							//问题：表格控件当浏览当前表格时当前记录并非当前的数据源位置 Position
							myCurrencyManager = (CurrencyManager) bc[dataSource];
							myCurrencyManager.PositionChanged +=new  EventHandler(Current_Changed);
						}
						//当绑定的数据集修改列值发生的事件
						dt.ColumnChanged +=new DataColumnChangeEventHandler(OnColumnChanged);
						//修改行事件，后添加的代码
						dt.RowChanged+=new DataRowChangeEventHandler(OnRowChanged);

						//当绑定的空间文本值发生变化后进行的动作：更新数据源
						vc.KeyDown +=new KeyEventHandler(onKeyDown);
						vc.Leave +=new EventHandler(onLeave);
						//读入列信息
						Format.addCatpion(vControl,dt.Columns[dataMember].Caption);
						// getCurrentComponent returns null when no tab is selected or the selected
						// title is unregistered. The exception that follows is caught below, after
						// the handlers are already attached.
						Component vf =	TabCtl.getCurrentComponent();
						vf.addFocusCtl(vControl); 
					}else wellavio.Util.MessageBox.Show("Binding : dataMember 信息未定义！" );
				}
			}catch(Exception ex){
				wellavio.Util.MessageBox.Show("Binding.Binding :"+ex.Message); 
			}
		}
		//键盘按下响应
		private void onKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode==Keys.Enter){
				updateDataSource(vc.Text);
			}
		}
		//失去焦点响应
		private void onLeave(object sender, System.EventArgs e) {
			updateDataSource(vc.Text);
		}
		private void onTextChanged(object sender, System.EventArgs e) {
			try{
			if(!((Control)sender).Focused) updateDataSource(vc.Text);
			}catch{ 
			}
		}
		// 更新数据源
		private void updateDataSource(string vdata)
		{
			// Does nothing when no manager exists, the list is empty, or the current item is not
			// exactly a DataRowView. Setting dr[column] raises the table's ColumnChanged, so
			// Bindings on that column refresh. lookup's own writes then refresh controls bound to
			// the derived columns.
			try{
				//有效性判断
				if(myCurrencyManager!=null && myCurrencyManager.Count>0 ) {
					if(myCurrencyManager.Current.GetType()!=typeof(DataRowView)) return;
					DataRowView dr = (DataRowView)myCurrencyManager.Current;
					if(dr!=null) {
						dr[column]=vdata;//更新数据源
						bl.lookup(dr); // 回填
					} 
				}
			}catch(Exception ex){
				wellavio.Util.MessageBox.Show("Binding.updateDataSource :"+ex.Message);
			}
		}

		//描述当前的数据源改变的时候 进行的动作
		private void Current_Changed(object sender, System.EventArgs e) {
			try{
			CurrencyManager cm=(CurrencyManager)sender;
			if(cm!=null){	
				if( cm.Count>0 ){
					if(cm.Current.GetType()!=typeof(DataRowView)) return;
					DataRowView dr = (DataRowView)cm.Current;
					if(dr != null) vc.Text = dr[column].ToString();
				}else vc.Text ="";
			}
			}catch (Exception ex){ 
				wellavio.Util.MessageBox.Show("Binding.Current_Changed :"+ex.Message);
			}
		}

		// 修改列值发生的事件
		private void OnColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e)
		{
			// With a known manager, changes to rows other than the current one are ignored. For
			// example, when lookup writes ITEMDESCR on the current row, a Binding on ITEMDESCR
			// shows the new description. A Binding on ITEMNO ignores that change through the
			// column-name test.
			try{ 
				if(myCurrencyManager!=null && myCurrencyManager.Count>0){
					DataRowView cur = myCurrencyManager.Current as DataRowView;
					if(cur==null || cur.Row!=e.Row) return;
				}
				if(column.Equals(e.Column.ColumnName) )  vc.Text=e.ProposedValue.ToString();
			}catch (Exception ex){
				wellavio.Util.MessageBox.Show("Binding.OnColumnChanged :"+ex.Message); 
			}

		}

		//修改行事件，后添加的代码
		private void OnRowChanged(object sender, System.Data.DataRowChangeEventArgs e){
			// Runs after a row change and reloads the text from the row's stored value, filtered
			// to the current row the same way.
			try{
			if(myCurrencyManager!=null && myCurrencyManager.Count>0){
				DataRowView cur = myCurrencyManager.Current as DataRowView;
				if(cur==null || cur.Row!=e.Row) return;
			}
			vc.Text = e.Row[column].ToString();
			}catch(Exception ex){
				wellavio.Util.MessageBox.Show("Binding.OnRowChanged :"+ex.Message);  
			}
		}
	}
}
