// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.UI.Modeling
{
	public partial class LibraryConfig
	{
		public LibraryConfig(object p0) { }
		public dynamic FilePaths { get; set; }
		public global::System.Collections.Generic.Dictionary<string, string> Replacements { get; set; }
		public global::System.Windows.Forms.DialogResult ShowDialog(object p0) { return default; }
	}

}
