/*
 * Front panel for one virtual controller of the active station. The combo box lists the station's
 * IRC5 controllers, and choosing one sets Controller, which gets that controller's helper from
 * StationVCManager and reads its mode, state and helper state into fields. Static StationVCManager
 * events then keep those fields current, each followed by a refresh of images, tooltips and radio
 * checks. Clicks only send commands through the helper; the panel's look changes when the
 * resulting state comes back as an event.
 */
using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using Interop.LgVCHelper;

namespace ValleTia.Controller
{
	public class VCPanel : System.Windows.Forms.UserControl
	{
		RsIrc5Controller			m_Ctrl = null;
		Interop.LgVCHelper.ILgVCHelper			vcHelper = null;
		LgVCState			m_VCState;
		/// <summary>
		/// Starts as NotResponding so the panel shows the start face until a controller is selected
		/// and its real state is read.
		/// </summary>
		LgVCHelperState		m_VCHelperState = LgVCHelperState.lgVCHelperController_NotResponding;
		LgVCMode			m_VCMode = LgVCMode.lgVCMode_Unknown;
		/// <summary>
		/// Local emergency-stop latch toggled by the E-stop button; it drives the E-stop image and
		/// the value sent to the helper, and UpdatePanelButtons resets it when the helper stops
		/// responding.
		/// </summary>
		bool				m_bEStop = false;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panelPanel;
		private System.Windows.Forms.Panel panelES;
		private System.Windows.Forms.Panel panelOnOff;
		private System.Windows.Forms.RadioButton radioManualF;
		private System.Windows.Forms.RadioButton radioManualR;
		private System.Windows.Forms.RadioButton radioAuto;
		private System.Windows.Forms.ComboBox comboBoxSystem;
		private System.Windows.Forms.ImageList imageListMotors;
		private System.Windows.Forms.ImageList imageListOnOffPanel;
		private System.Windows.Forms.ImageList imageListButtons;
		private System.Windows.Forms.ImageList imageListESPanel;
		private System.Windows.Forms.ImageList imageListESBtn;
		private System.Windows.Forms.ImageList imageListOnOffBtn;
		private TransparentButton btnMotors;
		private TransparentButton btnEStop;
		private TransparentButton btnOnOff;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ToolTip toolTip1;

		public VCPanel()
		{
			InitializeComponent();
			Station station = Project.ActiveProject as Station;
			if( station != null )
			{
				comboBoxSystem.Items.AddRange(station.Irc5Controllers.ToArray());
			}
			// These static-event subscriptions are undone in OnHandleDestroyed; removing them with
			// new delegate instances works because delegates compare equal by target and method.
			Project.ActiveProjectChanged += new EventHandler(Project_ActiveProjectChanged);
			StationVCManager.ControllerAddedEvent		+= new ControllerAddedToManagerEventHandler(StationVCManager_ControllerAddedEvent);
			StationVCManager.ControllerRemovedEvent		+= new ControllerRemovedFromManagerEventHandler(StationVCManager_ControllerRemovedEvent);
			StationVCManager.ControllerHelperStateChangeEvent+= new ControllerHelperStateChangedEventHandler(StationVCManager_ControllerHelperStateChangeEvent);
			StationVCManager.ControllerStateChangeEvent += new ControllerStateChangeEventHandler(StationVCManager_ControllerStateChangeEvent);
			StationVCManager.ControllerModeChangeEvent	+= new ControllerModeChangeEventHandler(StationVCManager_ControllerModeChangeEvent);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed (e);
			m_Ctrl = null;
			vcHelper = null;
			Project.ActiveProjectChanged -= new EventHandler(Project_ActiveProjectChanged);
			StationVCManager.ControllerAddedEvent		-= new ControllerAddedToManagerEventHandler(StationVCManager_ControllerAddedEvent);
			StationVCManager.ControllerRemovedEvent		-= new ControllerRemovedFromManagerEventHandler(StationVCManager_ControllerRemovedEvent);
			StationVCManager.ControllerHelperStateChangeEvent -= new ControllerHelperStateChangedEventHandler(StationVCManager_ControllerHelperStateChangeEvent);
			StationVCManager.ControllerStateChangeEvent -= new ControllerStateChangeEventHandler(StationVCManager_ControllerStateChangeEvent);
			StationVCManager.ControllerModeChangeEvent	-= new ControllerModeChangeEventHandler(StationVCManager_ControllerModeChangeEvent);
		}

