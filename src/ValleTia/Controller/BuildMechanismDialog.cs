/*
 * Presents a form that either picks an existing six-axis mechanism from the active station or a
 * library file, or builds a new one whose first joint is linear, from length, height, leg count,
 * mounting and cabinet side. When a controller is given, it then writes base or task frame,
 * gravity and joint-limit settings into that controller. Create finds the geometry folder in an
 * installed extension package, and the constructor seeds the inputs from the given joint limits.
 * Execute is public and acts on whichever tab is selected. On the build tab it rounds the inputs,
 * derives the J1 limits, compiles the mechanism in BuildToploader and then updates the controller.
 * _mounting, _cabinetPosition, _minLimit and _maxLimit are shared state that handlers and Execute
 * write and every geometry and controller method reads.
 */
namespace ValleTia.Controller
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Windows.Forms;
  using System.Globalization;
  using ABB.Robotics.Math;
  using ABB.Robotics.RobotStudio.Stations;
  using System.Threading.Tasks;
  using System.Collections.Generic;
  using ValleTia.GUISupport;
  using RobotStudio.Services.RobApi;
  using RobotStudio.API.Internal;
  using ValleTia.StationLogic;
  using RobotStudio.Services.Systems;
  using RobotStudio.Services.Controller;
  using RobotStudio.Services.Rapid;

  /// <summary>
  /// Modal dialog whose result is read through GetMechanism and NeedRestart after Execute has been
  /// awaited.
  /// </summary>
  public class BuildMechanismDialog : Form
  {
    // Rebuild-related data
    readonly string _geoBasePath;
    /// <summary>
    /// These path and text fields are filled only by BuildPaths from _mounting and
    /// _cabinetPosition. Any Part.Load in the build methods depends on BuildPaths having run first.
    /// </summary>
    string _geoRobotPath;
    string _geoMountingPath;
    string _geoMountingSidePath;
    string _mounting_text;
    string _side_text;

    /// <summary>
    /// The constructor resets this to false, and only UpdateController sets it to true.
    /// </summary>
    public bool NeedRestart { get; private set; } // let caller know whether it must restart the controller (soft-reboot) or not

    /// <summary>
    /// Factory that returns null, after showing an error, when the extension package is not
    /// installed. If the package folder lacks the geometry subfolder, the constructor throws
    /// IOException instead, so callers must handle both outcomes.
    /// </summary>
    public static BuildMechanismDialog Create(string type, double min, double max, bool inverted, string mechUnitName, RsIrc5Controller ctrl)
    {
      string packageId = "ABB.RobotStudio.Models.IRB6620";
      // Picks the first package whose identity name equals packageId from the latest compatible
      // versions.
      var package = RobotStudio.API.Internal.ExtensionManagement.ExtensionManager.Instance.PackagesLatestCompatibleVersion.FirstOrDefault(p => p.Identity.Name == packageId);
      if(package == null)
      {
        ShellTaskDialog.ShowErrorMessage(string.Format(ControllerResource.MissingPackage, packageId));
        return null;
      }

      // This folder becomes _geoBasePath, the root of every .rsgfx geometry file loaded later.
      string path = System.IO.Path.Combine(package.Directory, @"RobotStudio\LibraryComponents");
      return new BuildMechanismDialog(type, min, max, inverted, mechUnitName, ctrl, path);
    }

    #region enums
    /// <summary>
    /// The explicit values are not read anywhere in this class; only equality comparisons are made.
    /// </summary>
    enum MOUNTING { SIDE = 1, INVERTED = 2 };
    enum CABINET_POSITION { RIGHT = 1, LEFT = 2 };
    #endregion enums

    #region Private Fields
    /// <summary>
    /// Chooses geometry file names, joint axes, TCP, base frame and gravity alpha. It is kept in
    /// sync with the two mounting radio buttons.
    /// </summary>
    MOUNTING _mounting;
    CABINET_POSITION _cabinetPosition;
    /// <summary>
    /// J1 joint limits in meters. The constructor sets them from its arguments and Execute
    /// overwrites them from the zero position and length. They also place the first and last leg
    /// and the end beam.
    /// </summary>
    double _maxLimit;
    double _minLimit;
    readonly string _mechanismType;
    readonly string _mechUnitName;
    /// <summary>
    /// Assigned by BuildToploader or GetSelectedMechanism inside Execute, and stays null until then
    /// or when nothing was selected.
    /// </summary>
    Mechanism _mechanism;
    readonly RsIrc5Controller _ctrl;
    /// <summary>
    /// Loaded only when a controller is passed in. The base-frame and gravity updates read it, so
    /// those paths are only valid with a controller.
    /// </summary>
    readonly VcConfigurationData _configData;

    /// <summary>
    /// Each tooltip is attached to one info icon in the constructor.
    /// </summary>
    private ToolTip _trackLengthTT = new ToolTip();
    private ToolTip _j1ZPosTT = new ToolTip();
    #endregion

    #region Defines regarding dimensions, all in meter
    // Carriage dimensions

    private const double RECOMMENDED_LEG_DISTR = 8.0;
    /// <summary>
    /// Leg spacings above this turn the spacing box red and set an error on the leg count. Spacings
    /// above RECOMMENDED_LEG_DISTR but up to this limit show yellow.
    /// </summary>
    private const double MAX_LEG_DISTR = 12.0;
    private const double START_STOP_LENGTH = 1.8; // Length due to the cabinet
    private const double START_MODULE_LENGTH = 1.92;
    private const double END_MODULE_LENGTH = 1.92;
    /// <summary>
    /// The beam's middle is filled with as many 0.4 m modules as needed to cover the length left
    /// after the start and end modules.
    /// </summary>
    private const double INTERMIDATE_MODULE_LENGTH = 0.4;

    // Legs dimensions
    private const double LEG_WIDTH = 1.05;
    /// <summary>
    /// Added to the end-module position to place the last leg.
    /// </summary>
    private const double DIST_LEG_TO_END = 0.64;

    // Robot dimensions and offsets (on the toploader)
    // They are different depending on mounting (incline).
    private const double ROBOT_INVERTED_MOUNTING_POINT_X = 1.3250;
    /// <summary>
    /// X offset of the robot mount along the carriage for each mounting. It is used for the robot
    /// part transform, the J2 to J6 axes and the base frame.
    /// </summary>
    private const double ROBOT_SIDE_MOUNTING_POINT_X = 1.4045;

    // Common geometric offsets between robot and toploader
    // -----------------------------------------------------
    private const double OFFSET_HEIGTH_LINK2 = 0.38;
    private const double OFFSET_HEIGTH_LINK3 = 1.355;
    private const double OFFSET_HEIGTH_UPPER_ARM = 1.555;

    // Offsets that are different depending on mounting (incline).
    // -----------------------------------------------------------
    // Inverted:
    private const double OFFSET_X_TCP_MOUNTING_POINT_INVERTED = 1.087;
    // Side:
    private const double OFFSET_HEIGTH_LINK3_LINK4 = 0.2;
    /// <summary>
    /// Used only by the side-mounted J5 axis.
    /// </summary>
    private const double OFFSET_HEIGTH_UPPER_ARM_SIDE = 0.887;

    // Mechanical limit distance from end module
    private const double HALF_CARRIAGE_START_LENGTH = .93532;
    /// <summary>
    /// Subtracted from _minLimit to give the start of the beam and first leg, and added to
    /// _maxLimit to place the end module and last leg.
    /// </summary>
    private const double HALF_CARRIAGE_STOP_LENGTH = 0.905;

    // Length interval
    private const int length_interval = 400;

    // Height interval
    private const int heigth_interval = 100;
    /// <summary>
    /// Unlike the meter constants above, length_interval, heigth_interval and MIN_LENGTH are in
    /// millimeters, because Execute scales inputs by 1000 before rounding them to these steps. 1800
    /// mm matches the length box minimum of 1.8 m.
    /// </summary>
    private const int MIN_LENGTH = 1800;

    #endregion


    /// <summary>
    /// Standard form disposal, which releases the designer container holding the error providers.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Designer

    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabPage1;
    private System.Windows.Forms.TabPage tabPage2;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.RadioButton radioButtonCabinetLeftLeg;
    private System.Windows.Forms.RadioButton radioButtonCabinetRightLeg;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericUpDownNoOfLegs;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox textBoxlegDistribution;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericUpDownLength;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.RadioButton radioButtonCeilingMounted;
    private System.Windows.Forms.RadioButton radioButtonSideMounted;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericUpDownHeight;
    private System.Windows.Forms.Button buttonBrowse;
    private System.Windows.Forms.ListView listView;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.Label labelType;
    private System.Windows.Forms.ErrorProvider errorProvider1;
    private System.Windows.Forms.ErrorProvider errorProvider2;
    private System.Windows.Forms.CheckBox checkBoxAlignWithTaskFrame;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBoxJoint1ZeroPosition;
    private System.Windows.Forms.PictureBox iconTrackLength;
    private System.Windows.Forms.PictureBox iconJ1ZPos;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuildMechanismDialog));
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.buttonBrowse = new System.Windows.Forms.Button();
      this.listView = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.numericTextBoxJoint1ZeroPosition = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.iconJ1ZPos = new System.Windows.Forms.PictureBox();
      this.checkBoxAlignWithTaskFrame = new System.Windows.Forms.CheckBox();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.radioButtonCabinetLeftLeg = new System.Windows.Forms.RadioButton();
      this.radioButtonCabinetRightLeg = new System.Windows.Forms.RadioButton();
      this.numericUpDownNoOfLegs = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.errorProvider2 = new System.Windows.Forms.ErrorProvider(this.components);
      this.textBoxlegDistribution = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.numericUpDownLength = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.iconTrackLength = new System.Windows.Forms.PictureBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.radioButtonCeilingMounted = new System.Windows.Forms.RadioButton();
      this.radioButtonSideMounted = new System.Windows.Forms.RadioButton();
      this.numericUpDownHeight = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
      this.labelType = new System.Windows.Forms.Label();
      this.tabControl1.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.tabPage2.SuspendLayout();
      this.numericTextBoxJoint1ZeroPosition.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.iconJ1ZPos)).BeginInit();
      this.groupBox2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider2)).BeginInit();
      this.numericUpDownLength.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.iconTrackLength)).BeginInit();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
      this.SuspendLayout();
      // 
      // buttonCancel
      // 
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // buttonOK
      // 
      resources.ApplyResources(this.buttonOK, "buttonOK");
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // tabControl1
      // 
      resources.ApplyResources(this.tabControl1, "tabControl1");
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Controls.Add(this.tabPage2);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);
      // 
      // tabPage1
      // 
      this.tabPage1.BackColor = System.Drawing.Color.WhiteSmoke;
      this.tabPage1.Controls.Add(this.buttonBrowse);
      this.tabPage1.Controls.Add(this.listView);
      resources.ApplyResources(this.tabPage1, "tabPage1");
      this.tabPage1.Name = "tabPage1";
      // 
      // buttonBrowse
      // 
      resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
      this.buttonBrowse.Name = "buttonBrowse";
      this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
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
      this.listView.HideSelection = false;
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
      // tabPage2
      // 
      this.tabPage2.BackColor = System.Drawing.Color.WhiteSmoke;
      this.tabPage2.Controls.Add(this.numericTextBoxJoint1ZeroPosition);
      this.tabPage2.Controls.Add(this.checkBoxAlignWithTaskFrame);
      this.tabPage2.Controls.Add(this.groupBox2);
      this.tabPage2.Controls.Add(this.numericUpDownNoOfLegs);
      this.tabPage2.Controls.Add(this.textBoxlegDistribution);
      this.tabPage2.Controls.Add(this.numericUpDownLength);
      this.tabPage2.Controls.Add(this.groupBox1);
      this.tabPage2.Controls.Add(this.numericUpDownHeight);
      resources.ApplyResources(this.tabPage2, "tabPage2");
      this.tabPage2.Name = "tabPage2";
      // 
      // numericTextBoxJoint1ZeroPosition
      // 
      resources.ApplyResources(this.numericTextBoxJoint1ZeroPosition, "numericTextBoxJoint1ZeroPosition");
      this.numericTextBoxJoint1ZeroPosition.Controls.Add(this.iconJ1ZPos);
      this.numericTextBoxJoint1ZeroPosition.ErrorProviderControl = null;
      this.numericTextBoxJoint1ZeroPosition.MaxValue = 1000000000D;
      this.numericTextBoxJoint1ZeroPosition.MinValue = 0D;
      this.numericTextBoxJoint1ZeroPosition.Name = "numericTextBoxJoint1ZeroPosition";
      this.numericTextBoxJoint1ZeroPosition.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
      this.numericTextBoxJoint1ZeroPosition.ReadOnly = false;
      this.numericTextBoxJoint1ZeroPosition.ShowLabel = true;
      this.numericTextBoxJoint1ZeroPosition.StepSize = 1;
      this.numericTextBoxJoint1ZeroPosition.UserEdited = false;
      this.numericTextBoxJoint1ZeroPosition.Value = 0D;
      this.numericTextBoxJoint1ZeroPosition.ValueChanged += new System.EventHandler(this.numericTextBoxCalibPosition_ValueChanged);
      // 
      // iconJ1ZPos
      // 
      resources.ApplyResources(this.iconJ1ZPos, "iconJ1ZPos");
      this.iconJ1ZPos.Name = "iconJ1ZPos";
      this.iconJ1ZPos.TabStop = false;
      // 
      // checkBoxAlignWithTaskFrame
      // 
      resources.ApplyResources(this.checkBoxAlignWithTaskFrame, "checkBoxAlignWithTaskFrame");
      this.checkBoxAlignWithTaskFrame.Checked = true;
      this.checkBoxAlignWithTaskFrame.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxAlignWithTaskFrame.Name = "checkBoxAlignWithTaskFrame";
      this.checkBoxAlignWithTaskFrame.UseVisualStyleBackColor = true;
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.radioButtonCabinetLeftLeg);
      this.groupBox2.Controls.Add(this.radioButtonCabinetRightLeg);
      resources.ApplyResources(this.groupBox2, "groupBox2");
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.TabStop = false;
      // 
      // radioButtonCabinetLeftLeg
      // 
      resources.ApplyResources(this.radioButtonCabinetLeftLeg, "radioButtonCabinetLeftLeg");
      this.radioButtonCabinetLeftLeg.Name = "radioButtonCabinetLeftLeg";
      this.radioButtonCabinetLeftLeg.TabStop = true;
      this.radioButtonCabinetLeftLeg.UseVisualStyleBackColor = true;
      this.radioButtonCabinetLeftLeg.CheckedChanged += new System.EventHandler(this.radioButtonCabinetLeftLeg_CheckedChanged);
      // 
      // radioButtonCabinetRightLeg
      // 
      resources.ApplyResources(this.radioButtonCabinetRightLeg, "radioButtonCabinetRightLeg");
      this.radioButtonCabinetRightLeg.Name = "radioButtonCabinetRightLeg";
      this.radioButtonCabinetRightLeg.TabStop = true;
      this.radioButtonCabinetRightLeg.UseVisualStyleBackColor = true;
      this.radioButtonCabinetRightLeg.CheckedChanged += new System.EventHandler(this.radioButtonCabinetRightLeg_CheckedChanged);
      // 
      // numericUpDownNoOfLegs
      // 
      resources.ApplyResources(this.numericUpDownNoOfLegs, "numericUpDownNoOfLegs");
      this.numericUpDownNoOfLegs.ErrorProviderControl = this.errorProvider2;
      this.numericUpDownNoOfLegs.MaxValue = 7D;
      this.numericUpDownNoOfLegs.MinValue = 2D;
      this.numericUpDownNoOfLegs.Name = "numericUpDownNoOfLegs";
      this.numericUpDownNoOfLegs.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.None;
      this.numericUpDownNoOfLegs.ReadOnly = false;
      this.numericUpDownNoOfLegs.ShowLabel = true;
      this.numericUpDownNoOfLegs.StepSize = 1;
      this.numericUpDownNoOfLegs.UserEdited = false;
      this.numericUpDownNoOfLegs.Value = 2D;
      this.numericUpDownNoOfLegs.ValueChanged += new System.EventHandler(this.numericUpDownNoOfLegs_ValueChanged);
      this.numericUpDownNoOfLegs.IsValidChanged += new System.EventHandler(this.IsValidChanged);
      // 
      // errorProvider2
      // 
      this.errorProvider2.ContainerControl = this;
      // 
      // textBoxlegDistribution
      // 
      resources.ApplyResources(this.textBoxlegDistribution, "textBoxlegDistribution");
      this.textBoxlegDistribution.ErrorProviderControl = null;
      this.textBoxlegDistribution.MaxValue = 1000000000D;
      this.textBoxlegDistribution.MinValue = -1000000000D;
      this.textBoxlegDistribution.Name = "textBoxlegDistribution";
      this.textBoxlegDistribution.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.None;
      this.textBoxlegDistribution.ReadOnly = false;
      this.textBoxlegDistribution.ShowLabel = true;
      this.textBoxlegDistribution.StepSize = 1;
      this.textBoxlegDistribution.UserEdited = false;
      this.textBoxlegDistribution.Value = 0D;
      // 
      // numericUpDownLength
      // 
      resources.ApplyResources(this.numericUpDownLength, "numericUpDownLength");
      this.numericUpDownLength.Controls.Add(this.iconTrackLength);
      this.numericUpDownLength.ErrorProviderControl = this.errorProvider2;
      this.numericUpDownLength.MaxValue = 33D;
      this.numericUpDownLength.MinValue = 1.8D;
      this.numericUpDownLength.Name = "numericUpDownLength";
      this.numericUpDownLength.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
      this.numericUpDownLength.ReadOnly = false;
      this.numericUpDownLength.ShowLabel = true;
      this.numericUpDownLength.StepSize = 400;
      this.numericUpDownLength.UserEdited = false;
      this.numericUpDownLength.Value = 2D;
      this.numericUpDownLength.ValueChanged += new System.EventHandler(this.numericUpDownLength_ValueChanged);
      this.numericUpDownLength.IsValidChanged += new System.EventHandler(this.IsValidChanged);
      // 
      // iconTrackLength
      // 
      resources.ApplyResources(this.iconTrackLength, "iconTrackLength");
      this.iconTrackLength.Name = "iconTrackLength";
      this.iconTrackLength.TabStop = false;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.radioButtonCeilingMounted);
      this.groupBox1.Controls.Add(this.radioButtonSideMounted);
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // radioButtonCeilingMounted
      // 
      resources.ApplyResources(this.radioButtonCeilingMounted, "radioButtonCeilingMounted");
      this.radioButtonCeilingMounted.Name = "radioButtonCeilingMounted";
      this.radioButtonCeilingMounted.TabStop = true;
      this.radioButtonCeilingMounted.UseVisualStyleBackColor = true;
      this.radioButtonCeilingMounted.CheckedChanged += new System.EventHandler(this.radioButtonCeilingMounted_CheckedChanged);
      // 
      // radioButtonSideMounted
      // 
      resources.ApplyResources(this.radioButtonSideMounted, "radioButtonSideMounted");
      this.radioButtonSideMounted.Name = "radioButtonSideMounted";
      this.radioButtonSideMounted.TabStop = true;
      this.radioButtonSideMounted.UseVisualStyleBackColor = true;
      this.radioButtonSideMounted.CheckedChanged += new System.EventHandler(this.radioButtonSideMounted_CheckedChanged);
      // 
      // numericUpDownHeight
      // 
      resources.ApplyResources(this.numericUpDownHeight, "numericUpDownHeight");
      this.numericUpDownHeight.ErrorProviderControl = this.errorProvider2;
      this.numericUpDownHeight.MaxValue = 4D;
      this.numericUpDownHeight.MinValue = 2.5D;
      this.numericUpDownHeight.Name = "numericUpDownHeight";
      this.numericUpDownHeight.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
      this.numericUpDownHeight.ReadOnly = false;
      this.numericUpDownHeight.ShowLabel = true;
      this.numericUpDownHeight.StepSize = 100;
      this.numericUpDownHeight.UserEdited = false;
      this.numericUpDownHeight.Value = 2.5D;
      this.numericUpDownHeight.IsValidChanged += new System.EventHandler(this.IsValidChanged);
      // 
      // errorProvider1
      // 
      this.errorProvider1.ContainerControl = this;
      // 
      // labelType
      // 
      resources.ApplyResources(this.labelType, "labelType");
      this.labelType.BackColor = System.Drawing.SystemColors.InactiveCaption;
      this.labelType.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.labelType.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
      this.labelType.Name = "labelType";
      // 
      // $this
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ControlBox = false;
      this.Controls.Add(this.labelType);
      this.Controls.Add(this.tabControl1);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "BuildMechanismDialog";
      this.ShowInTaskbar = false;
      this.tabControl1.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.tabPage2.ResumeLayout(false);
      this.tabPage2.PerformLayout();
      this.numericTextBoxJoint1ZeroPosition.ResumeLayout(false);
      this.numericTextBoxJoint1ZeroPosition.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.iconJ1ZPos)).EndInit();
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider2)).EndInit();
      this.numericUpDownLength.ResumeLayout(false);
      this.numericUpDownLength.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.iconTrackLength)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    #region Constructor
    /// <summary>
    /// Private; Create supplies geoBasePath. Without a controller, the existing-mechanism tab is
    /// removed, length and mounting are locked, and the J1 zero position starts at -min, so the
    /// current limits are kept. With a controller, the station list is filled and the zero position
    /// starts at 0.
    /// </summary>
    BuildMechanismDialog(string type, double min, double max, bool inverted, string mechUnitName, RsIrc5Controller ctrl, string geoBasePath)
    {
      // Must run first, because every control touched below is created here.
      InitializeComponent();

      _ctrl = ctrl;
      _geoBasePath = geoBasePath;

      // Fails early so that later Part.Load calls do not fail with missing files.
      if (!Directory.Exists(_geoBasePath))
      {
        throw new System.IO.IOException(_geoBasePath);
      }

      _mechanismType = type;
      _minLimit = min;
      _maxLimit = max;
      _mechUnitName = mechUnitName;

      double calibpos = 0;
      // A controller enables the existing-mechanism tab and the controller updates made in
      // Execute.
      if (ctrl != null)
      {
        _configData = VcManager.GetConfigData(ctrl);
        InitUseExisting();
      }
      else
      {
        // Removing the tab also means Execute can only take the build branch.
        tabControl1.TabPages.Remove(tabPage1);
        numericUpDownLength.Enabled = false;
        groupBox1.Enabled = false;
        checkBoxAlignWithTaskFrame.Visible = false;
        // Example: min = -0.5 gives a zero position of 0.5, so Execute later rebuilds min = -0.5
        // and max = length - 0.5.
        calibpos = -min;
      }
      // Appends to the label text that the designer resources loaded.
      labelType.Text += _mechanismType;

      // Runs after the limits are stored, since it derives the initial length from _maxLimit -
      // _minLimit.
      InitBuildMechanism(inverted, calibpos);
      // The build tab is the one selected at start, which makes Execute build unless the user
      // switches tabs.
      tabControl1.SelectedTab = tabPage2;

      iconTrackLength.Image = Robotics.Images.RobotStudio.WinFormsImages.Information_Circle_sm;
      iconTrackLength.SizeMode = PictureBoxSizeMode.StretchImage;
      iconTrackLength.BringToFront();

      iconJ1ZPos.Image = Robotics.Images.RobotStudio.WinFormsImages.Information_Circle_sm;
      iconJ1ZPos.SizeMode = PictureBoxSizeMode.StretchImage;
      iconJ1ZPos.BringToFront();

      // Tooltip texts are wrapped into lines of about 50 characters so the balloon does not grow
      // too wide.
      _trackLengthTT.SetToolTip(iconTrackLength, FormatToolTipText(ControllerResource.TrackLength6620LXInfo));
      _j1ZPosTT.SetToolTip(iconJ1ZPos, FormatToolTipText(ControllerResource.J1ZeroPos6620LXInfo));

      // enable multiline tooltips
      _trackLengthTT.IsBalloon = true;
      _j1ZPosTT.IsBalloon = true;

      // increase the time to auto dismiss tooltips from 5 to 15s
      _trackLengthTT.AutoPopDelay = 15000;
      _j1ZPosTT.AutoPopDelay = 15000;

      buttonCancel.Enabled = true; // we are Ok to cancel in any case
      buttonOK.Enabled = true; // file name or library mechanism already selected

      NeedRestart = false;
    }

    /// <summary>
    /// Walks the text in steps of 50 characters and breaks after the first space at or past each
    /// step. Example: with spaces at 53 and 110, the lines are characters 0 to 53 and 54 to 110,
    /// and the rest follows. Text of 50 characters or fewer comes back as one line. Every line ends
    /// with a newline.
    /// </summary>
    private string FormatToolTipText(string text)
    {
      var sb = new System.Text.StringBuilder();
      int prev = 0;
      Char nextSpace = ' ';

      // Moving i to the space, then past it, makes the next step 50 characters after the break
      // rather than after the previous step.
      for (int i = 50; i < text.Length; i += 50)
      {
        i = text.IndexOf(nextSpace, i);
        if(i == -1)
        {
          break;
        }

        i = i + 1;
        sb.AppendLine(text.Substring(prev, i - prev));
        prev = i;
      }
      // Adds whatever follows the last break, or the whole text when no break was made.
      if (prev < text.Length)
      {
        sb.AppendLine(text.Substring(prev));
      }
      
      return sb.ToString();
    }
    #endregion

    /// <summary>
    /// Null until Execute has run, or when nothing usable was selected on the existing tab.
    /// </summary>
    public Mechanism GetMechanism()
    {
      return _mechanism;
    }

    /// <summary>
    /// Refreshes the OK button when the user switches tabs.
    /// </summary>
    private void tabControl1_Selected(object sender, TabControlEventArgs e)
    {
      if (e.TabPage == tabPage1) ValidateUseExistingTab();
      if (e.TabPage == tabPage2) ValidateBuildMechanismTab();
    }

    /// <summary>
    /// Closing is done by the button's DialogResult; no work happens here.
    /// </summary>
    private void buttonOK_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Disables both buttons, then takes the mechanism from the selected list item or builds a new
    /// one. On the build tab, the rounded inputs are written back to the boxes, J1 limits are
    /// derived, and the controller is updated when one is present.
    /// </summary>
    public async Task Execute(Station stn)
    {
      buttonOK.Enabled = buttonCancel.Enabled = false;

      // The selected tab, not which inputs were edited, decides the branch.
      if (tabControl1.SelectedTab == tabPage1)
      {
        _mechanism = GetSelectedMechanism();
      }
      else
        if (tabControl1.SelectedTab == tabPage2)
        {
          Cursor.Current = Cursors.WaitCursor;

          // Round height input value down to closest number on interval
          int remainder = -1;
          // Rounds down to a 100 mm step. Example: 2.75 m gives 2750 mm, remainder 50, and a
          // height of 2.7 m.
          System.Math.DivRem((int)(System.Math.Round(numericUpDownHeight.Value, 3) * 1000), heigth_interval, out remainder);
          double height = (System.Math.Round(numericUpDownHeight.Value, 3) * 1000 - remainder) / 1000;
          numericUpDownHeight.Value = height;
          int noOfLegs = (int)numericUpDownNoOfLegs.Value;

          // Round length input value down to closest number on interval
          System.Math.DivRem((int)(System.Math.Round(numericUpDownLength.Value, 3) * 1000) - MIN_LENGTH, length_interval, out remainder);
          // Rounds down to 1800 mm plus a multiple of 400 mm. Example: 5.1 m gives 5100 - 1800 =
          // 3300, remainder 100, and a length of 5.0 m.
          double length = (System.Math.Round(numericUpDownLength.Value, 3) * 1000  - remainder) / 1000;
          numericUpDownLength.Value = length;
          // The cabinet section is added only for geometry and leg spacing. The J1 limits below
          // use the length without it.
          length = length + START_STOP_LENGTH;

          // Keep local variable "noOfLegs" constant. Updating numericUpDownNoOfLegs can cause whole code inside 
          // force closed by clicking OK with a undefined internal variable error report.
          // This is caused by invalid numericUpDownNoOfLegs value after entering wrong length that doens't pass control in colum calibration postion
          numericUpDownNoOfLegs.Value = noOfLegs;

          // J1 runs from minus the zero position to the remaining length. Example: length 10 and
          // zero position 2 give limits -2 to 8. These must be stored before BuildToploader, which
          // reads the fields.
          double minLimit = -(double)numericTextBoxJoint1ZeroPosition.Value;
          double maxLimit = (double)(numericUpDownLength.Value - numericTextBoxJoint1ZeroPosition.Value);
          _minLimit = minLimit;
          _maxLimit = maxLimit;

          Matrix4 updatedBaseFrame;
          // The base frame computed during the build is passed on to the controller update.
          _mechanism = BuildToploader(length, height, noOfLegs, out updatedBaseFrame, stn);

          if(_ctrl != null)
          {
            var alignWithTaskFrame = checkBoxAlignWithTaskFrame.Checked;
            await UpdateController(true, updatedBaseFrame, alignWithTaskFrame);
          }
          Cursor.Current = Cursors.Default;
        }
    }

    /// <summary>
    /// Returns a mechanism only when exactly one item is checked. A Mechanism tag is returned as
    /// is, while a string tag is treated as a library path and imported.
    /// </summary>
    private Mechanism GetSelectedMechanism()
    {
      Mechanism ret = null;
      // With zero or several checked items, the result is null.
      if (listView.CheckedItems.Count == 1)
      {
        if (listView.CheckedItems[0].Tag is Mechanism)
        {
          ret = listView.CheckedItems[0].Tag as Mechanism;
        }
        else
          if (listView.CheckedItems[0].Tag is string)
          {
            ret = ComponentServices.ImportComponent(listView.CheckedItems[0].Tag as string).PumpingResult() as Mechanism;
          }
      }
      return ret;
    }

    /// <summary>
    /// Only entered when a controller is present.
    /// </summary>
    private void InitUseExisting()
    {
      PopulateListView();
    }

    /// <summary>
    /// Lists station mechanisms that are not tools and whose model name contains the fixed filter
    /// text. Each item's Tag holds the mechanism for GetSelectedMechanism. Without an active
    /// station, the list stays empty.
    /// </summary>
    private void PopulateListView()
    {
      var station = Station.ActiveStation;
      if (station == null)
      {
        return;
      }

      foreach (GraphicComponent item in station.GraphicComponents)
      {
        var mech = item as Mechanism;
        if (mech != null && mech.MechanismType != MechanismType.Tool && mech.ModelName.Contains("6620LX"))
        {
          var litem = new ListViewItem();
          litem.Text = mech.Name;
          litem.Checked = false;
          litem.Tag = mech;
          listView.Items.Add(litem);
        }
      }
    }

    /// <summary>
    /// ItemCheck fires before the check state changes, so CheckedIndices still holds the previous
    /// state here. Unchecking the other item raises this event again with an Unchecked value, which
    /// keeps at most one item checked.
    /// </summary>
    private void listView_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      ListView.CheckedIndexCollection checkedIndices = listView.CheckedIndices;
      if (e.NewValue == CheckState.Checked)
      {
        buttonOK.Enabled = true;
      }

      // Only the single previously checked item is cleared; re-checking the same item is left
      // alone.
      if (checkedIndices.Count == 1 && checkedIndices[0] != e.Index)
      {
        listView.Items[checkedIndices[0]].Checked = false;
      }
    }

    /// <summary>
    /// Enables OK only when exactly one item is checked.
    /// </summary>
    private void ValidateUseExistingTab()
    {
      bool ok = (listView.CheckedIndices.Count == 1);
      buttonOK.Enabled = ok;
    }

    /// <summary>
    /// Lets the user pick a library file and adds it as a checked item whose Tag is the path. A
    /// file that is already listed is reused instead of added again.
    /// </summary>
    private void BrowseForLibrary()
    {
      ShellOpenProjectDialog dlg = new ShellOpenProjectDialog(ProjectFileTypes.Library);
      dlg.Title = ControllerResource.SELECT_LIB2;
      if (dlg.ShowDialog(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow) == DialogResult.OK)
      {
        // uncheck standard or custom
        ListView.CheckedIndexCollection checkedIndices = listView.CheckedIndices;
        // Clears the current check so the checked state moves to the library item below.
        if (checkedIndices.Count > 0)
        {
          listView.Items[checkedIndices[0]].Checked = false;
        }

        // see if this data already exists
        ListViewItem library = null;
        foreach (ListViewItem item in listView.Items)
        {
          var s = item.Tag as string;
          if (s != null)
          {
            // Matches either the full path or the path resolved against the library directory.
            if (dlg.FileName == s || dlg.FileName == System.IO.Path.Combine(ApiConfiguration.ABBLibraryDirectory, s))
            {
              library = item;
              break;
            }
          }
        }

        // The item text is the file name without extension.
        if (library == null)
        {
          // not there, create it
          library = new ListViewItem();
          library.Checked = false;
          library.Text = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
          library.Tag = dlg.FileName;
          listView.Items.Add(library);
        }

        // now check it
        library.Checked = true;
      }
    }

    private void buttonBrowse_Click(object sender, EventArgs e)
    {
      BrowseForLibrary();
    }

    /// <summary>
    /// Sets the mounting from the inverted flag, puts the cabinet on the left, and seeds length,
    /// zero position and leg count. Example: limits 0 to 6.2 give a length of 6.2, a total of 8.0 m
    /// with the cabinet, ceil(8.0 / 8) + 1 = 2 legs, and a spacing of 8.0.
    /// </summary>
    private void InitBuildMechanism(bool inverted, double calibpos)
    {
      radioButtonCeilingMounted.Checked = inverted;
      radioButtonSideMounted.Checked = !inverted;
      if (inverted)
      {
        _mounting = MOUNTING.INVERTED;
      }
      else
      {
        _mounting = MOUNTING.SIDE;
      }

      // Left is the starting cabinet side. The radio handlers keep _cabinetPosition in step
      // afterwards.
      radioButtonCabinetLeftLeg.Checked = true;
      radioButtonCabinetRightLeg.Checked = false;
      _cabinetPosition = CABINET_POSITION.LEFT;

      // Track length currently defined in 6620LX home volume
      numericUpDownLength.Value = _maxLimit - _minLimit;
      // Setting the box value above may be clamped by its range, so the total is read back from
      // the box.
      double length = (double)(numericUpDownLength.Value) + START_STOP_LENGTH;
      numericTextBoxJoint1ZeroPosition.Value = calibpos;
      numericUpDownNoOfLegs.Value = System.Math.Ceiling(length / RECOMMENDED_LEG_DISTR) + 1;

      // The leg count box range is 2 to 7, which keeps the division in CalculateLegDistribution
      // nonzero.
      int? noOfLegs = (int?)numericUpDownNoOfLegs.Value;
      CalculateLegDistribution(length, (int)noOfLegs);
    }

    /// <summary>
    /// Enables OK whenever the build tab is shown, without checking the inputs.
    /// </summary>
    private void ValidateBuildMechanismTab()
    {
      buttonOK.Enabled = true;
    }

    /// <summary>
    /// Builds the mechanism from seven parts: a base from the beam, a carriage as Link1, and five
    /// robot link parts. It adds six joints whose axes depend on _mounting, sets limits, flange,
    /// base frame, sync position and calibration, and compiles the result. Legs are attached as a
    /// separate group and are not links. The base frame is also returned through the out parameter
    /// for the controller update.
    /// </summary>
    private Mechanism BuildToploader(double length, double heigth, int noOfLegs, out Matrix4 baseframe, Station stn)
    {
      // mounting position of robot from robot data
      double robot_x_mount = (_mounting == MOUNTING.INVERTED) ? ROBOT_INVERTED_MOUNTING_POINT_X : ROBOT_SIDE_MOUNTING_POINT_X;
      double robot_y_mount = 0;
      // For inverted mounting the robot is turned by π, placed in the middle component of the
      // rotation vector.
      double robot_rotz_mount = (_mounting == MOUNTING.INVERTED) ? Math.PI : 0;

      // Every robot link part shares this global placement, so all links start at the mount point
      // lifted by the height.
      Matrix4 robotMount = new Matrix4(new Vector3(robot_x_mount, robot_y_mount, heigth), new Vector3(0, robot_rotz_mount, 0));
      Matrix4 tcp = new Matrix4();

      // Must run before the leg, beam, carriage and robot part loads, which all use the paths and
      // texts it sets.
      BuildPaths();

      // Legs
      Part[] legs = BuildLegs(length, heigth, noOfLegs);

      // Base link
      Part baseLink = BuildBaseLink(length, heigth, noOfLegs);

      // Carriage
      Part carriage = BuildLink1(heigth);

      // Robot parts, user coordinate on base unit
      Part robotLink2 = Part.Load(_geoRobotPath + string.Format(@"\{0}_ROBOT_LINK2_01.rsgfx", _mounting_text));
      robotLink2.Transform.GlobalMatrix = robotMount;

      Part robotLink3 = Part.Load(_geoRobotPath + string.Format(@"\{0}_ROBOT_LINK3_01.rsgfx", _mounting_text));
      robotLink3.Transform.GlobalMatrix = robotMount;

      Part robotLink4 = Part.Load(_geoRobotPath + string.Format(@"\{0}_ROBOT_LINK4_01.rsgfx", _mounting_text));
      robotLink4.Transform.GlobalMatrix = robotMount;

      Part robotLink5 = Part.Load(_geoRobotPath + string.Format(@"\{0}_ROBOT_LINK5_01.rsgfx", _mounting_text));
      robotLink5.Transform.GlobalMatrix = robotMount;

      Part robotLink6 = Part.Load(_geoRobotPath + string.Format(@"\{0}_ROBOT_LINK6_01.rsgfx", _mounting_text));
      robotLink6.Transform.GlobalMatrix = robotMount;

      // Create mechanism
      MechanismBuilder mb = new MechanismBuilder(MechanismType.Robot);
      mb.KinematicsFlags |= KinematicsFlags.Boolean1; // kinematic tool indicator
      // Link names are referenced by the joints, BaseLink and the flange below, so they must
      // match.
      mb.AddLink("Base", baseLink);
      mb.AddLink("Link1", carriage);
      mb.AddLink("Link2", robotLink2);
      mb.AddLink("Link3", robotLink3);
      mb.AddLink("Link4", robotLink4);
      mb.AddLink("Link5", robotLink5);
      mb.AddLink("Link6", robotLink6);

      if (_mounting == MOUNTING.INVERTED)
      {
        // J1 is linear along the Y axis at beam height. J2 to J6 hang below the beam at fixed
        // offsets from the mount.
        mb.AddJoint("J1", "Base", "Link1", new Vector3(0, 0, heigth), new Vector3(0, 1, heigth), JointType.Linear);
        mb.AddJoint("J2", "Link1", "Link2", new Vector3(robot_x_mount, 0, heigth - OFFSET_HEIGTH_LINK2), new Vector3(robot_x_mount, 1, heigth - OFFSET_HEIGTH_LINK2), JointType.Rotational);
        mb.AddJoint("J3", "Link2", "Link3", new Vector3(robot_x_mount, 0, heigth - OFFSET_HEIGTH_LINK3), new Vector3(robot_x_mount, 1, heigth - OFFSET_HEIGTH_LINK3), JointType.Rotational);
        mb.AddJoint("J4", "Link3", "Link4", new Vector3(0, robot_y_mount, heigth - OFFSET_HEIGTH_UPPER_ARM), new Vector3(-1, robot_y_mount, heigth - OFFSET_HEIGTH_UPPER_ARM), JointType.Rotational);
        mb.AddJoint("J5", "Link4", "Link5", new Vector3(0.438, 0, heigth - OFFSET_HEIGTH_UPPER_ARM), new Vector3(0.438, 1, heigth - OFFSET_HEIGTH_UPPER_ARM), JointType.Rotational);
        mb.AddJoint("J6", "Link5", "Link6", new Vector3(0, robot_y_mount, heigth - OFFSET_HEIGTH_UPPER_ARM), new Vector3(-1, robot_y_mount, heigth - OFFSET_HEIGTH_UPPER_ARM), JointType.Rotational);
        tcp = new Matrix4(new Vector3(0, 0, -1), new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(OFFSET_X_TCP_MOUNTING_POINT_INVERTED, 0, OFFSET_HEIGTH_UPPER_ARM));
      }
      else
      {
        // For side mounting, J2 and J3 axes are offset along X, and J4 and J6 axes run vertically
        // through a point shifted by the extra link offset.
        mb.AddJoint("J1", "Base", "Link1", new Vector3(0, 0, heigth), new Vector3(0, 1, heigth), JointType.Linear);
        mb.AddJoint("J2", "Link1", "Link2", new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK2, 0, heigth), new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK2, 1, heigth), JointType.Rotational);
        mb.AddJoint("J3", "Link2", "Link3", new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3, 0, heigth), new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3, 1, heigth), JointType.Rotational);
        mb.AddJoint("J4", "Link3", "Link4", new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3 + OFFSET_HEIGTH_LINK3_LINK4, robot_y_mount, 0), new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3 + OFFSET_HEIGTH_LINK3_LINK4, robot_y_mount, -1), JointType.Rotational);
        mb.AddJoint("J5", "Link4", "Link5", new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3 + OFFSET_HEIGTH_LINK3_LINK4, 0, heigth - OFFSET_HEIGTH_UPPER_ARM_SIDE), new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3 + OFFSET_HEIGTH_LINK3_LINK4, 1, heigth - OFFSET_HEIGTH_UPPER_ARM_SIDE), JointType.Rotational);
        mb.AddJoint("J6", "Link5", "Link6", new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3 + OFFSET_HEIGTH_LINK3_LINK4, robot_y_mount, 0), new Vector3(robot_x_mount + OFFSET_HEIGTH_LINK3 + OFFSET_HEIGTH_LINK3_LINK4, robot_y_mount, -1), JointType.Rotational);
        tcp = new Matrix4(new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, -1), new Vector3(OFFSET_HEIGTH_UPPER_ARM, 0, -1.087));
      }
      // Only J1 takes its limits from the dialog. The other five joint limits are fixed values in
      // radians.
      mb.SetJointLimit("J1", _minLimit, _maxLimit);
      mb.SetJointLimit("J2", -2.1816615649929116, 2.1816615649929116);
      mb.SetJointLimit("J3", -Math.PI, 1.2217304763960306);
      mb.SetJointLimit("J4", -5.235987755982989, 5.235987755982989);
      mb.SetJointLimit("J5", -2.2689280275926285, 2.2689280275926285);
      mb.SetJointLimit("J6", -6.981317007977318, 6.981317007977318);
      mb.BaseLink = "Base";
      // The flange sits on Link6 at the TCP frame chosen for the mounting.
      mb.AddFlange("wrist", "Link6", tcp, false);

      // The base frame places the robot at the mount point and height. Its angle is π for inverted
      // and π/2 for side, held in the middle component.
      double baseframe_angle_y = (_mounting == MOUNTING.INVERTED) ? Math.PI : (Math.PI / 2);
      double baseframe_angle_x = 0;
      baseframe = new Matrix4(new Vector3(robot_x_mount, 0, heigth), new Vector3(baseframe_angle_x, baseframe_angle_y, 0));
      mb.BaseFrame = baseframe;
      // The same array serves as the sync position and as the joint values applied after
      // compiling. Only J5 is nonzero.
      double[] jointPositions = new double[] { 0, 0, 0, 0, 0.5235987755982988, 0 };
      mb.SetSyncJointPosition(jointPositions);


      // A single pose for J1 at beam height, which CalculateAndSetCalibrationPosition converts
      // into joint-local form.
      Matrix4[] calibPoses = new Matrix4[] { new Matrix4(new Vector3(0, 0, heigth)) };
      mb.SetCalibrationPosition(calibPoses);
      int[] jointMask = new int[] { 1, 1, 1, 1, 1, 1 };
      mb.SetJointMask(jointMask);
      mb.ModelName = @"IRB6620LX";
      // Also stored in the field, since CalculateAndSetCalibrationPosition reads _mechanism.
      _mechanism = mb.CompileMechanism();
      if (stn != null)
      {
        stn.GraphicComponents.Add(_mechanism);
        // Named after adding to the station so the unique name is checked against the station's
        // components.
        _mechanism.Name = NamingManager.GetUniqueNameFromBaseName(mb.ModelName, _mechanism.GetType(), stn);
      }

      // The legs are grouped as additional components, so they do not move with any joint.
      GraphicComponentGroup grp = new GraphicComponentGroup();
      grp.Name = ControllerResource.LEGS;
      foreach (Part l in legs)
      {
        grp.GraphicComponents.Add(l);
      }
      _mechanism.AdditionalComponents.Add(grp);

      _mechanism.SetJointValues(jointPositions, true);
      // Must run after compiling, because it needs the mechanism definition and the component
      // transforms.
      CalculateAndSetCalibrationPosition(calibPoses);
      return _mechanism;
    }

    /// <summary>
    /// Sets the mounting and side texts used in file names. Geometry lives under a mounting folder,
    /// with a Robot subfolder and a Left or Right subfolder beneath it.
    /// </summary>
    private void BuildPaths()
    {
      _mounting_text = (_mounting == MOUNTING.INVERTED) ? @"Inverted" : @"Side";
      _side_text = (_cabinetPosition == CABINET_POSITION.LEFT) ? @"Left" : @"Right";
      _geoMountingPath = System.IO.Path.Combine(_geoBasePath, _mounting_text);
      _geoRobotPath = System.IO.Path.Combine(_geoMountingPath, "Robot");
      _geoMountingSidePath = System.IO.Path.Combine(_geoMountingPath, _side_text);
    }

    /// <summary>
    /// The beam alone forms the base link.
    /// </summary>
    private Part BuildBaseLink(double length, double heigth, int noOfLegs)
    {
      return BuildRod(length, heigth);
    }

    /// <summary>
    /// Spacing is the total length divided by the gaps between legs, rounded to 0.1 m, and the
    /// result is written to the read-out box. Example: 20 m with 3 legs gives 10.0, which shows
    /// yellow. With 2 legs, the same length gives 20.0, which shows red and sets the error.
    /// </summary>
    private double CalculateLegDistribution(double length, int noOfLegs)
    {
      double distr = System.Math.Round(length / (noOfLegs - 1), 1);
      textBoxlegDistribution.Value = distr;
      if (distr > MAX_LEG_DISTR)
      {
        textBoxlegDistribution.BackColor = System.Drawing.Color.Red;
        errorProvider1.SetError(numericUpDownNoOfLegs, ControllerResource.MAX_LENGTH_EXCEEDED);
      }
      else if (distr > RECOMMENDED_LEG_DISTR && distr <= MAX_LEG_DISTR)
      {
        textBoxlegDistribution.BackColor = System.Drawing.Color.Yellow;
        // errorProvider1 also carries the zero-position error, and Clear removes that one too.
        errorProvider1.Clear();
      }
      else
      {
        textBoxlegDistribution.BackColor = System.Drawing.Color.GreenYellow;
        errorProvider1.Clear();
      }
      return distr;
    }

    /// <summary>
    /// Builds one leg template by merging the upper leg, lifted to the beam height, into the lower
    /// leg. It then copies the template once per leg, so noOfLegs legs come back. Both templates
    /// are deleted afterwards.
    /// </summary>
    private Part[] BuildLegs(double length, double height, int noOfLegs)
    {
      // Uses the same rounded spacing as the read-out, and also refreshes its color.
      double legDistr = CalculateLegDistribution(length, noOfLegs);

      List<Part> legs = new List<Part>();
      Part legTemplate = Part.Load(_geoBasePath + @"\Lower_Leg.rsgfx");
      Part upperLeg = Part.Load(_geoMountingPath + string.Format(@"\Upper_Leg_{0}Version.rsgfx", _mounting_text));

      // Carriage moves relatively to the movegroup
      double carVirt_x = _minLimit - HALF_CARRIAGE_START_LENGTH;

      // The upper leg bodies are cloned into the lower leg's low-detail mesh, so each copy carries
      // both.
      foreach (var upperLegBody in upperLeg.Mesh.Closest(DetailLevels.LowDetail).Bodies)
      {
        var topLegBody = upperLegBody.Clone();
        topLegBody.Transform(new Matrix4(new Vector3(0, 0, height)));
        legTemplate.Mesh.Closest(DetailLevels.LowDetail).Bodies.Add(topLegBody);
      }
      legTemplate.Mesh.Rebuild();

      // First leg
      Part leg1 = (legTemplate.Copy() as Part);
      // The first leg starts where the beam starts, at _minLimit minus the half carriage start
      // length.
      Matrix4 dl = leg1.Transform.GlobalMatrix;
      dl.Translate(0, carVirt_x, 0);
      leg1.Transform.GlobalMatrix = dl;
      leg1.Name = ControllerResource.LEG + "1";
      legs.Add(leg1);

      // With 2 legs this loop does not run, and only the first and last leg exist.
      for (int i = 1; i < noOfLegs - 1; ++i)
      {
        Part l = (legTemplate.Copy() as Part);
        dl = l.Transform.GlobalMatrix;
        // Middle legs step by the spacing, centered by half a leg width. Example: _minLimit 0 and
        // spacing 7.1 put leg 2 at -0.93532 + 7.1 - 0.525 = 5.63968.
        dl.Translate(0, carVirt_x + i * legDistr - (LEG_WIDTH / 2), 0);
        l.Transform.GlobalMatrix = dl;
        l.Name = ControllerResource.LEG + (i + 1).ToString();
        legs.Add(l);
      }

      // Last leg
      Part leg2 = (legTemplate.Copy() as Part);
      dl = leg2.Transform.GlobalMatrix;
      // The last leg is placed from _maxLimit, not from the spacing, so it lines up with the end
      // module in BuildRod.
      dl.Translate(0, (_maxLimit + HALF_CARRIAGE_STOP_LENGTH - END_MODULE_LENGTH + DIST_LEG_TO_END), 0);
      leg2.Transform.GlobalMatrix = dl;
      leg2.Name = ControllerResource.LEG + (legs.Count + 1).ToString();
      legs.Add(leg2);

      // Only the copies are kept; the templates are deleted.
      legTemplate.Delete();
      upperLeg.Delete();
      return legs.ToArray();
    }

    /// <summary>
    /// Builds the beam as a single part. The start module is moved to the beam start, middle
    /// modules are cloned into its mesh at 0.4 m steps, and the side-specific end module is cloned
    /// in at the end. Example: length 8.0 leaves 8.0 - 3.84 = 4.16, which needs ceil(10.4) = 11
    /// middle modules.
    /// </summary>
    private Part BuildRod(double length, double height)
    {
      // Start and middle modules depend only on mounting; the end module also depends on the
      // cabinet side.
      Part startLink = Part.Load(_geoMountingPath + @"\StartBeam_" + _mounting_text + @"Version.rsgfx");
      Part midLink = Part.Load(_geoMountingPath + @"\MidBeam_" + _mounting_text + @"Version.rsgfx");
      Part endLink = Part.Load(_geoMountingSidePath + string.Format(@"\EndBeam_{0}Version_Irc{1}.rsgfx", _mounting_text, _side_text));

      // Carriage moves relatively to the movegroup
      double carVirt_x = _minLimit - HALF_CARRIAGE_START_LENGTH;

      // Start link
      startLink.Mesh.Closest(DetailLevels.LowDetail).Transform(new Matrix4(new Vector3(0, carVirt_x, height)));

      // Number of intermidate modules
      double restLength = length - START_MODULE_LENGTH - END_MODULE_LENGTH;
      // A remainder of zero or below gives no middle modules.
      int numberOfIntermidatedModules = (int)Math.Ceiling(restLength / INTERMIDATE_MODULE_LENGTH);

      double midLink_pos = 0;
      for (int i = 0; i < numberOfIntermidatedModules; i++)
      {
        foreach (var midLinkBody in midLink.Mesh.Closest(DetailLevels.LowDetail).Bodies)
        {
          var mid = midLinkBody.Clone();
          mid.Transform(new Matrix4(new Vector3(0, carVirt_x + START_MODULE_LENGTH + i * INTERMIDATE_MODULE_LENGTH, height)));
          startLink.Mesh.Closest(DetailLevels.LowDetail).Bodies.Add(mid);
          midLink_pos = carVirt_x + (START_MODULE_LENGTH) + ((i + 1) * INTERMIDATE_MODULE_LENGTH);
        }
        restLength -= INTERMIDATE_MODULE_LENGTH;
      }


      // The end module is placed from _maxLimit, matching the last leg, whatever the middle
      // modules reached.
      midLink_pos = _maxLimit + HALF_CARRIAGE_STOP_LENGTH - END_MODULE_LENGTH;
      foreach (var endLinkBody in endLink.Mesh.Closest(DetailLevels.LowDetail).Bodies)
      {
        var endLinkTemp = endLinkBody.Clone();
        endLinkTemp.Transform(new Matrix4(new Vector3(0, midLink_pos, height)));
        startLink.Mesh.Closest(DetailLevels.LowDetail).Bodies.Add(endLinkTemp);
      }

      // Rebuild follows the body additions so the merged mesh takes effect.
      startLink.Mesh.Rebuild();

      midLink.Delete();
      endLink.Delete();

      return startLink;
    }

    /// <summary>
    /// Loads the carriage for the current mounting and side, and lifts it to the beam height.
    /// </summary>
    private Part BuildLink1(double heigth)
    {
      Part link = Part.Load(_geoMountingSidePath + @"\Carriage_" + _mounting_text + @"Version_Irc" + _side_text + @".rsgfx");
      // move link in z direction
      Matrix4 lm = link.Transform.GlobalMatrix;
      lm.Translate(0, 0, heigth);
      link.Transform.GlobalMatrix = lm;
      return link;
    }

    /// <summary>
    /// Writes either the controller base frame or the first task's frame. It then writes gravity,
    /// and optionally J1 limits. NeedRestart is raised when any controller write reports that it
    /// changed something.
    /// </summary>
    private async Task UpdateController(bool updateLimits, Matrix4 baseframe, bool updateTaskFrame)
    {
      bool baseFrameRestart = false;
      // When aligning with the task frame, the base frame goes to the first task's frame instead.
      // The controller base frame is left alone and baseFrameRestart stays false.
      if(!updateTaskFrame)
      {
        baseFrameRestart = await UpdateBaseFrame(baseframe);
      }
      else
      {
        UpdateControllerTaskFrame(baseframe);
      }

      // Gravity is written whichever frame was updated.
      bool gravityRestart = await UpdateGravityParameters();
      bool limitsRestart = (updateLimits) ? await UpdateControllerLimits() : false;
      if (!updateTaskFrame)
      {
        _mechanism.Transform.GlobalMatrix = Matrix4.Identity;  // during add on onfiguration mechanism is applied with controller base frame
                                                               // for simulation do not double the base frame transformation
        Station.UpdateGraphics(true);
      }
      // Non-short-circuit OR; all three flags are already computed at this point.
      if (baseFrameRestart | gravityRestart | limitsRestart)
      {
        this.NeedRestart = true;  // notify caller we need restart controller for change to take effect
      }
    }

    /// <summary>
    /// Returns true only when the stored base frame differs from the new one and a write was
    /// issued. The mechanical unit API is used when the unit is known; otherwise the pose goes
    /// straight over the controller connection. An empty unit name writes nothing.
    /// </summary>
    private async Task<bool> UpdateBaseFrame(Matrix4 baseframe)
    {
      var restart = false;

      Vector3 currentBaseFrameTranslation = _configData.GetMechUnitPosition(_mechUnitName); // in mm
      Quaternion currentBaseFrameRotation = _configData.GetMechUnitOrientation(_mechUnitName);
      var currentBaseFrame = new Matrix4(currentBaseFrameTranslation, currentBaseFrameRotation);
      // An unchanged frame skips the write and needs no restart.
      if (!currentBaseFrame.AlmostEquals(baseframe)) // Update if changed
      {
        RsMechanicalUnit mechunit;
        if (_ctrl.MechanicalUnits.TryGetMechanicalUnit(_mechUnitName, out mechunit))
        {
          await ApiServices.Controller.SetBaseFrame(mechunit, baseframe, false);
          restart = true;
        }
        else
        {
          // Fallback when the unit is not in the mechanical-unit list but a name is set.
          if (!string.IsNullOrEmpty(_mechUnitName))
          {
            RobTypePose newBaseFramePose = new RobTypePose();
            newBaseFramePose.trans.x = (float)baseframe.t.x; // in mm
            newBaseFramePose.trans.y = (float)baseframe.t.y;
            newBaseFramePose.trans.z = (float)baseframe.t.z;
            newBaseFramePose.rot.q1 = (float)baseframe.Quaternion.q1;
            newBaseFramePose.rot.q2 = (float)baseframe.Quaternion.q2;
            newBaseFramePose.rot.q3 = (float)baseframe.Quaternion.q3;
            newBaseFramePose.rot.q4 = (float)baseframe.Quaternion.q4;
            await _ctrl.GetControllerConnection().Motion.SetBaseFrame(_mechUnitName, newBaseFramePose); // may throw VControllerException
            restart = true;
          }
        }
      }
      return restart;
    }

    /// <summary>
    /// For each calibration pose index i, finds the components whose parent joint is i. It
    /// expresses the pose in that component's local frame by multiplying by the inverse of its
    /// transform. With the single pose from BuildToploader, only children of J1 are set. Nothing
    /// happens if the mechanism or its definition is missing.
    /// </summary>
    void CalculateAndSetCalibrationPosition(Matrix4[] calibPoses)
    {
      if (_mechanism == null)
      {
        return;
      }

      var md = _mechanism.GetDefinition() as MechanismDef;

      if (md == null)
      {
        return;
      }

      var fwdKin = md.ForwardKinematics;
      for (int i = 0; i < calibPoses.Length; ++i)
      {
        for (int j = 0; j < _mechanism.GraphicComponents.Count; ++j)
        {
          int jmi = -1;
          if (fwdKin.GetParentJoint(j, out jmi) && jmi == i)
          {
            // InvertRigid assumes the transform is rotation plus translation only.
            var inv = _mechanism.GraphicComponents[j].Transform.Matrix;
            inv.InvertRigid();
            var calpos = inv * calibPoses[i];
            MechanismHelper.SetCalibrationPosition(_mechanism, jmi, calpos);
          }
        }
      }
    }

    /// <summary>
    /// Only the first task is updated.
    /// </summary>
    void UpdateControllerTaskFrame(Matrix4 baseframe)
    {
      if (_ctrl != null && _ctrl.Tasks[0] != null)
      {
        _ctrl.SetTaskFrameTransform(_ctrl.Tasks[0], baseframe);
      }
    }

    /// <summary>
    /// Writes gravity alpha, beta and gamma rotation to the robot entry of the MOC configuration
    /// while holding configuration mastership. Alpha is π for inverted and π/2 for side mounting,
    /// beta is 0, and gamma is -π/2. Returns true only when a robot name was found and all writes
    /// finished; failures are logged and return false.
    /// </summary>
    async Task<bool> UpdateGravityParameters()
    {
      bool restart = false;
      try
      {
        double gravity_alpha_full = (_mounting == MOUNTING.INVERTED) ? Math.PI : Math.PI / 2;
        double gravity_beta_full = 0;
        double gamma_rotation_full = -(Math.PI / 2);

        // Invariant culture keeps the decimal point as '.' whatever the user's locale.
        string gravity_alpha = Convert.ToString(gravity_alpha_full, CultureInfo.InvariantCulture);
        string gravity_beta = Convert.ToString(gravity_beta_full, CultureInfo.InvariantCulture);
        string gravity_rotation = Convert.ToString(gamma_rotation_full, CultureInfo.InvariantCulture);
        string robotName = _configData.GetRobotOrSingleName(_mechUnitName);
        // With no robot entry for the unit, nothing is written.
        if (!string.IsNullOrEmpty(robotName))
        {
          RobControllerConnection conn = _ctrl.GetControllerConnection();
          await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Configuration, async () =>
          {
            await conn.Configuration.SetAttributeValue("MOC", "ROBOT", robotName, "gravity_alpha", gravity_alpha);
            await conn.Configuration.SetAttributeValue("MOC", "ROBOT", robotName, "gravity_beta", gravity_beta);
            await conn.Configuration.SetAttributeValue("MOC", "ROBOT", robotName, "gamma_rotation", gravity_rotation);
          });
          restart = true;
        }
      }
      catch (Exception ex)
      {
        ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
      }
      return restart;
    }

    /// <summary>
    /// Writes the J1 limits to the first arm of the unit in the MOC configuration, along with outer
    /// bounds 0.1 wider. Example: limits -2 and 8 give -2.1, 8.1, -2 and 8. A unit with no arms
    /// writes nothing and returns false; exceptions are logged and also return false.
    /// </summary>
    private async Task<bool> UpdateControllerLimits()
    {
      bool restart = false;

      // 0.1 added to avoid 2nd value being own width smaller.
      // RAPID property EventData upper_joint_bound_max gives the value not allowed to be reached.
      string maxUpperBound = Convert.ToString(_maxLimit + 0.1, CultureInfo.InvariantCulture);
      string minLowerBound = Convert.ToString(_minLimit - 0.1, CultureInfo.InvariantCulture);
      string upperBound = Convert.ToString(_maxLimit, CultureInfo.InvariantCulture);
      string lowerBound = Convert.ToString(_minLimit, CultureInfo.InvariantCulture);

      try
      {
        RobControllerConnection conn = _ctrl.GetControllerConnection();
        VcConfigurationData ctrlConfigData = VcManager.GetConfigData(_ctrl);
        string[] arms = ctrlConfigData.GetMechUnitArms(_mechUnitName);
        // Only arms[0] is updated, which is the linear axis arm for this unit.
        if(arms.Length > 0)
        {
          await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Configuration, async () =>
          {
            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[0], "upper_joint_bound_max", maxUpperBound);
            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[0], "lower_joint_bound_min", minLowerBound);
            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[0], "upper_joint_bound", upperBound);
            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[0], "lower_joint_bound", lowerBound);
          });
          restart = true;
        }
      }
      catch (Exception ex)
      {
        ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
      }
      return restart;
    }

    /// <summary>
    /// Keeps the leg count at the recommended value whenever the length changes. Example: 10.0 +
    /// 1.8 = 11.8 gives ceil(1.475) + 1 = 3 legs and a spacing of 5.9.
    /// </summary>
    private void numericUpDownLength_ValueChanged(object sender, EventArgs e)
    {
      double length = (double)(numericUpDownLength.Value) + START_STOP_LENGTH;
      numericUpDownNoOfLegs.Value = System.Math.Ceiling(length / RECOMMENDED_LEG_DISTR) + 1;
      CalculateLegDistribution(length, (int)numericUpDownNoOfLegs.Value);
    }

    /// <summary>
    /// Same recalculation as numericUpDownLength_ValueChanged.
    /// </summary>
    private void numericUpDownLength_Validated(object sender, EventArgs e)
    {
      double length = (double)(numericUpDownLength.Value) + START_STOP_LENGTH;
      numericUpDownNoOfLegs.Value = System.Math.Ceiling(length / RECOMMENDED_LEG_DISTR) + 1;
      CalculateLegDistribution(length, (int)numericUpDownNoOfLegs.Value);
    }

    /// <summary>
    /// Both mounting handlers read the ceiling button, so either event gives the same result.
    /// </summary>
    private void radioButtonSideMounted_CheckedChanged(object sender, EventArgs e)
    {
      _mounting = (radioButtonCeilingMounted.Checked) ? MOUNTING.INVERTED : MOUNTING.SIDE;
    }

    private void radioButtonCeilingMounted_CheckedChanged(object sender, EventArgs e)
    {
      _mounting = (radioButtonCeilingMounted.Checked) ? MOUNTING.INVERTED : MOUNTING.SIDE;
    }

    /// <summary>
    /// Both cabinet handlers read the left button, so either event gives the same result.
    /// </summary>
    private void radioButtonCabinetRightLeg_CheckedChanged(object sender, EventArgs e)
    {
      _cabinetPosition = (radioButtonCabinetLeftLeg.Checked) ? CABINET_POSITION.LEFT : CABINET_POSITION.RIGHT;
    }

    private void radioButtonCabinetLeftLeg_CheckedChanged(object sender, EventArgs e)
    {
      _cabinetPosition = (radioButtonCabinetLeftLeg.Checked) ? CABINET_POSITION.LEFT : CABINET_POSITION.RIGHT;
    }

    /// <summary>
    /// A manual leg count change only recolors the spacing; it does not change the length.
    /// </summary>
    private void numericUpDownNoOfLegs_ValueChanged(object sender, EventArgs e)
    {
      CalculateLegDistribution((double)(numericUpDownLength.Value) + START_STOP_LENGTH, (int)numericUpDownNoOfLegs.Value);
    }

    /// <summary>
    /// OK requires all three validated boxes to be valid; the zero-position box is not part of this
    /// check.
    /// </summary>
    private void IsValidChanged(object sender, EventArgs e)
    {
      buttonOK.Enabled = numericUpDownHeight.IsValid && numericUpDownLength.IsValid && numericUpDownNoOfLegs.IsValid;
    }

    /// <summary>
    /// Flags a zero position beyond the length, which would give a negative J1 upper limit in
    /// Execute. The error is only shown; OK stays enabled. Because this shares errorProvider1 with
    /// the leg spacing, a clear from either side removes both errors.
    /// </summary>
    private void numericTextBoxCalibPosition_ValueChanged(object sender, EventArgs e)
    {
      if (numericTextBoxJoint1ZeroPosition.Value > numericUpDownLength.Value)
      {
        errorProvider1.SetError(numericTextBoxJoint1ZeroPosition, ControllerResource.CALIB_POS_EXCEEDED_LENGTH);
      }
      else
      {
        errorProvider1.Clear();
      }
    }
  }
}
