/*
 * Holds one menu entry. TabCtl.add uses filename and formname to build the form, param for its
 * parameters and descr as the tab title.
 */
using System;
using System.Windows.Forms;
using wellavio.UI.Model;
using wellavio.Util;
namespace wellavio.UI
{
	public class MenuItem{
		public String  id;
		public String  no;
		public String  descr ;
		public String	parentid ;
		public String  filename;
		public String  formname;
		public String	param;
		public String	link;
		public System.Windows.Forms.MenuItem menuItem;
	}
}
