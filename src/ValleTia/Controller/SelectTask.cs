/*
 * Shows a small modal dialog listing the given task names with the first one preselected; after OK
 * the caller reads the choice with GetSelectedTask.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.Controller
{
	/// <summary>
	/// Asks which motion task a new mechanical unit goes to. The first task starts selected.
	/// </summary>
	public class SelectTask : Form
	{
		private Label label1;
		private ListBox listBoxTasks;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// The list holds the task names.
		/// </summary>
		public SelectTask(ArrayList taskNames)
		{
			InitializeComponent();
			// Items are added unchanged, so a non-string entry shows through its ToString, but
			// GetSelectedTask returns null for it.
			foreach (object taskName in taskNames)
				listBoxTasks.Items.Add(taskName);
			if (listBoxTasks.Items.Count > 0)
				listBoxTasks.SelectedIndex = 0;
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.listBoxTasks = new ListBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new Point(8, 8);
			this.label1.Size = new Size(264, 32);
			this.label1.Text = ControllerResource.SELECT_TASK_FOR_MECHUNIT;
			// 
			// listBoxTasks
			// 
			this.listBoxTasks.Location = new Point(8, 44);
			this.listBoxTasks.Size = new Size(264, 108);
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(116, 160);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = ControllerResource.Ok;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(197, 160);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = ControllerResource.CANCEL;
			// 
			// SelectTask
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(280, 192);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listBoxTasks);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectTask";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = ControllerResource.SELECT_TASK;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Null when no task is selected.
		/// </summary>
		public string GetSelectedTask()
		{
			return listBoxTasks.SelectedItem as string;
		}
	}
}
