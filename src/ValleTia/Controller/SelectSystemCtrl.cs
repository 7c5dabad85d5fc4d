/*
 * Lets the user pick a system pool folder and a robot system inside it, and when the host calls
 * Apply it asks StationVCManager.StartController to add that system in Add mode. Pool folders are
 * read from the SystemBuilder options on load and written back on browse, remove and Apply.
 * Choosing a pool runs EnumSystems, which fills the list through the RobInstall system pool API
 * and points the file system watcher at the pool, so folder changes refill the list. Each
 * selection change recomputes CanApply, which raises CanApplyChanged only when the value flips.
 * Activating an item raises Activated. In add mode the user can also choose to send unassigned
 * robot mechanisms from the active station instead of the system's own libraries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobInstallAPI.Interop.RobInstallMediaLib;
using ABB.Robotics.RobInstallAPI.Interop.RobInstallSystemLib;
using ABB.Robotics.RobInstallAPI.Interop.RobInstallSystempoolLib;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;



namespace ValleTia.Controller
{
    /// <summary>
    /// Provides a user control for selecting a system pool and a robot system.
    /// </summary>
    public class SelectSystemCtrl : UserControl, IDialogPage
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonRemoveSysPool;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.GroupBox groupBox3;
        private GroupBox groupBoxLibraries;
        private System.Windows.Forms.RadioButton radioButtonStationLib;
        private System.Windows.Forms.RadioButton radioButtonImportLib;
        private CheckBox checkBoxColdStart;
        private ListView listViewSystems;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ComboBox comboBoxSystemPool;
        private Panel panel1;
        /// <summary>
        /// Set once in the constructor. When it is false the library radio buttons are hidden and
        /// UseStationLibraries is always false.
        /// </summary>
        private bool _addSystemMode;
        /// <summary>
        /// Watches only directory name changes in the current pool; its Path is set at the end of
        /// EnumSystems. SynchronizingObject is this control, so its handlers run on the UI thread
        /// and can rebuild the list directly.
        /// </summary>
        private System.IO.FileSystemWatcher fileSystemWatcher1;
        private LinkLabel linkLabelSystemBuilder;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// Backing field for CanApply. Change it only through the property so that CanApplyChanged
        /// fires.
        /// </summary>
        private bool _canApply;

        public SelectSystemCtrl(bool addSystem)
        {
            InitializeComponent();

            _addSystemMode = addSystem;
            if (_addSystemMode)
            {
                radioButtonImportLib.Checked = true;
                // The station-library choice is enabled only when the active station holds a
                // mechanism that UnmappedMechanisms counts as unassigned.
                radioButtonStationLib.Enabled = UnmappedMechanisms();
                Padding = new System.Windows.Forms.Padding(8);
            }
            else
            {
                radioButtonImportLib.Visible = false;
                radioButtonStationLib.Visible = false;
            }
        }

        /// <summary>
        /// Builds the child controls and wires their event handlers; text, sizes and positions come
        /// from the resource file through ApplyResources. SuspendLayout and ResumeLayout batch the
        /// layout work so it runs once at the end.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectSystemCtrl));
            label1 = new System.Windows.Forms.Label();
            this.checkBoxColdStart = new System.Windows.Forms.CheckBox();
            this.buttonRemoveSysPool = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.comboBoxSystemPool = new System.Windows.Forms.ComboBox();
            this.groupBoxLibraries = new System.Windows.Forms.GroupBox();
            this.radioButtonStationLib = new System.Windows.Forms.RadioButton();
            this.radioButtonImportLib = new System.Windows.Forms.RadioButton();
            this.listViewSystems = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this.fileSystemWatcher1 = new System.IO.FileSystemWatcher();
            this.linkLabelSystemBuilder = new System.Windows.Forms.LinkLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox3.SuspendLayout();
            this.groupBoxLibraries.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this.checkBoxColdStart, "checkBoxColdStart");
            this.checkBoxColdStart.Name = "checkBoxColdStart";
            resources.ApplyResources(this.buttonRemoveSysPool, "buttonRemoveSysPool");
            this.buttonRemoveSysPool.Name = "buttonRemoveSysPool";
            this.buttonRemoveSysPool.Click += new System.EventHandler(this.buttonRemoveSysPool_Click);
            resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            this.groupBox3.Controls.Add(this.buttonRemoveSysPool);
            this.groupBox3.Controls.Add(this.buttonBrowse);
            this.groupBox3.Controls.Add(this.comboBoxSystemPool);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            resources.ApplyResources(this.comboBoxSystemPool, "comboBoxSystemPool");
            this.comboBoxSystemPool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSystemPool.FormattingEnabled = true;
            this.comboBoxSystemPool.Name = "comboBoxSystemPool";
            this.comboBoxSystemPool.SelectedIndexChanged += new System.EventHandler(this.comboBoxSystemPool_SelectedIndexChanged);
            resources.ApplyResources(this.groupBoxLibraries, "groupBoxLibraries");
            this.groupBoxLibraries.Controls.Add(this.radioButtonStationLib);
            this.groupBoxLibraries.Controls.Add(this.radioButtonImportLib);
            this.groupBoxLibraries.Controls.Add(this.checkBoxColdStart);
            this.groupBoxLibraries.Name = "groupBoxLibraries";
            this.groupBoxLibraries.TabStop = false;
            resources.ApplyResources(this.radioButtonStationLib, "radioButtonStationLib");
            this.radioButtonStationLib.Name = "radioButtonStationLib";
            this.radioButtonStationLib.TabStop = true;
            this.radioButtonStationLib.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.radioButtonImportLib, "radioButtonImportLib");
            this.radioButtonImportLib.Name = "radioButtonImportLib";
            this.radioButtonImportLib.TabStop = true;
            this.radioButtonImportLib.UseVisualStyleBackColor = true;
            this.listViewSystems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            resources.ApplyResources(this.listViewSystems, "listViewSystems");
            this.listViewSystems.FullRowSelect = true;
            this.listViewSystems.HideSelection = false;
            this.listViewSystems.MultiSelect = false;
            this.listViewSystems.Name = "listViewSystems";
            this.listViewSystems.UseCompatibleStateImageBehavior = false;
            this.listViewSystems.View = System.Windows.Forms.View.Details;
            this.listViewSystems.ItemActivate += new System.EventHandler(this.listViewSystems_ItemActivate);
            this.listViewSystems.SelectedIndexChanged += new System.EventHandler(this.listViewSystems_SelectedIndexChanged);
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.fileSystemWatcher1.EnableRaisingEvents = true;
            this.fileSystemWatcher1.NotifyFilter = System.IO.NotifyFilters.DirectoryName;
            this.fileSystemWatcher1.SynchronizingObject = this;
            this.fileSystemWatcher1.Created += new System.IO.FileSystemEventHandler(this.fileSystemWatcher1_Created);
            this.fileSystemWatcher1.Deleted += new System.IO.FileSystemEventHandler(this.fileSystemWatcher1_Deleted);
            this.fileSystemWatcher1.Renamed += new System.IO.RenamedEventHandler(this.fileSystemWatcher1_Renamed);
            resources.ApplyResources(this.linkLabelSystemBuilder, "linkLabelSystemBuilder");
            this.linkLabelSystemBuilder.Name = "linkLabelSystemBuilder";
            this.linkLabelSystemBuilder.TabStop = true;
            this.linkLabelSystemBuilder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSystemBuilder_LinkClicked);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.linkLabelSystemBuilder);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            this.Controls.Add(this.listViewSystems);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBoxLibraries);
            this.Controls.Add(this.groupBox3);
            this.Name = "SelectSystemCtrl";
            resources.ApplyResources(this, "$this");
            this.groupBox3.ResumeLayout(false);
            this.groupBoxLibraries.ResumeLayout(false);
            this.groupBoxLibraries.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        /// <summary>
        /// The 'System' option is a '|'-separated list and falls back to the user systems directory
        /// when it is unset. Entries that are empty, missing on disk or already listed are skipped,
        /// so 'A||A' yields one item A when A exists. Setting the selection below fires
        /// comboBoxSystemPool_SelectedIndexChanged, which enumerates the systems.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ListViewColumnSorter.Attach(listViewSystems);
            // populate system pools
            string systemPools = ABB.Robotics.RobotStudio.Options.GetValue("SystemBuilder", "System") as string ?? AppConfiguration.UserSystemsDirectory;
            foreach (string s in systemPools.Split('|'))
            {
                if (!String.IsNullOrEmpty(s) && System.IO.Directory.Exists(s) && comboBoxSystemPool.FindStringExact(s) == -1)
                    comboBoxSystemPool.Items.Add(s);
            }
            // An unset value becomes an empty string, which cannot match, because empty entries
            // were skipped above.
            string lastUsedSystemPool = ABB.Robotics.RobotStudio.Options.GetValue("SystemBuilder", "LastUsedSystemPool") as string ?? String.Empty;
            if (comboBoxSystemPool.Items.Contains(lastUsedSystemPool))
                comboBoxSystemPool.SelectedItem = lastUsedSystemPool;
            else if (comboBoxSystemPool.Items.Count > 0)
                comboBoxSystemPool.SelectedIndex = 0;
        }

        /// <summary>
        /// If the selected system's folder was renamed, it is reselected under its new path;
        /// otherwise the current selection is kept. The path comparison ignores case.
        /// </summary>
        private void fileSystemWatcher1_Renamed(object sender, RenamedEventArgs e)
        {
            string s = this.SelectedSystem;
            if (string.Equals(e.OldFullPath, this.SelectedSystem, StringComparison.OrdinalIgnoreCase))
                s = e.FullPath;
            EnumSystems(s);
        }

        /// <summary>
        /// A newly created folder becomes the selection if re-enumeration lists it as a system;
        /// otherwise nothing ends up selected.
        /// </summary>
        private void fileSystemWatcher1_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            EnumSystems(e.FullPath);
        }

        /// <summary>
        /// Re-enumerates and keeps the current selection. If the deleted folder was the selected
        /// system, it is gone from the list and nothing is selected.
        /// </summary>
        private void fileSystemWatcher1_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            EnumSystems(this.SelectedSystem);
        }

        /// <summary>
        /// Clearing the selection fires listViewSystems_SelectedIndexChanged, which sets CanApply
        /// to false.
        /// </summary>
        protected void Reset()
        {
            checkBoxColdStart.Checked = false;
            //selected system flag reset
            listViewSystems.SelectedIndices.Clear();
        }

        internal string SelectedSystemPool
        {
            // Empty when no pool is selected; EnumSystems then lists nothing.
            get { return comboBoxSystemPool.SelectedItem as string ?? String.Empty; }
        }

        /// <summary>
        /// Gets the selected system
        /// </summary>
        public string SelectedSystem
        {
            get
            {
                // Requires exactly one selected item, since MultiSelect is off. It returns the
                // Tag, which holds the system's path set by EnumSystems, not its display name.
                if (listViewSystems.SelectedItems.Count == 1)
                    return listViewSystems.SelectedItems[0].Tag as string;
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to use all mechanisms in the workcell or
        /// the default for the selected system.
        /// </summary>
        public bool UseStationLibraries
        {
            // Always false outside add mode, where the radio buttons are hidden.
            get { return _addSystemMode && radioButtonStationLib.Checked; }
        }

        public bool UseColdStart()
        {
            return checkBoxColdStart.Checked;
        }

        public void SaveOptions()
        {
            // Writes the pools in the same '|'-separated form that OnLoad reads, so the items A
            // and B become 'A|B'. It also stores the current pool, or an empty string if none is
            // selected.
            string systemPools = String.Join("|", comboBoxSystemPool.Items.Cast<string>());
            ABB.Robotics.RobotStudio.Options.SetValue("SystemBuilder", "System", systemPools);
            ABB.Robotics.RobotStudio.Options.SetValue("SystemBuilder", "LastUsedSystemPool", SelectedSystemPool);
        }

        private void buttonBrowse_Click(object sender, System.EventArgs e)
        {
            //show browse dialog
            ShellFolderBrowser dlg = new ShellFolderBrowser();
            dlg.SetPlaces(AppConfiguration.UserRobotStudioDirectory, AppConfiguration.UserSystemsDirectory);

            DialogResult result = dlg.ShowDialog(this);
            if (result == DialogResult.OK)
            {

                // A path starting with two backslashes is a UNC network path. It is refused before
                // anything is added or saved.
                if (dlg.SelectedPath.StartsWith("\\\\"))
                {
                    MessageBox.Show(ControllerResource.UNCPathNotSupported, "RobotStudio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Reuses an existing entry instead of adding a duplicate. Setting SelectedIndex
                // triggers enumeration only when the index actually changes.
                int item = comboBoxSystemPool.FindStringExact(dlg.SelectedPath);
                if (item == -1)
                    item = comboBoxSystemPool.Items.Add(dlg.SelectedPath);
                comboBoxSystemPool.SelectedIndex = item;
                // Saves at once, so the new pool is kept even if Apply is never called.
                SaveOptions();
            }
        }

        private void buttonRemoveSysPool_Click(object sender, System.EventArgs e)
        {
            int index = comboBoxSystemPool.SelectedIndex;
            if (index != -1)
            {
                comboBoxSystemPool.Items.RemoveAt(comboBoxSystemPool.SelectedIndex);
                SaveOptions();
                // Selecting the first remaining pool refills the list. When no pools are left,
                // EnumSystems is called directly to clear the list and CanApply.
                if (comboBoxSystemPool.Items.Count > 0)
                    comboBoxSystemPool.SelectedIndex = 0;
                else
                    EnumSystems();
                buttonRemoveSysPool.Enabled = comboBoxSystemPool.SelectedIndex != -1;
            }
        }

        /// <summary>
        /// Any change of pool rebuilds the list from scratch with nothing selected.
        /// </summary>
        private void comboBoxSystemPool_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            EnumSystems();
            buttonRemoveSysPool.Enabled = comboBoxSystemPool.SelectedIndex != -1;
        }

        void listViewSystems_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListViewItem lvi = listViewSystems.SelectedItems.Count == 1 ? listViewSystems.SelectedItems[0] : null;
            // Apply is allowed only for a single selected system whose version could be read
            // (EnumSystems marks failed reads in red). The system must also not already be used by
            // a controller, which is checked by GetControllerFromSystemPath returning null.
            CanApply = (lvi != null && lvi.ForeColor != Color.Red && StationVCManager.GetControllerFromSystemPath((string)lvi.Tag) == null);
        }

        private void listViewSystems_ItemActivate(object sender, System.EventArgs e)
        {
            // Raised when an item is activated, for example by a double-click or Enter, so the
            // host can react.
            if (Activated != null)
                Activated(this, EventArgs.Empty);
        }

        private void EnumSystems()
        {
            EnumSystems(String.Empty);
        }

        private void EnumSystems(string selectedSystemPath)
        {
            // Clears the list and CanApply first, so nothing stays selectable from the previous
            // pool, including when a failure stops the enumeration part way.
            listViewSystems.Items.Clear();
            CanApply = false;
            if (String.IsNullOrEmpty(SelectedSystemPool))
                return;

            ListViewItem itemToSelect  = null;
            try
            {
                RobInstallSystempoolClass sysPool = new RobInstallSystempoolClass();
                sysPool.SetSystempoolPath(SelectedSystemPool);

                RobInstallSystempoolEnumItems enumItems;
                uint eumItemCount = 0;
                sysPool.GetAllEnumSystempoolItems(out enumItems, out eumItemCount);
                // Each item is fetched one at a time from the enumerator. Its name is shown, and
                // its path is kept in Tag for SelectedSystem and for the watcher handlers.
                if (eumItemCount != 0)
                {
                    RobInstallSystempoolItem instSys = null;
                    for (uint i = 0; i < eumItemCount; ++i)
                    {
                        uint nrFetched =0;
                        enumItems.Next(1, out instSys, out nrFetched);
                        // When nrFetched is 0 the item is skipped, but the loop still runs up to
                        // the count reported by GetAllEnumSystempoolItems.
                        if (nrFetched != 0)
                        {
                            string name;
                            
                            instSys.GetName(out name);
                            ListViewItem lvi = new ListViewItem(name);
                            string path; 

                            instSys.GetPath(out path);
                            lvi.Tag = path;

                            listViewSystems.Items.Add(lvi);

                            // Remembers the row whose path matches the requested one, ignoring
                            // case, so it can be selected once the list is complete.
                            if (string.Equals(path, selectedSystemPath, StringComparison.OrdinalIgnoreCase))
                                itemToSelect = lvi;

                            try
                            {
                                var sys = new RobInstallSystemClass();
                                sys.InitSystem(path);

                                // From here path holds the controller program folder. The fallback
                                // in the catch therefore looks for program.id under whichever
                                // folder path last held.
                                sys.GetProgramPath(ProgramType.kControllerProgram, "",out path);

                                RobInstallMediaClass media = new RobInstallMediaClass();
                                media.InitMedia(path);
                                var media3 = media as IRobInstallMedia3;
                                RobInstallProgramInfo info;
                                media.GetProgramInfoEx(out info);

                                string minorRevision;
                                media3.GetBuildTag(out minorRevision);
                                // Builds the version column as title, major, two-digit minor and
                                // revision, build, then build tag. For example, title T, 6, 8, 1,
                                // build 12 and tag x give 'T 6.08.01_12.x'.
                                string version = string.Format(CultureInfo.CurrentCulture, "{0} {1}.{2:00}.{3:00}_{4}.{5}", info.bstrTitle, info.wMajor, info.wMinor, info.wRevision, info.wBuild, minorRevision);
                                lvi.SubItems.Add(version);
                            }
                            catch (Exception)
                            {
                                // If reading the version throws, the row gets the not-found text.
                                // When the program.id file can be read, the text is extended with
                                // the file name from its first line that does not start with '#'.
                                string ver = ControllerResource.NotFound;
                                string idFile = Path.Combine(path, "INTERNAL\\program.id");
                                if (File.Exists(idFile))
                                {
                                    try
                                    {
                                        foreach (string row in File.ReadAllLines(idFile))
                                        {
                                            // Only the first such line is used, cut to its last
                                            // path segment, so 'a\b\prog' appends ' (prog)'. Read
                                            // errors leave the plain not-found text.
                                            if (!row.StartsWith("#"))
                                            {
                                                ver += " (" + Path.GetFileName(row) +")";
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {}
                                }
                                lvi.SubItems.Add(ver);
                                // A red row is one that listViewSystems_SelectedIndexChanged
                                // refuses to allow Apply for.
                                lvi.ForeColor = Color.Red;
                            }
                        }

                    }
                }
                // The watcher follows the current pool, but only once the enumeration above has
                // completed without throwing.
                fileSystemWatcher1.Path = this.SelectedSystemPool;

            }
            catch (Exception)
            {
            }
            // Selecting the remembered row fires SelectedIndexChanged, which recomputes CanApply
            // for that row.
            if (itemToSelect != null)
            {
                listViewSystems.SelectedIndices.Add(itemToSelect.Index);
                listViewSystems.EnsureVisible(itemToSelect.Index);
            }
        }

        /// <summary>
        /// Returns true as soon as any mechanism in the active station has no task, or is a robot
        /// or independent joint robot whose task is not under an RsIrc5Controller. Apply's own
        /// filter adds only robot types, so a non-robot counted here only because it lacks a task
        /// is not sent.
        /// </summary>
        private bool UnmappedMechanisms()
        {
            ABB.Robotics.RobotStudio.Stations.Station station = Project.ActiveProject as ABB.Robotics.RobotStudio.Stations.Station;
            foreach (var gc in station.GraphicComponents)
            {
                var mech = gc as Mechanism;
                if (mech != null)
                {
                    if (mech.Task == null)
                        return true;
                    var controller = mech.Task.Parent as RsIrc5Controller;
                    if (controller == null &&
                        (mech.MechanismType == MechanismType.Robot || mech.MechanismType == MechanismType.IndependentJointRobot))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the options first, so pool choices persist even if the start fails. Mechanisms are
        /// collected only when UseStationLibraries is set; otherwise an empty array is passed. Cold
        /// start maps to the Boot restart mode and leaves it Undefined otherwise. Returns true only
        /// when StartController returns normally.
        /// </summary>
        public virtual bool Apply()
        {
            //save preferences
            SaveOptions();

            try
            {
                List<Mechanism> addedMechanisms = new List<Mechanism>();
                // if user has selected to use the station library instead of the
                // default library of the system, send all mechanisms in the station.
                if (UseStationLibraries)
                {
                    ABB.Robotics.RobotStudio.Stations.Station station = Project.ActiveProject as ABB.Robotics.RobotStudio.Stations.Station;
                    foreach (var gc in station.GraphicComponents)
                    {
                        var mech = gc as Mechanism;
                        if (mech != null)
                        {
                            // A mechanism without a task is treated as having no controller. It is
                            // added only if it is a robot or independent joint robot.
                            var controller = mech.Task != null ? mech.Task.Parent as RsIrc5Controller : null;
                            if (controller == null &&
                                (mech.MechanismType == MechanismType.Robot || mech.MechanismType == MechanismType.IndependentJointRobot))
                                addedMechanisms.Add(mech);
                        }
                    }
                }
                // start controller and system
                StationVCManager.StartController(StationVCManager.SystemStartMode.Add,
                    SelectedSystem,
                    UseColdStart() ? ControllerRestartMode.Boot : ControllerRestartMode.Undefined,
                    false, addedMechanisms.ToArray(), true, null);
            }
            catch (SystemAlreadyInUseException ex)
            {
                // *** 547919: Can't import a system because it already is in use
                MessageBox.Show(ex.Message + ControllerResource.IN_USE_SEL_OTHER, ControllerResource.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                ABB.Robotics.RobotStudio.Logger.AddMessage(new LogMessage(ex.Message + ControllerResource.IN_USE_SEL_OTHER, LogMessageSeverity.Error));
                // Shown and logged first, then rethrown so the caller sees that the system was not
                // started.
                throw;
            }
            return true;
        }

        private void linkLabelSystemBuilder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the System Builder by running its command-bar command by ID.
            CommandBarButton button = CommandBarButton.FromID("ToolsSystemBuilder");
            button.Execute();
        }

        public event EventHandler Activated;

        public bool CanApply
        {
            get { return _canApply; }
            private set
            {
                // Raises CanApplyChanged only on a real change, so assigning the same value again
                // raises nothing.
                if (value != _canApply)
                {
                    _canApply = value;
                    if (CanApplyChanged != null)
                        CanApplyChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CanApplyChanged;

        /// <summary>
        /// Supplies no icon. The caption is the add-existing-system title from the resources.
        /// </summary>
        public virtual System.Drawing.Bitmap Icon { get { return null; } }
        public virtual string Caption { get { return ControllerResource.ADD_EXISTING_ROBOT_SYSTEM_TITLE; } }
    }
}
