// Stand-in for the host program's API: the progress dialog of long controller operations.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RobotStudio.Services.Systems.ReplaceRobotOptions
{
	/// <summary>A progress dialog on its own thread; the stand-in shows nothing and keeps the states and progress it was given.</summary>
	public class ProgressDialog
	{
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();

		ProgressDialog(IWin32Window owner) { Owner = owner; }

		public IWin32Window Owner { get; }
		public bool SupportsProgress { get; set; }
		public bool SupportsCancel { get; set; }
		public CancellationToken CancellationToken => _cancel.Token;
		public List<string> States { get; } = new List<string>();
		public double Progress { get; private set; }
		public bool IsOpen { get; private set; } = true;

		public static Task<ProgressDialog> ShowThreaded(IWin32Window owner) => Task.FromResult(new ProgressDialog(owner));

		public void SetState(string state) => States.Add(state);

		public void SetProgress(double progress) => Progress = progress;

		/// <summary>What the dialog's Cancel button does (only when SupportsCancel).</summary>
		public void Cancel()
		{
			if (SupportsCancel)
				_cancel.Cancel();
		}

		public void Close() => IsOpen = false;
	}
}
