// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.RapidSync
{
	public interface IRasSeries
	{
		dynamic GetSentencesAsync();
	}

	public partial class IRasSeries_GetSentencesAsync
	{
		public global::RobotStudio.Services.RapidSync.IRasSeries_GetSentencesAsync_PumpingResult PumpingResult() => default;
	}

	public partial class IRasSeries_GetSentencesAsync_PumpingResult : global::System.Collections.Generic.List<global::ABB.Robotics.RobotStudio.Stations.RasSentence>
	{
	}

}
