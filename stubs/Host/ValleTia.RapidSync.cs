// Stand-in for the host program's API: events of a virtual controller's external-axis object.

namespace ValleTia.RapidSync
{
	public delegate void _ILgVCExternalAxisEvents_ActiveMechUnitChangedEventHandler();

	/// <summary>Implemented by the external-axis object of a controller helper (ILgVCHelper.ExternalAxis).</summary>
	public interface _ILgVCExternalAxisEvents_Event
	{
		event _ILgVCExternalAxisEvents_ActiveMechUnitChangedEventHandler ActiveMechUnitChanged;
	}
}
