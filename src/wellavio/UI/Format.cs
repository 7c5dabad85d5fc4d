/*
 * Helpers that decorate WinForms controls. One places a caption label left of a control and keeps
 * the label's visibility tied to it through VisibleManager. The grid path wraps a DataGrid's
 * DataSet table or DataTable in a DataView with no append row, then builds a single table style
 * from the table's columns. InitGridStyle expects DataSource to already be a DataView, so
 * DataGridFormat converts it first. Other grid handlers keep the current row selected, describe
 * mouse hit regions, toggle a column's sort and clear row selection.
 */
using System;

namespace wellavio.UI
{
	public abstract class Format
	{
		#region 添加Label标签
		/// <summary>
		/// 为控件添加Label标签，并且绑定Visible。
		/// </summary>
		/// <param name="vc"></param>
		private static void addCatpion(System.Windows.Forms.Control vc)
		{
			// Only a control whose Text property is data-bound gets a label; the label text is the
			// bound DataColumn's Caption.
			System.Windows.Forms.Binding vbinding = vc.DataBindings["Text"];
			if (vbinding!=null)
			{
				// The binding's DataSource must be a DataView; the column is looked up in its
				// underlying table by the binding member name.
				System.Data.DataView vdv = (System.Data.DataView)vbinding.DataSource;
				System.Data.DataTable vdt = vdv.Table;
				System.Data.DataColumn vdc = vdt.Columns[vbinding.BindingMemberInfo.BindingMember];
				addCatpion( vc, vdc.Caption );
			}
		}

		/// <summary>
		/// 为控件添加Label标签，并且绑定Visible。
		/// </summary>
		/// <param name="vc"></param>
		/// <param name="title"></param>
		public static void addCatpion(System.Windows.Forms.Control vc, string title)
		{
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.Text = title;
			label.AutoSize = true;
			// The label ends 3 pixels before the control, using its current width; e.g. a control
			// at Left 120 with a 50-pixel label gives Left 120-50-3 = 67.
			label.Left = vc.Left - label.Size.Width-3;
			label.Top = vc.Top;
			// TextBox targets get right-aligned label text and a label moved 4 pixels below the
			// control's top.
			if (vc is System.Windows.Forms.TextBox)
			{
				label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
				label.Top+=4;
			}
			// vc.Parent.Controls is dereferenced, so vc must already be placed in a parent.
			label.Parent = vc.Parent;
			vc.Parent.Controls.Add(label);
			// The VisibleManager is kept reachable through the handler it attaches to vc's
			// VisibleChanged, so no reference to it is stored here.
			new VisibleManager(vc, label);
		}
		#endregion