		/// <summary>
		/// Each of the three state handlers ignores events for other controllers, comparing system
		/// paths case-insensitively, then caches the new value and refreshes only the affected
		/// controls.
		/// </summary>
		void StationVCManager_ControllerHelperStateChangeEvent(string systemPath, LgVCHelperState controllerState)
		{
			if( m_Ctrl == null || String.Compare(m_Ctrl.SystemPath, systemPath, true) != 0 )
				return;
			m_VCHelperState = controllerState;
			UpdatePanelButtons();
		}

		void StationVCManager_ControllerStateChangeEvent(string systemPath, LgVCState state)
		{
			if( m_Ctrl == null || String.Compare(m_Ctrl.SystemPath, systemPath, true) != 0 )
				return;
			m_VCState = state;
			UpdateMotorsButton();
		}

		void StationVCManager_ControllerModeChangeEvent(string systemPath, LgVCMode vcMode)
		{
			if( m_Ctrl == null || String.Compare(m_Ctrl.SystemPath, systemPath, true) != 0 )
				return;
			m_VCMode = vcMode;
			UpdateVCMode();
		}

		/// <summary>
		/// Drops the removed controller from the list if it is there and, when it is the one shown,
		/// clears the selection through the Controller setter.
		/// </summary>
		void StationVCManager_ControllerRemovedEvent(string systemPath)
		{
			RsIrc5Controller ctrl = StationVCManager.GetControllerFromSystemPath(systemPath);
			if( ctrl != null && comboBoxSystem.Items.Contains(ctrl) )
			{
				comboBoxSystem.Items.Remove(ctrl);
			}

			if( m_Ctrl != null && String.Compare(m_Ctrl.SystemPath, systemPath, true) == 0 )
			{
				Controller = null;
			}
		}

		void StationVCManager_ControllerAddedEvent(string systemPath)
		{
			RsIrc5Controller ctrl = StationVCManager.GetControllerFromSystemPath(systemPath);
			// Skips the add when the controller is already listed, so a repeated added event
			// creates no duplicate entry.
			if( ctrl != null && !comboBoxSystem.Items.Contains(ctrl) )
			{
				comboBoxSystem.Items.Add(ctrl);
			}
		}

		void Project_ActiveProjectChanged(object sender, EventArgs e)
		{
			// Clearing the controller first disables the panel and drops the helper before the
			// list is rebuilt for the new station; with no station the list is disabled.
			Controller = null;
			comboBoxSystem.Items.Clear();
			Station station = Project.ActiveProject as Station;
			if( station != null )
			{
				comboBoxSystem.Enabled = true;
				comboBoxSystem.Items.AddRange(station.Irc5Controllers.ToArray());
			}
			else
				comboBoxSystem.Enabled = false;
		}

		private void comboBoxSystem_SelectedIndexChanged(object sender, EventArgs e)
		{
			Controller = comboBoxSystem.SelectedItem as RsIrc5Controller;
		}

		public RsIrc5Controller Controller
		{
			get{ return m_Ctrl; }
			// Setting SelectedItem below raises SelectedIndexChanged, which calls this setter
			// again with the same value, and the equality check ends that loop. For a non-null
			// value the helper's mode and states are read once, then all three refresh methods
			// bring the controls in line.
			set
			{
				if( value == m_Ctrl )
					return;
				m_Ctrl = value; 
				vcHelper = null;
				comboBoxSystem.SelectedItem = value;
				panelPanel.Enabled = (m_Ctrl == null ? false:true) ;
				if( m_Ctrl != null )
				{
					vcHelper = StationVCManager.GetVCHelper(m_Ctrl);
					m_VCMode = vcHelper.GetControllerMode();
					m_VCState = vcHelper.GetControllerState();
					m_VCHelperState = vcHelper.ControllerState;
					UpdatePanelButtons();
					UpdateMotorsButton();
					UpdateVCMode();
				}
			}
		}

