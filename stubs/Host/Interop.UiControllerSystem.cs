// Stand-in for the host program's API (draft)
using System;

namespace Interop.UiControllerSystem
{
	public interface IUiSystemAdministration
	{
		void LaunchSystemAdmToolMainDialog(object p0);
		void ShowVKGen(object p0);
	}

	public partial class UiSystemAdministrationClass : global::Interop.UiControllerSystem.IUiSystemAdministration
	{
		public UiSystemAdministrationClass() { }		public void LaunchSystemAdmToolMainDialog(object p0) { }
		public void ShowVKGen(object p0) { }
	}

}
