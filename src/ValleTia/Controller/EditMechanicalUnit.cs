/*
 * Provides a property page for editing a mechanical unit's base frame (position plus Euler ZYX
 * orientation) on a virtual controller, and for choosing which other unit moves that base frame.
 * The constructor keeps the incoming MechUnitInfo as the working copy and snapshots it into
 * m_origMechUnit. It then builds either the single position/orientation tab or, in arm-pose mode,
 * one tab per axis, and fills the mover selectors. Radio buttons choose where the shown frame
 * comes from: the stored controller values, the controller's old base frame, the station's current
 * geometry, or another robot arm's page. Every edit sets Modified, which raises ContentChanged.
 * ApplyAsync writes the frames to the controller, then attaches or detaches the mover and clears
 * target configurations, while Reset restores the snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

namespace ValleTia.Controller
{

    /// <summary>
    /// Specifies a control for editing mechanical properties in RobotStudio.
    /// </summary>
    [DesignTimeVisible(false)]
    public class EditMechanicalUnit : UserControl, IMechUnitPropertyPage
    {
        #region Private member variables
        /// <summary>
        /// Snapshot of the unit as it was passed in, filled once by CopyMechUnit in the
        /// constructor. Reset copies it back into m_MechUnit, and RestartRequired, ApplyAsync and
        /// Detach compare against it or read its name.
        /// </summary>
        readonly MechUnitInfo m_origMechUnit = new MechUnitInfo();
        #endregion // Private member variables

        #region Constructor
        /// <summary>
        /// Order matters here: m_irc5ctrl and _configData must exist before AddTab and
        /// SetBaseFrameCheckBox read them. m_arrayMechUnits and m_Mechanism are assigned before the
        /// combo boxes are filled. Modified is cleared at the end because the population steps
        /// raise value-changed events that set it.
        /// </summary>
        internal EditMechanicalUnit(MechUnitInfo mu, System.Collections.ArrayList mechUnitList, string system, Mechanism mech)
        {
            InitializeComponent();
            this.label4.Text = string.Format("{0} ", ControllerResource.RestartRequired);
            m_MechUnit = mu;
            CopyMechUnit(m_MechUnit, m_origMechUnit);

            m_irc5ctrl = VcUtils.GetControllerFromSystemPath(system);
            _configData = VcManager.GetConfigData(m_irc5ctrl);
            m_bArmPoseMode = _configData.UseArmPose(mu.MechanicalUnitName);
            
            // In arm-pose mode the designer tab is removed and re-added by AddTab(1), then one
            // more tab is added per further axis. Units with more than six axes still get only six
            // tabs. The old-base-frame source is disabled in this mode because
            // UpdateBaseFramePosition(false) only fills the first tab's controls.
            if (m_bArmPoseMode)
            {
                this.tabControl1.Controls.Remove(tabPage1);
                AddTab(1); // arm 1
                if (mu.noOfMechUnitAxis > 1)
                    AddTab(2); // arm 2
                if (mu.noOfMechUnitAxis > 2)
                    AddTab(3); // arm 3
                if (mu.noOfMechUnitAxis > 3)
                    AddTab(4); // arm 4
                if (mu.noOfMechUnitAxis > 4)
                    AddTab(5); // arm 5
                if (mu.noOfMechUnitAxis > 5)
                    AddTab(6); // arm 6

                this.radioButton2.Enabled = false;
            }

            m_arrayMechUnits = mechUnitList;
            m_Mechanism = mech;
            // radioButton1 is checked by the designer, so this loads the snapshot values (or the
            // per-arm configuration) into the controls.
            UpdateBaseFramePosition(this.radioButton1.Checked);
            SetBaseFrameCheckBox();

            UpdateBaseFrameMovedBy();
            // -1 rebuilds the list of other robot arms instead of copying a frame from one of
            // them.
            UpdateBaseFrameMechUnit(-1);
            UpdateCtrlIfConveyor();
            // Identity means no calibration move is pending; ApplyAsync writes the mechanism
            // transform only when this value differs from identity.
            m_matNewMechTransform = Matrix4.Identity;

            if (m_Mechanism != null)
            {
                // Mechanical devices and rigid bodies cannot take their frame from the old base
                // frame or from the current station position.
                if (m_Mechanism.MechanismType == MechanismType.MechanicalDevice ||
                    m_Mechanism.MechanismType == MechanismType.RigidBody)
                {
                    this.radioButton2.Enabled = this.radioButton3.Enabled = false;
                }
            }
            // Cleared last because the frame, check-box and combo updates above raise change
            // events that set Modified to true.
            m_modified = false;
        }
        #endregion // Constructor

        #region Private methods

        /// <summary>
        /// Ticks the check box unless the controller unit with the same name carries the
        /// SkipBaseFrameCheck attribute. If no unit matches, the check box keeps its state.
        /// Changing Checked raises checkBoxBaseFrameCheck_CheckedChanged, which sets Modified, so
        /// callers clear Modified afterwards.
        /// </summary>
        private void SetBaseFrameCheckBox()
        {
            foreach (RsMechanicalUnit irc5mu in m_irc5ctrl.MechanicalUnits)
            {
                if (irc5mu.Name == m_MechUnit.MechanicalUnitName)
                {
                    this.checkBoxBaseFrameCheck.Checked = !irc5mu.Attributes.ContainsAttributeKey("SkipBaseFrameCheck");
                    return;
                }
            }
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
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer-built layout. Besides placement, it wires the handlers that drive the page:
        /// ValueChanged and IsValidChanged on both frame controls, CheckedChanged on the four
        /// source buttons and the check box, and SelectedIndexChanged on both combo boxes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditMechanicalUnit));
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.buttonCalibrate = new System.Windows.Forms.Button();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            this.errorProviderValidation = new System.Windows.Forms.ErrorProvider(this.components);
            this.orientationControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.checkBoxBaseFrameCheck = new System.Windows.Forms.CheckBox();
            this.radioButton4 = new System.Windows.Forms.RadioButton();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.labelConnection = new System.Windows.Forms.Label();
            this.labelWAName = new System.Windows.Forms.Label();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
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
            // radioButton1
            // 
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Checked = true;
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            resources.ApplyResources(this.radioButton2, "radioButton2");
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // buttonCalibrate
            // 
            resources.ApplyResources(this.buttonCalibrate, "buttonCalibrate");
            this.buttonCalibrate.Name = "buttonCalibrate";
            this.buttonCalibrate.Click += new System.EventHandler(this.buttonCalibrate_Click);
            // 
            // radioButton3
            // 
            resources.ApplyResources(this.radioButton3, "radioButton3");
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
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
            this.positionControl1.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
            this.positionControl1.ValueChanged += new System.EventHandler(this.positionControl1_ValueChanged);
            this.positionControl1.OrientationControl = this.orientationControl1;
            // 
            // errorProviderValidation
            // 
            this.errorProviderValidation.ContainerControl = this;
            // 
            // orientationControl1
            // 
            resources.ApplyResources(this.orientationControl1, "orientationControl1");
            this.orientationControl1.EnableModeChange = true;
            this.orientationControl1.ErrorProviderControl = this.errorProviderValidation;
            this.orientationControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Rotation;
            this.orientationControl1.Name = "orientationControl1";
            this.orientationControl1.NumTextBoxes = 3;
            this.orientationControl1.QuaternionMode = false;
            this.orientationControl1.ReadOnly = false;
            this.orientationControl1.ShowLabel = true;
            this.orientationControl1.VerticalLayout = false;
            this.orientationControl1.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
            this.orientationControl1.ValueChanged += new System.EventHandler(this.orientationControl1_ValueChanged);
            this.orientationControl1.PositionControl = this.positionControl1;
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // checkBoxBaseFrameCheck
            // 
            resources.ApplyResources(this.checkBoxBaseFrameCheck, "checkBoxBaseFrameCheck");
            this.checkBoxBaseFrameCheck.Name = "checkBoxBaseFrameCheck";
            this.checkBoxBaseFrameCheck.UseVisualStyleBackColor = true;
            this.checkBoxBaseFrameCheck.CheckedChanged += new System.EventHandler(this.checkBoxBaseFrameCheck_CheckedChanged);
            // 
            // radioButton4
            // 
            resources.ApplyResources(this.radioButton4, "radioButton4");
            this.radioButton4.Name = "radioButton4";
            this.radioButton4.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);
            // 
            // comboBox2
            // 
            resources.ApplyResources(this.comboBox2, "comboBox2");
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
            // 
            // labelConnection
            // 
            resources.ApplyResources(this.labelConnection, "labelConnection");
            this.labelConnection.Name = "labelConnection";
            // 
            // labelWAName
            // 
            resources.ApplyResources(this.labelWAName, "labelWAName");
            this.labelWAName.Name = "labelWAName";
            // 
            // EditMechanicalUnit
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelWAName);
            this.Controls.Add(this.labelConnection);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.radioButton4);
            this.Controls.Add(this.checkBoxBaseFrameCheck);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.radioButton3);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.buttonCalibrate);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Name = "EditMechanicalUnit";
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Copies mu1's fields into mu2. A null or empty baseFrameMovedBy becomes String.Empty, so
        /// a copy never holds null there. The joint arrays are newly allocated with
        /// noOfMechUnitAxis entries.
        /// </summary>
        void CopyMechUnit(MechUnitInfo mu1, MechUnitInfo mu2)
        {
            mu2.baseFrame = mu1.baseFrame;
            mu2.baseFrameMovedBy = String.Empty;
            if (mu1.baseFrameMovedBy != null && mu1.baseFrameMovedBy.Length > 0)
                mu2.baseFrameMovedBy = mu1.baseFrameMovedBy;
            mu2.noOfMechUnitAxis = mu1.noOfMechUnitAxis;
            mu2.jointIndex = new int[mu2.noOfMechUnitAxis];
            mu2.jointNames = new string[mu2.noOfMechUnitAxis];
            for (int i = 0; i < mu2.noOfMechUnitAxis; i++)
            {
                // Missing source entries fall back to the position itself and an empty name. For
                // example, with noOfMechUnitAxis 3 and a source jointIndex of {4}, the copy gets
                // {4, 1, 2} and names {name0, "", ""}.
                mu2.jointIndex[i] = (mu1.jointIndex != null && mu1.jointIndex.Length > i) ? mu1.jointIndex[i] : i;
                mu2.jointNames[i] = (mu1.jointNames != null && mu1.jointNames.Length > i) ? mu1.jointNames[i] : "";
            }
            mu2.MechanicalUnitName = mu1.MechanicalUnitName;
            mu2.type = mu1.type;
        }

        /// <summary>
        /// Compares the x, y and z rows of the rotation part and then the translation t, each
        /// component with an absolute tolerance of 0.000001. When bOnlyTranslation is true only t
        /// is compared. For example, t.x values of 100.0000005 and 100.0 count as equal, but
        /// 100.00001 and 100.0 do not.
        /// </summary>
        bool IsEqual(Matrix4 matOne, Matrix4 matTwo, bool bOnlyTranslation)
        {
            bool bIsEqual = true;

            if (!bOnlyTranslation)
            {
                bIsEqual = Math.Abs(matOne.x.x - matTwo.x.x) < 0.000001 && Math.Abs(matOne.x.y - matTwo.x.y) < 0.000001 && Math.Abs(matOne.x.z - matTwo.x.z) < 0.000001;
                bIsEqual &= Math.Abs(matOne.y.x - matTwo.y.x) < 0.000001 && Math.Abs(matOne.y.y - matTwo.y.y) < 0.000001 && Math.Abs(matOne.y.z - matTwo.y.z) < 0.000001;
                bIsEqual &= Math.Abs(matOne.z.x - matTwo.z.x) < 0.000001 && Math.Abs(matOne.z.y - matTwo.z.y) < 0.000001 && Math.Abs(matOne.z.z - matTwo.z.z) < 0.000001;
            }
            bIsEqual &= Math.Abs(matOne.t.x - matTwo.t.x) < 0.000001 && Math.Abs(matOne.t.y - matTwo.t.y) < 0.000001 && Math.Abs(matOne.t.z - matTwo.t.z) < 0.000001;
            
            return bIsEqual;
        }

        /// <summary>
        /// With bUseCtrlValues true, loads the snapshot base frame, or in arm-pose mode each arm's
        /// configured pose. With false, loads the controller unit's old base frame. Exceptions are
        /// logged, not rethrown, because this runs from constructor, Reset and radio-button
        /// handlers.
        /// </summary>
        private void UpdateBaseFramePosition(bool bUseCtrlValues)
        {
            try
            {
                if (bUseCtrlValues)
                {
                    if (!m_bArmPoseMode)
                    {
                        this.positionControl1.Value = m_origMechUnit.baseFrame.Translation;
                        this.orientationControl1.Value = m_origMechUnit.baseFrame.EulerZYX;
                    }
                    else
                    {// check arm pose and set position and orientation
                        // Arms are counted from 1 because SetCtrlArmPose subtracts one to get both
                        // the tab index and the arm index.
                        for (int i = 1; i <= m_MechUnit.noOfMechUnitAxis; i++)
                            SetCtrlArmPose(i);
                    }
                }
                else
                {
                    foreach (RsMechanicalUnit irc5mu in m_irc5ctrl.MechanicalUnits)
                    {
                        if (irc5mu.Name == m_MechUnit.MechanicalUnitName)
                        {
                            Matrix4 oldBaseFrame = new Matrix4();
                            try
                            {
                                // If the old base frame cannot be read, the controls are left
                                // unchanged and nothing is logged.
                                oldBaseFrame = irc5mu.GetMechUnitOldBaseFrame();
                            }
                            catch (Exception)
                            {
                                return;
                            }
                            // Translation and EulerZYX are copied component by component into new
                            // vectors for the two controls.
                            this.positionControl1.Value = new Vector3(
                                oldBaseFrame.Translation[0],
                                oldBaseFrame.Translation[1],
                                oldBaseFrame.Translation[2]);
                            this.orientationControl1.Value = new Vector3(
                                oldBaseFrame.EulerZYX[0],
                                oldBaseFrame.EulerZYX[1],
                                oldBaseFrame.EulerZYX[2]);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// A negative index rebuilds comboBox2 and hides or shows the fourth source. Any other
        /// index copies the frame currently shown on the page of the unit selected at that
        /// position.
        /// </summary>
        private void UpdateBaseFrameMechUnit(int index)
        {
            try
            {
                if (index < 0)
                {
                    comboBox2.Items.Clear();
                    radioButton4.Enabled = comboBox2.Enabled = false;
                    radioButton4.Visible = comboBox2.Visible = false;
                    radioButton4.Checked = false;

                    // Only RobotArmSingle units get this source. The list holds the other units
                    // whose configured type is RobArm, and a unit whose type lookup throws is
                    // skipped.
                    if (m_MechUnit.type != MechanicalUnitType.RobotArmSingle)
                        return;

                    foreach (string muName in m_arrayMechUnits)
                    {
                        if (muName != m_MechUnit.MechanicalUnitName)
                        {
                            try
                            {
                                if (_configData.GetMechUnitType(muName) == RobMechUnitType.RobArm)
                                    comboBox2.Items.Add(muName);
                            }
                            catch
                            { }
                        }
                    }
                    // If no candidates remain, radioButton4 and comboBox2 stay disabled and
                    // hidden.
                    if (comboBox2.Items.Count > 0)
                    {
                        radioButton4.Enabled = true;
                        radioButton4.Visible = comboBox2.Visible = true;
                        // Raises comboBox2_SelectedIndexChanged, which returns at once because
                        // radioButton4 was unchecked above.
                        comboBox2.SelectedIndex = 0;
                    }
                    return;
                }

                string muSelName = comboBox2.Items[index].ToString();
                // The other page is reached through the hosting dialog two parents up. Before the
                // page is parented, nothing is copied.
                if (this.Parent == null)
                    return;
                EditMechanicalUnit emechunit =
                    (this.Parent.Parent as MechanicalUnitPropertiesDialog).GetEditMechanicalUnit(muSelName);
                if (emechunit != null)
                {
                    // Copies the other page's displayed values, which may not have been applied
                    // yet.
                    this.positionControl1.Value = emechunit.positionControl1.Value;
                    this.orientationControl1.Value = emechunit.orientationControl1.Value;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// For conveyors the frame controls and calibration are disabled, and the connection labels
        /// are shown instead. The name label gets the connection's display name. If the unit or its
        /// connection is missing, the label keeps its designer text.
        /// </summary>
        private void UpdateCtrlIfConveyor()
        {
            this.positionControl1.Enabled = this.orientationControl1.Enabled = !m_MechUnit.IsConveyor;
            this.buttonCalibrate.Enabled = !m_MechUnit.IsConveyor;
            this.labelConnection.Visible = this.labelWAName.Visible = m_MechUnit.IsConveyor;
            if (m_MechUnit.IsConveyor)
            {
                RsMechanicalUnit mu = m_irc5ctrl.MechanicalUnits[m_MechUnit.MechanicalUnitName];
                if (mu == null)
                    return;
                ConveyorConnection cc = mu.GetConveyorConnection();
                if (cc == null)
                    return;
                this.labelWAName.Text = cc.DisplayName;
            }
        }

        /// <summary>
        /// Fills comboBox1 with candidate base-frame movers. "-----" stands for none. After it
        /// comes, for every other unit, either each of its single names (for a multi-single unit)
        /// or its robot-or-single name. A unit whose lookup throws is skipped. RobotArmSingle units
        /// hide the selector entirely and leave the list untouched.
        /// </summary>
        private void UpdateBaseFrameMovedBy()
        {
            if (m_MechUnit.type == MechanicalUnitType.RobotArmSingle)
            {
                this.comboBox1.Enabled = false;
                this.label2.Visible = this.comboBox1.Visible = false;
                return;
            }

            this.comboBox1.Items.Clear();
            this.comboBox1.Visible = this.label2.Visible = this.comboBox1.Enabled = true;

            this.comboBox1.Items.Add("-----");
            foreach (string muName in m_arrayMechUnits)
            {
                if (muName != m_MechUnit.MechanicalUnitName)
                {
                    try
                    {
                        if (_configData.IsMultiSingle(muName))
                        {
                            this.comboBox1.Items.AddRange(_configData.GetSingleNames(muName).ToArray());
                        }
                        else
                        {
                            string s = _configData.GetRobotOrSingleName(muName);
                            this.comboBox1.Items.Add(s);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }

            // FindString matches by prefix from index 0. The stored mover name is selected if
            // present, otherwise the "-----" entry.
            if (!String.IsNullOrEmpty(m_MechUnit.baseFrameMovedBy))
                this.comboBox1.SelectedIndex = this.comboBox1.FindString(m_MechUnit.baseFrameMovedBy, 0);
            else
            {
                int i = this.comboBox1.FindString("-----");
                if (i > -1)
                    this.comboBox1.SelectedIndex = i;
            }
            // Selecting an entry above runs comboBox1_SelectedIndexChanged, which shows the
            // restart labels; they are hidden again because the selection only restores the stored
            // state.
            this.label3.Visible = this.label4.Visible = false;
        }

        /// <summary>
        /// After the calibration dialog closes with OK, asks the controller for the mechanism
        /// position and premultiplies it by the task frame to put it in world coordinates. The
        /// result is only stored here; ApplyAsync writes it to m_Mechanism. This requires
        /// m_Mechanism to be non-null.
        /// </summary>
        private void buttonCalibrate_Click(object sender, System.EventArgs e)
        {
            using (EditCalibrationPosition dlg = new EditCalibrationPosition(m_Mechanism, m_MechUnit))
            {
                if (DialogResult.OK == dlg.ShowDialog(UIEnvironment.MainWindow))
                {
                    m_matNewMechTransform 
                        = VcManager.CalculateMechanismPosition(m_irc5ctrl,new[] { m_MechUnit.MechanicalUnitName });
                    m_matNewMechTransform = m_Mechanism.Task.Frame * m_matNewMechTransform;
                }
            }
        }

        private void positionControl1_ValueChanged(object sender, System.EventArgs e)
        {
            CheckValueChanged();
        }

        /// <summary>
        /// Unchecking one radio button also raises its CheckedChanged event, so each handler acts
        /// only for the button that became checked.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
                UpdateBaseFramePosition(true);
        }

        private void radioButton2_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
                UpdateBaseFramePosition(false);
        }

        private void radioButton3_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
            {
                // Taking the frame from the station counts as an edit even if the values match the
                // snapshot.
                GetCurrentMechUnitPosition();
                this.Modified = true;
            }
        }

        private void radioButton4_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // The combo box is enabled only while this source is chosen. A frame is copied only
            // when an entry is selected.
            comboBox2.Enabled = rb.Checked;
            if (!rb.Checked || comboBox2.SelectedIndex < 0)
                return;

            UpdateBaseFrameMechUnit(comboBox2.SelectedIndex);
        }

        /// <summary>
        /// Reads the base frame from the current station geometry. In the normal mode, the mover
        /// (or the unit itself, if it is neither a robot arm nor a conveyor) is moved to its home
        /// joint values first, so the calibration position is measured at home. Its saved joint
        /// values are restored afterwards. Arm-pose mode reads one pose per axis instead.
        /// </summary>
        private void GetCurrentMechUnitPosition()
        {
            try
            {
                if (!m_bArmPoseMode)
                {
                    RsMechanicalUnit mu;

                    mu = m_irc5ctrl.MechanicalUnits[m_MechUnit.MechanicalUnitName];
                    if (mu == null)
                        return;

                    // Stays a one-element placeholder unless a branch below saves real joint
                    // values. The restore step uses the same two conditions, so it writes back
                    // only values saved here.
                    double[] vals = new double[1];
                    RsMechanicalUnit bfmb = mu.GetBaseFrameMovedBy();
                    if (bfmb?.Mechanism != null) // robot or single mech unit
                    {
                        vals = bfmb.Mechanism.GetJointValues();
                        double[] dHomeValues = bfmb.Mechanism.GetHomePosition();
                        bfmb.Mechanism.SetJointValues(dHomeValues, false);
                    }
                    else if (mu.Mechanism != null
                        && mu.MechanicalUnitType != MechanicalUnitType.RobotArm
                        && mu.IsConveyor() == false)
                    {
                        vals = mu.Mechanism.GetJointValues();
                        double[] dHomeValues = mu.Mechanism.GetHomePosition();
                        mu.Mechanism.SetJointValues(dHomeValues, false);
                    }
                    ABB.Robotics.Math.Matrix4 matMechPos = Matrix4.Identity;
                    if (mu.IsConveyor())
                    {
                        ConveyorConnection cc = mu.GetConveyorConnection();
                        if (cc == null)
                            return;
                        RsTask ct = cc.GetTask();
                        if (ct == null)
                            return;
                        // For a conveyor, the frame is the connection's global transform expressed
                        // in the connected task's frame.
                        matMechPos = ct.Frame.Inverse() * cc.Transform.GlobalMatrix;
                    }
                    else
                    {
                        VcManager.GetCurrentMechUnitCalibPosition(mu, out matMechPos);
                        if (bfmb != null)
                        {
                            if (bfmb.MechanicalUnitType == MechanicalUnitType.RobotSingle ||
                                bfmb.MechanicalUnitType == MechanicalUnitType.RobotArm)
                            {
                                ABB.Robotics.Math.Matrix4 mecpos;
                                VcManager.GetCurrentMechUnitCalibPosition(mu, out mecpos);
                                var flange = bfmb.GetDefaultFlange();
                                var flangeMatrix = flange.Value.Link.Transform.Matrix;
                                // The mover's flange pose in world coordinates is its global
                                // transform times the flange link matrix times the flange offset.
                                // Its rigid inverse times mecpos gives the unit's calibration
                                // position relative to that flange.
                                var convMatrix =
                                    bfmb.Mechanism.Transform.GlobalMatrix * flangeMatrix * flange.Value.Offset;
                                convMatrix.InvertRigid();
                                matMechPos = convMatrix * mecpos;
                            }
                            else // we may have a robot on top of something
                                matMechPos = m_Mechanism.Task.Frame.Inverse() * matMechPos;
                        }
                        else
                            matMechPos = m_Mechanism.Task.Frame.Inverse() * matMechPos;
                    }
                    // Removes numeric drift from the rotation before it is split into translation
                    // and Euler angles.
                    matMechPos.CleanRigid();
                    this.positionControl1.Value = matMechPos.Translation;
                    this.orientationControl1.Value = matMechPos.EulerZYX;
                    // Runs while the mechanisms are still at home. If another unit is moved by
                    // this one, it overwrites the displayed translation.
                    CalculateBaseFrameOfMechMover();
                    if (bfmb?.Mechanism != null) // robot or single mech unit
                    {
                        bfmb.Mechanism.SetJointValues(vals, false);
                    }
                    else if (mu.Mechanism != null
                        && mu.MechanicalUnitType != MechanicalUnitType.RobotArm
                        && mu.IsConveyor() == false)
                    {
                        mu.Mechanism.SetJointValues(vals, false);
                    }
                    // Updates the restart labels against the stored base frame and marks the page
                    // modified.
                    CheckValueChanged();
                }
                else
                {
                    GetCurrentArmPose();
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Looks for controller units whose base frame is moved by a RobotArmSingle whose single
        /// name equals this unit's robot-or-single name. For each match, it shows that unit's
        /// calibration position relative to its own task frame, translation only. Later matches
        /// overwrite earlier ones. The loop ends entirely at the first mover found that is not a
        /// RobotArmSingle.
        /// </summary>
        private void CalculateBaseFrameOfMechMover()
        {
            string robotOrSingleName = _configData.GetRobotOrSingleName(m_MechUnit.MechanicalUnitName);
            // Check if the smart component (robot or 2arm's WCP) is used as base frame mover by another MechUnit
            foreach (RsMechanicalUnit irc5mu in m_irc5ctrl.MechanicalUnits)
            {
                RsMechanicalUnit muBaseFrameMover = irc5mu.GetBaseFrameMovedBy();
                if (muBaseFrameMover == null)
                    continue;
                if (muBaseFrameMover.MechanicalUnitType != MechanicalUnitType.RobotArmSingle)
                    return;
                if (muBaseFrameMover.GetRobotSingleName() == robotOrSingleName)
                {
                    double[] dCurrAxisVal = new double[1];
                    Matrix4 muBaseFrameMoverPos;
                    if (m_Mechanism != null)
                    {
                        // Only a single-axis RobotArmSingle mechanism is homed for the
                        // measurement, and it gets its saved joint values back afterwards.
                        if (m_MechUnit.type == MechanicalUnitType.RobotArmSingle &&
                            m_MechUnit.jointIndex.Length == 1)
                        {
                            dCurrAxisVal = m_Mechanism.GetJointValues();
                            double[] dHomeValues = m_Mechanism.GetHomePosition();
                            m_Mechanism.SetJointValues(dHomeValues, false);
                        }
                    }
                    VcManager.GetCurrentMechUnitCalibPosition(irc5mu, out muBaseFrameMoverPos);
                    muBaseFrameMoverPos = irc5mu.Mechanism.Task.Frame.Inverse() * muBaseFrameMoverPos;
                    muBaseFrameMoverPos.CleanRigid();
                    this.positionControl1.Value = muBaseFrameMoverPos.Translation;
                    if (m_Mechanism != null)
                    {
                        if (m_MechUnit.type == MechanicalUnitType.RobotArmSingle &&
                            m_MechUnit.jointIndex.Length == 1)
                        {
                            m_Mechanism.SetJointValues(dCurrAxisVal, false);
                        }
                    }
                    // Resets the restart label text to its standard message.
                    label4.Text = string.Format("{0} ",ControllerResource.RestartRequired);
                }
            }
        }

        private void comboBox2_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            // Acts only while the fourth source is chosen and an entry is selected.
            if (!radioButton4.Checked || cb.SelectedIndex < 0)
                return;

            UpdateBaseFrameMechUnit(cb.SelectedIndex);
        }

        private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            string sel = cb.Items[cb.SelectedIndex].ToString();
            // The "-----" entry is stored as an empty string, which ApplyAsync treats as a request
            // to detach.
            m_MechUnit.baseFrameMovedBy = (sel == "-----") ? String.Empty : sel;
            this.Modified = true;
            this.label3.Visible = this.label4.Visible = true;
        }

        /// <summary>
        /// Detaches the station mechanism of the snapshot unit, then clears its mover on the
        /// controller. The station detach has already happened when the controller call fails; in
        /// that case an error is shown and false is returned. It also returns true when no unit has
        /// the snapshot's name.
        /// </summary>
        private async Task<bool> Detach()
        {
            foreach (RsMechanicalUnit irc5mu in m_irc5ctrl.MechanicalUnits)
            {
                if (irc5mu.Name == m_origMechUnit.MechanicalUnitName)
                {
                    AttachmentManager.DetachHandler.DoDetach(irc5mu.Mechanism);
                    try
                    {
                        await ApiServices.Controller.SetBaseFrameMovedByAsync(irc5mu, string.Empty);
                    }
                    catch (Exception)
                    {
                        ValleTia.GUISupport.ShellTaskDialog.ShowErrorMessage(
                            ControllerResource.ERROR_SET_BASEFRAME_MOVED_BY);
                        return false;
                    }
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the unit whose robot-single name matches the chosen mover and attaches m_Mechanism
        /// to it in the station, then writes the mover name to the controller. If no unit matches
        /// or attaching is not allowed, nothing changes and true is returned.
        /// </summary>
        private async Task<bool> Attach()
        {
            Mechanism smcMover = null;
            foreach (RsMechanicalUnit irc5mu in m_irc5ctrl.MechanicalUnits)
            {
                if (irc5mu.GetRobotSingleName() == m_MechUnit.baseFrameMovedBy)
                {
                    smcMover = irc5mu.Mechanism;
                    break;
                }
            }
            if (smcMover != null && AttachmentManager.AttachHandler.CanAttach(new object[] { m_Mechanism }, smcMover))
            {
                AttachmentManager.AttachHandler.DoAttach(new object[] { m_Mechanism }, smcMover, true);
                try
                {
                    RsMechanicalUnit irc5mu = m_irc5ctrl.MechanicalUnits[m_MechUnit.MechanicalUnitName];
                    await ApiServices.Controller.SetBaseFrameMovedByAsync(irc5mu, m_MechUnit.baseFrameMovedBy);
                }
                catch (Exception)
                {
                    ValleTia.GUISupport.ShellTaskDialog.ShowErrorMessage(
                        ControllerResource.ERROR_SET_BASEFRAME_MOVED_BY);
                    return false;
                }
            }
            return true;
        }

        #endregion // Private methods

        #region IMechUnitPropertyPage Members

        /// <summary>
        /// Returns true if restart required when this page is applied.
        /// </summary>
        /// <returns>true if restart required.</returns>
        public bool RestartRequired()
        {
            // A restart is needed when the shown position or orientation differs from the working
            // base frame, or when the mover changed. The snapshot's mover is never null because
            // CopyMechUnit stores String.Empty instead. So when the working value is null, a
            // restart is needed only if the snapshot had a mover.
            if (!m_MechUnit.baseFrame.Translation.AlmostEquals(positionControl1.Value))
                return true;
            if (!m_MechUnit.baseFrame.EulerZYX.AlmostEquals(orientationControl1.Value))
                return true;
            if (m_MechUnit.baseFrameMovedBy != null)
                return m_MechUnit.baseFrameMovedBy != m_origMechUnit.baseFrameMovedBy;
            return m_origMechUnit.baseFrameMovedBy.Length > 0;
        }

        /// <summary>
        /// Name displayed in tree.
        /// </summary>
        public string DisplayName
        {
            get => m_MechUnit.MechanicalUnitName;
        }

        /// <summary>
        /// Returns or sets the mechanism that the robot utility page refers to (optional).
        /// </summary>
        public ABB.Robotics.RobotStudio.Stations.Mechanism Mechanism
        {
            get { return m_Mechanism; }
            // Any different or null value disables the current-position source and switches back
            // to the controller values if that source was chosen. A null value leaves the stored
            // mechanism unchanged.
            set
            {
                if (m_Mechanism != value || value == null)
                {
                    radioButton3.Enabled = false;
                    if (radioButton3.Checked)
                        radioButton1.Checked = true;
                }
                if (value!= null)
                    m_Mechanism = value;
            }
        }

        /// <summary>
        /// Returns or sets a flag indicating if the robot utility page has been modified.
        /// </summary>
        public bool Modified
        {
            get { return m_modified; }
            set
            {
                // ContentChanged is raised on every set, even when the value is unchanged.
                m_modified = value;
                if (ContentChanged != null)
                    ContentChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when a robot utility page is about to be displayed.
        /// </summary>
        public void Reset()
        {
            // An unmodified page is left as it is. Otherwise the snapshot is copied back and the
            // controls are reloaded from whichever source is checked, with the controller values
            // used if none is. The mover list and check box are then rebuilt, and Modified is
            // cleared last because those steps set it.
            if (!Modified)
                return;
            CopyMechUnit(m_origMechUnit, m_MechUnit);
            if (radioButton1.Checked == true || radioButton2.Checked == true)
                UpdateBaseFramePosition(radioButton1.Checked);
            else if (radioButton3.Checked == true)
                GetCurrentMechUnitPosition();
            else if (radioButton4.Checked == true)
                UpdateBaseFrameMechUnit(comboBox2.SelectedIndex);
            else
                radioButton1.Checked = true;
            UpdateBaseFrameMovedBy();
            SetBaseFrameCheckBox();
            Modified = false;
        }

        /// <summary>
        /// Applies the current state of the page to the model system.
        /// </summary>
        /// <returns>true if successful.</returns>
        public async Task<bool> ApplyAsync()
        {
            // A pending calibration move is applied even when the page itself is unmodified.
            if (!m_matNewMechTransform.AlmostEquals(Matrix4.Identity))
                m_Mechanism.Transform.Matrix = m_matNewMechTransform;

            // An unmodified page still refreshes the displayed frame of any unit it moves, then
            // reports success.
            if (!Modified)
                CalculateBaseFrameOfMechMover();

            if (!Modified)
                return true;

            try
            {
                // Base frames are written before any attachment change. If writing fails, the
                // error is shown and the mover is left untouched.
                await SetBaseFrames();
            }
            catch (Exception)
            {
                ValleTia.GUISupport.ShellTaskDialog.ShowErrorMessage(
                    m_origMechUnit.MechanicalUnitName + ": " + ControllerResource.ERROR_SET_BASEFRAME);
                return false;
            }

            // A changed mover is handled by detaching for an empty name and attaching otherwise.
            // An unchanged or null mover skips both.
            if (m_MechUnit.baseFrameMovedBy != null &&
                m_MechUnit.baseFrameMovedBy != m_origMechUnit.baseFrameMovedBy)
            {
                if (m_MechUnit.baseFrameMovedBy.Length == 0)
                {
                    if (!await Detach())
                        return false;
                }
                else
                {
                    if (!await Attach())
                        return false;
                }
            }

            // The task comes from the mechanism or, without one, from the controller unit. Every
            // target in it gets its configuration status set to NotDefined.
            RsTask task = m_Mechanism?.Task ??
                m_irc5ctrl.MechanicalUnits[m_MechUnit.MechanicalUnitName].GetTask();
            if (task != null)
            {
                foreach (RsTarget targ in task.Targets)
                    targ.RobTarget.ConfigurationStatus = ConfigurationStatus.NotDefined;
            }
            return true;
        }

        /// <summary>
        /// Event triggered everytime a tracked parameter of a page is changed.
        /// </summary>
        public event System.EventHandler ContentChanged;

        #endregion // IMechUnitPropertyPage Members

        private void orientationControl1_ValueChanged(object sender, System.EventArgs e)
        {
            CheckValueChanged();
        }

        /// <summary>
        /// Rebuilds a matrix from the two controls and shows the restart labels only when it
        /// differs from the working base frame, using IsEqual's tolerance of 0.000001. The page is
        /// marked modified even when the values are loaded by code rather than typed.
        /// </summary>
        private void CheckValueChanged()
        {
            Matrix4 current = new Matrix4(positionControl1.Value, orientationControl1.Value);
            this.label3.Visible = this.label4.Visible = !IsEqual(m_MechUnit.baseFrame, current, false);
            this.Modified = true;
        }

        private void checkBoxBaseFrameCheck_CheckedChanged(object sender, EventArgs e)
        {
            Modified = true;
        }

        /// <summary>
        /// Returns true if the user has entered valid values in the page
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The page is valid only when both the position and the orientation controls
                // accept their text.
                return this.positionControl1.IsValid && this.orientationControl1.IsValid;
            }
        }

        /// <summary>
        /// In arm-pose mode, writes each axis's pose, taken from the tab of the same zero-based
        /// index, to the controller while holding edit mastership. Otherwise it sets the matching
        /// unit's base frame and then brings the SkipBaseFrameCheck attribute in line with the
        /// check box. A ticked box removes the attribute, and an unticked box adds it.
        /// </summary>
        private async Task SetBaseFrames()
        {
            if (m_bArmPoseMode)
            {
                // update arm poses
                var conn = m_irc5ctrl.GetControllerConnection();
                Vector3 trans = new Vector3();
                Vector3 orientation = new Vector3();
                await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Edit, async () =>
                {
                    for (int index = 0; index < m_MechUnit.noOfMechUnitAxis; index++)
                    {
                        trans = PositionControls(index).Value;
                        orientation = OrientationControls(index).Value;
                        var value = new Matrix4(trans, orientation);
                        await conn.Motion.SetAxisPose(m_MechUnit.MechanicalUnitName, index, value.ConvertPose());
                    }
                },true);
            }
            else
            {
                foreach (RsMechanicalUnit irc5mu in m_irc5ctrl.MechanicalUnits)
                {
                    if (irc5mu.Name == m_MechUnit.MechanicalUnitName)
                    {
                        Matrix4 baseFrame = new Matrix4(positionControl1.Value, orientationControl1.Value);
                        await irc5mu.SetBaseFrameAsync(baseFrame, false);
                        if (irc5mu.Attributes.ContainsAttributeKey("SkipBaseFrameCheck"))
                        {
                            // we need to turn OFF the checking
                            if (!this.checkBoxBaseFrameCheck.Checked)
                                break;
                            else // it means that previously user had it turned off, remove the attribute
                                irc5mu.Attributes.Remove("SkipBaseFrameCheck");
                            break;
                        }
                        else
                        {// we need to turn ON the checking
                            if (this.checkBoxBaseFrameCheck.Checked)
                                break;
                            else // add the attribute
                                irc5mu.Attributes.Add("SkipBaseFrameCheck", string.Empty);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arm 1 reuses the designer tab. Other arms get a new tab that copies tabPage1's control
        /// layout and event handlers. Position is added before orientation because PositionControls
        /// and OrientationControls read Controls[0] and Controls[1]. Tabs are added in order, so
        /// TabPages[index - 1] is this arm's tab when SetCtrlArmPose runs. The configured arm names
        /// must have at least index entries.
        /// </summary>
        private void AddTab(int index)
        {
            string[] originalNames = _configData.GetMechUnitArms(m_MechUnit.MechanicalUnitName);

            TabPage tp = null;

            if (index == 1)
            {
                tp = this.tabPage1;
            }
            else
            {
                tp = new TabPage();
                tp.UseVisualStyleBackColor = true;
                tp.Size = this.tabPage1.Size;
                // add position control
                PositionControl posCtrl = new PositionControl();
                posCtrl.Location = this.positionControl1.Location;
                posCtrl.Size = this.positionControl1.Size;
                posCtrl.Anchor = this.positionControl1.Anchor;
                posCtrl.LabelText = this.positionControl1.LabelText;
                posCtrl.ValueChanged += new System.EventHandler(this.positionControl1_ValueChanged);
                posCtrl.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
                tp.Controls.Add(posCtrl);
                // add orientation control
                OrientationControl orientCtrl = new OrientationControl();
                orientCtrl.Location = this.orientationControl1.Location;
                orientCtrl.Size = this.orientationControl1.Size;
                orientCtrl.Anchor = this.orientationControl1.Anchor;
                orientCtrl.LabelText = this.orientationControl1.LabelText;
                orientCtrl.ValueChanged += new System.EventHandler(this.orientationControl1_ValueChanged);
                orientCtrl.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
                tp.Controls.Add(orientCtrl);

            }
            string mu_arm = ControllerResource.MECHUNIT_ARM;
            tp.Text = mu_arm + " " + originalNames[index - 1];
            this.tabControl1.Controls.Add(tp);
            SetCtrlArmPose(index);
        }

        private void SetCtrlArmPose(int index)
        {
            // index is one-based, while both the configured arm list and the tabs are zero-based.
            Matrix4 pos = _configData.GetArmPosition(m_MechUnit.MechanicalUnitName, index - 1);
            PositionControls(index - 1).Value = pos.Translation;
            OrientationControls(index - 1).Value = pos.EulerZYX;
        }

        private PositionControl PositionControls(int index)
        {
            TabPage tp = tabControl1.TabPages[index];
            return tp.Controls[0] as PositionControl;
        }

        private OrientationControl OrientationControls(int index)
        {
            TabPage tp = tabControl1.TabPages[index];
            return tp.Controls[1] as OrientationControl;
        }

        /// <summary>
        /// For each axis, finds the graphic component whose parent joint is that axis's joint
        /// index, using Identity if none is found. It then composes the inverse task frame, the
        /// mechanism's global matrix, that link matrix and the joint's calibration position, which
        /// gives the arm pose in task coordinates for that axis's tab.
        /// </summary>
        private void GetCurrentArmPose()
        {
            for (int i = 0; i < m_MechUnit.noOfMechUnitAxis; i++)
            {
                Matrix4 mat = Matrix4.Identity;
                for (int jOmp = 0; jOmp < m_Mechanism.GraphicComponents.Count; jOmp++)
                {
                    int axisIndexOfJOMP = -1;
                    if(m_Mechanism.GetParentJoint(m_Mechanism.GraphicComponents[jOmp],out axisIndexOfJOMP) && axisIndexOfJOMP==m_MechUnit.jointIndex[i])
                    {
                        mat = m_Mechanism.GraphicComponents[jOmp].Transform.Matrix;
                        break;
                    }
                }

                Matrix4 calibrationPos = m_Mechanism.GetCalibrationPosition(m_MechUnit.jointIndex[i]);
                Matrix4 PosFromMainFrame = m_Mechanism.Task.Frame;
                PosFromMainFrame.Invert();
                Matrix4 matMechPos = PosFromMainFrame *
                    m_Mechanism.Transform.GlobalMatrix *
                    mat *
                    calibrationPos;

                PositionControls(i).Value = matMechPos.Translation;
                OrientationControls(i).Value = matMechPos.EulerZYX;
            }
        }

        private void positionOrientation_IsValidChanged(object sender, System.EventArgs e)
        {
            // A change in validity also counts as an edit, so ContentChanged fires and the host
            // can re-check IsValid.
            this.Modified = true;
        }

        #region Private member variables

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Working copy edited by the page; Reset overwrites it from m_origMechUnit.
        /// </summary>
        private readonly MechUnitInfo m_MechUnit;
        private readonly RsIrc5Controller m_irc5ctrl;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private readonly ArrayList m_arrayMechUnits;
        private System.Windows.Forms.ComboBox comboBox1;
        /// <summary>
        /// Backing field for Modified; write through the property so ContentChanged is raised.
        /// </summary>
        private bool m_modified;
        private System.Windows.Forms.RadioButton radioButton3;
        private ABB.Robotics.RobotStudio.Stations.Mechanism m_Mechanism;
        /// <summary>
        /// Mechanism transform computed after calibration; Identity means none pending.
        /// </summary>
        private ABB.Robotics.Math.Matrix4 m_matNewMechTransform;
        private System.Windows.Forms.TabPage tabPage1;
        private ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl orientationControl1;
        private ABB.Robotics.RobotStudio.Stations.Forms.PositionControl positionControl1;
        private System.Windows.Forms.TabControl tabControl1;
        private readonly VcConfigurationData _configData;
        /// <summary>
        /// Fixed in the constructor from the configuration. It decides between a single base-frame
        /// tab and one pose tab per axis.
        /// </summary>
        private readonly bool m_bArmPoseMode;
        private System.Windows.Forms.ErrorProvider errorProviderValidation;
        private System.Windows.Forms.CheckBox checkBoxBaseFrameCheck;
        private System.Windows.Forms.RadioButton radioButton4;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Label labelConnection;
        private System.Windows.Forms.Label labelWAName;
        private System.Windows.Forms.Button buttonCalibrate;
        #endregion // Private member variables
    }
}
