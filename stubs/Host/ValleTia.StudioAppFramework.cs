// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.StudioAppFramework
{
	public partial class GradientLabel : global::System.Windows.Forms.Control
	{
		public GradientLabel() { }
		public int Bottom { get; set; }
		public string Name { get; set; }
		public string Text { get; set; }
	}

	public partial class InertButton
	{
		public InertButton(object p0, object p1, object p2, object p3, object p4) { }
		public event global::System.Action<object, global::System.EventArgs> Click;
		public void OnPaint(object p0) { }
	}

}
