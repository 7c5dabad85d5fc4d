/*
 * A WinForms property page that lets the user swap the library model (mechanism) behind the
 * mechanical units of a virtual controller and view how mechanism joints map onto unit joints. The
 * constructor snapshots the passed MechanismInfo into _origManipulator, then InitControl and
 * InitMapping build the labels and the mapping panel from the working copy _manipulator. Picking a
 * library from disc or from the station, or editing the mapping, changes _manipulator, rebuilds
 * the view and sets Modified, which raises ContentChanged. ApplyAsync compares the working copy
 * with the snapshot and, inside one undo step, finds or imports the new mechanism, binds it to the
 * units, places or attaches it and restores attachments. Reset copies the snapshot back into the
 * working copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using System.Drawing;
using System.Threading.Tasks;
using ValleTia.GUISupport;
using ValleTia.StationLogic;
using static ValleTia.Controller.StationVcMapper;
using ApiServices = RobotStudio.API.Internal.ApiServices;
using Vector3 = ABB.Robotics.Math.Vector3;
using System.ComponentModel;

namespace ValleTia.Controller
{
    /// <summary>
    /// Property page for one MechanismInfo; all edits stay in memory until ApplyAsync runs.
    /// </summary>
    [DesignTimeVisible(false)]
    public class EditMechanismModel : UserControl, IMechUnitPropertyPage
    {
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;

        private Panel panel1;
        private RadioButton radioButtonSelectFromDisc;
        private RadioButton radioButtonSelectFromStation;
        private Button buttonChangeSource;
        private Button buttonChangeMapping;

        /// <summary>
        /// Raised by the Modified setter on every assignment, including when false is assigned.
        /// </summary>
        public event EventHandler ContentChanged;

        /// <summary>
        /// Working copy that every button edits; the mapping dialog replaces it with a whole new
        /// object.
        /// </summary>
        private MechanismInfo _manipulator;
        /// <summary>
        /// Snapshot taken in the constructor; ApplyAsync diffs against it and Reset restores from
        /// it. Its mechUnits is its own list, so adding or replacing entries in the working copy
        /// does not change it.
        /// </summary>
        private readonly MechanismInfo _origManipulator = new MechanismInfo();
        /// <summary>
        /// The controller is looked up again from this path each time it is needed rather than
        /// cached.
        /// </summary>
        private readonly string _systemPath = "";

        private bool _modified;
        /// <summary>
        /// Set only after a confirmed mapping dialog; makes ApplyAsync push joint indices to the
        /// controller.
        /// </summary>
        private bool _mappingChanged;
        private readonly ArrayList _arrayStationMechanismUsed = new ArrayList();

        /// <summary>
        /// True only when the station dialog was confirmed; read by IsStationModelUsed.
        /// </summary>
        private bool _stationMechUsed;
        /// <summary>
        /// LibraryId as it was just before the station dialog opened, reported as the old name.
        /// </summary>
        private string _oldName;
        /// <summary>
        /// The snapshot must be taken before anything can edit _manipulator. Checking the disc
        /// button fires its CheckedChanged handler, which unchecks the station button.
        /// </summary>
        internal EditMechanismModel(MechanismInfo manip, string systemPath)
        {
            InitializeComponent();

            _manipulator = manip;
            CopyManipulator(_origManipulator, _manipulator);
            _systemPath = systemPath;

            radioButtonSelectFromDisc.Checked = true;

            InitControl();
            InitMapping();
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditMechanismModel));
            this.label1 = new System.Windows.Forms.Label();
            this.buttonChangeSource = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonChangeMapping = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radioButtonSelectFromDisc = new System.Windows.Forms.RadioButton();
            this.radioButtonSelectFromStation = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonChangeSource
            // 
            resources.ApplyResources(this.buttonChangeSource, "buttonChangeSource");
            this.buttonChangeSource.Name = "buttonChangeSource";
            this.buttonChangeSource.Click += new System.EventHandler(this.buttonChangeSource_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // buttonChangeMapping
            // 
            resources.ApplyResources(this.buttonChangeMapping, "buttonChangeMapping");
            this.buttonChangeMapping.Name = "buttonChangeMapping";
            this.buttonChangeMapping.Click += new System.EventHandler(this.buttonChangeMapping_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Name = "panel1";
            // 
            // radioButtonSelectFromDisc
            // 
            resources.ApplyResources(this.radioButtonSelectFromDisc, "radioButtonSelectFromDisc");
            this.radioButtonSelectFromDisc.Name = "radioButtonSelectFromDisc";
            this.radioButtonSelectFromDisc.CheckedChanged += new System.EventHandler(this.radioButtonSelectFromDisc_CheckedChanged);
            // 
            // radioButtonSelectFromStation
            // 
            resources.ApplyResources(this.radioButtonSelectFromStation, "radioButtonSelectFromStation");
            this.radioButtonSelectFromStation.Name = "radioButtonSelectFromStation";
            this.radioButtonSelectFromStation.CheckedChanged += new System.EventHandler(this.radioButtonSelectFromStation_CheckedChanged);
            // 
            // EditMechanismModel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.radioButtonSelectFromStation);
            this.Controls.Add(this.radioButtonSelectFromDisc);
            this.Controls.Add(this.buttonChangeMapping);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonChangeSource);
            this.Controls.Add(this.panel1);
            this.Name = "EditMechanismModel";
            this.Load += new System.EventHandler(this.EditMechanismModel_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Fills the header labels from the working copy. It reads mechUnits[0], so the mechanism
        /// must have at least one unit. Conveyors get no source or mapping controls at all.
        /// </summary>
        void InitControl()
        {
            label1.Text = _manipulator.LibraryType;

            if (!_manipulator.IsConveyor && !_manipulator.mechUnits[0].IsConveyor)
            {
                // Name priority: the mechanism object, then the file name of a rooted path (for
                // example C:\lib\arm.rslib gives arm), then the station object whose unique id
                // equals LibraryId. If none is found, label3 keeps its earlier text.
                if (_manipulator.mech != null)
                {
                    label3.Text = _manipulator.mech.ToString();
                }
                else if (Path.IsPathRooted(_manipulator.LibraryId))
                {
                    label3.Text = Path.GetFileNameWithoutExtension(_manipulator.LibraryId);
                }
                else
                {
                    ProjectObject obj = Station.ActiveStation.GetObjectFromUniqueId(_manipulator.LibraryId);
                    if (obj != null)
                    {
                        label3.Text = obj.ToString();
                    }
                }

                // Mapping edits need an actual mechanism object, because the joint rows and the
                // mapping dialog rely on its active joints.
                buttonChangeMapping.Enabled = _manipulator.mech != null;
            }
            else
            {
                buttonChangeMapping.Enabled = buttonChangeSource.Enabled = false;
                radioButtonSelectFromDisc.Enabled = radioButtonSelectFromStation.Enabled = false;
                label4.Visible = false;
                panel1.Visible = false;
            }
        }

        /// <summary>
        /// Rebuilds the mapping panel from scratch each call, so repeated calls never stack rows.
        /// Rows are placed by a running y position that starts at 20 px.
        /// </summary>
        void InitMapping()
        {
            SuspendLayout();
            panel1.Controls.Clear();

            int yPos = 20;

            // Header with DisplayName at x 130, on the same row as the first unit name.
            Label _displayName = new Label();
            _displayName.Location = new System.Drawing.Point(130, yPos);
            _displayName.Name = DisplayName;
            _displayName.Size = new System.Drawing.Size(100, 15);
            _displayName.Font = new System.Drawing.Font(_displayName.Font, _displayName.Font.Style | System.Drawing.FontStyle.Bold);
            _displayName.Text = DisplayName;
            _displayName.Visible = true;
            panel1.Controls.Add(_displayName);

            for (int i = 0; i < _manipulator.mechUnits.Count; i++)
            {
                MechUnitInfo inf = _manipulator.mechUnits[i];
                // Without a mechanism object, no unit rows are added and only the header shows.
                if (_manipulator.mech != null)
                {
                    // Active joints are compared with j + 1 below, so they are treated as 1-based
                    // joint numbers.
                    List<int> usedJoints = new List<int>(_manipulator.mech.GetActiveJoints());

                    Label label = new Label();
                    label.AutoSize = true;
                    label.Location = new Point(16, yPos);
                    label.Name = inf.MechanicalUnitName;
                    label.Font = new System.Drawing.Font(label.Font, label.Font.Style | System.Drawing.FontStyle.Bold);
                    label.Text = inf.MechanicalUnitName;
                    label.Visible = true;
                    panel1.Controls.Add(label);

                    // Row step is the font height plus 3 px; a 13 px font gives 16 px per row.
                    int lineheight = (int)label.Font.GetHeight() + 3;
                    for (int j = 0; j < inf.jointNames.Length; j++)
                    {
                        // Only joints whose 1-based number is active get a row. yPos advances
                        // before each row, so the first joint sits one line below its unit name.
                        if (usedJoints.Contains(j + 1))
                        {
                            string Jstring = ControllerResource.DISPLAY_JOINT;
                            yPos += lineheight;

                            Label jointname = new Label();
                            jointname.AutoSize = true;
                            jointname.Location = new System.Drawing.Point(25, yPos);
                            jointname.Name = inf.MechanicalUnitName;
                            jointname.Text = "- " + inf.jointNames[j];
                            jointname.Visible = true;
                            panel1.Controls.Add(jointname);

                            Label jointindex = new Label();
                            jointindex.AutoSize = true;
                            jointindex.Location = new System.Drawing.Point(140, yPos);
                            // jointIndex is 0-based and is shown 1-based: jointIndex[j] = 2
                            // displays the prefix followed by 3. When the array is missing or too
                            // short, only the prefix is shown.
                            jointindex.Name = inf.jointIndex != null && inf.jointIndex.Length > j ?
                                Jstring + (inf.jointIndex[j] + 1).ToString() : Jstring;
                            jointindex.Text = Jstring;
                            if (inf.jointIndex != null && inf.jointIndex.Length > j)
                            {
                                jointindex.Text = Jstring + (inf.jointIndex[j] + 1).ToString();
                            }
                            jointindex.Visible = true;
                            panel1.Controls.Add(jointindex);
                        }
                    }

                    // Extra row of space after each unit's block.
                    yPos += lineheight;
                }
            }

            ResumeLayout(false);
        }

        /// <summary>
        /// Copies m2 into m1. It is used in both directions: the constructor snapshots, and Reset
        /// restores. A null or empty BaseFrameMovedBymechUnit always becomes string.Empty in the
        /// target.
        /// </summary>
        void CopyManipulator(MechanismInfo m1, MechanismInfo m2)
        {
            m1.mechUnits = new List<MechUnitInfo>();
            for (int i = 0; i < m2.mechUnits.Count; i++)
            {
                m1.mechUnits.Add(m2.mechUnits[i]);
            }
            m1.IsConveyor = m2.IsConveyor;
            m1.LibraryId = m2.LibraryId;
            m1.LibraryType = m2.LibraryType;
            m1.noOfManipAxis = m2.noOfManipAxis;
            m1.Task = m2.Task;
            m1.mech = m2.mech;
            m1.BaseFrameMovedBymechUnit = string.Empty;
            if (m2.BaseFrameMovedBymechUnit != null
                && m2.BaseFrameMovedBymechUnit.Length > 0)
            {
                m1.BaseFrameMovedBymechUnit = m2.BaseFrameMovedBymechUnit;
            }
        }

        /// <summary>
        /// With the station radio checked, the choice comes from the station's mechanisms.
        /// Otherwise a library file dialog runs and LibraryId becomes the chosen full path.
        /// </summary>
        private void buttonChangeSource_Click(object sender, EventArgs e)
        {
            if (radioButtonSelectFromStation.Checked)
            {
                ViewStationLibraries();
                return;
            }

            ShellOpenProjectDialog fileDlg = new ShellOpenProjectDialog(ProjectFileTypes.Library);
            fileDlg.Title = string.Format(ControllerResource.SelectLibraryFor, _manipulator.LibraryType);
            if (fileDlg.ShowDialog(UIEnvironment.MainWindow) == DialogResult.OK)
            {
                _manipulator.LibraryId = fileDlg.FileName;
                InitControl();
                InitMapping();
                Modified = true;
            }
        }

        /// <summary>
        /// Lists every mechanism found anywhere in the station's component tree that has at least
        /// one joint type, and lets the user pick one.
        /// </summary>
        private void ViewStationLibraries()
        {
            Station station = Station.ActiveStation;
            if (station == null)
            {
                return;
            }

            IEnumerable<Mechanism> mechanismList =
            station.GraphicComponents.Descendants(g => g.ChildInstances).OfType<Mechanism>().Where(m => m.GetJointTypes().Length != 0);
            // The flag is cleared and the old id is remembered before the dialog opens. A
            // cancelled dialog therefore still leaves the flag false and _oldName updated.
            _stationMechUsed = false;
            _oldName = _manipulator.LibraryId;

            // The dialog title appends the current mechanism name in parentheses when one is
            // known.
            string robotName = _manipulator.mech != null ? " (" + _manipulator.mech.Name + ")" : "";
            string mechanismTypeName = _manipulator.LibraryType + robotName;
            using (LibraryLoadCtrl dlg = new
                   LibraryLoadCtrl(mechanismList.Select(m =>
                                                            new LibraryInfo(m)).ToList(),
                                   mechanismTypeName, _manipulator.LibraryId, false))
            {
                // Cancel returns before the view refresh and before Modified is set.
                if (DialogResult.OK != DialogBox.Show(this, dlg))
                {
                    return;
                }

                LibraryInfo linfo = dlg.GetSelectedLibrary();
                var sel_lib = linfo != null ? linfo.LibraryId : null;
                // This method is only reached with the station radio checked, so a confirmed
                // dialog always sets the flag here.
                if (this.radioButtonSelectFromStation.Checked)
                {
                    this._stationMechUsed = true;
                }

                if (linfo != null)
                {
                    _manipulator.LibraryId = linfo.LibraryId;
                }
                // Only the station's direct graphic components are searched, matching either the
                // name or the unique id of the selection.
                if (!string.IsNullOrEmpty(sel_lib))
                {
                    foreach (GraphicComponent gra in station.GraphicComponents)
                    {
                        Mechanism mech = gra as Mechanism;
                        if (mech != null && (mech.Name == sel_lib || mech.UniqueId == sel_lib))
                        {
                            _manipulator.mech = mech;
                            // The unit mapping is written to the controller right away, not at
                            // Apply. Each unit's joint indices are then read back into the working
                            // copy so the panel can show them.
                            RsIrc5Controller controller = VcUtils.GetControllerFromSystemPath(_systemPath);
                            try
                            {
                                var mechUnitNames = new string[_manipulator.mechUnits.Count];
                                for (int i = 0; i < _manipulator.mechUnits.Count; ++i)
                                {
                                    mechUnitNames[i] = _manipulator.mechUnits[i].MechanicalUnitName;
                                }

                                VcManager.AddMechInstanceMechUnitMapping(
                                                                         controller, mech, mechUnitNames, true);

                                for (int i = 0; i < _manipulator.mechUnits.Count; i++)
                                {
                                    MechUnitInfo inf = _manipulator.mechUnits[i];
                                    foreach (RsMechanicalUnit mechunit in controller.MechanicalUnits)
                                    {
                                        if (mechunit.Name == inf.MechanicalUnitName)
                                        {
                                            inf.jointIndex =
                                                mechunit.GetMechanismJointIndex();
                                            // The entry is written back into the list, so the
                                            // updated jointIndex is kept whether MechUnitInfo is a
                                            // struct or a class.
                                            _manipulator.mechUnits[i] = inf;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures are only logged; the view refresh and the Modified flag
                                // below still run.
                                ApplicationLogger.LogException(ex, false);
                            }

                            // Stops at the first matching component.
                            break;
                        }
                    }
                }
            }

            // Also runs when the confirmed dialog returned no selection, so Modified becomes true
            // even then.
            InitControl();
            InitMapping();
            Modified = true;
        }

        /// <summary>
        /// A confirmed, non-null result replaces the working copy; the snapshot is left alone, so
        /// Reset can still undo it.
        /// </summary>
        private void buttonChangeMapping_Click(object sender, EventArgs e)
        {
            using (EditMechUnitMapping emuMapping = new EditMechUnitMapping(_manipulator))
            {
                if (DialogResult.OK == emuMapping.ShowDialog(UIEnvironment.MainWindow))
                {
                    MechanismInfo mapping = emuMapping.GetMapping();
                    if (mapping != null)
                    {
                        _manipulator = mapping;
                        this.Modified = true;
                        _mappingChanged = true;
                        InitMapping();
                    }
                }
            }
        }

        #region IMechUnitPropertyPage members
        /// <summary>
        /// Flattens the working copy for the caller, with unit names in the same order as
        /// mechUnits.
        /// </summary>
        public StationVcMapper.MechUnitInfo GetInfo()
        {
            StationVcMapper.MechUnitInfo info = new StationVcMapper.MechUnitInfo();
            info.MechanicalUnitName = new string[_manipulator.mechUnits.Count];
            for (int i = 0; i < _manipulator.mechUnits.Count; i++)
            {
                info.MechanicalUnitName[i] = _manipulator.mechUnits[i].MechanicalUnitName;
            }
            info.LibraryType = _manipulator.LibraryType;
            info.LibraryId = _manipulator.LibraryId;
            info.noOfAxis = _manipulator.noOfManipAxis;
            info.mech = _manipulator.mech;
            return info;
        }

        /// <summary>
        /// Returns true only after a confirmed station pick. It then reports the current LibraryId
        /// as the new name and the pre-dialog id as the old name.
        /// </summary>
        public bool IsStationModelUsed(ref string newName, ref string oldName)
        {
            if (!_stationMechUsed)
            { return false; }

            newName = _manipulator.LibraryId;
            oldName = _oldName;
            return true;
        }

        /// <summary>
        /// Empty names are ignored. The old name is removed first (the first occurrence only), then
        /// the new one is added, so duplicates can build up.
        /// </summary>
        public void StationMechanismChanged(string newMechanismName, string oldMechanismName)
        {
            if (oldMechanismName.Length > 0)
            {
                _arrayStationMechanismUsed.Remove(oldMechanismName);
            }
            if (newMechanismName.Length > 0)
            {
                _arrayStationMechanismUsed.Add(newMechanismName);
            }
        }

        /// <summary>
        /// Name priority: the mechanism's name, then the file name of a LibraryId that does not
        /// start with "{", then the station object with that unique id, else the literal "error".
        /// For example, C:\lib\arm.rslib gives arm.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string name = _manipulator.mech?.Name;
                if (name == null && !_manipulator.LibraryId.StartsWith("{"))
                {
                    name = Path.GetFileNameWithoutExtension(_manipulator.LibraryId);
                }

                if (name == null)
                {
                    ProjectObject obj = Station.ActiveStation.GetObjectFromUniqueId(_manipulator.LibraryId);
                    if (obj != null)
                    {
                        name = obj.Name;
                    }
                }

                if (name == null)
                {
                    name = "error";
                }

                return name;
            }
        }

        /// <summary>
        /// Each assignment notifies ContentChanged subscribers, even when the value does not
        /// change.
        /// </summary>
        public bool Modified
        {
            get { return _modified; }
            set { _modified = value; if (ContentChanged != null) { ContentChanged(this, EventArgs.Empty); } }
        }

        /// <summary>
        /// Copies the snapshot into whatever object is the working copy now and rebuilds the view.
        /// The flags _modified and _mappingChanged are left as they are.
        /// </summary>
        public void Reset()
        {
            CopyManipulator(_manipulator, _origManipulator);
            InitControl();
            InitMapping();
        }

        /// <summary>
        /// Commits the edits. It returns true on every path, including failure. Errors roll back
        /// the undo step and go to the log instead of propagating.
        /// </summary>
        public async Task<bool> ApplyAsync()
        {
            if (!_modified)
            {
                return true;
            }

            // The undo step opens before the try block, so the finally block closes it on every
            // exit, including the early return when no station is active.
            Project.UndoContext.BeginUndoStep(ControllerResource.EDIT_MECH_MODEL);

            try
            {
                // Library work happens only when the id differs from the snapshot. Mapping-only
                // edits skip straight to the tool-data refresh and the joint-index update.
                if (_manipulator.LibraryId != _origManipulator.LibraryId)
                {
                    Station stn = Station.ActiveStation;
                    if (stn == null)
                    {
                        return true;
                    }

                    RsIrc5Controller irc5Controller = VcUtils.GetControllerFromSystemPath(_systemPath);

                    ArrayList projObjs = null;

                    string[] manipMechUnits = new string[_manipulator.mechUnits.Count];
                    for (int i = 0; i < _manipulator.mechUnits.Count; ++i)
                    {
                        manipMechUnits[i] = _manipulator.mechUnits[i].MechanicalUnitName;
                    }

                    // LibraryId is first tried as the unique id of an existing station object.
                    // Otherwise it is imported as a component, and for a smart component its role
                    // object is used.
                    Mechanism mech = stn.GetObjectFromUniqueId(_manipulator.LibraryId) as Mechanism;

                    if (mech == null)
                    {
                        GraphicComponent comp = await ComponentServices.ImportComponent(_manipulator.LibraryId, true);
                        mech = comp as Mechanism;
                        if (comp is SmartComponent smartComponent)
                        {
                            mech = smartComponent.RoleObject as Mechanism;
                        }
                    }
                    // This throw is caught below, which rolls back everything already done in this
                    // undo step.
                    if (mech == null)
                    {
                        throw new Exception("Selected library is not a mechanism");
                    }

                    // Objects on the old mechanism's flanges are detached and collected here, so
                    // they can be reattached to the new one at the end.
                    if (_origManipulator.mech != null)
                    {
                        projObjs = DeleteAttachments(_origManipulator.mech);
                    }

                    VcConfigurationData confData = VcManager.GetConfigData(irc5Controller);

                    // taskIdx counts motion tasks only and indexes irc5Controller.Tasks. With
                    // configured tasks [motion A, non-motion B, motion C], a first unit found in C
                    // gives taskIdx 1. Each break leaves only the inner loop, so the outer loop
                    // keeps counting.
                    if (mech.Task != null)
                    {
                        int taskIdx = 0;
                        for (int i = 0; i < confData.Tasks.Count; i++)
                        {
                            string taskName = confData.Tasks[i].Name;
                            if (confData.Tasks[i].IsMotionTask)
                            {
                                foreach (string s in confData.GetMechUnitNames(i))
                                {
                                    if (manipMechUnits[0] == s)
                                    {
                                        // Content is moved only when the mechanism's task belongs
                                        // to this controller and is not already the target task.
                                        if (!mech.Task.Parent.Equals(irc5Controller) || mech.Task == irc5Controller.Tasks[taskIdx])
                                        {
                                            break;
                                        }
                                        //transfer controller and content
                                        ElementServices.MoveTaskContent(mech.Task, irc5Controller.Tasks[taskIdx]);
                                        break;
                                    }
                                }
                                taskIdx++;
                            }
                        }
                    }

                    // When both the old and the new mapping have a mechanism, the units are
                    // re-pointed to the new one. Otherwise a fresh mechanism-to-unit mapping is
                    // added.
                    if (_manipulator.mech != null && _origManipulator.mech != null)
                    {
                        await ApiServices.Controller.ChangeMechanismInMechanicalUnits(irc5Controller, mech, manipMechUnits);
                    }
                    else
                    {
                        VcManager.AddMechInstanceMechUnitMapping(irc5Controller, mech, manipMechUnits, true);
                    }

                    // When another unit moves this mechanism's base frame, the mechanism is
                    // attached to that unit's mechanism. Otherwise it is placed from the
                    // controller's calculated position.
                    if (_manipulator.BaseFrameMovedBymechUnit != null
                        && _manipulator.BaseFrameMovedBymechUnit.Length > 0
                        && mech != null)
                    {
                        // Called again here so the old mechanism is detached from the moving unit;
                        // the returned list is not needed.
                        if (_origManipulator.mech != null)
                        {
                            DeleteAttachments(_origManipulator.mech);
                        }

                        AttachMechanism(mech, _manipulator.BaseFrameMovedBymechUnit);
                    }
                    else
                    {
                        Matrix4 mechPos = VcManager.CalculateMechanismPosition(irc5Controller, manipMechUnits);

                        // The placement is the task frame multiplied by the position the
                        // controller computes for these units.
                        mech.Transform.Matrix = mech.Task.Frame * mechPos;

                        // The replaced mechanism is removed from the station only if it differs
                        // from the new one and is still present.
                        if (_origManipulator.mech != null && _origManipulator.mech != mech
                            && stn.GraphicComponents.Contains(_origManipulator.mech))
                        {
                            stn.GraphicComponents.Remove(_origManipulator.mech);
                            _origManipulator.mech = null;
                        }
                    }

                    // Restores the flange attachments collected earlier onto the new mechanism.
                    if (projObjs != null && projObjs.Count > 0)
                    {
                        AttachObjects(projObjs, mech);
                    }
                }

                // Every tool data in every task is marked as updated so its graphics follow the
                // new model.
                foreach (RsTask task in VcUtils.GetControllerFromSystemPath(_systemPath).Tasks)
                {
                    foreach (var item in task.DataDeclarations.OfType<RsToolData>())
                    {
                        GfxEvents.NotifyChange(item, GfxChange.Updated);
                    }
                }

                Logger.AddMessage(new LogMessage(ControllerResource.LIB_CHANGED));

                // Pushes the edited joint indices to each unit by name, in mechUnits order.
                if (_mappingChanged)
                {
                    RsIrc5Controller irc5Controller = VcUtils.GetControllerFromSystemPath(_systemPath);
                    for (int i = 0; i < _manipulator.mechUnits.Count; ++i)
                    {
                        MechUnitInfo inf = _manipulator.mechUnits[i];
                        string unitName = inf.MechanicalUnitName;
                        VcManager.ChangeJointIndexInMechUnit(irc5Controller, unitName, inf.jointIndex);
                    }
                }
            }
            catch (Exception ex2)
            {
                // The rollback runs first, then the failure is logged; EndUndoStep still runs in
                // the finally block.
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                Logger.AddMessage(new ExceptionLogMessage(ControllerResource.LIB_CHANGE_FAILED, ex2));
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
            return true;
        }

        /// <summary>
        /// Detaches every ProjectObject attached to mech, but returns only those whose attachment
        /// parent is one of mech's flange links. With a base-frame unit set, mech itself is also
        /// detached from that unit's mechanism. A null mech gives an empty list.
        /// </summary>
        private ArrayList DeleteAttachments(Mechanism mech)
        {
            ArrayList objs = new ArrayList();

            if (mech == null)
            {
                return objs;
            }

            object[] attachedObj = AttachmentHelper.GetAttachedChildren(mech);

            if (attachedObj.Length > 0)
            {
                Logger.AddMessage(new LogMessage(string.Format(ControllerResource.REMOVE_ATTACHMENTS_WARNING, mech.Name),
                                                 LogMessageSeverity.Warning));
                foreach (object member in attachedObj)
                {
                    ProjectObject obj = member as ProjectObject;
                    if (obj != null)
                    {
                        ProjectObject attachedParent = AttachmentHelper.GetAttachmentParent(obj);

                        // Currently it is considered to be not enough that both child and mech is attached to the 'Model' node.
                        // Have to check that the child is really attached to one of the mech's flanges.
                        if (attachedParent != null)
                        {
                            Flange[] flanges = mech.GetFlanges();

                            foreach (Flange flangeTest in flanges)
                            {
                                if (flangeTest.Link == attachedParent)
                                {
                                    objs.Add(obj);
                                }
                            }
                        }

                        // Detach from manipulator.
                        ValleTia.AttachmentManager.DetachHandler.DoDetach(obj);
                    }
                }
            }

            if (_manipulator.BaseFrameMovedBymechUnit != null
                && _manipulator.BaseFrameMovedBymechUnit.Length > 0)
            {
                foreach (RsMechanicalUnit mechUnit in VcUtils.GetControllerFromSystemPath(_systemPath).MechanicalUnits)
                {
                    if (mechUnit.Name == _manipulator.BaseFrameMovedBymechUnit)
                    {
                        attachedObj = AttachmentHelper.GetAttachedChildren(mechUnit.Mechanism);
                        foreach (object member in attachedObj)
                        {
                            if (!(member is ProjectObject obj))
                            {
                                continue;
                            }

                            // Returns as soon as mech is found and detached, so other units with
                            // the same name are not scanned.
                            if (obj.Equals(mech))
                            {
                                ValleTia.AttachmentManager.DetachHandler.DoDetach(obj);
                                return objs;
                            }
                        }
                    }
                }
            }

            return objs;
        }

        /// <summary>
        /// The two handlers keep the buttons opposite. Assigning the value a button already holds
        /// raises no CheckedChanged, so they do not loop.
        /// </summary>
        private void radioButtonSelectFromDisc_CheckedChanged(object sender, EventArgs e)
        {
            radioButtonSelectFromStation.Checked = !radioButtonSelectFromDisc.Checked;
        }

        private void radioButtonSelectFromStation_CheckedChanged(object sender, EventArgs e)
        {
            radioButtonSelectFromDisc.Checked = !radioButtonSelectFromStation.Checked;
        }

        /// <summary>
        /// This page never blocks Apply.
        /// </summary>
        public bool IsValid => true;

        #endregion

        private void EditMechanismModel_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each object is attached on its own. Objects that CanAttach refuses stay detached.
        /// </summary>
        private void AttachObjects(ArrayList objs, Mechanism mech)
        {
            foreach (ProjectObject obj in objs)
            {
                if (ValleTia.AttachmentManager.AttachHandler.CanAttach(new object[] { obj }, mech))
                {
                    ValleTia.AttachmentManager.AttachHandler.DoAttach(new object[] { obj }, mech);
                }
            }
        }

        /// <summary>
        /// Attaches mech to the first unit with that name whose mechanism accepts it. Exceptions
        /// are logged and not rethrown.
        /// </summary>
        private void AttachMechanism(Mechanism mech, string mechunit)
        {
            try
            {
                RsIrc5Controller irc5Controller = VcUtils.GetControllerFromSystemPath(_systemPath);
                if (irc5Controller == null)
                {
                    return;
                }
                foreach (RsMechanicalUnit mechunit_ in irc5Controller.MechanicalUnits)
                {
                    if (mechunit_.Name == mechunit)
                    {
                        if (ValleTia.AttachmentManager.AttachHandler.CanAttach(new object[] { mech }, mechunit_.Mechanism))
                        {
                            ValleTia.AttachmentManager.AttachHandler.DoAttach(new object[] { mech }, mechunit_.Mechanism);
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.LogException(exc);
            }
        }

        /// <summary>
        /// Changes from this page never ask for a controller restart.
        /// </summary>
        public bool RestartRequired() => false;
    }

}
