/*
 * A Windows Forms panel that lets the user pick one of the active station's IRC5 controllers and
 * then read and drive its operating mode and motor or emergency-stop state through the ILgVCHelper
 * that StationVCManager returns for it. On load it fills the system combo box and subscribes to
 * project and StationVCManager events; those events keep the list and the selected controller in
 * step and call UpdateModeSession and UpdateStateSession for the selected controller.
 * UpdateModeSession sets which mode radio is checked, and UpdateStateSession then reads that check
 * to choose the caption of the single multi-use button. The button's click handler chooses its
 * action by comparing that caption with resource strings.
 */
namespace ValleTia.Controller
{
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Stations;
    using Interop.LgVCHelper;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Compact control panel for one selected controller; all controller calls go through the
    /// helper looked up per call from StationVCManager rather than a cached reference.
    /// </summary>
    public class VCPanelSmall : UserControl
    {
        /// <summary>
        /// True while UpdateModeSession sets radio Checked values from the controller, so
        /// RadioButton_CheckedChanged does not send those changes back to the controller as mode
        /// commands.
        /// </summary>
        private bool m_lockEventChange;
        /// <summary>
        /// The controller whose events are acted on; null means no selection, and then the mode
        /// group and button are disabled.
        /// </summary>
        private RsIrc5Controller selectedController;
        private IContainer components;
        private RadioButton m_radioButtonModeManualFullSpeed;
        private Button m_buttonMultiUse;
        private RadioButton m_radioButtonModeManual;
        private GroupBox m_groupBoxOperationMode;
        private RadioButton m_radioButtonModeAuto;
        private ComboBox comboBoxSystem;

        /// <summary>
        /// Setting this is the single entry point for changing the selection, used by the combo
        /// box, project changes and controller removal.
        /// </summary>
        public RsIrc5Controller Controller
        {
            get
            {
                return this.selectedController;
            }
            set
            {
                if (value != this.selectedController)
                {
                    this.selectedController = value;
                    this.comboBoxSystem.SelectedItem = value;
                    this.m_groupBoxOperationMode.Enabled = this.m_buttonMultiUse.Enabled = this.selectedController != null;
                    // Clearing to null leaves the radio checks and button caption as they were,
                    // but the disabled group and button stop them from being used.
                    if (this.selectedController != null)
                    {
                        // Mode must be refreshed before state, because UpdateStateSession picks
                        // the button caption from whether the Auto radio is checked.
                        this.UpdateModeSession();
                        this.UpdateStateSession();
                    }
                }
            }
        }

        public VCPanelSmall()
        {
            this.InitializeComponent();
            // The designer resource may set a caption; clearing it means the click handler matches
            // no action until UpdateStateSession writes one.
            this.m_buttonMultiUse.Text = string.Empty;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.Controller = this.comboBoxSystem.SelectedItem as RsIrc5Controller;
        }

