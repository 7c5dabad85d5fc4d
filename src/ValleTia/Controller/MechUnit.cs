using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.Math;

using Interop.LgVCHelper;

namespace ValleTia.Controller
{
	/// <summary>
	/// Describes one mechanical unit: its name, base frame, axis count, type and joint names and
	/// indices. The fields are left unset until the caller fills them in.
	/// </summary>
	internal class MechUnit
	{
		/// <summary>
		/// NAME OF THE MECHANICAL UNIT
		/// eg: ROB1
		/// </summary>
		public string		MechanicalUnitName=null;
		/// <summary>
		/// BASE FRAME WRT TO THE WORLD COORDINATES
		/// </summary>
		public Matrix4		baseFrame;
		/// <summary>
		/// TO STORE THE TOTAL NUMBER OF JOINTS
		/// </summary>
		public int			noOfMechUnitAxis;
		/// <summary>
		/// Contains the type of the mechunit.
		/// </summary>
		public MechanicalUnitType type;
		/// <summary>
		/// Used to decide which base frame is moved by this mechunit, often "RobotName_Base"
		/// </summary>
		public string baseFrameMovedBy;

		/// <summary>
		/// NAMES OF THE JOINTS
		/// </summary>
		public string[]		jointNames;
		/// <summary>
		/// STORES THE CONVERTED JOINT INDICES
		/// </summary>
		public int[]		jointIndex;
	}
}
