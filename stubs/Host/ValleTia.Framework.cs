// Stand-in for the host program's API: controller restart modes.

namespace ValleTia.Framework
{
	public enum RobRestartMode
	{
		WarmStart, ShutdownStart
	}
}
