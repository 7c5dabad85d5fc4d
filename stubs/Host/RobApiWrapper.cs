// Stand-in for the host program's API: controller mastership (who may change a controller's resources).
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia;
using ValleTia.RapidServices;

namespace RobApiWrapper
{
	/// <summary>Base of a mastership provider for one controller system.</summary>
	public class MastershipBase
	{
		protected SystemToken system;

		public SystemToken System => system;

		public virtual bool CanTakeMastershipAutomatically { get; set; }

		/// <summary>The default provider grants every request to itself.</summary>
		public virtual MastershipToken RequestMastership(RobMastershipResource resource) => new MastershipToken(this, resource, true);

		public virtual void ReleaseMastership(MastershipToken mastershipToken)
		{
		}

		public virtual void SetStopAtBreakpoints(bool value) => StopAtBreakpoints = value;

		public virtual bool GetStopAtBreakpoints() => StopAtBreakpoints;

		bool StopAtBreakpoints { get; set; }
	}

	/// <summary>Mastership queries on a controller (by its url); who holds which resource is kept per controller.</summary>
	public class RobController
	{
		static readonly Dictionary<string, Dictionary<RobMastershipResource, uint>> Masters = new Dictionary<string, Dictionary<RobMastershipResource, uint>>(global::System.StringComparer.OrdinalIgnoreCase);

		readonly string _url;

		public RobController(string url) { _url = url; }

		/// <summary>Granted is true when no client or this client holds the resource; loginInfo stays empty (no user logins).</summary>
		public void GetCurrentMaster(uint clientId, RobMastershipResource resource, ref RobMastershipStatus status, ref RobLoginInfo loginInfo, ref bool granted)
		{
			uint holder = 0;
			bool held = Masters.TryGetValue(_url ?? string.Empty, out var map) && map.TryGetValue(resource, out holder);
			granted = !held || holder == clientId;
		}

		/// <summary>Records (or with null clears) the client holding a resource of the controller at url.</summary>
		internal static void SetMaster(string url, RobMastershipResource resource, uint? clientId)
		{
			url = url ?? string.Empty;
			if (!Masters.TryGetValue(url, out var map))
				Masters[url] = map = new Dictionary<RobMastershipResource, uint>();
			if (clientId.HasValue)
				map[resource] = clientId.Value;
			else
				map.Remove(resource);
		}
	}
}
