// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.RapidLanguage.Symbols
{
	public partial class RsJointTarget : global::RobotStudio.API.Internal.RsWorkObject
	{
		public RsJointTarget() { }
		public bool IsInline { get; set; }
		public string ModuleName { get; set; }
		public string Name { get; set; }
	}

}
