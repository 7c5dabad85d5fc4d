// Stand-in for the host program's API: the RobInstall media interface.

namespace ABB.Robotics.RobInstallAPI.Interop.RobInstallMediapoolLib
{
	public interface IRobInstallMedia
	{
		void InitMedia(string path);

		void GetProgramInfo(out ushort major, out ushort minor, out ushort revision, out ushort build, out string title, out string type, out string buildTag);

		void GetProgramInfoEx(out global::RobotStudio.Services.Controller.RobInstallProgramInfo info);

		void GetProgramSignatureNr(out string signatures, out uint count);

		void GetVCKey(ushort signature, global::ABB.Robotics.RobotStudio.Stations.RobInstallOwner owner, out string key);
	}
}
