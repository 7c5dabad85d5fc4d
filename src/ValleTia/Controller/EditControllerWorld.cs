/*
 * Shows a controller's task frame as position and orientation values and writes the user's edits
 * back to the station's tasks. The constructor resolves the controller from the system path, Init
 * reads the controller configuration and builds one tab per non-ignored task when MultiMove is on,
 * and UpdateValues then fills the controls from the task frames. Any value or validity change sets
 * Modified, which raises ContentChanged. In "update all" mode, edits made on the first tab are
 * copied to the other tabs. Apply builds frames from the controls through SetTaskFrames inside one
 * undo step, logs the tasks that changed, and rolls the step back on failure.
 */
using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio;
using Interop.LgVCHelper;
using ValleTia.StationLogic;
using System.IO;
using System.Text;
using ValleTia.GUISupport;
using System.Windows.Forms;
using RobotStudio.Services.Controller;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal;

namespace ValleTia.Controller
{
    /// <summary>
    /// Property page for editing the task frames of a controller.
    /// </summary>
    public class EditControllerWorld : UserControl, IMechUnitPropertyPage
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Resolved from the system path and may be null; UpdateValues,
        /// GetMechMovingTaskFrameNonCoordinated and Apply check for that.
        /// </summary>
        private RsIrc5Controller m_irc5ctrl;
        /// <summary>
        /// Set in Init and left null if Init threw before reaching it.
        /// </summary>
        private LgVCConfiguration m_Config;
        /// <summary>
        /// Read in Init; it decides whether there is one tab per task or a single pair of controls.
        /// </summary>
        private MultiMoveType m_MultiMoveType;
        private OrientationControl orientationControl1;
        private PositionControl positionControl1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private RadioButton radioButtonUpdateAll;
        private RadioButton radioButtonUpdateSeparate;
        private GroupBox groupBox1;
        private Label label1;
        private ErrorProvider errorProviderValidation;
        /// <summary>
        /// Backing field for Modified; Apply returns early without writing anything while this is
        /// false.
        /// </summary>
        private bool m_modified;
        private string m_systemName = "";

