// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Systems.Gandalf
{
	public partial class Feature
	{
		public dynamic FeatureId { get; set; }
	}

}
