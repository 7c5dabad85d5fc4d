// Stand-in for the host program's API: products (media) that a system template needs.

namespace ValleTia.RAPIDSync.Services
{
	/// <summary>A product (RobotWare add-in or media) by id and version.</summary>
	public class ProductInfo
	{
		public ProductInfo(string id, string version)
		{
			Id = id;
			Version = version;
		}

		public string Id { get; }
		public string Version { get; }
		public override string ToString() => Id + " " + Version;
	}
}