        public EditControllerWorld(string systemName)
        {
            // Must run first, because Init and UpdateValues work on the designer-created controls.
            InitializeComponent();

            m_irc5ctrl = StationVCManager.GetControllerFromSystemPath(systemName);
            m_systemName = systemName;

            // Init must come before UpdateValues, which depends on m_MultiMoveType, m_Config and
            // the tabs that Init creates.
            Init();
            UpdateValues();
            // Clears any Modified flag raised while the initial values were loaded, so opening the
            // page does not count as an edit.
            m_modified = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditControllerWorld));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.errorProviderValidation = new System.Windows.Forms.ErrorProvider(this.components);
            this.orientationControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl();
            this.radioButtonUpdateAll = new System.Windows.Forms.RadioButton();
            this.radioButtonUpdateSeparate = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.positionControl1);
            this.tabPage1.Controls.Add(this.orientationControl1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // positionControl1
            // 
            resources.ApplyResources(this.positionControl1, "positionControl1");
            this.positionControl1.ErrorProviderControl = this.errorProviderValidation;
            this.positionControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl1.Name = "positionControl1";
            this.positionControl1.NumTextBoxes = 3;
            this.positionControl1.ReadOnly = false;
            this.positionControl1.RefCoordSys = null;
            this.positionControl1.ShowLabel = true;
            this.positionControl1.VerticalLayout = false;
            this.positionControl1.ValueChanged += new System.EventHandler(this.positionControl1_ValueChanged);
            this.positionControl1.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
            // 
            // errorProviderValidation
            // 
            this.errorProviderValidation.ContainerControl = this;
            // 
            // orientationControl1
            // 
            resources.ApplyResources(this.orientationControl1, "orientationControl1");
            this.orientationControl1.ErrorProviderControl = this.errorProviderValidation;
            this.orientationControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
            this.orientationControl1.Name = "orientationControl1";
            this.orientationControl1.NumTextBoxes = 3;
            this.orientationControl1.ReadOnly = false;
            this.orientationControl1.ShowLabel = true;
            this.orientationControl1.VerticalLayout = false;
            this.orientationControl1.ValueChanged += new System.EventHandler(this.orientationControl1_ValueChanged);
            this.orientationControl1.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
            // 
            // radioButtonUpdateAll
            // 
            resources.ApplyResources(this.radioButtonUpdateAll, "radioButtonUpdateAll");
            this.radioButtonUpdateAll.Checked = true;
            this.radioButtonUpdateAll.Name = "radioButtonUpdateAll";
            this.radioButtonUpdateAll.TabStop = true;
            this.radioButtonUpdateAll.UseVisualStyleBackColor = true;
            this.radioButtonUpdateAll.CheckedChanged += new System.EventHandler(this.radioButtonUpdateAll_CheckedChanged);
            // 
            // radioButtonUpdateSeparate
            // 
            resources.ApplyResources(this.radioButtonUpdateSeparate, "radioButtonUpdateSeparate");
            this.radioButtonUpdateSeparate.Name = "radioButtonUpdateSeparate";
            this.radioButtonUpdateSeparate.TabStop = true;
            this.radioButtonUpdateSeparate.UseVisualStyleBackColor = true;
            this.radioButtonUpdateSeparate.CheckedChanged += new System.EventHandler(this.radioButtonUpdateSeparate_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonUpdateAll);
            this.groupBox1.Controls.Add(this.radioButtonUpdateSeparate);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // EditControllerWorld
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.tabControl1);
            this.Name = "EditControllerWorld";
            resources.ApplyResources(this, "$this");
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Arbitrary initialization
        /// </summary>
        private void Init()
        {
            // Any exception here is swallowed, which leaves the fields and tabs as far as they got
            // and the page still usable.
            try
            {
                ILgVCHelper helper = StationVCManager.GetVCHelper(m_irc5ctrl);
                m_Config = helper.Config;
                m_MultiMoveType = m_Config.GetMultiMoveOption();

                // Disable the PositionControl and OrientationControl if the controller contains an active task in a
                // system where it is maping to a CT mechanism that is moving
                
                Mechanism mechNC = GetMechMovingTaskFrameNonCoordinated();
                // A mechanism that moves the task frame makes the frame read-only here, and label1
                // explains why.
                if (mechNC != null)
                {                    
                    this.positionControl1.Enabled = false;
                    this.orientationControl1.Enabled = false;
                    this.label1.Text = ControllerResource.DISABLETASKFRAME_NONCOORDSYSTEM;
                }

                // The variable index counts only the tabs shown, so tab 0 reuses the designer
                // page. For example, tasks 0, 1 and 2 with task 1 ignored give two tabs, holding
                // tasks 0 and 2.
                if (m_MultiMoveType == MultiMoveType.MultiMoveOn)
                {
                    int NumTasks = m_Config.GetNumTasks();
                    string strTaskName = "";
                    bool bIgnored;
                    int index = 0;
                    for (int i = 0; i < NumTasks; ++i)
                    {
                        m_Config.GetTaskInfo(i, out strTaskName, out bIgnored);
                        if (bIgnored == false)
                        {
                            AddTab(index, i, strTaskName);
                            ++index;
                        }
                    }
                    // Update-all mode is preselected only when every controller task frame almost
                    // equals that of task 0. The loop stops at the first difference.
                    bool bSameTaskFrame = true;
                    Matrix4 taskFrame0 = m_irc5ctrl.Tasks[0].Frame;
                    for (int i = 1; i < m_irc5ctrl.Tasks.Count && bSameTaskFrame != false; i++)
                    {
                        if (taskFrame0.AlmostEquals(m_irc5ctrl.Tasks[i].Frame) == false)
                            bSameTaskFrame = false;
                    }
                    // Setting Checked can raise the CheckedChanged handlers, which set the Enabled
                    // state of the extra tabs.
                    this.radioButtonUpdateAll.Checked = bSameTaskFrame;
                    this.radioButtonUpdateSeparate.Checked = !bSameTaskFrame;
                    this.label1.Visible = false;
                }
                else
                {
                    // With MultiMove off there is a single frame, so the choice of update mode is
                    // hidden.
                    groupBox1.Visible = false;
                }

            }
            catch (Exception)
            {
                // Ignore
            }
        }

        /// <summary>
        /// Called by the constructor and by Reset, so Reset discards unapplied edits by reloading
        /// the current task frames.
        /// </summary>
        private void UpdateValues()
        {
            // With no controller or no tasks there is no frame to show, and the controls keep
            // their previous values.
            if (m_irc5ctrl == null || m_irc5ctrl.Tasks.Count == 0)
            {
                return;
            }
            if (m_MultiMoveType == MultiMoveType.MultiMoveOn)
            {
                int NumTasks = m_Config.GetNumTasks();
                string strTaskName = "";
                bool bIgnored;
                int index = 0;
                for (int i = 0; i < NumTasks; ++i)
                {
                    m_Config.GetTaskInfo(i, out strTaskName, out bIgnored);
                    if (bIgnored == false)
                    {
                        // Tab k is filled from controller task k, where k counts only the
                        // non-ignored configuration entries.
                        SetTaskPose(index, index);
                        ++index;
                    }
                }
            }
            else
            {
                // Without MultiMove, only the first task's frame is shown and edited.
                RsTask task = m_irc5ctrl.Tasks[0];

                this.positionControl1.Value = task.Frame.Translation;
                this.orientationControl1.Value = task.Frame.EulerZYX;
            }
        }

        /// <summary>
        /// Tab 0 reuses the designer page. Later tabs copy the layout and labels of the designer
        /// controls and share their ValueChanged handlers.
        /// </summary>
        private void AddTab(int index, int taskIndex, string name)
        {
            TabPage newPage = null;
            if (index == 0)
            {
                newPage = this.tabPage1;
            }
            else
            {
                newPage = new TabPage();
                newPage.UseVisualStyleBackColor = true;
                newPage.Size = this.tabPage1.Size;

                PositionControl pc = new PositionControl();
                pc.Location = this.positionControl1.Location;
                pc.Size = this.positionControl1.Size;
                pc.Anchor = this.positionControl1.Anchor;
                pc.LabelText = this.positionControl1.LabelText;
                pc.ValueChanged += positionControl1_ValueChanged;
                // The position control must be added before the orientation control, because
                // PositionControls and OrientationControls fetch children 0 and 1. The designer
                // page follows the same order.
                newPage.Controls.Add(pc);

                OrientationControl oc = new OrientationControl();
                oc.Location = this.orientationControl1.Location;
                oc.Size = this.orientationControl1.Size;
                oc.Anchor = this.orientationControl1.Anchor;
                oc.LabelText = this.orientationControl1.LabelText;
                newPage.Controls.Add(oc);
                oc.ValueChanged += orientationControl1_ValueChanged;
                this.tabControl1.Controls.Add(newPage);

                // radioButtonUpdateAll is the default setting
                newPage.Enabled = false;
            }
            // Runs for both the reused and the new pages.
            newPage.Text = name;
        }

        /// <summary>
        /// Shows the frame's translation and ZYX Euler angles.
        /// </summary>
        private void SetTaskPose(int index, int taskIndex)
        {
            PositionControls(index).Value = m_irc5ctrl.Tasks[taskIndex].Frame.Translation;
            OrientationControls(index).Value = m_irc5ctrl.Tasks[taskIndex].Frame.EulerZYX;
        }

        private PositionControl PositionControls(int index)
        {
            return this.tabControl1.TabPages[index].Controls[0] as PositionControl;
        }

        private OrientationControl OrientationControls(int index)
        {
            return this.tabControl1.TabPages[index].Controls[1] as OrientationControl;
        }

        /// <summary>
        /// Every tab's position control uses this handler. In update-all mode, the first tab's
        /// values are propagated to the other tabs.
        /// </summary>
        private void positionControl1_ValueChanged(object sender, EventArgs e)
        {
            this.Modified = true;
            if (m_MultiMoveType == MultiMoveType.MultiMoveOn && radioButtonUpdateAll.Checked == true)
                UpdateAllTabPages();
        }

        private void orientationControl1_ValueChanged(object sender, EventArgs e)
        {
            this.Modified = true;
            if (m_MultiMoveType == MultiMoveType.MultiMoveOn && radioButtonUpdateAll.Checked == true)
                UpdateAllTabPages();
        }

        /// <summary>
        /// Disables every tab after the first, so in update-all mode only the first tab accepts
        /// input. It also runs when the button is unchecked.
        /// </summary>
        private void radioButtonUpdateAll_CheckedChanged(object sender, EventArgs e)
        {
            // disable all pairs of controls except the first one
            for (int i = 1; i < this.tabControl1.TabCount; ++i)
            {
                this.tabControl1.TabPages[i].Enabled = false;
            }
        }

        /// <summary>
        /// Enables every tab so that each task's frame can be edited separately.
        /// </summary>
        private void radioButtonUpdateSeparate_CheckedChanged(object sender, EventArgs e)
        {
            foreach (TabPage tabPage in this.tabControl1.TabPages)
            {
                tabPage.Enabled = true;
            }
        }

        /// <summary>
        /// Copies the first tab's values to every other tab. Only differing values are written, so
        /// if a write raises ValueChanged into the shared handler, the nested pass finds nothing
        /// left to change.
        /// </summary>
        private void UpdateAllTabPages()
        {
            for (int i = 1; i < this.tabControl1.TabCount; ++i)
            {
                Vector3 vec = this.positionControl1.Value;
                if (vec.AlmostEquals(PositionControls(i).Value) == false)
                    PositionControls(i).Value = this.positionControl1.Value;
                if (this.orientationControl1.Value.AlmostEquals(OrientationControls(i).Value) == false)
                    OrientationControls(i).Value = this.orientationControl1.Value;
            }
        }

        /// <summary>
        /// Returns the tasks reported by SetFrameToTask. In separate mode, only tabs whose frame
        /// differs from their task's current frame are sent.
        /// </summary>
        private RsTask[] SetTaskFrames()
        {
            List<RsTask> tasks = new List<RsTask>();
            if (m_MultiMoveType == MultiMoveType.MultiMoveOn && radioButtonUpdateSeparate.Checked == true)
            {
                int numTasks = m_Config.GetNumTasks();
                string strTaskName = "";
                bool bIgnored;
                int index = 0;
                for (int i = 0; i < numTasks; ++i)
                {
                    m_Config.GetTaskInfo(i, out strTaskName, out bIgnored);
                    if (bIgnored == false)
                    {
                        Matrix4 taskFrame = new Matrix4(PositionControls(index).Value, OrientationControls(index).Value);
                        if (taskFrame.AlmostEquals(m_irc5ctrl.Tasks[index].Frame) == false)
                            tasks.AddRange(m_irc5ctrl.SetFrameToTask(m_irc5ctrl.Tasks[index], taskFrame));
                        ++index;
                    }
                }
            }
            else // radioButtonUpdateAll either MultiMove is off or radioButtonUpdateAll
            {
                // Update-all and single-task modes write the first tab's frame in one call,
                // passing null as the task.
                Matrix4 taskFrame = new Matrix4(this.positionControl1.Value, this.orientationControl1.Value);
                tasks.AddRange(m_irc5ctrl.SetFrameToTask(null, taskFrame));
            }
            return tasks.ToArray();
        }

        /// <summary>
        /// Returns a mechanism only when MultiMove is off, the controller has exactly one task, and
        /// the mechanism moving that task's frame is the same object as one of the station's
        /// graphic components.
        /// </summary>
        private Mechanism GetMechMovingTaskFrameNonCoordinated()
        {
            if (m_irc5ctrl == null)
                return null;
            
            if (m_MultiMoveType == MultiMoveType.MultiMoveOff && m_irc5ctrl.Tasks.Count == 1)
            {
                // Get the task
                RsTask task = m_irc5ctrl.Tasks[0];
                if (task == null)
                    return null;

                // Get the moving mech
                Mechanism mechMoving = TaskHelper.GetMechanismMovingTaskFrame(task) as Mechanism;
                if (mechMoving == null)
                    return null;

                // Check if the moving mech is a component of the station
                Station targetStation = m_irc5ctrl.Parent as Station;                
                foreach (GraphicComponent gc in targetStation.GraphicComponents)
                {
                    if (gc == mechMoving)
                    {
                        return gc as Mechanism;
                    }
                }
            }
            return null;
        }

        #region IMechUnitPropertyPage Members

        public string DisplayName { get { return ControllerResource.TASK_FRAME; } }

        /// <summary>
        /// The setter raises ContentChanged on every assignment, including when the value is
        /// unchanged or set to false.
        /// </summary>
        public bool Modified
        {
            get
            {
                return m_modified;
            }
            set
            {
                m_modified = value;
                if (ContentChanged != null)
                    ContentChanged(this, EventArgs.Empty);
            }
        }

        public void Reset()
        {
            this.UpdateValues();
        }

        /// <summary>
        /// Always returns true, including when nothing was modified or the controller is null.
        /// Apply does not clear m_modified.
        /// </summary>
        public bool Apply()
        {
            if (m_modified == false)
                return true;

            if(m_irc5ctrl != null)
            {
                // All frame writes form one undo step. On failure the step is rolled back, and the
                // finally block still ends it.
                Project.UndoContext.BeginUndoStep(ControllerResource.CONTROLLER_WORLD);
                try
                {
                    try
                    {
                        // set task frames
                        RsTask[] tasks = SetTaskFrames();

                        StringBuilder sbTask = new StringBuilder();
                        foreach (RsTask task in tasks)
                        {
                            // For tasks T1 and T2 this builds "{T1} {T2} ", which is inserted into
                            // the log text after the system's file name.
                            sbTask.Append("{" + task.Name + "} ");
                        }
                        Logger.AddMessage(new LogMessage(Path.GetFileName(m_systemName) + ": " + string.Format(ControllerResource.TASK_FRAMES_UP, sbTask.ToString()), LogMessageSeverity.Information));
                    }
                    catch (Exception)
                    {
                        Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                        Logger.AddMessage(new LogMessage(Path.GetFileName(m_systemName) + ":  " + ControllerResource.FAIL_CONTROLLER_WF_UP, LogMessageSeverity.Error));
                    }
                }
                finally
                {
                    Project.UndoContext.EndUndoStep();
                }
            }
            return true;
        }

        /// <summary>
        /// Runs Apply synchronously and wraps its result in a completed task.
        /// </summary>
        public System.Threading.Tasks.Task<bool> ApplyAsync() => System.Threading.Tasks.Task.FromResult(Apply());

        /// <summary>
        /// The frames are written to the station, so no restart follows.
        /// </summary>
        public bool RestartRequired() => false;

        public event EventHandler ContentChanged;

        public bool IsValid
        {
            get
            {
                // Checks only the first tab's controls, which are the only ones wired to
                // IsValidChanged.
                return this.positionControl1.IsValid && this.orientationControl1.IsValid;
            }
        }

        private void positionOrientation_IsValidChanged(object sender, EventArgs e)
        {
            // A change in validity also counts as an edit.
            this.Modified = true;
        }
        #endregion
    }
}