        /// <summary>
        /// Removes the mode, state and helper-state handlers here as well as in OnHandleDestroyed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            StationVCManager.ControllerHelperStateChangeEvent -= new ControllerHelperStateChangedEventHandler(this.StationVCManager_ControllerHelperStateChangeEvent);
            StationVCManager.ControllerModeChangeEvent -= new ControllerModeChangeEventHandler(this.StationVCManager_ControllerModeChangeEvent);
            StationVCManager.ControllerStateChangeEvent -= new ControllerStateChangeEventHandler(this.StationVCManager_ControllerStateChangeEvent);
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: all three mode radios share RadioButton_CheckedChanged, and the list
        /// box is a drop-down list so only listed controllers can be chosen.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VCPanelSmall));
            this.m_radioButtonModeManualFullSpeed = new RadioButton();
            this.m_buttonMultiUse = new Button();
            this.m_radioButtonModeManual = new RadioButton();
            this.m_groupBoxOperationMode = new GroupBox();
            this.m_radioButtonModeAuto = new RadioButton();
            this.comboBoxSystem = new ComboBox();
            this.m_groupBoxOperationMode.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(this.m_radioButtonModeManualFullSpeed, "m_radioButtonModeManualFullSpeed");
            this.m_radioButtonModeManualFullSpeed.Name = "m_radioButtonModeManualFullSpeed";
            this.m_radioButtonModeManualFullSpeed.UseVisualStyleBackColor = true;
            this.m_radioButtonModeManualFullSpeed.CheckedChanged += new EventHandler(this.RadioButton_CheckedChanged);
            resources.ApplyResources(this.m_buttonMultiUse, "m_buttonMultiUse");
            this.m_buttonMultiUse.Name = "m_buttonMultiUse";
            this.m_buttonMultiUse.UseVisualStyleBackColor = true;
            this.m_buttonMultiUse.Click += new EventHandler(this.m_buttonMultiUse_Click);
            resources.ApplyResources(this.m_radioButtonModeManual, "m_radioButtonModeManual");
            this.m_radioButtonModeManual.Name = "m_radioButtonModeManual";
            this.m_radioButtonModeManual.UseVisualStyleBackColor = true;
            this.m_radioButtonModeManual.CheckedChanged += new EventHandler(this.RadioButton_CheckedChanged);
            resources.ApplyResources(this.m_groupBoxOperationMode, "m_groupBoxOperationMode");
            this.m_groupBoxOperationMode.Controls.Add(this.m_radioButtonModeManualFullSpeed);
            this.m_groupBoxOperationMode.Controls.Add(this.m_radioButtonModeManual);
            this.m_groupBoxOperationMode.Controls.Add(this.m_radioButtonModeAuto);
            this.m_groupBoxOperationMode.Name = "m_groupBoxOperationMode";
            this.m_groupBoxOperationMode.TabStop = false;
            resources.ApplyResources(this.m_radioButtonModeAuto, "m_radioButtonModeAuto");
            this.m_radioButtonModeAuto.Name = "m_radioButtonModeAuto";
            this.m_radioButtonModeAuto.TabStop = true;
            this.m_radioButtonModeAuto.UseVisualStyleBackColor = true;
            this.m_radioButtonModeAuto.CheckedChanged += new EventHandler(this.RadioButton_CheckedChanged);
            resources.ApplyResources(this.comboBoxSystem, "comboBoxSystem");
            this.comboBoxSystem.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxSystem.FormattingEnabled = true;
            this.comboBoxSystem.Name = "comboBoxSystem";
            this.comboBoxSystem.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            base.AutoScaleMode = AutoScaleMode.Inherit;
            base.Controls.Add(this.comboBoxSystem);
            base.Controls.Add(this.m_buttonMultiUse);
            base.Controls.Add(this.m_groupBoxOperationMode);
            base.MaximumSize = new Size(250, 0x97);
            base.MinimumSize = new Size(150, 0x97);
            base.Name = "VCPanelSmall";
            resources.ApplyResources(this, "$this");
            base.Load += new EventHandler(this.ControllerControlPanel_Load);
            this.m_groupBoxOperationMode.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// The action depends entirely on the caption set by UpdateStateSession, so any new caption
        /// there needs a matching branch here. For example, in EStop the caption is
        /// EmergencyStopReset and a click calls SetEmergencyStop(0); in the On state outside Auto
        /// it is DeviceRelease and a click turns motors off.
        /// </summary>
        private void m_buttonMultiUse_Click(object sender, EventArgs e)
        {
            ILgVCHelper vCHelper = StationVCManager.GetVCHelper(this.selectedController);
            if (this.m_buttonMultiUse.Text == ControllerResource.EmergencyStopReset)
            {
                vCHelper.SetEmergencyStop(0);
            }
            else if (this.m_buttonMultiUse.Text == ControllerResource.PushMotorsButton)
            {
                vCHelper.SetMotorsOn(1);
            }
            else if (this.m_buttonMultiUse.Text == ControllerResource.DeviceRelease)
            {
                vCHelper.SetMotorsOn(0);
            }
            else if (this.m_buttonMultiUse.Text == ControllerResource.DeviceEnable)
            {
                vCHelper.SetMotorsOn(1);
            }
        }

