// Stand-in for the host program's API: the identity of a running controller system for RAPID services.
using RobApiWrapper;

namespace ValleTia.RapidServices
{
	/// <summary>A controller system (id, folder, client) and the mastership object that serves it.</summary>
	public class SystemToken
	{
		public SystemToken(string systemId, string systemPath, uint clientId, MastershipBase mastership)
		{
			SystemId = systemId;
			SystemPath = systemPath;
			ClientId = clientId;
			Mastership = mastership;
		}

		public string SystemId { get; }
		public string SystemPath { get; }
		public uint ClientId { get; }
		public MastershipBase Mastership { get; }

		/// <summary>Address of the controller: a virtual controller is reached through its system folder.</summary>
		public string Url => SystemPath;
	}
}
