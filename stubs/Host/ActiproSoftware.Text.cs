// Stand-in for the host program's API (draft)
using System;

namespace ActiproSoftware.Text
{
	public enum ControllerType
	{
		Directory
	}

	public enum DisplayOrder
	{
		Chronological
	}

}
