using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.RobApi;

namespace ValleTia.Controller
{
	/// <summary>
	/// Lists the tool data, work objects, paths and targets of a controller, one of its tasks or
	/// paths, or a task context, and synchronizes the checked items. The bool of the constructors
	/// chooses the direction: true writes to the controller, false to the station.
	/// </summary>
	public class Synch : Form
	{
		private readonly object _root;
		private readonly SyncDirection _direction;
		private SynchTreeCtrl _tree;
		private ElementHost elementHost;
		private Label labelRapidErrors;
		private Button buttonOK;
		private Button buttonCancel;

		public Synch(RsPathProcedure path, bool toController) : this((object)path, toController)
		{
		}

		public Synch(RsTask task, bool toController) : this((object)task, toController)
		{
		}

		public Synch(RsIrc5Controller controller, bool toController) : this((object)controller, toController)
		{
		}

		public Synch(RapidTaskContext taskContext, bool toController) : this((object)taskContext, toController)
		{
		}

		private Synch(object root, bool toController)
		{
			_root = root;
			_direction = toController ? SyncDirection.ToController : SyncDirection.ToStation;
			InitializeComponent();
			Text = toController ? ControllerResource.SYNCH_TO_VC_TITLE : ControllerResource.SYNCH_TO_STATION_TITLE;
		}

		private void InitializeComponent()
		{
			this._tree = new SynchTreeCtrl();
			this.elementHost = new ElementHost();
			this.labelRapidErrors = new Label();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// elementHost
			// 
			this.elementHost.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.elementHost.Location = new System.Drawing.Point(8, 8);
			this.elementHost.Size = new System.Drawing.Size(624, 380);
			this.elementHost.Child = this._tree;
			// 
			// labelRapidErrors
			// 
			this.labelRapidErrors.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.labelRapidErrors.Location = new System.Drawing.Point(8, 396);
			this.labelRapidErrors.Size = new System.Drawing.Size(456, 32);
			this.labelRapidErrors.Text = ControllerResource.SYNCH_RAPID_ERRORS;
			this.labelRapidErrors.Visible = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOK.Location = new System.Drawing.Point(476, 400);
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.Text = ControllerResource.Ok;
			this.buttonOK.Enabled = false;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(557, 400);
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = ControllerResource.CANCEL;
			// 
			// Synch
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(640, 432);
			this.Controls.Add(this.elementHost);
			this.Controls.Add(this.labelRapidErrors);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "Synch";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The tree is built once the dialog shows; OK stays disabled until it is complete. RAPID
		/// errors found in the controller's program are shown, and the user may still synchronize.
		/// </summary>
		protected override async void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			try
			{
				await _tree.Init(_root, _direction);
				labelRapidErrors.Visible = _tree.SynchHelper.RapidErrorsDetected;
				buttonOK.Enabled = true;
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
		}

		/// <summary>
		/// The dialog closes with OK after the synchronization, also when it failed: the outcome is
		/// written to the log.
		/// </summary>
		private async void buttonOK_Click(object sender, EventArgs e)
		{
			buttonOK.Enabled = buttonCancel.Enabled = false;
			try
			{
				await _tree.DoSynchAsync();
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