        /// <summary>
        /// The list is filled only on the first Load; after that, project changes and the
        /// controller added or removed events keep it current.
        /// </summary>
        private void ControllerControlPanel_Load(object sender, EventArgs e)
        {
            Station station = ABB.Robotics.RobotStudio.Project.ActiveProject as Station;
            if (station != null)
            {
                this.comboBoxSystem.Items.AddRange(station.Irc5Controllers.ToArray());
            }
            ABB.Robotics.RobotStudio.Project.ActiveProjectChanged += new EventHandler(this.Project_ActiveProjectChanged);
            StationVCManager.ControllerAddedEvent += new ControllerAddedToManagerEventHandler(this.StationVCManager_ControllerAddedEvent);
            StationVCManager.ControllerRemovedEvent += new ControllerRemovedFromManagerEventHandler(this.StationVCManager_ControllerRemovedEvent);
            StationVCManager.ControllerHelperStateChangeEvent += new ControllerHelperStateChangedEventHandler(this.StationVCManager_ControllerHelperStateChangeEvent);
            StationVCManager.ControllerModeChangeEvent += new ControllerModeChangeEventHandler(this.StationVCManager_ControllerModeChangeEvent);
            StationVCManager.ControllerStateChangeEvent += new ControllerStateChangeEventHandler(this.StationVCManager_ControllerStateChangeEvent);
        }

        /// <summary>
        /// Unsubscribes from the static events so that the manager and project no longer hold this
        /// control once its window handle is gone.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            ABB.Robotics.RobotStudio.Project.ActiveProjectChanged -= new EventHandler(this.Project_ActiveProjectChanged);
            StationVCManager.ControllerAddedEvent -= new ControllerAddedToManagerEventHandler(this.StationVCManager_ControllerAddedEvent);
            StationVCManager.ControllerRemovedEvent -= new ControllerRemovedFromManagerEventHandler(this.StationVCManager_ControllerRemovedEvent);
            StationVCManager.ControllerHelperStateChangeEvent -= new ControllerHelperStateChangedEventHandler(this.StationVCManager_ControllerHelperStateChangeEvent);
            StationVCManager.ControllerModeChangeEvent -= new ControllerModeChangeEventHandler(this.StationVCManager_ControllerModeChangeEvent);
            StationVCManager.ControllerStateChangeEvent -= new ControllerStateChangeEventHandler(this.StationVCManager_ControllerStateChangeEvent);
        }

