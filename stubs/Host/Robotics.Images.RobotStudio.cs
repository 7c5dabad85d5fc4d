// Stand-in for the host program's API (draft)
using System;

namespace Robotics.Images.RobotStudio
{
	public partial class WinFormsImages
	{
		public static global::System.Drawing.Icon Folder_sm { get; set; }
		public static global::System.Drawing.Icon Help_Question_sm { get; set; }
		public static global::System.Drawing.Icon Hour_Glass_sm { get; set; }
		public static global::System.Drawing.Image Information_Circle_sm { get; set; }
		public static global::System.Drawing.Icon Mechanism_sm { get; set; }
		public static global::System.Drawing.Icon Object_sm { get; set; }
		public static global::System.Drawing.Icon Plug_Power_Disconnect_sm { get; set; }
		public static global::System.Drawing.Icon Rapid_Frame_Coordinate_sm { get; set; }
		public static global::System.Drawing.Icon Rapid_Task_sm { get; set; }
		public static global::System.Drawing.Icon Robot_Manipulator_sm { get; set; }
		public static global::System.Drawing.Icon Robot_Virtual_Controller_Cabinet_sm { get; set; }
	}

}
