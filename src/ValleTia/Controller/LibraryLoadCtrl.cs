/*
 * Lets the user pick one library for a given title from a supplied list, from a browsed file, or,
 * in browse mode, from a jointed mechanism already in the active station. Picking in the list
 * resets the combo box and picking in the combo box clears the list, and each change raises
 * CanApplyChanged. GetSelectedLibrary checks the list first and then the combo box. Apply may swap
 * a list item's tag for a configured one, so the host should read the selection after Apply
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using Bitmap = System.Drawing.Bitmap;


namespace ValleTia.Controller
{
  internal class LibraryLoadCtrl : UserControl, IDialogPage
  {
    private ListView listView;
    private Label label2;
    private Button buttonBrowse;
    private ColumnHeader columnHeader1;
    private Label labelExistingLibraries;
    private ComboBox comboBoxExistingLibraries;
    private Label label1;
    private PictureBox pictureBox1;

    /// <summary>
    /// Outside browse mode, the combo box, browse button and preview are hidden and the caption
    /// label is moved to the list's left edge. In browse mode, label2 holds a format string that is
    /// filled with the title.
    /// </summary>
    internal LibraryLoadCtrl(List<StationVcMapper.LibraryInfo> libraries, string title, string oldLibraryId, bool browseMode)
    {
      this.InitializeComponent();
      WinFormsUtils.ScaleColumns(this.listView);
      this.Caption = string.Format(ControllerResource.SelectLibraryFor, title);
      this.PopulateListView(libraries, oldLibraryId);
      if (browseMode)
      {
        this.label2.Text = string.Format(this.label2.Text, title);
        this.PopulateExistingLibraries();
      }
      else
      {
        this.label2.Text = this.Caption;
        this.comboBoxExistingLibraries.Visible = false;
        this.labelExistingLibraries.Visible = false;
        this.buttonBrowse.Visible = false;
        this.pictureBox1.Visible = false;
        this.label1.Left = this.listView.Left;
      }
    }

    private void PopulateExistingLibraries()
    {
      ABB.Robotics.RobotStudio.Stations.Station activeStation = ABB.Robotics.RobotStudio.Stations.Station.ActiveStation;
      if (activeStation == null)
        return;
      // Walks the whole component tree through ChildInstances and keeps only mechanisms that
      // report at least one joint type.
      IEnumerable<ABB.Robotics.RobotStudio.Stations.Mechanism> mechanisms = activeStation.GraphicComponents.Descendants<GraphicComponent>(g => g.ChildInstances).OfType<ABB.Robotics.RobotStudio.Stations.Mechanism>().Where<ABB.Robotics.RobotStudio.Stations.Mechanism>(m => m.GetJointTypes().Length != 0);
      foreach (ABB.Robotics.RobotStudio.Stations.Mechanism mechanism in mechanisms)
        this.comboBoxExistingLibraries.Items.Add(new StationVcMapper.LibraryInfo(mechanism));
    }

    private void PopulateListView(IEnumerable<StationVcMapper.LibraryInfo> libraries, string oldLibraryId)
    {
      foreach (StationVcMapper.LibraryInfo library in libraries)
      {
        ListViewItem listViewItem = new ListViewItem();
        listViewItem.Text = library.ToString();
        // Preselects the entry matching the previous library. If oldLibraryId is null, entries
        // whose LibraryId is also null match too.
        listViewItem.Selected = library.LibraryId == oldLibraryId;
        listViewItem.Tag = library;
        this.listView.Items.Add(listViewItem);
      }
    }

    private void InitializeComponent()
    {
      ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (LibraryLoadCtrl));
      this.listView = new ListView();
      this.columnHeader1 = new ColumnHeader();
      this.label2 = new Label();
      this.buttonBrowse = new Button();
      this.labelExistingLibraries = new Label();
      this.comboBoxExistingLibraries = new ComboBox();
      this.pictureBox1 = new PictureBox();
      this.label1 = new Label();
      ((ISupportInitialize) this.pictureBox1).BeginInit();
      this.SuspendLayout();
      this.listView.Columns.AddRange(new ColumnHeader[1]
      {
        this.columnHeader1
      });
      this.listView.FullRowSelect = true;
      this.listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      this.listView.HideSelection = false;
      componentResourceManager.ApplyResources(this.listView, "listView");
      this.listView.MultiSelect = false;
      this.listView.Name = "listView";
      this.listView.UseCompatibleStateImageBehavior = false;
      this.listView.View = View.Details;
      this.listView.SelectedIndexChanged += new EventHandler(this.listView_SelectedIndexChanged);
      this.listView.DoubleClick += new EventHandler(this.listView_DoubleClick);
      componentResourceManager.ApplyResources(this.columnHeader1, "columnHeader1");
      this.label2.FlatStyle = FlatStyle.System;
      componentResourceManager.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      componentResourceManager.ApplyResources(this.buttonBrowse, "buttonBrowse");
      this.buttonBrowse.Name = "buttonBrowse";
      this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
      componentResourceManager.ApplyResources(this.labelExistingLibraries, "labelExistingLibraries");
      this.labelExistingLibraries.FlatStyle = FlatStyle.System;
      this.labelExistingLibraries.Name = "labelExistingLibraries";
      this.comboBoxExistingLibraries.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxExistingLibraries.FormattingEnabled = true;
      componentResourceManager.ApplyResources(this.comboBoxExistingLibraries, "comboBoxExistingLibraries");
      this.comboBoxExistingLibraries.Name = "comboBoxExistingLibraries";
      this.comboBoxExistingLibraries.SelectedValueChanged += new EventHandler(this.comboBoxExistingLibraries_SelectedValueChanged);
      this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
      componentResourceManager.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      componentResourceManager.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      componentResourceManager.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.comboBoxExistingLibraries);
      this.Controls.Add(this.labelExistingLibraries);
      this.Controls.Add(this.buttonBrowse);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.listView);
      this.Name = nameof (LibraryLoadCtrl);
      ((ISupportInitialize) this.pictureBox1).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private void listView_SelectedIndexChanged(object sender, EventArgs e)
    {
      Image image = null;
      string caption = string.Empty;
      if (this.listView.SelectedIndices.Count == 1)
      {
        // Resetting the combo box raises its SelectedValueChanged. That handler leaves the list
        // alone because the index is then -1.
        this.comboBoxExistingLibraries.SelectedIndex = -1;
        StationVcMapper.LibraryInfo tag = this.listView.SelectedItems[0].Tag as StationVcMapper.LibraryInfo;
        if (tag.LibraryId != null)
        {
          string fileName = null;
          // An id starting with "{" is treated as a station object's unique id and resolved to its
          // library file. Any other id is used directly as a file path.
          if (tag.LibraryId.StartsWith("{"))
          {
            if (ABB.Robotics.RobotStudio.Stations.Station.ActiveStation.GetObjectFromUniqueId(tag.LibraryId) is GraphicComponent component && component.Library != null)
              fileName = component.Library.FileInfo.FullName;
          }
          else
            fileName = tag.LibraryId;
          if (!string.IsNullOrEmpty(fileName))
          {
            LibInfo libInfo = LibInfoCache.GetLibInfo(fileName);
            if (libInfo != null)
            {
              image = libInfo.Image;
              caption = libInfo.Caption;
            }
          }
        }
        else if (tag.LibraryType != null)
        {
          // Entries with no LibraryId but a LibraryType element take their preview from the
          // "preview" attribute joined to the "path" attribute. They never get a caption.
          string previewFileName = tag.LibraryType.Attribute("preview")?.Value;
          if (!string.IsNullOrEmpty(previewFileName))
          {
            string path = Path.Combine(tag.LibraryType.Attribute("path").Value, previewFileName);
            if (File.Exists(path))
              image = new Bitmap(path);
          }
        }
      }
      // With zero or several items selected, the preview and caption are cleared.
      this.pictureBox1.Image = image;
      this.label1.Text = caption;
      this.CanApplyChanged?.Invoke(this, EventArgs.Empty);
    }

    private void buttonBrowse_Click(object sender, EventArgs e)
    {
      ShellOpenProjectDialog openProjectDialog = new ShellOpenProjectDialog(ProjectFileTypes.Libraries);
      openProjectDialog.Title = this.Caption;
      if (openProjectDialog.ShowDialog(this) != DialogResult.OK)
        return;
      // Reuses a list item whose id equals the chosen file, ignoring case, so browsing the same
      // file twice adds no duplicate. A tag may also be a plain string path.
      ListViewItem listViewItem = this.listView.Items.Cast<ListViewItem>().FirstOrDefault<ListViewItem>(i =>
      {
        StationVcMapper.LibraryInfo tag = i.Tag as StationVcMapper.LibraryInfo;
        string libraryPath = tag != null ? tag.LibraryId : i.Tag as string;
        return string.Equals(openProjectDialog.FileName, libraryPath, StringComparison.OrdinalIgnoreCase);
      });
      if (listViewItem == null)
      {
        listViewItem = new ListViewItem()
        {
          Checked = false,
          Text = Path.GetFileNameWithoutExtension(openProjectDialog.FileName),
          Tag = new StationVcMapper.LibraryInfo(openProjectDialog.FileName)
        };
        this.listView.Items.Add(listViewItem);
      }
      // Selecting raises SelectedIndexChanged, which updates the preview, resets the combo box and
      // notifies CanApplyChanged.
      listViewItem.Selected = true;
    }

    private void listView_DoubleClick(object sender, EventArgs e)
    {
      // A double-click on the list is passed to the host through Activated.
      this.Activated(this, new EventArgs());
    }

    /// <summary>
    /// Same precedence as CanApply: a single list selection wins over the combo box. Null means
    /// nothing is chosen.
    /// </summary>
    internal StationVcMapper.LibraryInfo GetSelectedLibrary()
    {
      if (this.listView.SelectedIndices.Count == 1)
        return this.listView.SelectedItems[0].Tag as StationVcMapper.LibraryInfo;
      if (this.comboBoxExistingLibraries.SelectedIndex != -1)
        return this.comboBoxExistingLibraries.SelectedItem as StationVcMapper.LibraryInfo;
      return null;
    }

    private void comboBoxExistingLibraries_SelectedValueChanged(object sender, EventArgs e)
    {
      // The list is cleared only for a real combo choice. A reset to -1 from the list handler
      // therefore keeps the list selection.
      if (this.comboBoxExistingLibraries.SelectedIndex != -1)
        this.listView.SelectedIndices.Clear();
      this.CanApplyChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// For a library-type entry, a configuration dialog builds the concrete library. If that dialog
    /// returns null, the tag is kept and false is returned. A combo choice, an ordinary entry or no
    /// selection returns true.
    /// </summary>
    public bool Apply()
    {
      if (this.listView.SelectedItems.Count == 1)
      {
        StationVcMapper.LibraryInfo tag = this.listView.SelectedItems[0].Tag as StationVcMapper.LibraryInfo;
        if (tag.LibraryType != null)
        {
          StationVcMapper.LibraryInfo newTag = StationVcMapper.ShowLibraryConfigDlg(tag.LibraryType, this);
          if (newTag == null)
            return false;
          // Replacing the tag makes GetSelectedLibrary return the configured library.
          this.listView.SelectedItems[0].Tag = newTag;
        }
      }
      return true;
    }

    public string Caption { get; private set; }

    public Bitmap Icon
    {
      get
      {
        return null;
      }
    }

    public bool CanApply
    {
      get
      {
        // True exactly when GetSelectedLibrary has a source to read from.
        return this.listView.SelectedIndices.Count == 1 || this.comboBoxExistingLibraries.SelectedIndex != -1;
      }
    }

    public event EventHandler CanApplyChanged;

    public event EventHandler Activated;
  }
}
