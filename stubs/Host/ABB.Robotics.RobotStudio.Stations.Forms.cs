// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
	public enum CmMechUnitErrorType
	{
		NoCmMechUnitError
	}

	public partial class CommandBarButtonGroup
	{
		public event global::ABB.Robotics.RobotStudio.Stations.DisplayCommandGroupEventHandler DisplayCommandGroup;
		public event global::ABB.Robotics.RobotStudio.Stations.CommandGroupExecuteCommandEventHandler ExecuteCommand;
		public static global::ABB.Robotics.RobotStudio.Stations.Forms.CommandBarButtonGroup FromID(object p0) { return default; }
		public event global::ABB.Robotics.RobotStudio.Stations.TrackCommandBarControlEventHandler TrackCommandBarControl;
	}

	public partial class CommandBarCustomControl
	{
		public dynamic Caption { get; set; }
		public global::System.Windows.Forms.TextBox Control { get; set; }
	}

	public partial class ConfigurationFile
	{
		public string FullPath { get; set; }
	}

	public partial class ConveyorConnection
	{
		public dynamic Attributes { get; set; }
		public string DisplayName { get; set; }
		public global::ABB.Robotics.RobotStudio.Conveyor GetInternalParentOfType() { return default; }
		public dynamic GetMechanicalUnit() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsTask GetTask() { return default; }
		public global::ABB.Robotics.RobotStudio.Stations.RsIrc5Controller Irc5Controller { get; set; }
		public dynamic MechanicalUnitName { get; set; }
		public dynamic Name { get; set; }
		public global::ABB.Robotics.RobotStudio.Conveyor Parent { get; set; }
		public dynamic Transform { get; set; }
	}

	public partial class NumericTextBox : global::System.Windows.Forms.Control
	{
		public NumericTextBox() { }
		public global::System.Drawing.Color BackColor { get; set; }
		public dynamic Controls { get; set; }
		public bool Enabled { get; set; }
		public global::System.Windows.Forms.ErrorProvider ErrorProviderControl { get; set; }
		public bool IsValid { get; set; }
		public event global::System.EventHandler IsValidChanged;
		public double MaxValue { get; set; }
		public double MinValue { get; set; }
		public string Name { get; set; }
		public void PerformLayout() { }
		public global::ABB.Robotics.RobotStudio.BuiltinQuantity Quantity { get; set; }
		public bool ReadOnly { get; set; }
		public void ResumeLayout(object p0) { }
		public bool ShowLabel { get; set; }
		public int StepSize { get; set; }
		public void SuspendLayout() { }
		public bool UserEdited { get; set; }
		public double Value { get; set; }
		public event global::System.EventHandler ValueChanged;
	}

	public partial class OrientationControl : global::System.Windows.Forms.Control
	{
		public OrientationControl() { }
		public dynamic Anchor { get; set; }
		public bool Enabled { get; set; }
		public bool EnableModeChange { get; set; }
		public global::System.Windows.Forms.ErrorProvider ErrorProviderControl { get; set; }
		public bool IsValid { get; set; }
		public event global::System.EventHandler IsValidChanged;
		public global::ABB.Robotics.RobotStudio.BuiltinQuantity LabelQuantity { get; set; }
		public dynamic LabelText { get; set; }
		public dynamic Location { get; set; }
		public string Name { get; set; }
		public int NumTextBoxes { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Forms.PositionControl PositionControl { get; set; }
		public bool QuaternionMode { get; set; }
		public bool ReadOnly { get; set; }
		public bool ShowLabel { get; set; }
		public dynamic Size { get; set; }
		public global::ABB.Robotics.Math.Vector3 Value { get; set; }
		public event global::System.EventHandler ValueChanged;
		public bool VerticalLayout { get; set; }
	}

	public partial class PositionControl : global::System.Windows.Forms.Control
	{
		public PositionControl() { }
		public dynamic Anchor { get; set; }
		public bool Enabled { get; set; }
		public global::System.Windows.Forms.ErrorProvider ErrorProviderControl { get; set; }
		public bool IsValid { get; set; }
		public event global::System.EventHandler IsValidChanged;
		public global::ABB.Robotics.RobotStudio.BuiltinQuantity LabelQuantity { get; set; }
		public dynamic LabelText { get; set; }
		public dynamic Location { get; set; }
		public string Name { get; set; }
		public int NumTextBoxes { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Forms.OrientationControl OrientationControl { get; set; }
		public bool ReadOnly { get; set; }
		public dynamic RefCoordSys { get; set; }
		public bool ShowLabel { get; set; }
		public dynamic Size { get; set; }
		public global::ABB.Robotics.Math.Vector3 Value { get; set; }
		public event global::System.EventHandler ValueChanged;
		public bool VerticalLayout { get; set; }
	}

	public enum RobIOSignalType
	{
		AI, AO, DI, DigitalInputAnalog, DigitalOutputAnalog, DO, GI, GO
	}

	public partial class CommandBarCustomControl_Caption
	{
		public string Replace() => default;
	}

	public partial class ConveyorConnection_Attributes
	{
		public void Remove() { }
		public bool TryGetValue() => default;
	}

	public partial class ConveyorConnection_GetMechanicalUnit
	{
		public dynamic BaseFrame { get; set; }
	}

	public partial class ConveyorConnection_GetMechanicalUnit_BaseFrame
	{
		public global::ABB.Robotics.Math.Matrix4 Matrix { get; set; }
	}

	public partial class ConveyorConnection_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 GlobalMatrix { get; set; }
	}

	public partial class NumericTextBox_Controls
	{
		public void Add() { }
	}

}
