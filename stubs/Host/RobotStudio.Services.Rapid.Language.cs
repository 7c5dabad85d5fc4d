// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Rapid.Language
{
	public partial class ControllerSymbolManager
	{
		public static dynamic GetManager(object p0) { return default; }
		public static global::RobotStudio.Services.Rapid.RapidTaskContext GetTaskContext(object p0, object p1) { return default; }
	}

	public partial class ControllerSymbolManager_GetManager
	{
		public global::System.Threading.Tasks.Task HandleMissingHiddenSymbols() => default;
	}

}
