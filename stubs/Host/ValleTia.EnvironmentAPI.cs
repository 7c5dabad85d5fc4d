// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.EnvironmentAPI
{
	public partial class CommandBarControl
	{
		public string Caption { get; set; }
		public int Image { get; set; }
		public object Tag { get; set; }
	}

	public partial class Draw
	{
		public static void DrawWindowCaption(object p0, object p1, object p2, object p3, object p4, object p5) { }
	}

}
