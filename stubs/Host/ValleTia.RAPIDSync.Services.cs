// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.RAPIDSync.Services
{
	public partial class ProductInfo
	{
	}

}
