// Stand-in for the host program's API (draft)
using System;

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallMediapoolLib
{
	public interface IRobInstallMedia
	{
		void GetProgramInfo(out ushort p0, out ushort p1, out ushort p2, out ushort p3, out string p4, out string p5, out string p6);
		void GetProgramInfoEx(out global::RobotStudio.Services.Controller.RobInstallProgramInfo p0);
		void GetProgramSignatureNr(out string p0, out uint p1);
		void GetVCKey(object p0, object p1, out string p2);
		void InitMedia(object p0);
	}

}
