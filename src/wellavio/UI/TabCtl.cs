/*
 * A static controller that holds the TabControl, wrappers around the tool bar and status bar, and
 * a Hashtable of Components keyed by tab text. load must run before any other member, because
 * every path relies on these fields. add creates or reuses a tab page and then calls sysinit.
 * sysinit refills the toolbar from the component's visible Lists and runs the "SYSINIT" list.
 * Every Run overload acts on the component of the currently selected tab.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using wellavio.UI.Model;
using wellavio.Util;
namespace wellavio.UI
{
	public abstract class TabCtl
	{
		static private TabControl vtabControl;

		static private  Hashtable  vhashComponent = new Hashtable();
 
		static private ToolBar _toolBar;
		static private StatusBar _statusBar;

		//载入控制器
		public static void load(TabControl vTabControl,System.Windows.Forms.ToolBar vtoolBar,System.Windows.Forms.StatusBar vStatusBar){ 
			vtabControl = vTabControl;
			_toolBar = new ToolBar(vtoolBar);
			_statusBar = new StatusBar(vStatusBar);
		}
		
		/// <summary>
		/// 重绘功能菜单
		/// </summary>
		private static void rePaint(){
			_toolBar.Clear();
			_statusBar.Clear(); 
		}
		/// <summary>
		/// 重绘功能菜单
		/// </summary>
		private static void rePaint(String vTitle){
			rePaint();
			if(vhashComponent.ContainsKey(vTitle)){
				Component vc = (Component)vhashComponent[vTitle];
				_toolBar.Add(vc.Lists); 
			}
		}
		/// <summary>
		/// 翻转页面 执行功能界面初始化功能宏
		/// </summary>
		/// <param name="vTitle">标签标题</param>
		private static void sysinit(String vTitle){
			rePaint(vTitle);
			// Run targets the selected tab rather than vTitle. The callers have already selected
			// that page through ShowTabPage or addTabPage.
			Run(new List("SYSINIT",""));
		}

		/// <summary>
		/// 添加了 一个组件
		/// </summary>  
		public static void add(Component vParentComponent,String vTitle, String FileName,String FormName){
			Form f=FormCreator.Create(FileName,FormName); 
			Component vc =new Component(vParentComponent.SubPanel,vTitle,f);
			vParentComponent.addSubComponent(vc);
			if(!vtabControl.SelectedIndex.Equals(-1)){
				String SelectedTitle=vtabControl.TabPages[vtabControl.SelectedIndex].Text;
				if(vhashComponent.ContainsKey(SelectedTitle)) sysinit(SelectedTitle);
			}  
		}
		
		/// <summary>
		/// 生成页面
		/// </summary>
		/// <param name="vTitle"> 标题 </param>
		/// <param name="FileName"> 动态连接库名</param>
		/// <param name="FormName"> Form名称 </param>
		/// <param name="vParams"> 参数 </param>
		public static void add(String vTitle, String FileName,String FormName,List[] vParams){ 
			Form f=FormCreator.Create(FileName,FormName);
			add(vTitle,(IForm)f,vParams);  
		}
		/// <summary>
		/// 生成页面,所有操作的入口
		/// </summary>
		/// <param name="vTitle">功能名称(功能菜单叶子菜单的名称)</param>
		/// <param name="vf">功能窗体(可以没有调用add(String vTitle, String FileName,String FormName,List[] vParams)
		/// 生成前自行创建)</param>
		/// <param name="vParams">参数列表</param>
		public static void add(String vTitle, IForm vf,List[] vParams){
			if(vhashComponent.ContainsKey(vTitle)) {		 
				ShowTabPage(vTitle);
				Run(vParams);
			} else {
				if(vParams!=null) vf.Run(null,vParams); //执行功能宏
				Control panel = TabCtl.addTabPage(vTitle);
				Component vc = new Component(panel,vTitle,(Form)vf);
				vhashComponent.Add(vTitle,vc); 
			} 
			sysinit(vTitle);
		}
		

		public static void add(MenuItem vmenuItem)
		{
			Form f=FormCreator.Create(vmenuItem.filename,vmenuItem.formname);
			List[] vParams = List.getListByStringParamData(vmenuItem.param);
			add(vmenuItem.descr,(IForm)f,vParams);   
		}
 

		/// <summary>
		/// 转移焦点到标签页面
		/// </summary>
		/// <param name="vTitle">标签标题</param>
		public static void ShowTabPage(String vTitle){
			for(int i=0;i<(vtabControl.TabPages.Count);i++){
				if(vtabControl.TabPages[i].Text==vTitle){
					vtabControl.SelectedIndex = i;
					rePaint(vTitle);
					break;
				}
			}
		}
 		//关闭当前tabPage
		public static void closeTabPage(){
			if(!vtabControl.SelectedIndex.Equals(-1)){
				_toolBar.Clear();
				_statusBar.Clear();
				String SelectedTitle=vtabControl.TabPages[vtabControl.SelectedIndex].Text;
				// The toolbar is cleared before the page is removed. No other tab is repainted
				// here.
				if(vhashComponent.ContainsKey(SelectedTitle)) vhashComponent.Remove(SelectedTitle);
				vtabControl.TabPages.RemoveAt(vtabControl.SelectedIndex); 
			} 
		}
		
	
		/// <summary>
		/// 添加页面
		/// </summary>
		/// <param name="vTitle">标签标题</param>
		/// <returns></returns>
		private static Control addTabPage(String vTitle){
				TabPage tabPage = new TabPage(vTitle);
				tabPage.BorderStyle =BorderStyle.Fixed3D;
				Panel panel = new Panel();
				panel.Dock = DockStyle.Fill;
				panel.Name = vTitle+"main";
				tabPage.Controls.Add(panel);
				vtabControl.SuspendLayout();	
				vtabControl.TabPages.Add(tabPage);
				vtabControl.ResumeLayout();
				vtabControl.SelectedIndex = vtabControl.TabCount-1;
				return panel;
		}
		/// <summary>
		/// Returns null when load has not run, when no page is selected, or when the selected title
		/// is not registered.
		/// </summary>
		public static Component getCurrentComponent(){
			if(vtabControl!=null)
			if(!vtabControl.SelectedIndex.Equals(-1)){
				string vtitle = vtabControl.TabPages[vtabControl.SelectedIndex].Text;
				if(vhashComponent.ContainsKey(vtitle)) return (Component)vhashComponent[vtitle];
			}
			return null;
		}
		/// <summary>
		/// 执行执行List指定的所有方法
		/// </summary>
		/// <param name="vList"></param>
		public static void Run(List vList)
		{
			List[] vLists=new List[1]{vList};
			Run(vLists);
		}
		/// <summary>
		/// This overload assumes a current component exists. With none, vc.Run throws a
		/// NullReferenceException. A null array is ignored.
		/// </summary>
		public static void Run(List[] vLists){
			if(vLists!=null)
			{
				Component vc = TabCtl.getCurrentComponent();
				vc.Run(vLists);
			}
		}
		/// <summary>
		/// 执行TABTAG中所有的vTitle的方法
		/// </summary>
		/// <param name="vTitle"></param>
		public static void Run(String vTitle )
		{
			Component vc = TabCtl.getCurrentComponent();
			vc.Run(vTitle);
		}
		
	}
}
