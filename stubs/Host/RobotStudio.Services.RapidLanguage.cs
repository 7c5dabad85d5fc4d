// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.RapidLanguage
{
	public partial class RapidUrl
	{
		public RapidUrl(object p0) { }
		public string ModuleName { get; set; }
		public string TaskName { get; set; }
	}

}
