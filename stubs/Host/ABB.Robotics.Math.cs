// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.Math
{
	public partial class AdvancedWizard : global::System.Windows.Forms.Control
	{
		public AdvancedWizard() { }
		public event global::System.Action<object, global::ABB.Robotics.RobotStudio.Stations.WizardEventArgs> Back;
		public bool BackButtonEnabled { get; set; }
		public dynamic ButtonLayout { get; set; }
		public event global::System.Action<object, global::System.EventArgs> Cancel;
		public bool CancelButtonEnabled { get; set; }
		public dynamic Controls { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.WizardPage CurrentPage { get; set; }
		public bool CurrentPageIsFinishPage { get; set; }
		public event global::System.Action<object, global::System.EventArgs> Finish;
		public bool FinishButton { get; set; }
		public bool FinishButtonEnabled { get; set; }
		public global::System.Windows.Forms.FlatStyle FlatStyle { get; set; }
		public void GoToPage(object p0) { }
		public event global::System.Action<object, global::System.EventArgs> Help;
		public bool HelpButton { get; set; }
		public string Name { get; set; }
		public event global::System.Action<object, global::ABB.Robotics.RobotStudio.Stations.WizardEventArgs> Next;
		public bool NextButtonEnabled { get; set; }
		public event global::System.Action<object, global::ABB.Robotics.RobotStudio.Stations.PageChangedEventArgs> PageChanged;
		public bool ProcessKeys { get; set; }
		public void ResumeLayout(object p0) { }
		public void SuspendLayout() { }
		public dynamic WizardPages { get; set; }
	}

	public partial class Matrix4
	{
		public Matrix4() { }
		public Matrix4(object p0) { }
		public Matrix4(object p0, object p1) { }
		public Matrix4(object p0, object p1, object p2, object p3) { }
		public bool AlmostEquals(object p0) { return default; }
		public global::ABB.Robotics.Math.Matrix4 CleanRigid() { return default; }
		public dynamic ConvertPose() { return default; }
		public global::ABB.Robotics.Math.Vector3 EulerZYX { get; set; }
		public static global::ABB.Robotics.Math.Matrix4 Identity { get; set; }
		public global::ABB.Robotics.Math.Matrix4 Inverse() { return default; }
		public void Invert() { }
		public void InvertRigid() { }
		// TODO operator *
		public dynamic Quaternion { get; set; }
		public dynamic t { get; set; }
		public void Translate(object p0, object p1, object p2) { }
		public global::ABB.Robotics.Math.Vector3 Translation { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

	public partial class MeasuringUnit
	{
		public dynamic ConvertFromSIToDisplayString(object p0) { return default; }
	}

	public partial class NamingManager
	{
		public static string GetUniqueNameFromBaseName(object p0, object p1, object p2) { return default; }
		public static string GetUniqueNameFromBaseName(object p0, object p1, object p2, object p3) { return default; }
	}

	public partial class Vector3
	{
		public Vector3() { }
		public Vector3(object p0, object p1, object p2) { }
		public bool AlmostEquals(object p0) { return default; }
		public dynamic this[object key] { get => default; set { } }
		public static global::ABB.Robotics.Math.Vector3 ZeroVector { get; set; }
		public static dynamic ZVector { get; set; }
	}

	public partial class AdvancedWizard_Controls
	{
		public void Add() { }
	}

	public partial class AdvancedWizard_WizardPages
	{
		public void Add() { }
	}

	public partial class Matrix4_Quaternion
	{
		public float q1 { get; set; }
		public float q2 { get; set; }
		public float q3 { get; set; }
		public float q4 { get; set; }
	}

	public partial class Matrix4_t
	{
		public dynamic w { get; set; }
		public float x { get; set; }
		public float y { get; set; }
		public float z { get; set; }
	}

	public partial class Matrix4_x
	{
		public dynamic w { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

	public partial class Matrix4_y
	{
		public dynamic w { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

	public partial class Matrix4_z
	{
		public dynamic w { get; set; }
		public dynamic x { get; set; }
		public dynamic y { get; set; }
		public dynamic z { get; set; }
	}

}