		#region 格式化DataGrid
		/// <summary>
		/// 格式化DataGrid
		/// </summary>
		/// <param name="vd"></param>
		private static void DataGridFormat(System.Windows.Forms.DataGrid vd)
		{
			// DataMember is read before DataSource is replaced; it selects the table when the
			// source is a DataSet.
			string DataMember = vd.DataMember;
			if (vd.DataSource is System.Data.DataSet)
			{
				System.Data.DataView dv = new System.Data.DataView();
				dv.Table = ((System.Data.DataSet)vd.DataSource).Tables[DataMember];
				// AllowNew false stops the grid from showing an append row.
				dv.AllowNew = false;
				vd.DataSource = dv;
			}
			else if (vd.DataSource is System.Data.DataTable)
			{
				System.Data.DataView dv = new System.Data.DataView();
				dv.Table = (System.Data.DataTable)vd.DataSource;
				dv.AllowNew = false;
				vd.DataSource = dv;
			}
			// InitGridStyle casts DataSource to DataView, so a source of any other type passes
			// through unchanged and fails that cast.
			InitGridStyle(vd);
		}
		private static void InitGridStyle(System.Windows.Forms.DataGrid grid)
		{
			// pwidth is pixels per unit of MaxLength; with 1, a column with MaxLength 20 gets
			// width 20.
			int pwidth = 1;
			grid.BeginInit();
			// Clearing first makes the style added below TableStyles[0], which every later setting
			// indexes.
			grid.TableStyles.Clear(); 
      
			//資料來源是DataView
			System.Data.DataView dv = (System.Data.DataView)grid.DataSource;
			System.Data.DataTable dt = dv.Table;

			//Header Style 
			System.Windows.Forms.DataGridTableStyle myGridTableStyle = new System.Windows.Forms.DataGridTableStyle();
			for(int i=0; i<dt.Columns.Count;i++)
			{
				System.Data.DataColumn dc = dt.Columns[i];
				// Columns mapped as Hidden get no column style, so the grid does not show them.
				if (dc.ColumnMapping!=System.Data.MappingType.Hidden)
				{
					// Boolean columns get a check-box column; every other type is shown as text.
					if (dc.DataType == System.Type.GetType("System.Boolean"))
					{
						System.Windows.Forms.DataGridBoolColumn boolcol = new System.Windows.Forms.DataGridBoolColumn();
						boolcol.HeaderText = dc.Caption;
						boolcol.MappingName = dc.ColumnName;
						boolcol.NullText = "(空)";
						// DataColumn.MaxLength is -1 when unset, so only length-limited columns
						// get an explicit width.
						if (dc.MaxLength>0)
							boolcol.Width = dc.MaxLength*pwidth;
						myGridTableStyle.GridColumnStyles.Add(boolcol);
					}
					else 
					{
						System.Windows.Forms.DataGridTextBoxColumn textcol = new System.Windows.Forms.DataGridTextBoxColumn();
						textcol.HeaderText = dc.Caption;
						textcol.MappingName = dc.ColumnName;
						textcol.NullText = "(空)";
						if (dc.MaxLength>0)
							textcol.Width = dc.MaxLength*pwidth;
						myGridTableStyle.GridColumnStyles.Add(textcol);						
					}
				}
			}
			// The style is used only when its MappingName matches the bound table's name.
			myGridTableStyle.MappingName = dt.TableName;

			grid.TableStyles.Add(myGridTableStyle);
			grid.TableStyles[0].AllowSorting = grid.AllowSorting;
			grid.TableStyles[0].AlternatingBackColor = System.Drawing.Color.WhiteSmoke;
			grid.TableStyles[0].BackColor = System.Drawing.Color.Gainsboro;
			grid.BackgroundColor = System.Drawing.Color.DarkGray;
			grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			grid.CaptionVisible = false;
			grid.FlatMode = true;
			grid.TableStyles[0].ForeColor = System.Drawing.Color.Black;
			grid.TableStyles[0].GridLineColor = System.Drawing.Color.Silver;
			grid.TableStyles[0].HeaderBackColor = System.Drawing.Color.Black;
			grid.TableStyles[0].HeaderFont = new System.Drawing.Font("Tahoma", 9, System.Drawing.FontStyle.Bold);
			grid.TableStyles[0].HeaderForeColor = System.Drawing.Color.White;
			grid.TableStyles[0].RowHeaderWidth = 7;
			grid.RowHeaderWidth = 7;
			grid.TableStyles[0].SelectionBackColor = System.Drawing.Color.Firebrick;
			grid.TableStyles[0].SelectionForeColor = System.Drawing.Color.White;
			// Leaving the grid or moving the current cell both reselect the current row.
			grid.Leave  +=new EventHandler(GridMoveCell);
			grid.CurrentCellChanged +=new EventHandler(GridMoveCell);
			grid.EndInit();
		}

		/// <summary>
		/// 选中当前行.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void GridMoveCell(object sender, System.EventArgs e)
		{
			try 
			{
				System.Windows.Forms.DataGrid grid = (System.Windows.Forms.DataGrid)sender;
				System.Data.DataView dv = (System.Data.DataView)grid.DataSource;
				// The row index is checked against the underlying table's row count; any exception
				// from the casts or from Select is swallowed, so the handler never throws.
				if (grid.CurrentRowIndex>=0 && grid.CurrentRowIndex<dv.Table.Rows.Count)
				{
					try
					{
						grid.Select(grid.CurrentRowIndex);
					}
					catch
					{}
				}
			}
			catch
			{}
		}

