namespace ValleTia.Controller
{
	/// <summary>
	/// The plug-in's entry: the host calls AddinMain once, after loading the assembly. The
	/// controller commands' registration runs protected code last; when no licence allows it, the
	/// refusal goes back to the host.
	/// </summary>
	public static class ControllerAddin
	{
		public static void AddinMain(uint localUserClientId)
		{
			StationVirtualControllerManager.Init();
			ReplaceRobotCommands.Register();
			ProcessTimerCommands.Register();
			VCPanelWindow.Init();
			OperatorWindow.Init();
			global::RobotStudio.API.GoOffline.StationSupport = new GoOfflineSupport();
			StationVCManager.Init(localUserClientId);
		}
	}
}
