// Stand-in for the host's virtual teach pendant program. Started as "<system id> /panel [/notop] [/noregion]",
// it shows one pendant window for that system until the window is closed; each start is noted in
// "Virtual FlexPendant.log" beside the program as "<process id> <arguments>".
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Virtual FlexPendant.log");
		File.AppendAllText(log, System.Diagnostics.Process.GetCurrentProcess().Id + " " + string.Join(" ", args) + Environment.NewLine);
		Application.Run(new Form { Text = "Virtual FlexPendant " + args.FirstOrDefault(), TopMost = !args.Contains("/notop") });
	}
}
