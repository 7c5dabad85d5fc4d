/*
 * Keeps an ordered set of named signal lists and lets the user add and remove lists and tick which
 * signals belong to the selected one. _listNames holds the order and _lists the contents. The
 * combo box mirrors _listNames, and its selection decides which list the check boxes show and
 * edit. Ticks are written into _lists as they happen, so AllLists read after the dialog closes
 * holds every change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.Controller
{
	/// <summary>
	/// Edits the user signal lists of the I/O simulator. AllLists has the form IOSimulator reads
	/// from the "UserSignalLists" attribute: lists separated by '|', each "name:sig1 sig2 ...".
	/// The signals offered are the ones given to the constructor.
	/// </summary>
	public class EditSignalLists : Form
	{
		private readonly List<string> _listNames = new List<string>();
		private readonly Dictionary<string, List<string>> _lists = new Dictionary<string, List<string>>();
		private ComboBox comboBoxLists;
		private Button buttonAdd;
		private Button buttonRemove;
		private CheckedListBox checkedListBoxSignals;
		private Button buttonOK;
		private Button buttonCancel;

		public EditSignalLists(string[] signalNames)
		{
			InitializeComponent();
			checkedListBoxSignals.Items.AddRange(signalNames);
			UpdateControls();
		}

		private void InitializeComponent()
		{
			this.comboBoxLists = new ComboBox();
			this.buttonAdd = new Button();
			this.buttonRemove = new Button();
			this.checkedListBoxSignals = new CheckedListBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// comboBoxLists
			// 
			this.comboBoxLists.Location = new Point(8, 8);
			this.comboBoxLists.Size = new Size(160, 21);
			this.comboBoxLists.SelectedIndexChanged += new EventHandler(this.comboBoxLists_SelectedIndexChanged);
			this.comboBoxLists.TextChanged += new EventHandler(this.comboBoxLists_TextChanged);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Location = new Point(176, 7);
			this.buttonAdd.Size = new Size(75, 23);
			this.buttonAdd.Text = ControllerResource.IOSIM_LIST_ADD;
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Location = new Point(257, 7);
			this.buttonRemove.Size = new Size(75, 23);
			this.buttonRemove.Text = ControllerResource.IOSIM_LIST_REMOVE;
			this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
			// 
			// checkedListBoxSignals
			// 
			this.checkedListBoxSignals.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.checkedListBoxSignals.CheckOnClick = true;
			this.checkedListBoxSignals.Location = new Point(8, 38);
			this.checkedListBoxSignals.Size = new Size(324, 244);
			this.checkedListBoxSignals.ItemCheck += new ItemCheckEventHandler(this.checkedListBoxSignals_ItemCheck);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(176, 290);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Text = ControllerResource.Ok;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(257, 290);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Text = ControllerResource.CANCEL;
			// 
			// EditSignalLists
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(340, 322);
			this.Controls.Add(this.comboBoxLists);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.checkedListBoxSignals);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.Name = "EditSignalLists";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = ControllerResource.IOSIM_EDIT_LISTS;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Entries without ':' are skipped, and of two lists with one name the first is kept.
		/// </summary>
		public string AllLists
		{
			get
			{
				// Writes the lists in their stored order: a list A with s1 and s2 and an empty
				// list B give "A:s1 s2|B:".
				return string.Join("|", _listNames.Select(name => name + ":" + string.Join(" ", _lists[name])));
			}
			set
			{
				_listNames.Clear();
				_lists.Clear();
				foreach (string l in (value ?? string.Empty).Split('|'))
				{
					// Only the text before the first ':' and the text between the first and second
					// ':' are used; an entry such as "B" with no ':' is dropped.
					string[] fields = l.Split(':');
					if (fields.Length >= 2 && !_lists.ContainsKey(fields[0]))
					{
						_listNames.Add(fields[0]);
						// Repeated spaces produce no empty signal names.
						_lists.Add(fields[0], fields[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList());
					}
				}
				comboBoxLists.Items.Clear();
				comboBoxLists.Items.AddRange(_listNames.ToArray());
				// Selecting the first list raises SelectedIndexChanged, which refreshes the
				// checks; the UpdateControls call after it also covers the case with no lists.
				if (comboBoxLists.Items.Count > 0)
					comboBoxLists.SelectedIndex = 0;
				UpdateControls();
			}
		}

		/// <summary>
		/// Null when no list is selected; setting a name that is no list leaves the selection.
		/// </summary>
		public string SelectedList
		{
			get
			{
				return comboBoxLists.SelectedItem as string;
			}
			set
			{
				int index = value != null ? comboBoxLists.Items.IndexOf(value) : -1;
				if (index >= 0)
					comboBoxLists.SelectedIndex = index;
			}
		}

		/// <summary>
		/// The name typed in the box becomes a new, empty list. Names holding the separators ':' or
		/// '|', empty names and names already used are not added.
		/// </summary>
		private void buttonAdd_Click(object sender, EventArgs e)
		{
			string name = comboBoxLists.Text.Trim();
			if (!CanAdd(name))
				return;
			_listNames.Add(name);
			_lists.Add(name, new List<string>());
			// Items.Add returns the new position, so the added list becomes the selected one and
			// all its check boxes clear.
			comboBoxLists.SelectedIndex = comboBoxLists.Items.Add(name);
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			string name = SelectedList;
			if (name == null)
				return;
			_listNames.Remove(name);
			_lists.Remove(name);
			comboBoxLists.Items.Remove(name);
			comboBoxLists.SelectedIndex = comboBoxLists.Items.Count > 0 ? 0 : -1;
			// The box is editable, so its text is reset to the new selection, or emptied, and the
			// Add button's state follows it.
			comboBoxLists.Text = SelectedList ?? string.Empty;
			UpdateControls();
		}

		private void comboBoxLists_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void comboBoxLists_TextChanged(object sender, EventArgs e)
		{
			buttonAdd.Enabled = CanAdd(comboBoxLists.Text.Trim());
		}

		private void checkedListBoxSignals_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			string name = SelectedList;
			if (name == null)
				return;
			string signal = (string)checkedListBoxSignals.Items[e.Index];
			List<string> signals = _lists[name];
			// ItemCheck fires before the check state changes, so e.NewValue, not the box's current
			// state, decides between adding and removing.
			if (e.NewValue == CheckState.Checked && !signals.Contains(signal))
				signals.Add(signal);
			else if (e.NewValue != CheckState.Checked)
				signals.Remove(signal);
		}

		private bool CanAdd(string name)
		{
			return name.Length > 0 && name.IndexOfAny(new char[] { ':', '|' }) < 0 && !_lists.ContainsKey(name);
		}

		/// <summary>
		/// Shows the signals of the selected list as checked; without a list nothing can be checked.
		/// </summary>
		private void UpdateControls()
		{
			string name = SelectedList;
			// The handler is detached while checks are set in code, so showing a list never writes
			// back into it.
			checkedListBoxSignals.ItemCheck -= new ItemCheckEventHandler(this.checkedListBoxSignals_ItemCheck);
			for (int i = 0; i < checkedListBoxSignals.Items.Count; i++)
			{
				bool inList = name != null && _lists[name].Contains((string)checkedListBoxSignals.Items[i]);
				checkedListBoxSignals.SetItemChecked(i, inList);
			}
			checkedListBoxSignals.ItemCheck += new ItemCheckEventHandler(this.checkedListBoxSignals_ItemCheck);
			checkedListBoxSignals.Enabled = name != null;
			buttonRemove.Enabled = name != null;
			buttonAdd.Enabled = CanAdd(comboBoxLists.Text.Trim());
		}
	}
}
