/*
 * Searches a control tree depth-first and returns the first focused control it finds, or null if
 * none is focused.
 */
using System;

namespace wellavio.UI.Controller
{
	public class Util
	{
		static public System.Windows.Forms.Control getCurrentControl( System.Windows.Forms.Control vc)
		{
			if (vc.Focused)
				return vc;
			else if (vc.Controls.Count.Equals(0))
				return null;
			else
			{
				// Each child whose subtree has focus is searched twice: once for the test and once
				// for the return value.
				foreach(System.Windows.Forms.Control vvc in vc.Controls)
					if (getCurrentControl(vvc)!=null)
						return getCurrentControl(vvc);
				return null;
			}
		}
	}
}
