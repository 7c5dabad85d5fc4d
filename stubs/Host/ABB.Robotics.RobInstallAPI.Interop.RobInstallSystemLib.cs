// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallSystemLib
{
	public partial class RobInstallMediaClass : global::ABB.Robotics.RobInstallAPI.Interop.RobInstallMediapoolLib.IRobInstallMedia
	{
		public RobInstallMediaClass() { }
		public void GetProgramInfoEx(out global::RobotStudio.Services.Controller.RobInstallProgramInfo p0) { p0 = default; }
		public void InitMedia(object p0) { }		public void GetProgramInfo(out ushort p0, out ushort p1, out ushort p2, out ushort p3, out string p4, out string p5, out string p6) { p0 = default; p1 = default; p2 = default; p3 = default; p4 = default; p5 = default; p6 = default; }
		public void GetProgramSignatureNr(out string p0, out uint p1) { p0 = default; p1 = default; }
		public void GetVCKey(object p0, object p1, out string p2) { p2 = default; }
	}

}
