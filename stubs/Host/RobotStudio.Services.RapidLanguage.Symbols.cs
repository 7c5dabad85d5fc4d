// Stand-in for the host program's API: RAPID data declarations of a station task.
using ABB.Robotics.RobotStudio;

namespace RobotStudio.Services.RapidLanguage.Symbols
{
	/// <summary>A jointtarget declaration; an inline one is written into the instructions that use it.</summary>
	public class RsJointTarget : RsDataDeclaration
	{
		public RsJointTarget() { DataType = "jointtarget"; }

		public bool IsInline { get; set; }
	}
}
