/*
 * Wraps a loaded form inside a host control. The form's controls move into a main panel, and a
 * hidden sub panel holds nested components keyed by title. Adding or removing a sub component
 * swaps which panel is visible. The visible panel decides which menu lists Lists offers. Run
 * passes lists to sub components first and then to the form's own Run.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using wellavio.Util;
namespace wellavio.UI.Model
{
	public class Component
	{
		private IForm _form;
		private Control vThis;
		private Control vMainPanel;
		private Control vSubPanel;
		public string title;
		/// <summary>
		/// Starts empty so that Lists and getListbyTitle still work for a form that is not an
		/// IForm.
		/// </summary>
		private List[] _Lists = new List[0];
		private FocusCtl vFocusCtl;
		private Hashtable subComponent = new Hashtable();

		/// <summary>
		/// Create must run before the menu is read, because Lists depends on the panels it builds.
		/// A form that is not an IForm leaves _Lists empty and _form null.
		/// </summary>
		public Component(Control vItSelf,string vTitle,System.Windows.Forms.Form vform){
			vFocusCtl = new FocusCtl(vItSelf);
			vThis = vItSelf;
			Create(vform);
			title = vTitle;
			if(vform is IForm){
				_Lists = ((IForm)vform).getMenu();
				_form = (IForm)vform;
			}
		}

		public IForm form{
			get{ return _form; }
		}

		/// <summary>
		/// 当前可见面板对应的功能菜单
		/// </summary>
		public List[] Lists{
			// When the main panel is visible, Main and All lists are returned. When the sub panel
			// is visible, Sub and All lists are returned plus every sub component's Lists,
			// recursively. When neither is visible, the result is empty. Sub components appear in
			// Hashtable order, not in the order they were added.
			get{
				Queue queue = new Queue();
				if(vMainPanel.Visible){
					for(int i=0;i<_Lists.Length;i++){
						List vList = _Lists[i];
						if(vList.Scope == List.ScopeType.Main || vList.Scope == List.ScopeType.All) queue.Enqueue(vList);
					}
				}else if(vSubPanel.Visible){
					for(int i=0;i<_Lists.Length;i++){
						List vList = _Lists[i];
						if(vList.Scope == List.ScopeType.Sub || vList.Scope == List.ScopeType.All) queue.Enqueue(vList);
					}
					foreach(Component vc in getSubComponents()){
						List[] subLists = vc.Lists;
						for(int j=0;j<subLists.Length;j++) queue.Enqueue(subLists[j]);
					}
				}
				List[] result = new List[queue.Count];
				int count = queue.Count;
				for(int i=0;i<count;i++) result[i] = (List)queue.Dequeue();
				return result;
			}
		}

		public Control SubPanel{
			get{ return vSubPanel; }
		}

		public void Run(List[] vLists){
			Component[] subs = getSubComponents();
			foreach(Component vc in subs) vc.Run(vLists);
			if(_form!=null) _form.Run(this,vLists);
		}

		public void Run(string vTitle){
			List vList = getListbyTitle(vTitle);
			if(vList!=null){
				List[] vLists = new List[1]{vList};
				Run(vLists);
			}
		}

		/// <summary>
		/// Sub components are searched first, so a nested list wins over this component's own list
		/// with the same title.
		/// </summary>
		private List getListbyTitle(string vTitle){
			Component[] subs = getSubComponents();
			foreach(Component vc in subs){
				List found = vc.getListbyTitle(vTitle);
				if(found!=null) return found;
			}
			foreach(List vList in _Lists) if(vList.Title.Equals(vTitle)) return vList;
			return null;
		}

		public void addSubComponent(Component vc){
			// Adding a second component with the same title replaces the first one.
			if(subComponent.ContainsKey(vc.title)) subComponent.Remove(vc.title);
			subComponent.Add(vc.title,vc);
			vMainPanel.Hide();
			vSubPanel.Show();
		}

		/// <summary>
		/// An unknown component leaves both panels as they are.
		/// </summary>
		public void removeSubComponent(Component vc){
			if(subComponent.ContainsKey(vc.title)){
				subComponent.Remove(vc.title);
				vMainPanel.Show();
				vSubPanel.Hide();
			}
		}

		public Component[] getSubComponents(){
			Component[] subs = new Component[subComponent.Count];
			int index = 0;
			foreach(string key in subComponent.Keys) subs[index++] = (Component)subComponent[key];
			return subs;
		}

		public void addFocusCtl(Control vc){
			vFocusCtl.addControl(vc);
		}

		//把窗体上的控件移到容器中
		private void moveControls(Control vContainer,System.Windows.Forms.Form vForm){
			// The controls are copied to an array first, because adding a control to another
			// container removes it from the form's collection and shifts the indices.
			Control.ControlCollection controls = vForm.Controls;
			Control[] arr = new Control[controls.Count];
			for(int i=0;i<controls.Count;i++){
				arr[i] = controls[i];
				if(arr[i].GetType() == typeof(DataGrid)) syncDataGridBindingContext((DataGrid)arr[i],(DataGrid)controls[i]);
			}
			for(int i=0;i<arr.Length;i++){
				Format.ControlFormat(arr[i]);
				vContainer.Controls.Add(arr[i]);
				vFocusCtl.addControl(arr[i]);
			}
		}

		private void syncDataGridBindingContext(DataGrid dt,DataGrid ds){
		}

		/// <summary>
		/// Both panels fill the host control, and only one is visible at a time. Create must run
		/// before the form's menu is read.
		/// </summary>
		private void Create(System.Windows.Forms.Form vform){
			vMainPanel = new Panel();
			vMainPanel.Dock = DockStyle.Fill;
			vMainPanel.Name = "mainPanel";
			vMainPanel.Visible = true;
			vThis.SuspendLayout();
			vThis.Controls.Add(vMainPanel);
			vThis.ResumeLayout();

			vSubPanel = new Panel();
			vSubPanel.Dock = DockStyle.Fill;
			vSubPanel.Name = "subPanel";
			vSubPanel.Visible = false;
			vThis.SuspendLayout();
			vThis.Controls.Add(vSubPanel);
			vThis.ResumeLayout();

			if(vMainPanel is Panel) moveControls(vMainPanel,vform);
		}
	}
}
