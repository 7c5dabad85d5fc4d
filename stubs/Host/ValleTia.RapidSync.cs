// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.RapidSync
{
	public partial class _ILgVCExternalAxisEvents_Event
	{
	}

}
