/*
 * Modal dialog that lists candidate library files with check boxes and keeps at most one of them
 * checked. The caller reads the chosen path from GetSelectedLibrary after OK. The constructor
 * fills the list from full file paths and prechecks the entries whose base name matches the old
 * library name. Browse adds or checks a file picked from a file dialog. The OK button becomes
 * enabled only when the user checks an item.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ValleTia.StationLogic;


namespace ValleTia.Controller
{
	internal class LibraryLoadDialog: System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOk;
        private System.ComponentModel.IContainer components;
        private Label label2;
        private Label label1;
        private Button buttonBrowse;
        private ColumnHeader columnHeader1;
        private string m_libType;
        private string m_oldLibraryName;
        /// <summary>
        /// Replaced by the constructor's list; the same reference is kept, not a copy.
        /// </summary>
        private List<string> m_arrayLibs = new List<string>();

		internal LibraryLoadDialog(List<string> libArray, string libType, string oldLibName, bool bNoBrowseMode)
		{
			InitializeComponent();

            m_arrayLibs = libArray;
            m_libType = libType;
            m_oldLibraryName = oldLibName;
            InitListView();
            PopulateListView();

			buttonCancel.Enabled = true;
            // Runs after PopulateListView, so OK stays disabled even when an item was prechecked,
            // until an item is checked again.
            buttonOk.Enabled = false;

            if (bNoBrowseMode)
                buttonBrowse.Visible = false;

		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        private void PopulateListView()
        {
            foreach (string strFullFileName in m_arrayLibs)
            {
                ListViewItem item = new ListViewItem();
                item.Text = Path.GetFileNameWithoutExtension(strFullFileName);
                // Every path whose base name equals the old name is checked, so duplicate base
                // names give more than one checked item.
                item.Checked = item.Text == m_oldLibraryName;
                // The full path is kept in Tag, and GetSelectedLibrary returns it.
                item.Tag = strFullFileName;

                listView.Items.Add(item);
            }
        }

        private void InitListView()
        {
            label1.Text = m_libType;            
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryLoadDialog));
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView
            // 
            resources.ApplyResources(this.listView, "listView");
            this.listView.CheckBoxes = true;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listView_ItemCheck);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOk
            // 
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.label1.Name = "label1";
            // 
            // buttonBrowse
            // 
            resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // LibraryLoadDialog
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.ControlBox = false;
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.listView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LibraryLoadDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.ResumeLayout(false);

		}

        #endregion

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes a modally shown form.
			this.DialogResult = DialogResult.Cancel;
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
            this.DialogResult = DialogResult.OK;
            this.Close();
		}

		/// <summary>
		/// ItemCheck is raised before the change takes effect, so CheckedIndices still shows the
		/// old state. For example, if item 2 is checked and the user checks item 5, item 2 is
		/// unchecked, keeping a single choice. Unchecking an item never disables OK.
		/// </summary>
		private void listView_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			ListView.CheckedIndexCollection checkedIndexes = listView.CheckedIndices;
			if( e.NewValue == CheckState.Checked )
            {
                buttonOk.Enabled = true;
			}
			if (checkedIndexes.Count == 1)
			{
				if (checkedIndexes[0] != e.Index )
				{
					listView.Items[checkedIndexes[0]].Checked = false;
				}
			}
		}

        /// <summary>
        /// Unchecks the current choice and then checks the browsed file. It reuses an existing item
        /// whose Tag equals the file path, or equals it once joined to the library directory;
        /// otherwise it adds a new item.
        /// </summary>
        private void BrowseForLibrary()
        {
            ValleTia.GUISupport.ShellOpenProjectDialog dialog = new ValleTia.GUISupport.ShellOpenProjectDialog(ValleTia.GUISupport.ProjectFileTypes.Library);
            dialog.Title = ControllerResource.SELECT_LIB2;
            System.Windows.Forms.DialogResult res = dialog.ShowDialog(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow);
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                ListView.CheckedIndexCollection checkedIndexes = listView.CheckedIndices;
                if (checkedIndexes.Count > 0)
                    listView.Items[checkedIndexes[0]].Checked = false;
                
                ListViewItem item = null;
                foreach (ListViewItem currentItem in listView.Items)
                {
                    if (dialog.FileName == (String)currentItem.Tag || dialog.FileName == Path.Combine(ValleTia.GUISupport.AppConfiguration.ABBLibraryDirectory, (String)currentItem.Tag))
                    {
                        item = currentItem;
                        break;
                    }
                }
                if (item == null)
                {
                    item = new ListViewItem();
                    item.Checked = false;
                    item.Text = Path.GetFileNameWithoutExtension(dialog.FileName);
                    item.Tag = dialog.FileName;
                    listView.Items.Add(item);
                }
                // Checking the item raises ItemCheck, which enables OK.
                item.Checked = true;
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            BrowseForLibrary();
        }

        /// <summary>
        /// Gets the checked library
        /// </summary>
        /// <returns>File path for checked library</returns>
        internal string GetSelectedLibrary()
        {
            ListView.CheckedIndexCollection checkedIndexes = listView.CheckedIndices;
            // An empty string means that none or more than one item is checked.
            if (checkedIndexes.Count != 1)
                return string.Empty;
            return listView.Items[checkedIndexes[0]].Tag.ToString(); 
        }
    }
}
