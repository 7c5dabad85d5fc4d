// Stand-in for the host program's API: a license added to a controller system.

namespace RobotStudio.UI.Controller.SystemBuilder
{
	/// <summary>The license of one product; a virtual license runs on virtual controllers only.</summary>
	public class LicenseInformation
	{
		public LicenseInformation(string productId, bool isVirtual)
		{
			ProductId = productId;
			IsVirtual = isVirtual;
		}

		public string ProductId { get; }
		public bool IsVirtual { get; }
	}
}
