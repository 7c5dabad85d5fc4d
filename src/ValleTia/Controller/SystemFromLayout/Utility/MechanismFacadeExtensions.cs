/*
 * Lets a MechanismFacade be asked IsTransferTrack directly, deferring to
 * SystemFromLayoutController's static check.
 */
using ValleTia.Controller.SystemFromLayout.Model;

namespace ValleTia.Controller.SystemFromLayout.Utility
{
	public static class MechanismFacadeExtensions
	{
		public static bool IsTransferTrack(this MechanismFacade mechanism) => SystemFromLayoutController.IsTransferTrack(mechanism);
	}
}
