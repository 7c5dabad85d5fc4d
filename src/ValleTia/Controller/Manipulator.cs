using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ValleTia.Controller
{
	using ABB.Robotics.RobotStudio.Stations;
	using ABB.Robotics.Math;
	using ABB.Robotics.RobotStudio;

	using ValleTia.GUISupport;
	using Interop.LgVCHelper;
	using ManipulatorMap = System.Collections.Hashtable;

	/// <summary>
	/// Holds what is known about one manipulator: the mechanical units it is made of, its library
	/// type and path, its mounting matrix, axis count, task and the loaded mechanism. All fields
	/// are public and start out null or zero until filled in by the caller.
	/// </summary>
	internal class Manipulator
	{
		/// <summary>
		/// LIST OF MECHANICAL UNITS WHICH MAKES UP A PARTICULAR MANIPULATOR
		/// </summary>
		public ArrayList              mechUnits;
		/// <summary>
		/// It is the LIBRARY TYPE
		/// </summary>
		public      string            LibraryType=null;
		/// <summary>
		/// Library name will constitute the path of the library ERECTOR.aml or GRIPPER.aml
		/// where these are the NAMES of the LIBRARIES/ERECTOR or LIBRARIES/GRIPPERS
		/// </summary>
		public      string            LibraryName=null;
		/// <summary>
		/// Matrix that specifies where the manipulator has been mounted
		/// </summary>
		public Matrix4        MechPosition;
		/// <summary>
		/// NUMBER OF AXIS OF THIS PARTICULAR MANIPULATOR
		/// </summary>
		public      int               noOfManipAxis = 0;
		/// <summary>
		/// it is the task in the systemtype
		/// </summary>
		public      string            Task= null;

		/// <summary>
		/// Robot-object from the robotstudio library, i.e. the aml and the frames
		/// </summary>
		public Mechanism mech;
		/// <summary>
		/// Since we have to use backup in run-time to load the schematics in that particular module, so this variable
		/// will tell which base frame is moved due to the particular mechanical unit
        /// This name contains both the mechunit and the task, i.e. ROB1_FREESPACE
		/// </summary>
		public string BaseFrameMovedBymechUnit = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public Manipulator()
		{
		}
	}
}
