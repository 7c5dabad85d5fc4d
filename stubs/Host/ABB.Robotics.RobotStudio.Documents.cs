// Stand-in for the host program's API: document browsing and collection events.
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio.Documents
{
	/// <summary>What to browse: a folder (Url, relative to the provider) and a file filter (null: all files).</summary>
	public class BrowseSpec
	{
		public BrowseSpec(DocumentProvider provider, string url, string filter)
		{
			Provider = provider;
			Url = url;
			Filter = filter;
		}

		public DocumentProvider Provider { get; }
		public string Url { get; }
		public string Filter { get; }
	}

	public delegate void CollectionChangedEventHandler(object sender, global::ABB.Robotics.RobotStudio.UI.CollectionChangedEventArgs e);
}