		/// <summary>
		/// 测试鼠标点击位置.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void GridMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Windows.Forms.DataGrid grid = (System.Windows.Forms.DataGrid)sender;
			// HitTest maps the mouse point to a region type plus row and column; the switch
			// appends a description for each type to the caption text.
			System.Windows.Forms.DataGrid.HitTestInfo hit = grid.HitTest(e.X, e.Y );
			string caption = "You clicked ";
			switch ( hit.Type ) 
			{
				case System.Windows.Forms.DataGrid.HitTestType.None:
					caption += "the background.";
					break;
				case System.Windows.Forms.DataGrid.HitTestType.Cell:
					caption += "cell at row " + hit.Row + ", col " + hit.Column;
					break;
				case System.Windows.Forms.DataGrid.HitTestType.ColumnHeader:
					caption += "the column header for column " + hit.Column;
					break;
				case System.Windows.Forms.DataGrid.HitTestType.RowHeader:
					caption += "the row header for row " + hit.Row;
					break;
				case System.Windows.Forms.DataGrid.HitTestType.ColumnResize:
					caption += "the column resizer for column " + hit.Column;
					break;
				case System.Windows.Forms.DataGrid.HitTestType.RowResize:
					caption += "the row resizer for row " + hit.Row;
					break;
				case System.Windows.Forms.DataGrid.HitTestType.Caption:
					caption += "the caption";
					break;
				case System.Windows.Forms.DataGrid.HitTestType.ParentRows:
					caption += "the parent row";
					break;
			}
		}

		/// <summary>
		/// 用于排序字段.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="column"></param>
		private static void DataSourceSort(System.Windows.Forms.DataGrid sender, int column)
		{
			System.Windows.Forms.DataGrid grid = sender;

			// Only a source of exactly type DataView is sorted; any other source is left alone.
			if (grid.DataSource.GetType() == typeof(System.Data.DataView))
			{
				System.Data.DataView dv = (System.Data.DataView)grid.DataSource;

				if (grid.TableStyles.Count>0)
				{
					//MappingName 对应字段名
					string mappingName = grid.TableStyles[0].GridColumnStyles[column].MappingName;
					// A sort on this field with no direction, plain or bracketed, becomes
					// ascending; any other sort becomes descending. E.g. Sort "Name" becomes "Name
					// ASC", and "Name ASC" becomes "Name DESC".
					if (dv.Sort.Equals(mappingName) || dv.Sort.Equals("["+mappingName+"]"))
						dv.Sort = mappingName+" ASC";
					else
						dv.Sort = mappingName+" DESC";
				
				}		
			}
		}
		private static void GridUnSelectAll(System.Windows.Forms.DataGrid sender, int column)
		{
			System.Windows.Forms.DataGrid grid = sender;

			if (grid.DataSource.GetType() == typeof(System.Data.DataView))
			{
				System.Data.DataView dv = (System.Data.DataView)grid.DataSource;
				System.Data.DataTable dt = dv.Table;

				// The position steps back one, every view row from the last down is unselected
				// with failures ignored, then the row at that position is selected, the next row
				// is unselected and the position steps back again.
				grid.BindingContext[dv].Position -= 1;			
				for (int i=dv.Count-1; i>=0; i--)
				{
					try
					{
						grid.UnSelect(i);						
					}
					catch
					{}
				}
				grid.CurrentRowIndex = 0;
				grid.Select(grid.BindingContext[dv].Position);
				grid.BindingContext[dv].Position += 1;
				if (grid.BindingContext[dv].Position>=0)
					grid.UnSelect(grid.BindingContext[dv].Position);
				grid.BindingContext[dv].Position -= 1;
			}
		}
		#endregion
	}
}
