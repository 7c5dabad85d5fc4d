// Stand-in for the host program's API: features of system templates.

namespace RobotStudio.Services.Systems.Gandalf
{
	public class Feature
	{
		public Feature(string featureId) { FeatureId = featureId; }

		public string FeatureId { get; }

		public override string ToString() => FeatureId;
	}
}
