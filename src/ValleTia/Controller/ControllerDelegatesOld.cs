/*
 * Names the handler type for a change in a controller helper's state.
 */
namespace ValleTia.Controller
{

	public delegate void ControllerHelperStateChangedEventHandler (string systemPath, Interop.LgVCHelper.LgVCHelperState controllerState);
}
