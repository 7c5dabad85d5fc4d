// Stand-in for the host program's API: the go-offline extension point.
using System;
using System.Threading.Tasks;

namespace RobotStudio.API
{
	/// <summary>Implemented by a plug-in that moves an online controller into a station.</summary>
	public interface IGoOfflineToStation
	{
		void EnsureStation();
		Task<string> StartStationController(string systemPath);
		IDisposable LockStation();
		Task SyncToStation(string systemId);
	}

	/// <summary>Where the host's go-offline command finds the plug-in's support, handed on when the plug-in starts.</summary>
	public static class GoOffline
	{
		public static IGoOfflineToStation StationSupport { get; set; }
	}
}
