// Stand-in for the host program's API: the system administration tool (system builder) of the controller services.
using System;
using System.Collections.Generic;

namespace Interop.UiControllerSystem
{
	public interface IUiSystemAdministration
	{
		void ShowVKGen(bool show);
		void LaunchSystemAdmToolMainDialog(AppDomain appDomain);
	}

	/// <summary>No dialog can be shown by the stand-in: each launch is kept in Launches with whether the key generator page was on.</summary>
	public class UiSystemAdministrationClass : IUiSystemAdministration
	{
		public static List<KeyValuePair<string, bool>> Launches { get; } = new List<KeyValuePair<string, bool>>();

		public bool ShowKeyGenerator { get; private set; }

		public void ShowVKGen(bool show) => ShowKeyGenerator = show;

		public void LaunchSystemAdmToolMainDialog(AppDomain appDomain) => Launches.Add(new KeyValuePair<string, bool>(appDomain.FriendlyName, ShowKeyGenerator));
	}
}
