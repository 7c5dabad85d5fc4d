/*
 * Dialog for editing the calibration frame of one joint of a mechanism. When it opens, it saves
 * the current joint values, moves the mechanism to its home position and loads the chosen joint's
 * calibration frame into the position and orientation controls. Closing the dialog restores the
 * saved joint values, whether it was applied or cancelled. Apply builds a transform from the
 * edited values and writes it inside a single undo step. For gantry robots a combo box picks one
 * of the unit's joints; otherwise the first joint is used.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.GUISupport;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.Math;
using RobotStudio.API.Internal;

namespace ValleTia.Controller
{
    public class EditCalibrationPosition : System.Windows.Forms.Form
    {
        #region Attributes

        private ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl orientationControl1;
        private ABB.Robotics.RobotStudio.Stations.Forms.PositionControl positionControl1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label3;

        private readonly ABB.Robotics.RobotStudio.Stations.Mechanism _mechanism;
        private readonly MechUnitInfo _mechUnit;
        private System.Windows.Forms.ErrorProvider _errorProviderValidation;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Captured in Init before the mechanism moves home, and restored in OnClosed.
        /// </summary>
        private double[] _oldJointValues;
        /// <summary>
        /// Set again in the constructor so that it is true only for gantry robots, which choose a
        /// joint from the combo box.
        /// </summary>
        private readonly bool _multiBaseFrames = true;

        #endregion

        #region Methods

        internal EditCalibrationPosition(ABB.Robotics.RobotStudio.Stations.Mechanism mech, MechUnitInfo mu)
        {
            InitializeComponent();
            _mechUnit = mu;
            _mechanism = mech;
            // Init runs last because it reads the mechanism and the unit set just above.
            _multiBaseFrames = _mechUnit.type == MechanicalUnitType.GantryRobot;
            Init();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditCalibrationPosition));
            this._errorProviderValidation = new System.Windows.Forms.ErrorProvider(this.components);
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonApply = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.orientationControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl();
            this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
            ((System.ComponentModel.ISupportInitialize)(this._errorProviderValidation)).BeginInit();
            this.SuspendLayout();
            // 
            // _errorProviderValidation
            // 
            this._errorProviderValidation.ContainerControl = this;
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonApply
            // 
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // orientationControl1
            // 
            resources.ApplyResources(this.orientationControl1, "orientationControl1");
            this.orientationControl1.EnableModeChange = true;
            this.orientationControl1.ErrorProviderControl = this._errorProviderValidation;
            this.orientationControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Angle;
            this.orientationControl1.Name = "orientationControl1";
            this.orientationControl1.NumTextBoxes = 3;
            this.orientationControl1.PositionControl = this.positionControl1;
            this.orientationControl1.QuaternionMode = false;
            this.orientationControl1.ReadOnly = false;
            this.orientationControl1.ShowLabel = true;
            this.orientationControl1.VerticalLayout = false;
            this.orientationControl1.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
            // 
            // positionControl1
            // 
            resources.ApplyResources(this.positionControl1, "positionControl1");
            this.positionControl1.ErrorProviderControl = this._errorProviderValidation;
            this.positionControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
            this.positionControl1.Name = "positionControl1";
            this.positionControl1.NumTextBoxes = 3;
            this.positionControl1.OrientationControl = this.orientationControl1;
            this.positionControl1.ReadOnly = false;
            this.positionControl1.RefCoordSys = null;
            this.positionControl1.ShowLabel = true;
            this.positionControl1.VerticalLayout = false;
            this.positionControl1.IsValidChanged += new System.EventHandler(this.positionOrientation_IsValidChanged);
            // 
            // EditCalibrationPosition
            // 
            this.AcceptButton = this.buttonApply;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ControlBox = false;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.orientationControl1);
            this.Controls.Add(this.positionControl1);
            this.Name = "EditCalibrationPosition";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._errorProviderValidation)).EndInit();
            this.ResumeLayout(false);

        }

        
        #endregion

        #region Event handlers

        /// <summary>
        /// The form stays disabled while the mechanism moves home asynchronously, so nothing can be
        /// edited before the values are loaded; any failure is logged and the dialog is closed.
        /// </summary>
        private async void Init()
        {
            this.Enabled = false;
            try
            {                                         
                _oldJointValues = _mechanism.GetJointValues();
                double[] stationZeroPos = _mechanism.GetHomePosition();
                await _mechanism.SetJointValuesAsync(stationZeroPos, false);                              
                if (_multiBaseFrames)
                {
                    for (int i = 0; i < _mechUnit.jointIndex.Length; i++)
                    {
                        // Entries show one-based joint numbers: joint indices {0, 2} appear as
                        // "J1" and "J3", and the combo position maps back into jointIndex.
                        comboBox1.Items.Add(string.Format("J{0}", (_mechUnit.jointIndex[i] + 1).ToString()));
                    }
                    // Selecting the first entry raises SelectedIndexChanged, which loads that
                    // joint's frame.
                    comboBox1.SelectedIndex = 0;
                
                }
                else
                {
                    comboBox1.Visible = false;
                    label3.Visible = false;

                    UpdateSpatialControls(0);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
                Close();
            }
            finally
            {
                this.Enabled = true;
            }
        }

        protected override async void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            try
            {
                // Restores the pose saved in Init once the dialog has closed, after either Apply
                // or Cancel.
                await _mechanism.SetJointValuesAsync(_oldJointValues, false);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            int index = 0;
            if (_multiBaseFrames)
            {
                index = comboBox1.SelectedIndex;                
            }

            // Starting from identity, the orientation is applied from ZYX Euler angles and the
            // typed position becomes the translation.
            Matrix4 ms = Matrix4.Identity;
            ms.EulerZYX = orientationControl1.Value;
            ms.Translation = positionControl1.Value;

            // Grouping the change lets a single undo revert it; the step is closed in finally even
            // when the call throws.
            Project.UndoContext.BeginUndoStep();
            try
            {
                _mechanism.SetCalibrationPosition(_mechUnit.jointIndex[index], ms);
            }
            catch (Exception)
            {
                ShellTaskDialog.ShowErrorMessage(ControllerResource.CALIBRATION_FAILED);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateSpatialControls(comboBox1.SelectedIndex);
        }

        #endregion

        #region Methods

        private void UpdateSpatialControls(int jointindex)
        {
            try
            {                                        
                // The frame is read in mechanism coordinates; if the lookup throws, the controls
                // keep the values they already showed.
                Matrix4 positionMatrix = _mechanism.GetCalibrationPositionInMechanismCoords(_mechUnit.jointIndex[jointindex]);
                positionControl1.Value = positionMatrix.Translation;
                orientationControl1.Value = positionMatrix.EulerZYX;
            }
            catch (Exception)
            {
                
            }
        }

        #endregion

        private void positionOrientation_IsValidChanged(object sender, System.EventArgs e)
        {
            // Apply is enabled only while both the position and the orientation controls hold
            // valid input.
            buttonApply.Enabled = positionControl1.IsValid && orientationControl1.IsValid;
        }
    }
}
