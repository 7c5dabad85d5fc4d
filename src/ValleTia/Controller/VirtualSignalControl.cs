/*
 * An editor page that lists a station's IO signals and lets the user add digital or analog rows
 * with generated names, rename them and remove them. Changes stay in the list view and in
 * m_removed until Apply writes them to the station inside one undo step. Layout properties add or
 * remove buttons in the flow panel rather than hiding them. The control signals pending changes
 * through CanApplyChanged, and selection and value changes through its other events.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using static ABB.Robotics.RobotStudio.Project;

using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using System.Xml.Linq;

namespace ValleTia.Controller
{
	[DesignTimeVisible(false)]
	public class VirtualSignalControl : UserControl, IDialogPage
	{
		private Station m_stn;
		/// <summary>
		/// Names of rows removed since the last Station assignment or Apply. Apply deletes these
		/// from the station.
		/// </summary>
		StringCollection m_removed = new StringCollection();
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private Button buttonAddDigital;
		private Button buttonAddAnalog;
		private Button buttonRemove;
		private bool m_canApply;
		bool m_showErrorOnMissingSignal = false;
		private ErrorProvider errorProviderSignal;
		private RadioButton radioButtonSignalTrue;
		private RadioButton radioButtonSignalFalse;

		private System.ComponentModel.IContainer components;
		private FlowLayoutPanel flowLayoutPanel1;

		public event EventHandler SelectedSignalChanged;
		public event EventHandler DigitalSignalValueChanged;

		public VirtualSignalControl()
		{
			this.InitializeComponent();
		}

		[Browsable(false)]
		public Station Station
		{
			get { return this.m_stn; }
			set
			{
				m_stn = value;
				// Assigning a station discards pending removals and all rows, then rebuilds the
				// list. Digital inputs and outputs are always listed, analog ones only when
				// DigitalOnly is false, and other signal types never.
				this.m_removed.Clear();
				this.listView1.Items.Clear();
				if (this.m_stn != null)
				{
					foreach (IOSignal signal in this.m_stn.IOSignals)
					{
						if (signal.SignalType == IOSignalType.DigitalInput || signal.SignalType == IOSignalType.DigitalOutput)
						{
							ListViewItem item = new ListViewItem(signal.Name);
							item.Name = signal.Name;
							item.SubItems.Add(ControllerResource.IO_DIGITAL);
							this.listView1.Items.Add(item);
						}
						else if (signal.SignalType == IOSignalType.AnalogInput || signal.SignalType == IOSignalType.AnalogOutput)
						{
							if (!this.DigitalOnly)
							{
								ListViewItem item = new ListViewItem(signal.Name);
								item.Name = signal.Name;
								item.SubItems.Add(ControllerResource.IO_ANALOG);
								this.listView1.Items.Add(item);
							}
						}
					}
				}
				// A freshly loaded list matches the station, so nothing is pending.
				this.CanApply = false;
			}
		}

		public bool DigitalOnly
		{
			// The state is derived from whether the analog button sits in the panel, with no
			// separate field. Clearing it reinserts the button at index 1, right after the digital
			// button.
			get { return !this.flowLayoutPanel1.Controls.Contains(this.buttonAddAnalog); }
			set
			{
				if (value)
                {
					this.flowLayoutPanel1.Controls.Remove(this.buttonAddAnalog);
				}
				else if(this.DigitalOnly)
                {
					this.InsertControl(this.buttonAddAnalog, 1);
				}
			}
		}

        private void InsertControl(Control control, int index)
        {
            // The panel's controls are rebuilt in the new order. For example, inserting Analog at
            // 1 into [Digital, Remove, True, False] gives [Digital, Analog, Remove, True, False].
            ArrayList controlCollection = new ArrayList(this.flowLayoutPanel1.Controls);
            controlCollection.Insert(index, control);

			this.flowLayoutPanel1.Controls.Clear();
			this.flowLayoutPanel1.Controls.AddRange((Control[])controlCollection.ToArray(typeof(Control)));
		}

		public bool MultiSelectSignals
		{
			get { return this.listView1.MultiSelect; }
			set { this.listView1.MultiSelect = value; }
		}

		public bool ShowRemoveButton
		{
			get { return this.flowLayoutPanel1.Controls.Contains(this.buttonRemove); }
			set
			{
				if (!value)
				{
					this.flowLayoutPanel1.Controls.Remove(this.buttonRemove);
				}
				else if (!this.ShowRemoveButton)
				{
					// Remove goes right after the add buttons: index 1 without the analog button,
					// 2 with it.
					this.InsertControl(this.buttonRemove, this.DigitalOnly ? 1 : 2);
				}
			}
		}

		[DefaultValue(false)]
		public bool ShowSignalValueRadioButtons
		{
			get { return this.flowLayoutPanel1.Controls.Contains(this.radioButtonSignalTrue); }
			set
			{
				if (!value)
				{
					this.flowLayoutPanel1.Controls.Remove(this.radioButtonSignalTrue);
					this.flowLayoutPanel1.Controls.Remove(this.radioButtonSignalFalse);
				}
				else if (!this.ShowSignalValueRadioButtons)
				{
					this.flowLayoutPanel1.Controls.Add(this.radioButtonSignalTrue);
					this.flowLayoutPanel1.Controls.Add(this.radioButtonSignalFalse);
				}
			}
		}

		public bool ShowErrorOnMissingSignal
		{
			get { return this.m_showErrorOnMissingSignal; }
			set { this.m_showErrorOnMissingSignal = value; }
		}

		[Browsable(false)]
		public string SelectedSignal
		{
			// Null when zero rows or several rows are selected.
			get { return this.listView1.SelectedItems.Count == 1 ? this.listView1.SelectedItems[0].Text : null; }
			set
			{
				if (value != this.SelectedSignal)
				{
					this.listView1.SelectedItems.Clear();
					// Lookup is by item Name, which every code path keeps equal to the text. A
					// missing name shows an error on the list, which the selection handler clears
					// later.
					if (this.listView1.Items.ContainsKey(value))
						this.listView1.SelectedIndices.Add(this.listView1.Items[value].Index);
					else if (this.ShowErrorOnMissingSignal)
						this.errorProviderSignal.SetError(this.listView1, string.Format(ControllerResource.VIRTUAL_SIGNAL_MISSING, value));
				}
			}
		}

		[Browsable(false)]
		public bool DigitalSignalValue
		{
			get { return this.radioButtonSignalTrue.Checked; }
			set
			{
				// The two buttons share a container, so checking one unchecks the other. Any
				// actual change therefore fires the True button's handler.
				if (value)
					this.radioButtonSignalTrue.Checked = true;
				else
					this.radioButtonSignalFalse.Checked = true;
			}
		}

		#region IDialogPage Members

		public bool CanApply
		{
			get { return this.m_canApply; }
			set
			{
				// The event is raised only on a real change.
				if (value != this.m_canApply)
				{
					this.m_canApply = value;
					if (this.CanApplyChanged != null)
						this.CanApplyChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler CanApplyChanged;

		public bool Apply()
		{
			// EndUndoStep sits in finally so the undo step is closed even if a station call
			// throws.
			UndoContext.BeginUndoStep(ControllerResource.UNDO_APPLY_VIRTUAL_SIGNALS);
			try
			{
				// Removals run before additions, so a removed name that a renamed row reuses
				// becomes a fresh signal. Names the station lacks, such as rows never applied, are
				// skipped.
				foreach (string name in this.m_removed)
				{
					if (this.m_stn.IOSignals.Contains(name))
						this.m_stn.IOSignals.Remove(name);
				}
				this.m_removed.Clear();

				foreach (ListViewItem item in this.listView1.Items)
				{
					if (!this.m_stn.IOSignals.Contains(item.Text))
					{
						// Only names the station lacks are added, and existing signals are left
						// untouched. A Tag of true makes a digital input and false makes an analog
						// input.
						if ((bool)item.Tag)
							this.m_stn.IOSignals.Add(new IOSignal(item.Text, IOSignalType.DigitalInput));
						else
							this.m_stn.IOSignals.Add(new IOSignal(item.Text, IOSignalType.AnalogInput));
					}
				}
				this.CanApply = false;
			}
			finally
			{
				UndoContext.EndUndoStep();
			}

			return true;
		}

		#endregion

		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.buttonRemove.Enabled = this.listView1.SelectedIndices.Count > 0;
			// A row counts as digital when its second column equals the digital resource text. The
			// value buttons are enabled only for a single digital row.
			bool digital = this.listView1.SelectedItems.Count == 1 && this.listView1.SelectedItems[0].SubItems[1].Text == ControllerResource.IO_DIGITAL;
			this.radioButtonSignalTrue.Enabled = digital;
			this.radioButtonSignalFalse.Enabled = digital;
			if (this.SelectedSignalChanged != null)
				this.SelectedSignalChanged(this, EventArgs.Empty);
			if (this.ShowErrorOnMissingSignal && this.SelectedSignal != null)
				this.errorProviderSignal.SetError(this.listView1, string.Empty);
		}

		private void buttonAddDigital_Click(object sender, EventArgs e)
		{
			string name;
			// Numbers are tried from 1 until the formatted name is unused by any row. For example,
			// with numbers 1 and 2 taken, 3 is chosen.
			int index = 1;
			do
			{
				name = string.Format(ControllerResource.IO_DIGITAL_NUMBER, (index++).ToString());
			} while (this.listView1.Items.ContainsKey(name));
			ListViewItem item = new ListViewItem(name);
			item.Name = name;
			item.Tag = true;
			item.SubItems.Add(ControllerResource.IO_DIGITAL);
			this.listView1.Items.Add(item);
			// Label editing is switched on only for this new row. AfterLabelEdit switches it off
			// again, so Apply becomes possible only after the edit ends.
			this.listView1.LabelEdit = true;
			item.BeginEdit();
			this.CanApply = false;
		}

		private void buttonAddAnalog_Click(object sender, EventArgs e)
		{
			string name;
			int index = 1;
			do
			{
				name = string.Format(ControllerResource.IO_ANALOG_NUMBER, (index++).ToString());
			} while (this.listView1.Items.ContainsKey(name));
			ListViewItem item = new ListViewItem(name);
			item.Name = name;
			// A Tag of false marks the row as analog for Apply. The naming loop matches the
			// digital one.
			item.Tag = false;
			item.SubItems.Add(ControllerResource.IO_ANALOG);
			this.listView1.Items.Add(item);
			this.listView1.LabelEdit = true;
			item.BeginEdit();
			this.CanApply = false;
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in this.listView1.SelectedItems)
			{
				// The name is recorded so Apply can delete it from the station.
				this.m_removed.Add(item.Text);
				this.listView1.Items.Remove(item);
			}
			this.CanApply = true;
		}

		private void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			string name = e.Label;
			// A duplicate name cancels the edit and keeps the generated name. A null or empty
			// label leaves the row unchanged. Either way, editing ends and Apply is enabled.
			if (this.listView1.Items.ContainsKey(name))
				e.CancelEdit = true;
			else if (!String.IsNullOrEmpty(name))
			{
				ListViewItem item = this.listView1.Items[e.Item];
				item.Text = name;
				// Name follows Text so ContainsKey lookups keep matching.
				item.Name = name;
			}
			this.listView1.LabelEdit = false;
			this.CanApply = true;
		}

		private void radioButtonSignalTrue_CheckedChanged(object sender, EventArgs e)
		{
			// Only the True button is wired, but the paired False button unchecks it, so both
			// choices raise the event.
			if (this.DigitalSignalValueChanged != null)
				this.DigitalSignalValueChanged(this, EventArgs.Empty);
		}
		
		#region IDialogPageBase Members

		public event EventHandler Activated;

		public string Caption
		{
			get { return ControllerResource.StationSignals; }
		}

		public Bitmap Icon
		{
			// No image is supplied for the page.
			get { return null; }
		}

		#endregion

		#region Component Designer generated code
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
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualSignalControl));
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.buttonAddDigital = new System.Windows.Forms.Button();
			this.buttonAddAnalog = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.errorProviderSignal = new System.Windows.Forms.ErrorProvider(this.components);
			this.radioButtonSignalTrue = new System.Windows.Forms.RadioButton();
			this.radioButtonSignalFalse = new System.Windows.Forms.RadioButton();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.errorProviderSignal)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// listView1
			// 
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.HideSelection = false;
			this.listView1.Name = "listView1";
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_AfterLabelEdit);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// buttonAddDigital
			// 
			resources.ApplyResources(this.buttonAddDigital, "buttonAddDigital");
			this.buttonAddDigital.Name = "buttonAddDigital";
			this.buttonAddDigital.UseVisualStyleBackColor = true;
			this.buttonAddDigital.Click += new System.EventHandler(this.buttonAddDigital_Click);
			// 
			// buttonAddAnalog
			// 
			resources.ApplyResources(this.buttonAddAnalog, "buttonAddAnalog");
			this.buttonAddAnalog.Name = "buttonAddAnalog";
			this.buttonAddAnalog.UseVisualStyleBackColor = true;
			this.buttonAddAnalog.Click += new System.EventHandler(this.buttonAddAnalog_Click);
			// 
			// buttonRemove
			// 
			resources.ApplyResources(this.buttonRemove, "buttonRemove");
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.UseVisualStyleBackColor = true;
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// errorProviderSignal
			// 
			this.errorProviderSignal.ContainerControl = this;
			// 
			// radioButtonSignalTrue
			// 
			resources.ApplyResources(this.radioButtonSignalTrue, "radioButtonSignalTrue");
			this.radioButtonSignalTrue.Checked = true;
			this.radioButtonSignalTrue.Name = "radioButtonSignalTrue";
			this.radioButtonSignalTrue.TabStop = true;
			this.radioButtonSignalTrue.UseVisualStyleBackColor = true;
			this.radioButtonSignalTrue.CheckedChanged += new System.EventHandler(this.radioButtonSignalTrue_CheckedChanged);
			// 
			// radioButtonSignalFalse
			// 
			resources.ApplyResources(this.radioButtonSignalFalse, "radioButtonSignalFalse");
			this.radioButtonSignalFalse.Name = "radioButtonSignalFalse";
			this.radioButtonSignalFalse.UseVisualStyleBackColor = true;
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.buttonAddDigital);
			this.flowLayoutPanel1.Controls.Add(this.buttonAddAnalog);
			this.flowLayoutPanel1.Controls.Add(this.buttonRemove);
			this.flowLayoutPanel1.Controls.Add(this.radioButtonSignalTrue);
			this.flowLayoutPanel1.Controls.Add(this.radioButtonSignalFalse);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// VirtualSignalControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.listView1);
			this.Name = "VirtualSignalControl";
			((System.ComponentModel.ISupportInitialize)(this.errorProviderSignal)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