        /// <summary>
        /// Clears the selection before clearing the list, so the mode group and button are disabled
        /// before the items go away; with no station, the combo box is disabled until a station
        /// becomes active.
        /// </summary>
        private void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            this.Controller = null;
            this.comboBoxSystem.Items.Clear();
            Station project = ABB.Robotics.RobotStudio.Project.ActiveProject as Station;
            if (project != null)
            {
                this.comboBoxSystem.Enabled = true;
                this.comboBoxSystem.Items.AddRange(project.Irc5Controllers.ToArray());
            }
            else
            {
                this.comboBoxSystem.Enabled = false;
            }
        }

        /// <summary>
        /// CheckedChanged fires for both the radio being unchecked and the one being checked; only
        /// the checked one sends a mode, so each user switch gives exactly one SetModeSelector
        /// call.
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.m_lockEventChange && !(this.selectedController == null))
            {
                RadioButton button = sender as RadioButton;
                if ((button != null) && button.Checked)
                {
                    ILgVCHelper vCHelper = StationVCManager.GetVCHelper(this.selectedController);
                    if (this.m_radioButtonModeAuto == sender)
                    {
                        vCHelper.SetModeSelector(LgVCMode.LgVCMode_Auto);
                    }
                    else if (this.m_radioButtonModeManual == sender)
                    {
                        vCHelper.SetModeSelector(LgVCMode.LgVCMode_Man);
                    }
                    else if (this.m_radioButtonModeManualFullSpeed == sender)
                    {
                        vCHelper.SetModeSelector(LgVCMode.LgVCMode_Man_FullSpd);
                    }
                }
            }
        }

        /// <summary>
        /// Plain string equality on SystemPath, so the paths must match exactly, case included.
        /// </summary>
        private bool IsSelectedController(string systemPath)
        {
            if (this.selectedController == null)
            {
                return false;
            }
            return (systemPath == this.selectedController.SystemPath);
        }

        /// <summary>
        /// The Contains check keeps the list free of duplicates when the controller was already
        /// added from the station on Load.
        /// </summary>
        private void StationVCManager_ControllerAddedEvent(string systemPath)
        {
            RsIrc5Controller controllerFromSystemPath = StationVCManager.GetControllerFromSystemPath(systemPath);
            if ((controllerFromSystemPath != null) && !this.comboBoxSystem.Items.Contains(controllerFromSystemPath))
            {
                this.comboBoxSystem.Items.Add(controllerFromSystemPath);
            }
        }

        /// <summary>
        /// A helper-state change can connect or disconnect the controller, which affects both the
        /// mode radios and the button, so both refresh in the usual order.
        /// </summary>
        private void StationVCManager_ControllerHelperStateChangeEvent(string systemPath, LgVCHelperState controllerState)
        {
            if (this.IsSelectedController(systemPath))
            {
                this.UpdateModeSession();
                this.UpdateStateSession();
            }
        }

        /// <summary>
        /// Only the radios refresh here; the button caption, which depends on the Auto check, stays
        /// as it was until the next state or helper-state event.
        /// </summary>
        private void StationVCManager_ControllerModeChangeEvent(string systemPath, LgVCMode mode)
        {
            if (this.IsSelectedController(systemPath))
            {
                this.UpdateModeSession();
            }
        }

        /// <summary>
        /// Unlike IsSelectedController, this comparison ignores case, so the selection is cleared
        /// even if the path differs only in letter case.
        /// </summary>
        private void StationVCManager_ControllerRemovedEvent(string systemPath)
        {
            RsIrc5Controller controllerFromSystemPath = StationVCManager.GetControllerFromSystemPath(systemPath);
            if ((controllerFromSystemPath != null) && this.comboBoxSystem.Items.Contains(controllerFromSystemPath))
            {
                this.comboBoxSystem.Items.Remove(controllerFromSystemPath);
            }
            if ((this.selectedController != null) && (0 == string.Compare(this.selectedController.SystemPath, systemPath, true)))
            {
                this.Controller = null;
            }
        }

        private void StationVCManager_ControllerStateChangeEvent(string systemPath, LgVCState state)
        {
            if (this.IsSelectedController(systemPath))
            {
                this.UpdateStateSession();
            }
        }

        /// <summary>
        /// All radios stay disabled unless the helper is connected or updating. Once connected,
        /// Manual is always enabled, while Auto and full speed exclude each other: from Auto the
        /// user must go through Manual before choosing full speed.
        /// </summary>
        private void UpdateModeSession()
        {
            if (this.selectedController != null)
            {
                ILgVCHelper vCHelper = StationVCManager.GetVCHelper(this.selectedController);
                bool connectedOrUpdating = (vCHelper.ControllerState == LgVCHelperState.LgVCHelperState_Connected) || (vCHelper.ControllerState == LgVCHelperState.LgVCHelperState_UpdateInProgress);
                if (!connectedOrUpdating)
                {
                    this.m_radioButtonModeAuto.Enabled = this.m_radioButtonModeManual.Enabled = this.m_radioButtonModeManualFullSpeed.Enabled = false;
                }
                else
                {
                    // Setting Checked below raises CheckedChanged; the lock keeps that from being
                    // sent back as a SetModeSelector command.
                    this.m_lockEventChange = true;
                    LgVCMode controllerMode = vCHelper.GetControllerMode();
                    switch (controllerMode)
                    {
                        case LgVCMode.LgVCMode_Man:
                            this.m_radioButtonModeManual.Checked = true;
                            this.m_radioButtonModeAuto.Enabled = this.m_radioButtonModeManualFullSpeed.Enabled = true;
                            break;

                        case LgVCMode.LgVCMode_Man_FullSpd:
                            this.m_radioButtonModeManualFullSpeed.Checked = true;
                            this.m_radioButtonModeAuto.Enabled = false;
                            break;

                        case LgVCMode.LgVCMode_Auto:
                            this.m_radioButtonModeAuto.Checked = true;
                            this.m_radioButtonModeManualFullSpeed.Enabled = false;
                            break;
                    }
                    this.m_radioButtonModeManual.Enabled = true;
                    this.m_lockEventChange = false;
                }
            }
        }

        /// <summary>
        /// Off, Unknown and unlisted states return before any control is touched, so the button and
        /// radios keep their previous values. Without a connection, the switch is skipped: the
        /// button is disabled with a regular font and all three radios are disabled.
        /// </summary>
        private void UpdateStateSession()
        {
            if (this.selectedController != null)
            {
                ILgVCHelper vCHelper = StationVCManager.GetVCHelper(this.selectedController);
                LgVCState controllerState = vCHelper.GetControllerState();
                bool connectedOrUpdating = (vCHelper.ControllerState == LgVCHelperState.LgVCHelperState_Connected) || (vCHelper.ControllerState == LgVCHelperState.LgVCHelperState_UpdateInProgress);
                bool modesBlocked = !connectedOrUpdating;
                FontStyle fontStyle = FontStyle.Regular;
                // For example, state On with Manual checked gives caption DeviceRelease, while
                // Disabled with Manual checked gives DeviceEnable; in Auto, both give
                // PushMotorsButton.
                if (connectedOrUpdating)
                {
                    switch (controllerState)
                    {
                        case LgVCState.LgVCState_Off:
                        case LgVCState.LgVCState_Unknown:
                        default:
                            return;

                        case LgVCState.LgVCState_On:
                            if (!this.m_radioButtonModeAuto.Checked)
                            {
                                this.m_buttonMultiUse.Text = ControllerResource.DeviceRelease;
                                break;
                            }
                            this.m_buttonMultiUse.Text = ControllerResource.PushMotorsButton;
                            break;

                        case LgVCState.LgVCState_Disabled:
                            if (!this.m_radioButtonModeAuto.Checked)
                            {
                                this.m_buttonMultiUse.Text = ControllerResource.DeviceEnable;
                                break;
                            }
                            this.m_buttonMultiUse.Text = ControllerResource.PushMotorsButton;
                            break;

                        // Emergency stop shows a bold reset caption and blocks all mode changes,
                        // leaving the button as the only enabled control.
                        case LgVCState.LgVCState_EStop:
                            fontStyle = FontStyle.Bold;
                            modesBlocked = true;
                            this.m_buttonMultiUse.Text = ControllerResource.EmergencyStopReset;
                            break;

                        // The SGate state also blocks mode changes but keeps the normal motors
                        // caption.
                        case LgVCState.LgVCState_SGate:
                            modesBlocked = true;
                            this.m_buttonMultiUse.Text = ControllerResource.PushMotorsButton;
                            break;

                        case LgVCState.LgVCState_Enabled:
                            this.m_buttonMultiUse.Text = ControllerResource.DeviceEnable;
                            break;
                    }
                }
                // A new Font object is built on each refresh from the current font with the chosen
                // style, so leaving EStop goes back to regular.
                this.m_buttonMultiUse.Font = new Font(this.m_buttonMultiUse.Font, fontStyle);
                this.m_buttonMultiUse.Enabled = connectedOrUpdating;
                // This repeats the auto and full-speed exclusion from UpdateModeSession on top of
                // the blocking from modesBlocked.
                this.m_radioButtonModeAuto.Enabled = !this.m_radioButtonModeManualFullSpeed.Checked ? !modesBlocked : false;
                // Manual is enabled whenever modes are not blocked; only Auto and full speed
                // depend on the other's check.
                this.m_radioButtonModeManual.Enabled = !modesBlocked;
                this.m_radioButtonModeManualFullSpeed.Enabled = !this.m_radioButtonModeAuto.Checked ? !modesBlocked : false;
            }
        }
    }
}
