/*
 * Chooses one lookup routine from the bound column's name and runs it after Binding writes an
 * edited value. The routine turns the typed number into related id and description values through
 * OrgSupply or ItemSupply. It writes them into the same row, but only into columns the table
 * actually has. Those writes raise the table's ColumnChanged event, so Binding instances on the
 * derived columns show the new values.
 */
using System;
using System.Data;
using wellavio.Persistent;
using wellavio.Util;
namespace wellavio.UI
{
	internal class BindingLookup
	{
		//查询函数声明
		delegate void lookup_op(DataRowView drv);
		//DataView对象
		DataView dv;
		//绑定的数据列名
		string dataMember;
		//列函数操作
		lookup_op vlookup;

		//构造函数 dataSource:数据源 vdataMember：绑定列名
		public BindingLookup (object dataSource,string vdataMember){ 
			dataMember=vdataMember;
			if(dataSource is DataView ){
				dv=	(DataView)dataSource;
				// A source that is not a DataView, or any name not listed, leaves vlookup null, so
				// lookup does nothing. The name "ITEMIDxxx" must match exactly for
				// lookupItemNO_Descr to be chosen.
				switch(dataMember){
					case "ITEMNO":
						vlookup = new lookup_op(this.lookupItemID_Descr); 
						break;
					case "ITEMIDxxx":
						vlookup = new lookup_op(this.lookupItemNO_Descr); 
						break;
					case "ORGNO": 
					case "TONO":
					case "FROMNO":
					case "SUPPLYNO":
					case "PASSNO":
						vlookup = new lookup_op(this.lookupOrgID_Descr); 
						break;
				}
			}
		}
		//查询
		public void lookup(DataRowView drv){
			// Errors from the supply objects or from missing columns are shown in a message box
			// rather than thrown back to Binding.
			try{
				if(vlookup!=null) vlookup(drv); 
			}catch (Exception ex){
				MessageBox.Show("vlookup :"+ex.Message);
			}
		}
 
		/// <summary>
		/// 根据供应商（委外厂商ID）：获取供应商全称、供应商号；
		/// </summary>
		private void lookupOrgID_Descr(DataRowView drv){
			IPersistent  osp =  OrgSupply.getInstance();
			string aid = osp.getID(drv[dataMember].ToString());
			string name = osp.getDescr(aid);
			if(dv.Table.Columns.Contains("ORGDESCR")) drv["ORGDESCR"] = name;
			else if(dv.Table.Columns.Contains("TODESCR")) drv["TODESCR"] = name;
			else if(dv.Table.Columns.Contains("FROMDESCR")) drv["FROMDESCR"] = name;
			else if(dv.Table.Columns.Contains("PASSDESCR")) drv["PASSDESCR"] = name;
			else if(dv.Table.Columns.Contains("SUPPLYDESCR")) drv["SUPPLYDESCR"] = name;

			if(dv.Table.Columns.Contains("ORGDID")) drv["ORGDID"] = aid ;
			else if(dv.Table.Columns.Contains("TOID")) drv["TOID"] = aid ;
			else if(dv.Table.Columns.Contains("FROMID")) drv["FROMID"] = aid ;
			else if(dv.Table.Columns.Contains("PASSID")) drv["PASSID"] = aid ;
			else if(dv.Table.Columns.Contains("SUPPLYID")) drv["SUPPLYID"] = aid ;
		}
		private void lookupOrgNO_Descr(DataRowView drv){
			IPersistent  osp =  OrgSupply.getInstance();
			string arg = drv[dataMember].ToString();
			string orgNo = osp.getNO(arg);
			string name = osp.getDescr(arg);
			if(dv.Table.Columns.Contains("ORGDESCR")) drv["ORGDESCR"] = name;
			else if(dv.Table.Columns.Contains("TODESCR")) drv["TODESCR"] = name;
			else if(dv.Table.Columns.Contains("FROMDESCR")) drv["FROMDESCR"] = name;
			else if(dv.Table.Columns.Contains("PASSDESCR")) drv["PASSDESCR"] = name;
			else if(dv.Table.Columns.Contains("SUPPLYDESCR")) drv["SUPPLYDESCR"] = name;

			if(dv.Table.Columns.Contains("ORGDNO")) drv["ORGDNO"] = orgNo ;
			else if(dv.Table.Columns.Contains("TONO")) drv["TONO"] = orgNo ;
			else if(dv.Table.Columns.Contains("FROMNO")) drv["FROMNO"] = orgNo ;
			else if(dv.Table.Columns.Contains("PASSNO")) drv["PASSNO"] = orgNo ;
			else if(dv.Table.Columns.Contains("SUPPLYNO")) drv["SUPPLYNO"] = orgNo ;
		}
		//根据料号获取料号的全称
		private void lookupItemID_Descr(DataRowView drv){
			// getID runs once for each target column, and the id is stored in ITEMID as a string.
			// The description is looked up from that id rather than from the typed number.
			IPersistent  isp =  ItemSupply.getInstance();
			if(dv.Table.Columns.Contains("ITEMID")) drv["ITEMID"] = isp.getID(drv[dataMember].ToString()).ToString();
			if(dv.Table.Columns.Contains("ITEMDESCR")) drv["ITEMDESCR"] = isp.getDescr(isp.getID(drv[dataMember].ToString()));
		}
		private void lookupItemNO_Descr(DataRowView drv){
			IPersistent  isp =  ItemSupply.getInstance();
			if(dv.Table.Columns.Contains("ITEMNO")) drv["ITEMID"] = isp.getNO(drv[dataMember].ToString());
			if(dv.Table.Columns.Contains("ITEMDESCR")) drv["ITEMDESCR"] = isp.getDescr(drv[dataMember].ToString());
		}
	}
}
