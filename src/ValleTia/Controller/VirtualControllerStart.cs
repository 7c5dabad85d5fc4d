/*
 * Holds the settings for starting one virtual controller. The system path is fixed at
 * construction, and the warm-start and base-frame-check flags can be changed afterwards. Both
 * flags default to true.
 */
using Interop.UiControllerSystem;
using Interop.LgVCHelper;
using System.Windows.Forms;
using RobotStudio.Services.RapidSync;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal;
using System.Resources;
using ValleTia.GUISupport;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ValleTia.Controller
{
    public class VirtualControllerStart
	{
		#region Constructor
		public VirtualControllerStart( string systemPath )
		{
			// The path is stored as given, without any check, and cannot be changed after
			// construction.
			m_sysPath = systemPath;
		}
		#endregion

		#region Properties
		public string SystemPath
		{
			get{ return m_sysPath; }
		}

		public bool WarmStart
		{
			get{ return m_warmStart; }
			set{ m_warmStart = value; }
		}

		public bool CheckBaseFrames
		{
			get{ return m_checkBaseFrames; }
			set{ m_checkBaseFrames = value; }
		}
		#endregion

		#region Member variables
		string m_sysPath;
		bool m_warmStart = true;
		bool m_checkBaseFrames = true;
		#endregion

	}

}
