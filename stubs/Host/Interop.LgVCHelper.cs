// Stand-in for the host program's API (draft)
using System;

namespace Interop.LgVCHelper
{
	public enum BaseFrameType
	{
		BaseFrameJoint, BaseFrameType_Conveyor, BaseFrameType_Track, BaseFrameWorld, FloorFrame, TableUnitFrame
	}

	public partial class Colors
	{
		public static global::System.Drawing.Color GetColor(object p0) { return default; }
	}

	public interface ILgVCHelper
	{
		global::ABB.Robotics.RobotStudio.Diagnostics.ILgVCConfiguration Config { get; set; }
		global::Interop.LgVCHelper.LgVCHelperState ControllerState { get; set; }
		global::ABB.Robotics.RobotStudio.Diagnostics.ILgVCExternalAxis ExternalAxis { get; set; }
		uint GetClientID();
		global::Interop.LgVCHelper.LgVCMode GetControllerMode();
		global::Interop.LgVCHelper.LgVCState GetControllerState();
		global::Interop.LgVCHelper.LgVCExecutionState GetExecutionState();
		uint GetProcessTime();
		void GetRobotWareVersion(out uint p0, out uint p1);
		dynamic GetRobVCProcessID();
		void LoadCfgFile(object p0, object p1);
		void PushMotorsOn();
		void ReleaseMastership(object p0);
		void RequestMastership(object p0);
		void SetArmPosition(object p0, object p1, object p2);
		void SetBaseFrameMovedBy(object p0, object p1);
		void SetEmergencyStop(object p0);
		void SetModeSelector(object p0);
		void SetMotorsOn(object p0);
		void StartRapidSpy(object p0);
		void StartVC(object p0, object p1, object p2);
		void StopRapidSpy();
		void StopVC();
		string SystemID { get; set; }
		dynamic SystemPath { get; set; }
		void TPComplete(object p0, object p1);
	}

	public enum LgVCExecutionState
	{
		LgVCExecution_Resume, LgVCExecution_Stopped, LgVCExecutionStateRunning
	}

	public partial class LgVCHelper
	{
	}

	public enum LgVCHelperState
	{
		lgVCHelperController_NotResponding, lgVCHelperController_Other, lgVCHelperController_Running, lgVCHelperController_Starting, LgVCHelperState_Connected, LgVCHelperState_UpdateInProgress, LgVCHelperStateConnected, LgVCHelperStateConnecting, LgVCHelperStateDead, LgVCHelperStateInitialized, LgVCHelperStateInitializing, LgVCHelperStateRunning, STATE_STARTUP_COMPLETE_NO_PATCHES, STATE_VC_STOPPED
	}

	public enum LgVCMode
	{
		lgVCMode_Auto, LgVCMode_Auto, LgVCMode_Man, LgVCMode_Man_FullSpd, lgVCMode_ManualFull, lgVCMode_ManualReduced, lgVCMode_Unknown
	}

	public enum LgVCState
	{
		LgVCState_Disabled, LgVCState_Enabled, lgVCState_EStop, LgVCState_EStop, lgVCState_GuardStop, lgVCState_MotorsOff, lgVCState_MotorsOffDisabled, LgVCState_Off, LgVCState_On, lgVCState_Running, LgVCState_SGate, LgVCState_Unknown, LgVCStateSystemFailure
	}

	public partial class Matrix4d
	{
		public Matrix4d() { }
		public dynamic t { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

	public partial class Matrix4d_t
	{
		public dynamic w { get; set; }
		public float x { get; set; }
		public float y { get; set; }
		public float z { get; set; }
	}

	public partial class Matrix4d_x
	{
		public dynamic w { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

	public partial class Matrix4d_y
	{
		public dynamic w { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

	public partial class Matrix4d_z
	{
		public dynamic w { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

}
