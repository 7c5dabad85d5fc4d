// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Controller.SystemBuilder
{
	public partial class LicenseInformation
	{
	}

}
