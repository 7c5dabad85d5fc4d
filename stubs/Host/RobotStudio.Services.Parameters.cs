// Stand-in for the host program's API: WPF helpers.
using System.Windows;
using System.Windows.Interop;

namespace RobotStudio.Services.Parameters
{
	public static class WpfUtils
	{
		/// <summary>Shows the WPF window modally over a WinForms owner.</summary>
		public static bool? ShowDialog(Window window, System.Windows.Forms.IWin32Window owner)
		{
			if (owner != null)
				new WindowInteropHelper(window).Owner = owner.Handle;
			return window.ShowDialog();
		}
	}
}
