// Stand-in for the host program's API: RAPID instruction series.
using System.Collections.Generic;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.RapidSync
{
	public interface IRasSeries
	{
		Task<List<RasSentence>> GetSentencesAsync();
	}

	public class RasSeries : IRasSeries
	{
		readonly List<RasSentence> _sentences;

		public RasSeries(IEnumerable<RasSentence> sentences) { _sentences = new List<RasSentence>(sentences); }

		public Task<List<RasSentence>> GetSentencesAsync() => Task.FromResult(new List<RasSentence>(_sentences));
	}
}