		/// <summary>
		/// NotResponding starts the controller with this system path and the local client ID; any
		/// other helper state stops it. The new state arrives later through the helper-state event.
		/// </summary>
		private void btnOnOff_Click(object sender, EventArgs e)
		{
			if(m_VCHelperState == LgVCHelperState.lgVCHelperController_NotResponding)
				vcHelper.StartVC(m_Ctrl.SystemPath, 1, StationVCManager.LocalUserClientId);
			else
				vcHelper.StopVC();
		}

		/// <summary>
		/// The panel image follows the local latch even when the controller is not running; only a
		/// responding helper receives the 1 or 0.
		/// </summary>
		private void btnEStop_Click(object sender, EventArgs e)
		{
			m_bEStop = !m_bEStop;
			int estop = m_bEStop ? 1:0;
			panelES.BackgroundImage = imageListESPanel.Images[estop];
			if( m_VCHelperState != LgVCHelperState.lgVCHelperController_NotResponding )
				vcHelper.SetEmergencyStop(estop);
		}

		/// <summary>
		/// MouseDown runs before Click, so m_bEStop still holds the value before the toggle: the
		/// pressed image shows only when an engaged stop is being released.
		/// </summary>
		private void btnEStop_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(m_bEStop)
				this.btnEStop.ImageIndex = 1;
		}

