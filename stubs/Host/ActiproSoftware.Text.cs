// Stand-in for the host program's API: text editor enums (controller reference kinds, tree display order).
namespace ActiproSoftware.Text
{
	public enum ControllerType
	{
		Directory, Controller
	}

	public enum DisplayOrder
	{
		Alphabetical, Chronological
	}
}
