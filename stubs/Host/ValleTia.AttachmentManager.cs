// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.AttachmentManager
{
	public partial class AttachHandler
	{
		public static bool CanAttach(object p0, object p1) { return default; }
		public static void DoAttach(object p0, object p1) { }
		public static void DoAttach(object p0, object p1, object p2) { }
		public static bool IsAttached(object p0) { return default; }
		public static void ResetupNonCoordinatedMotion(object p0, object p1) { }
	}

	public partial class DetachHandler
	{
		public static void DetachFirstLevelChildren(object p0) { }
		public static void DoDetach(object p0) { }
		public static void DoDetach(object p0, object p1) { }
	}

	public partial class Frame
	{
		public Frame() { }
		public dynamic Transform { get; set; }
	}

	public partial class Frame_Transform
	{
		public global::ABB.Robotics.Math.Matrix4 Matrix { get; set; }
	}

}
