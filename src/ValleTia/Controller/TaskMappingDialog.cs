/*
 * A modal dialog that asks the user to pair the named task with one of the given existing tasks or
 * with a new task. The list starts with the first task selected and "existing" checked. Toggling
 * the radio buttons enables or disables the list. After OK closes the dialog, SelectedTask reports
 * the choice.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Controller
{
	/// <summary>
	/// Summary description for TaskMappingDialog.
	/// </summary>
	public class TaskMappingDialog : Form
	{
		private Label label1;
		private ListBox listBox1;
		private Button buttonOK;
		private RadioButton radioExisting;
		private RadioButton radioNewTask;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TaskMappingDialog(string taskName, IEnumerable<RsTask> eligibleTasks)
		{
			InitializeComponent();
			// The label's resource text serves as a format template, and the task name fills its
			// placeholder.
			label1.Text = string.Format(label1.Text, taskName);
			foreach (RsTask task in eligibleTasks)
				listBox1.Items.Add(task);
			radioExisting.Checked = true;
			// eligibleTasks must yield at least one task, because selecting index 0 in an empty
			// list throws.
			listBox1.SelectedIndex = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskMappingDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.radioExisting = new System.Windows.Forms.RadioButton();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.radioNewTask = new System.Windows.Forms.RadioButton();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// radioExisting
			// 
			resources.ApplyResources(this.radioExisting, "radioExisting");
			this.radioExisting.Name = "radioExisting";
			this.radioExisting.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// listBox1
			// 
			resources.ApplyResources(this.listBox1, "listBox1");
			this.listBox1.Name = "listBox1";
			// 
			// radioNewTask
			// 
			resources.ApplyResources(this.radioNewTask, "radioNewTask");
			this.radioNewTask.Name = "radioNewTask";
			this.radioNewTask.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			// 
			// TaskMappingDialog
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ControlBox = false;
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.radioNewTask);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.radioExisting);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "TaskMappingDialog";
			this.ResumeLayout(false);

		}
		#endregion

		private void radioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			this.listBox1.Enabled = this.radioExisting.Checked;
		}

		public RsTask SelectedTask
		{
			// Null stands for the new-task choice. Otherwise the highlighted entry comes back as
			// an RsTask.
			get { return this.radioExisting.Checked ? this.listBox1.SelectedItem as RsTask : null; }
		}
	}
}