		private void btnEStop_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.btnEStop.ImageIndex = 0;
		}

		/// <summary>
		/// Branch order matters: an E-stop is cleared first, then Auto mode or Running pushes
		/// motors on, so Auto with MotorsOff takes PushMotorsOn rather than SetMotorsOn(1).
		/// MotorsOff or GuardStop requests motors on, MotorsOffDisabled sends 0, and any other
		/// state does nothing.
		/// </summary>
		private void btnMotors_Click(object sender, EventArgs e)
		{
			if( m_VCState == LgVCState.lgVCState_EStop )
				vcHelper.SetEmergencyStop(0);
			else if( m_VCMode == LgVCMode.lgVCMode_Auto || m_VCState == LgVCState.lgVCState_Running )
				vcHelper.PushMotorsOn();
			else if( m_VCState == LgVCState.lgVCState_MotorsOff || m_VCState == LgVCState.lgVCState_GuardStop)
				vcHelper.SetMotorsOn(1);
			else if( m_VCState == LgVCState.lgVCState_MotorsOffDisabled)
				vcHelper.SetMotorsOn(0);
		}

		/// <summary>
		/// The radio buttons have AutoCheck off, so a click only sends the request; the check mark
		/// moves when the mode-change event reaches UpdateVCMode.
		/// </summary>
		private void radioAuto_Click(object sender, EventArgs e)
		{
			vcHelper.SetModeSelector(LgVCMode.lgVCMode_Auto);
		}

		private void radioManualR_Click(object sender, EventArgs e)
		{
			vcHelper.SetModeSelector(LgVCMode.lgVCMode_ManualReduced);
		}

		private void radioManualF_Click(object sender, EventArgs e)
		{
			vcHelper.SetModeSelector(LgVCMode.lgVCMode_ManualFull);
		}


		/// <summary>
		/// NotResponding shows the start face and resets the local emergency stop flag.
		/// Every other helper state shows the shutdown face.
		/// </summary>
		void UpdatePanelButtons()
		{
			if(m_VCHelperState == LgVCHelperState.lgVCHelperController_NotResponding)
			{
				this.panelOnOff.BackgroundImage = this.imageListOnOffPanel.Images[0];
				this.btnOnOff.ImageIndex = 0;
				this.toolTip1.SetToolTip(this.btnOnOff, ControllerResource.StartController);
				this.panelES.BackgroundImage = this.imageListESPanel.Images[0];
				m_bEStop = false;
			}
			else
			{
				this.panelOnOff.BackgroundImage = this.imageListOnOffPanel.Images[1];
				this.btnOnOff.ImageIndex = 1;
				this.toolTip1.SetToolTip(this.btnOnOff, ControllerResource.ShutDownController);
			}
			// The mode selectors stay disabled while the helper is Other, Starting or
			// NotResponding.
			if(	m_VCHelperState == LgVCHelperState.lgVCHelperController_Other ||
				m_VCHelperState == LgVCHelperState.lgVCHelperController_Starting ||
				m_VCHelperState == LgVCHelperState.lgVCHelperController_NotResponding)
			{
				this.radioAuto.Enabled = false;
				this.radioManualR.Enabled = false;
				this.radioManualF.Enabled = false;
			}
			else
			{
				this.radioAuto.Enabled = true;
				this.radioManualR.Enabled = true;
				this.radioManualF.Enabled = true;
			}
		}

		void UpdateMotorsButton()
		{
			if( m_VCState == LgVCState.lgVCState_MotorsOffDisabled )
			{
				this.timer1.Stop();
				this.btnMotors.ImageIndex = 1;
			}
			else if( m_VCState == LgVCState.lgVCState_EStop || m_VCState == LgVCState.lgVCState_GuardStop ||
				m_VCState == LgVCState.lgVCState_Running	)
			{
				this.timer1.Start();
			}
			else
			{
				this.timer1.Stop();
				this.btnMotors.ImageIndex = 0;
			}
		}

		/// <summary>
		/// All three checks are cleared before one is set, so Unknown or any unlisted mode leaves
		/// none checked.
		/// </summary>
		void UpdateVCMode()
		{
			radioAuto.Checked = false;
			radioManualR.Checked = false;
			radioManualF.Checked = false;
			if( m_VCMode == LgVCMode.lgVCMode_Auto )
				radioAuto.Checked = true;
			else if( m_VCMode == LgVCMode.lgVCMode_ManualReduced )
				radioManualR.Checked = true;
			else if( m_VCMode == LgVCMode.lgVCMode_ManualFull )
				radioManualF.Checked = true;
		}

		/// <summary>
		/// Flips between images 0 and 1 on each tick (1 - 0 = 1, 1 - 1 = 0); with the 1000 ms
		/// interval the motors button changes image every second.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			this.btnMotors.ImageIndex = 1-this.btnMotors.ImageIndex;
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The motors, E-stop, on/off and mode controls all sit inside panelPanel, so disabling it
		/// blocks those buttons while no controller is selected.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VCPanel));
			this.panelPanel = new System.Windows.Forms.Panel();
			this.btnMotors = new TransparentButton();
			this.imageListMotors = new System.Windows.Forms.ImageList(this.components);
			this.panelES = new System.Windows.Forms.Panel();
			this.btnEStop = new TransparentButton();
			this.imageListESBtn = new System.Windows.Forms.ImageList(this.components);
			this.panelOnOff = new System.Windows.Forms.Panel();
			this.btnOnOff = new TransparentButton();
			this.imageListOnOffBtn = new System.Windows.Forms.ImageList(this.components);
			this.radioManualF = new System.Windows.Forms.RadioButton();
			this.radioManualR = new System.Windows.Forms.RadioButton();
			this.radioAuto = new System.Windows.Forms.RadioButton();
			this.comboBoxSystem = new System.Windows.Forms.ComboBox();
			this.imageListOnOffPanel = new System.Windows.Forms.ImageList(this.components);
			this.imageListButtons = new System.Windows.Forms.ImageList(this.components);
			this.imageListESPanel = new System.Windows.Forms.ImageList(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panelPanel.SuspendLayout();
			this.panelES.SuspendLayout();
			this.panelOnOff.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelPanel
			// 
			this.panelPanel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.panelPanel, "panelPanel");
			this.panelPanel.Controls.Add(this.btnMotors);
			this.panelPanel.Controls.Add(this.panelES);
			this.panelPanel.Controls.Add(this.panelOnOff);
			this.panelPanel.Controls.Add(this.radioManualF);
			this.panelPanel.Controls.Add(this.radioManualR);
			this.panelPanel.Controls.Add(this.radioAuto);
			this.panelPanel.ForeColor = System.Drawing.Color.Transparent;
			this.panelPanel.Name = "panelPanel";
			// 
			// btnMotors
			// 
			this.btnMotors.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnMotors, "btnMotors");
			this.btnMotors.ImageList = this.imageListMotors;
			this.btnMotors.Name = "btnMotors";
			this.toolTip1.SetToolTip(this.btnMotors, resources.GetString("btnMotors.ToolTip"));
			this.btnMotors.Click += new System.EventHandler(this.btnMotors_Click);
			// 
			// imageListMotors
			// 
			this.imageListMotors.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListMotors.ImageStream")));
			this.imageListMotors.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListMotors.Images.SetKeyName(0, "");
			this.imageListMotors.Images.SetKeyName(1, "");
			// 
			// panelES
			// 
			this.panelES.Controls.Add(this.btnEStop);
			resources.ApplyResources(this.panelES, "panelES");
			this.panelES.Name = "panelES";
			// 
			// btnEStop
			// 
			this.btnEStop.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnEStop, "btnEStop");
			this.btnEStop.ImageList = this.imageListESBtn;
			this.btnEStop.Name = "btnEStop";
			this.toolTip1.SetToolTip(this.btnEStop, resources.GetString("btnEStop.ToolTip"));
			this.btnEStop.Click += new System.EventHandler(this.btnEStop_Click);
			this.btnEStop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnEStop_MouseDown);
			this.btnEStop.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnEStop_MouseUp);
			// 
			// imageListESBtn
			// 
			this.imageListESBtn.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListESBtn.ImageStream")));
			this.imageListESBtn.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListESBtn.Images.SetKeyName(0, "");
			this.imageListESBtn.Images.SetKeyName(1, "");
			// 
			// panelOnOff
			// 
			this.panelOnOff.Controls.Add(this.btnOnOff);
			resources.ApplyResources(this.panelOnOff, "panelOnOff");
			this.panelOnOff.Name = "panelOnOff";
			// 
			// btnOnOff
			// 
			this.btnOnOff.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.btnOnOff, "btnOnOff");
			this.btnOnOff.ImageList = this.imageListOnOffBtn;
			this.btnOnOff.Name = "btnOnOff";
			this.toolTip1.SetToolTip(this.btnOnOff, resources.GetString("btnOnOff.ToolTip"));
			this.btnOnOff.Click += new System.EventHandler(this.btnOnOff_Click);
			// 
			// imageListOnOffBtn
			// 
			this.imageListOnOffBtn.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListOnOffBtn.ImageStream")));
			this.imageListOnOffBtn.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListOnOffBtn.Images.SetKeyName(0, "");
			this.imageListOnOffBtn.Images.SetKeyName(1, "");
			// 
			// radioManualF
			// 
			this.radioManualF.AutoCheck = false;
			this.radioManualF.BackColor = System.Drawing.Color.Transparent;
			this.radioManualF.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.radioManualF, "radioManualF");
			this.radioManualF.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.radioManualF.Name = "radioManualF";
			this.toolTip1.SetToolTip(this.radioManualF, resources.GetString("radioManualF.ToolTip"));
			this.radioManualF.UseVisualStyleBackColor = false;
			this.radioManualF.Click += new System.EventHandler(this.radioManualF_Click);
			// 
			// radioManualR
			// 
			this.radioManualR.AutoCheck = false;
			this.radioManualR.BackColor = System.Drawing.Color.Transparent;
			this.radioManualR.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.radioManualR, "radioManualR");
			this.radioManualR.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.radioManualR.Name = "radioManualR";
			this.toolTip1.SetToolTip(this.radioManualR, resources.GetString("radioManualR.ToolTip"));
			this.radioManualR.UseVisualStyleBackColor = false;
			this.radioManualR.Click += new System.EventHandler(this.radioManualR_Click);
			// 
			// radioAuto
			// 
			this.radioAuto.AutoCheck = false;
			this.radioAuto.BackColor = System.Drawing.Color.Transparent;
			this.radioAuto.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.radioAuto, "radioAuto");
			this.radioAuto.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.radioAuto.Name = "radioAuto";
			this.toolTip1.SetToolTip(this.radioAuto, resources.GetString("radioAuto.ToolTip"));
			this.radioAuto.UseVisualStyleBackColor = false;
			this.radioAuto.Click += new System.EventHandler(this.radioAuto_Click);
			// 
			// comboBoxSystem
			// 
			this.comboBoxSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSystem.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxSystem, "comboBoxSystem");
			this.comboBoxSystem.Name = "comboBoxSystem";
			this.comboBoxSystem.SelectedIndexChanged += new System.EventHandler(this.comboBoxSystem_SelectedIndexChanged);
			// 
			// imageListOnOffPanel
			// 
			this.imageListOnOffPanel.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListOnOffPanel.ImageStream")));
			this.imageListOnOffPanel.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListOnOffPanel.Images.SetKeyName(0, "");
			this.imageListOnOffPanel.Images.SetKeyName(1, "");
			// 
			// imageListButtons
			// 
			this.imageListButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListButtons.ImageStream")));
			this.imageListButtons.TransparentColor = System.Drawing.Color.Silver;
			this.imageListButtons.Images.SetKeyName(0, "");
			this.imageListButtons.Images.SetKeyName(1, "");
			this.imageListButtons.Images.SetKeyName(2, "");
			this.imageListButtons.Images.SetKeyName(3, "");
			this.imageListButtons.Images.SetKeyName(4, "");
			this.imageListButtons.Images.SetKeyName(5, "");
			this.imageListButtons.Images.SetKeyName(6, "");
			this.imageListButtons.Images.SetKeyName(7, "");
			this.imageListButtons.Images.SetKeyName(8, "");
			this.imageListButtons.Images.SetKeyName(9, "");
			this.imageListButtons.Images.SetKeyName(10, "");
			this.imageListButtons.Images.SetKeyName(11, "");
			this.imageListButtons.Images.SetKeyName(12, "");
			this.imageListButtons.Images.SetKeyName(13, "");
			this.imageListButtons.Images.SetKeyName(14, "");
			this.imageListButtons.Images.SetKeyName(15, "");
			this.imageListButtons.Images.SetKeyName(16, "");
			this.imageListButtons.Images.SetKeyName(17, "");
			this.imageListButtons.Images.SetKeyName(18, "");
			this.imageListButtons.Images.SetKeyName(19, "");
			// 
			// imageListESPanel
			// 
			this.imageListESPanel.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListESPanel.ImageStream")));
			this.imageListESPanel.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListESPanel.Images.SetKeyName(0, "");
			this.imageListESPanel.Images.SetKeyName(1, "");
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// VCPanel
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(96, 96, 96);
			this.Controls.Add(this.comboBoxSystem);
			this.Controls.Add(this.panelPanel);
			this.MaximumSize = new System.Drawing.Size(120, 348);
			this.MinimumSize = new System.Drawing.Size(120, 348);
			this.Name = "VCPanel";
			resources.ApplyResources(this, "$this");
			this.panelPanel.ResumeLayout(false);
			this.panelES.ResumeLayout(false);
			this.panelOnOff.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
