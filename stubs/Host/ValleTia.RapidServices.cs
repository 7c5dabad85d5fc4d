// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.RapidServices
{
	public partial class SystemToken
	{
		public SystemToken(object p0, object p1, object p2, object p3) { }
	}

}
