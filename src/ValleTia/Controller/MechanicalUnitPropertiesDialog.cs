/*
 * Builds and runs a modal dialog that shows a tree of property pages for one virtual controller
 * system and applies their edits. When the form loads, Init reads the controller's configuration
 * data and connection, GetManipulatorInfo combines that data with the station's mechanical units
 * into one MechanismInfo per manipulator, and AddPages builds the tree: a system page at the root,
 * one node per motion task, a mechanism model page per manipulator in that task, and a mechanical
 * unit page per unit. Selecting a node moves its page into the right-hand panel and listens to its
 * ContentChanged event. OK applies the pages and may restart the controller after asking; Reset
 * reverts the pages.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.GUISupport;
using Robotics.Images.RobotStudio;
using System.Collections.Generic;
using System.Windows.Forms;
using RobotStudio.Services.Controller;
using RobotStudio.API.Internal;
using RobotStudio.UI.Controller;
using RobotStudio.Services.RobApi;

namespace ValleTia.Controller {
    public class MechanicalUnitPropertiesDialog : Form {
        private TreeView treeView1;
        private readonly Container components = null;
        /// <summary>
        /// The page control currently hosted in panel1; treeView1_AfterSelect detaches it and moves
        /// the ContentChanged subscription to the newly selected page.
        /// </summary>
        private Control _currentPage;
        private readonly string _systemName;
        private RobControllerConnection _conn;
        private VcConfigurationData _configData;
        private Button buttonOk;
        private Button buttonCancel;
        /// <summary>
        /// MechanismInfo entries filled by GetManipulatorInfo; AddLibraryNodes reads them, so they
        /// must be filled before AddPages runs.
        /// </summary>
        private readonly ArrayList _arrayManipulators = new ArrayList();
        /// <summary>
        /// Every mechanical unit name from the configuration, handed to each EditMechanicalUnit
        /// page.
        /// </summary>
        private readonly ArrayList _arrayMechUnitNames = new ArrayList();
        private Button buttonReset;
        private readonly ImageList _ImageList;
        private Panel panel1;
        /// <summary>
        /// Set by the caller; when false, Apply may still set _restartRequired, but no restart
        /// prompt is shown.
        /// </summary>
        private readonly bool _allowRestart;
        private bool _restartRequired;
        private ValleTia.StudioAppFramework.GradientLabel label2;
        /// <summary>
        /// Placeholder node text for pages with an empty display name; AfterSelect also compares
        /// against it to disable pages whose parent has no model.
        /// </summary>
        private readonly string _strNoModelSelectedMessage;

        /// <summary>
        /// Only builds the UI here; the controller is not touched until OnLoad.
        /// </summary>
        public MechanicalUnitPropertiesDialog(string systemName, bool allowRestart) {
            InitializeComponent();
            _strNoModelSelectedMessage = "<" + ControllerResource.MECHUNIT_DLG_NO_MODEL_SELECTED + ">";
            _systemName = systemName;
            _allowRestart = allowRestart;
            _restartRequired = false;

            _ImageList = new ImageList();
            // Images are added in order, so the trailing index comments match the ImageIndex
            // values set later: 0 root, 1 task, 2 mechanism, 3 robot or positioner unit, 4
            // external unit.
            _ImageList.ImageSize = DpiSupport.SmallImageSize;
            _ImageList.Images.Add(WinFormsImages.Robot_Virtual_Controller_Cabinet_sm); //0
            _ImageList.Images.Add(WinFormsImages.Rapid_Task_sm);  //1
            _ImageList.Images.Add(WinFormsImages.Folder_sm); //2
            _ImageList.Images.Add(WinFormsImages.Robot_Manipulator_sm); //3
            _ImageList.Images.Add(WinFormsImages.Mechanism_sm); //4
            _ImageList.Images.Add(WinFormsImages.Object_sm); //5
            _ImageList.Images.Add(WinFormsImages.Rapid_Frame_Coordinate_sm); //6
            _ImageList.Images.Add(WinFormsImages.Help_Question_sm); //7
            treeView1.ImageList = _ImageList;
            // Stays disabled until a shown page raises ContentChanged.
            buttonReset.Enabled = false;
        }

        /// <summary>
        /// Runs as async void, so nothing awaits it and any exception is logged here instead of
        /// reaching OnLoad. The order matters: Init fills _configData, GetManipulatorInfo reads it,
        /// and AddPages reads _arrayManipulators. If a step throws, the tree can be left partly
        /// built.
        /// </summary>
        private async void InitializeAsync() {
            try {
                Init();
                GetManipulatorInfo();
                await AddPages();
                treeView1.ExpandAll();
                // Nodes[0] is the system root added by AddPages; selecting it calls
                // treeView1_AfterSelect, which shows that page.
                treeView1.SelectedNode = treeView1.Nodes[0];
            } catch (Exception ex) {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
            }
        }

        #region overrides, dispose

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Not awaited; OnLoad returns once InitializeAsync reaches its first incomplete await.
            InitializeAsync();
        }

        protected override void OnClosed(EventArgs e) {
            // Clears the nodes before dropping the configuration and connection references.
            treeView1.Nodes.Clear();
            base.OnClosed(e);
            _configData = null;
            _conn = null;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MechanicalUnitPropertiesDialog));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new ValleTia.StudioAppFramework.GradientLabel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.Name = "treeView1";
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // buttonOk
            // 
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            // 
            // buttonReset
            // 
            resources.ApplyResources(this.buttonReset, "buttonReset");
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.label2);
            this.panel1.Name = "panel1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // MechanicalUnitPropertiesDialog
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ControlBox = false;
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.panel1);
            this.Name = "MechanicalUnitPropertiesDialog";
            this.ShowInTaskbar = false;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Read by the caller after the dialog closes. Apply sets it, and it becomes false again
        /// after Reset or when the user declines the restart prompt.
        /// </summary>
        public bool RestartRequired {
            get {
                return _restartRequired;
            }
        }

        /// <summary>
        /// Resolves the controller from the system path and caches its configuration data and
        /// connection for the pages.
        /// </summary>
        void Init() {
            // These properties are used by all pages. Hence we initialize them upfront.
            RsIrc5Controller ctrl = _systemName.GetControllerFromSystemPath();
            _configData = ctrl.GetConfigData();
            _conn = ctrl.GetControllerConnection();
            _arrayMechUnitNames.AddRange(_configData.MechUnits.Keys);
        }

        /// <summary>
        /// The root page is added to the tree before its InitializeAsync is awaited, and its icon
        /// is set afterwards; BeginUpdate and EndUpdate bracket the tree changes.
        /// </summary>
        async Task AddPages() {
            treeView1.Nodes.Clear();
            treeView1.BeginUpdate();
            SystemProperties mu = new SystemProperties(_systemName, _configData, _conn);
            TreeNode tn = AddPage(null, mu);
            await mu.InitializeAsync();
            tn.ImageIndex = tn.SelectedImageIndex = 0;
            AddTaskNodes(tn);

            treeView1.EndUpdate();
        }

        /// <summary>
        /// The control must implement IMechUnitPropertyPage, or the cast throws
        /// InvalidCastException. Tag holds the control so that selection, Reset, Apply and FindPage
        /// can find the page again. The node text starts as c.Name and is then replaced by the
        /// page's DisplayName.
        /// </summary>
        TreeNode AddPage(TreeNode parent, Control c) {
            TreeNode tn = new TreeNode(c.Name);
            tn.Tag = c;
            IMechUnitPropertyPage page = (IMechUnitPropertyPage)c;
            tn.Text = page.DisplayName;
            if (parent != null) {
                parent.Nodes.Add(tn);
            }
            else {
                treeView1.Nodes.Add(tn);
            }
            return tn;
        }

        // add nodes for task

        void AddTaskNodes(TreeNode parentNode) {
            int numTasks = _configData.Tasks.Count;

            for (int i = 0; i < numTasks; i++) {
                string strTaskName = _configData.Tasks[i].Name;

                //Only add nodes for motion tasks
                if (_configData.Tasks[i].IsMotionTask) {
                    TreeNode taskNode = new TreeNode(strTaskName);
                    taskNode.ImageIndex = taskNode.SelectedImageIndex = 1;
                    parentNode.Nodes.Add(taskNode);
                    AddLibraryNodes(taskNode, strTaskName);
                }
            }
        }

        void AddLibraryNodes(TreeNode parentNode, string TaskName) {
            int numManips = _arrayManipulators.Count;
            for (int i = 0; i < numManips; ++i) {
                MechanismInfo manip = (MechanismInfo)_arrayManipulators[i];
                // Matches by exact task name; a mechanism whose Task stayed empty is never shown.
                if (manip.Task != TaskName) {
                    continue;
                }

                TreeNode manipNode = AddPage(parentNode, new EditMechanismModel(
                    manip,
                    _systemName));
                manipNode.ImageIndex = manipNode.SelectedImageIndex = 2;
                // An empty display name means no model is chosen yet; the placeholder makes the
                // node visible and later disables its child pages.
                if (string.IsNullOrEmpty(manipNode.Text)) {
                    manipNode.Text = _strNoModelSelectedMessage;
                }
                AddMechUnitNodes(manipNode, manip);
            }
        }

        void AddMechUnitNodes(TreeNode parent, MechanismInfo manip) {
            // add page/node for each mechanical unit
            int mechUnitCount = manip.mechUnits.Count;
            for (int j = 0; j < mechUnitCount; ++j) {
                // add page for this unit
                MechUnitInfo mechinfo = manip.mechUnits[j];
                TreeNode tn = AddPage(parent, new EditMechanicalUnit(
                    mechinfo, _arrayMechUnitNames, _systemName, manip.mech));

                // set image for node
                if (mechinfo.type == MechanicalUnitType.External) {
                    tn.ImageIndex = tn.SelectedImageIndex = 4;
                }
                else {
                    tn.ImageIndex = tn.SelectedImageIndex = 3;
                }
            }
        }

        /// <summary>
        /// Each manipulator in the mechanism data becomes one MechanismInfo holding its units'
        /// type, base frame, joint count, joint names and conveyor flag from the configuration. The
        /// station's mechanical units supply each unit's joint index plus the mechanism's library
        /// id and Mechanism object. The first motion task that lists the first unit gives the task
        /// name.
        /// </summary>
        void GetManipulatorInfo() {
            foreach (var m in _configData.MechanismData.Manipulators) {
                MechanismInfo manip = new MechanismInfo();
                manip.LibraryType = m.LibraryType;
                manip.noOfManipAxis = m.NumAxis;
                manip.BaseFrameMovedBymechUnit = m.MovedByMechUnitName;
                manip.LibraryId = "";
                manip.Task = "";
                manip.mechUnits = new List<MechUnitInfo>();
                manip.IsConveyor = false;

                string[] mechUnitNames = m.MechUnitNames.ToArray();

                // get mechunit info from vc
                // for each mechanism, get its mechanical units inculding its name
                // the mech unit's noOf joints, task name, and base frame movedby
                for (int i = 0; i < mechUnitNames.Length; ++i) {
                    // create a new info base on vc info
                    MechUnitInfo mechinfo = new MechUnitInfo();
                    mechinfo.MechanicalUnitName = mechUnitNames[i];
                    // type
                    RobMechUnitType robType = _configData.GetMechUnitType(mechUnitNames[i]);
                    // A unit type other than these three leaves mechinfo.type at its default
                    // value.
                    if (robType == RobMechUnitType.Robot) {
                        mechinfo.type = MechanicalUnitType.Robot;
                    }
                    else if (robType == RobMechUnitType.Positioner) {
                        mechinfo.type = MechanicalUnitType.Positioner;
                    }
                    else if (robType == RobMechUnitType.External) {
                        mechinfo.type = MechanicalUnitType.External;
                    }

                    // base frame
                    Vector3 pos = _configData.GetMechUnitPosition(mechUnitNames[i]);
                    Quaternion quat = _configData.GetMechUnitOrientation(mechUnitNames[i]);
                    mechinfo.baseFrame = new Matrix4(pos, quat);

                    // no of axis
                    mechinfo.noOfMechUnitAxis = _configData.GetMechUnitNumJoints(mechUnitNames[i]);

                    //joint names
                    mechinfo.jointNames = _configData.GetMechUnitJointNames(mechUnitNames[i]);

                    // base frame movedby, same base as mechanism
                    mechinfo.baseFrameMovedBy = manip.BaseFrameMovedBymechUnit;
                    mechinfo.IsConveyor = false;

                    // If the base frame type lookup throws, the exception is swallowed and the
                    // unit keeps IsConveyor false.
                    try {
                        RobBaseFrameType bft = _configData.GetMechUnitBaseFrameType(mechinfo.MechanicalUnitName);
                        mechinfo.IsConveyor = bft == RobBaseFrameType.Conveyor || bft == RobBaseFrameType.ConveyorPinned;
                    } catch (Exception) { }

                    manip.mechUnits.Add(mechinfo);

                    // get libraryid and jointindex from station info
                    RsIrc5Controller ctrl = _systemName.GetControllerFromSystemPath();
                    // The station unit is matched by name; the first match sets the joint index
                    // and then breaks out of the loop.
                    foreach (RsMechanicalUnit munit in ctrl.MechanicalUnits) {
                        if (munit.Name == mechinfo.MechanicalUnitName) {
                            mechinfo.jointIndex = munit.GetMechanismJointIndex();
                            // The library id is taken only once per mechanism, from its first
                            // matched unit that yields one: the unit's mechanism id, or the
                            // conveyor's id for a conveyor unit without a mechanism.
                            if (string.IsNullOrEmpty(manip.LibraryId)) {
                                if (munit.Mechanism != null) {
                                    manip.LibraryId = munit.Mechanism.UniqueId;
                                }
                                else {
                                    if (munit.IsConveyor()) {
                                        ConveyorConnection con = ConveyorHelper.GetConnection(ctrl, munit.Name);
                                        if (con == null) {
                                            // continue skips the manip.mech assignment and the
                                            // break, so the scan keeps going over the remaining
                                            // station units.
                                            continue;
                                        }
                                        if (!(con.Parent is Conveyor cv)) {
                                            continue;
                                        }
                                        manip.IsConveyor = true;
                                        manip.LibraryId = cv.UniqueId;
                                    }
                                }
                            }
                            if (manip.mech == null) {
                                manip.mech = munit.Mechanism;
                            }
                            break;
                        }
                    }
                }
                // get Task info by go thru each task to find the mechUnit that matche manipName
                int taskCount = _configData.Tasks.Count;
                // The task is the first motion task whose unit list contains the mechanism's first
                // unit name. If no task matches, Task stays empty.
                for (int i = 0; i < taskCount; ++i) {
                    string strTaskName = _configData.Tasks[i].Name;

                    if (_configData.Tasks[i].IsMotionTask) {
                        string[] names = _configData.GetMechUnitNames(i).ToArray();
                        foreach (string s in names) {
                            if (s == mechUnitNames[0]) {
                                manip.Task = strTaskName;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(manip.Task)) {
                            break;
                        }
                    }
                }
                // add to the arraylist
                _arrayManipulators.Add(manip);
            }
        }

        /// <summary>
        /// Close is requested first, and the pages are applied after that. Errors from Apply and
        /// from the restart are logged separately, so a failed apply still reaches the restart
        /// check.
        /// </summary>
        private async void buttonOK_Click(object sender, EventArgs e) {
            this.Close();
            try {
                await Apply(treeView1.Nodes);
            } catch (Exception ex) {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
            }
            //Here is the system Reboot.
            try {
                // A restart is offered only when some page reported one and the constructor
                // allowed restarts.
                if ((_restartRequired == true) && (_allowRestart == true)) {
                    // Need to perform restart.
                    // Ask confirmation from user
                    DialogResult answer = ShellTaskDialog.ShowQuestionYesNo(ControllerResource.RESTART_QUESTION);
                    if (answer == DialogResult.Yes) {
                        // Disables all buttons so nothing else can be started while the controller
                        // restarts.
                        buttonOk.Enabled = buttonCancel.Enabled = buttonReset.Enabled = false;

                        RsIrc5Controller irc5Ctrl = _systemName.GetControllerFromSystemPath();
                        await irc5Ctrl.SystemId.CloseVFP(true);
                        await StationVirtualControllerManager.RestartController(irc5Ctrl, VirtualControllerRestartMode.Automatic, null, true, null);
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        return;
                    } else {
                        // Declining clears the flag, so RestartRequired reports false to the
                        // caller.
                        _restartRequired = false;
                    }
                }
            } catch (Exception ex) {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
            } finally {
                // Runs on every path, including after an error or a declined restart, so the
                // dialog result is always OK once this handler is reached.
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Clears the restart flag and reverts every page in the tree.
        /// </summary>
        private void buttonReset_Click(object sender, EventArgs e) {
            _restartRequired = false;
            Reset(treeView1.Nodes);
        }

        /// <summary>
        /// Recursive pre-order walk; after each page resets, its node text is refreshed from
        /// DisplayName.
        /// </summary>
        void Reset(TreeNodeCollection coll) {
            foreach (TreeNode node in coll) {
                IMechUnitPropertyPage page = node.Tag as IMechUnitPropertyPage;
                if (page != null) {
                    page.Reset();
                    node.Text = page.DisplayName;
                }
                Reset(node.Nodes);
            }
        }

        /// <summary>
        /// Returns the first page, in pre-order, whose DisplayName equals name. It is null when
        /// none matches, or when that first match is not an EditMechanicalUnit page.
        /// </summary>
        public EditMechanicalUnit GetEditMechanicalUnit(string name) {
            return FindPage(name, treeView1.Nodes) as EditMechanicalUnit;
        }

        object FindPage(string name, TreeNodeCollection treeNodes) {
            if (treeNodes == null)
                return null;

            foreach (TreeNode node in treeNodes) {
                IMechUnitPropertyPage page = node.Tag as IMechUnitPropertyPage;
                if ((page != null) && (page.DisplayName == name)) {
                    return page;
                }
                object o = FindPage(name, node.Nodes);
                if (o != null) {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects pages with an explicit stack, so the order is last-in-first-out rather than
        /// tree order. For a root R with children A and B, R comes first, then B and its subtree,
        /// then A. The pages are then applied one at a time. After one page reports a restart,
        /// RestartRequired is no longer queried, but every page is still applied.
        /// </summary>
        async Task Apply(TreeNodeCollection coll) {
            System.Collections.Generic.Stack<TreeNode> s = new System.Collections.Generic.Stack<TreeNode>();
            foreach (TreeNode node in coll) s.Push(node);

            System.Collections.Generic.List<IMechUnitPropertyPage> l = new System.Collections.Generic.List<IMechUnitPropertyPage>();
            while (s.Any()) {
                TreeNode node = s.Pop();
                IMechUnitPropertyPage page = node.Tag as IMechUnitPropertyPage;
                if (page != null) {
                    l.Add(page);
                }
                foreach (TreeNode n2 in node.Nodes) {
                    s.Push(n2);
                }
            }

            foreach (IMechUnitPropertyPage pageClass in l) {
                if (_restartRequired == false) {
                    _restartRequired = pageClass.RestartRequired();
                }
                await pageClass.ApplyAsync();
            }
        }

        /// <summary>
        /// The old page is removed from panel1 and unsubscribed before the new page is sized to
        /// fill the panel below the header label and attached.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e) {
            IMechUnitPropertyPage oldPage;
            if (_currentPage != null) {
                _currentPage.Visible = false;
                _currentPage.Parent = null;
                oldPage = _currentPage as IMechUnitPropertyPage;
                if (oldPage != null) {
                    oldPage.ContentChanged -= CurrentPage_ContentChanged;
                }
            }
            _currentPage = e.Node.Tag as Control;
            if (_currentPage != null) {
                IMechUnitPropertyPage page = _currentPage as IMechUnitPropertyPage;
                if (page != null && e.Node != null) {
                    string currentNodeText = page.DisplayName;
                    if (string.IsNullOrEmpty(currentNodeText)) {
                        e.Node.Text = _strNoModelSelectedMessage;
                    }
                    else {
                        e.Node.Text = currentNodeText;
                    }
                }

                label2.Text = " " + e.Node.Text;
                _currentPage.Location = new Point(0, label2.Bottom);
                _currentPage.Size = new Size(panel1.Width, panel1.Height - label2.Bottom);
                _currentPage.Anchor = AnchorStyles.Right | AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
                _currentPage.Parent = panel1;
                // The root page is always enabled. Other pages are enabled only when the parent
                // node has real text, so unit pages under a mechanism with no model are disabled.
                _currentPage.Enabled = (e.Node.Parent == null) || (!string.IsNullOrEmpty(e.Node.Parent.Text) && e.Node.Parent.Text != _strNoModelSelectedMessage);
                _currentPage.Visible = true;
            }
            else {
                // Nodes without a page, such as task nodes, only update the header.
                label2.Text = e.Node.Text;
            }

            // Subscribing at the end means only the page on screen drives the button state.
            oldPage = _currentPage as IMechUnitPropertyPage;
            if (oldPage != null) {
                oldPage.ContentChanged += CurrentPage_ContentChanged;
            }
        }

        /// <summary>
        /// Any change from a page enables Reset. OK follows the IsValid value of the selected
        /// node's page, which is used instead of sender.
        /// </summary>
        private void CurrentPage_ContentChanged(object sender, EventArgs e) {
            if (!(sender is IMechUnitPropertyPage)) {
                return;
            }

            buttonReset.Enabled = true;
            TreeNode n = treeView1.SelectedNode;
            IMechUnitPropertyPage page = (n.Tag as Control) as IMechUnitPropertyPage;
            if (page == null) {
                return;
            }

            buttonOk.Enabled = page.IsValid;
            n.Text = page.DisplayName;

            // Handle if a station model update can be used for the mechanism.
            EditMechanismModel casted = page as EditMechanismModel;
            if (casted != null) {
                string oldName = string.Empty;
                string oldObjectId = string.Empty;
                // IsStationModelUsed fills both strings by ref; they are passed in that order as
                // the newName and oldName arguments to every mechanism model page in the tree.
                if (casted.IsStationModelUsed(ref oldName, ref oldObjectId)) {
                    NotifyStationMechanismChanged(treeView1.Nodes, oldName, oldObjectId);
                }

                StationVcMapper.MechUnitInfo mechInfo = casted.GetInfo();
                // Gives the mechanism's current Mechanism object to every unit page below this
                // mechanism node.
                NotifyMechanismChanged(n.Nodes, mechInfo.mech);
            }

            label2.Text = " " + n.Text;
        }

        /// <summary>
        /// Notifies a mechanical unit of a new mechanism.
        /// </summary>
        /// <param name="treeNodeCollection"></param>
        /// <param name="mechanism"></param>
        private void NotifyMechanismChanged(TreeNodeCollection treeNodeCollection, Mechanism mechanism) {
            if (treeNodeCollection == null) {
                return;
            }

            foreach (TreeNode tempNode in treeNodeCollection) {
                EditMechanicalUnit childNode = tempNode.Tag as EditMechanicalUnit;
                if (childNode != null) {
                    childNode.Mechanism = mechanism;
                }
                NotifyMechanismChanged(tempNode.Nodes, mechanism);
            }
        }

        /// <summary>
        /// The model for the mechanism station has changed, propagate to all other mechanism pages.
        /// </summary>
        /// <param name="coll">TreeNode Collection</param>
        /// <param name="newName">New Name</param>
        /// <param name="oldName">Old Name</param>
        private void NotifyStationMechanismChanged(TreeNodeCollection coll, string newName, string oldName) {

            // Walks the whole tree, including the mechanism page that raised the change.
            foreach (TreeNode node in coll) {
                EditMechanismModel mechanismModel = node.Tag as EditMechanismModel;
                if (mechanismModel != null) {
                    mechanismModel.StationMechanismChanged(newName, oldName);
                }
                NotifyStationMechanismChanged(node.Nodes, newName, oldName);
            }
        }
    }
}
