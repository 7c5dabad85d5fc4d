// Stand-in for the host program's API: WinForms and WPF pieces of the station UI (wizard, signal buttons, controller software picker, dialogs, view models).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.Services.Systems;
using ValleTia.GUISupport;

namespace ABB.Robotics.RobotStudio.Stations
{
	// ---- wizard ----

	public class WizardEventArgs : EventArgs
	{
	}

	public class PageChangedEventArgs : EventArgs
	{
		/// <summary>The index of the page left.</summary>
		public int OldTabIndex { get; set; }

		/// <summary>The index of the page shown.</summary>
		public int TabIndex { get; set; }
	}

	/// <summary>A page of an AdvancedWizard.</summary>
	public class WizardPage : Panel
	{
		public bool Header { get; set; }

		public System.Drawing.Color HeaderBackgroundColor { get; set; }

		public Font HeaderFont { get; set; }

		public bool HeaderImageVisible { get; set; }

		public Font SubTitleFont { get; set; }

		/// <summary>The index of the page Back returns to from this page.</summary>
		public int PreviousPage { get; set; }
	}

	/// <summary>Opens the help topic HelpID.</summary>
	public class HelpTool
	{
		/// <summary>The help topics that were opened, in order.</summary>
		public static List<string> ShownTopics { get; } = new List<string>();

		public string HelpFile { get; set; }

		public string HelpID { get; set; }

		public Control HelpParent { get; set; }

		public void ShowHelp()
		{
			ShownTopics.Add(HelpID);
			if (!string.IsNullOrEmpty(HelpFile))
			{
				System.Windows.Forms.Help.ShowHelp(HelpParent, HelpFile, HelpNavigator.Topic, HelpID);
			}
		}
	}

	// ---- signal buttons ----

	/// <summary>A button that shows a digital signal value (0 or 1).</summary>
	public class DigitalButton : Button
	{
		private int _value;

		/// <param name="toggle">True when the signal stays at the value it is set to; false for a pulse.</param>
		public DigitalButton(bool toggle)
		{
			Toggle = toggle;
			Width = 40;
			UpdateLook();
		}

		public bool Toggle { get; }

		public int Value
		{
			get { return _value; }
			set { _value = value; UpdateLook(); }
		}

		public bool Inverted { get; set; }

		public bool IsInput { get; set; }

		/// <summary>Whether the signal is driven by a cross connection.</summary>
		public bool CrossConnection { get; set; }

		private void UpdateLook()
		{
			Text = _value.ToString();
			BackColor = _value != 0 ? System.Drawing.Color.LimeGreen : SystemColors.Control;
		}
	}

	/// <summary>A box that shows a numeric signal value and edits it; Clicked is raised when an edited value is entered.</summary>
	public class NumericButton : UserControl
	{
		private readonly NumericUpDown _editor = new NumericUpDown { Dock = DockStyle.Fill };
		private double _value;
		private bool _setting;

		/// <param name="valueType">The type of the signal value (float for analog, an integer type for groups).</param>
		public NumericButton(Type valueType)
		{
			ValueType = valueType;
			_editor.DecimalPlaces = valueType == typeof(float) || valueType == typeof(double) ? 3 : 0;
			_editor.Minimum = decimal.MinValue;
			_editor.Maximum = decimal.MaxValue;
			_editor.ValueChanged += (s, e) => { if (!_setting) IsEditing = true; };
			_editor.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) Commit(); };
			_editor.Leave += (s, e) => Commit();
			Height = _editor.Height;
			Controls.Add(_editor);
		}

		public Type ValueType { get; }

		/// <summary>Whether the user has changed the value without entering it yet.</summary>
		public bool IsEditing { get; private set; }

		public bool IsInput { get; set; }

		public decimal MinValue { get { return _editor.Minimum; } set { _editor.Minimum = value; } }

		public decimal MaxValue { get { return _editor.Maximum; } set { _editor.Maximum = value; } }

		public double Value
		{
			get { return _value; }
			set
			{
				if (_value == value)
				{
					return;
				}
				_value = value;
				_setting = true;
				_editor.Value = System.Math.Max(_editor.Minimum, System.Math.Min(_editor.Maximum, (decimal)value));
				_setting = false;
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler ValueChanged;

		/// <summary>Raised when the user enters a value.</summary>
		public event EventHandler Clicked;

		/// <summary>Takes the edited value as Value and raises Clicked.</summary>
		public void Commit()
		{
			if (!IsEditing)
			{
				return;
			}
			IsEditing = false;
			Value = (double)_editor.Value;
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}

	// ---- controller software picker ----

	/// <summary>A labelled combo box of the installed controller software (RobotWareHelper.GetRobotWaresAsync) that pass Filter.</summary>
	public class SelectRobotWareComboBox : UserControl
	{
		private readonly Label _label = new Label { Dock = DockStyle.Left, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };
		private readonly ComboBox _combo = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };

		public SelectRobotWareComboBox()
		{
			Controls.Add(_combo);
			Controls.Add(_label);
			Height = _combo.Height;
			_combo.SelectedIndexChanged += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		public string Label { get { return _label.Text; } set { _label.Text = value; } }

		/// <summary>Which controller software may be listed; null lists all.</summary>
		public Func<RobotWareInfo, bool> Filter { get; set; }

		/// <summary>Whether the location of each controller software is shown beside its name.</summary>
		public bool ShowLocations { get; set; }

		/// <summary>The chosen controller software, or null for none.</summary>
		public RobotWareInfo SelectedRobotWare
		{
			get { return (_combo.SelectedItem as Item)?.RobotWare; }
		}

		public event EventHandler SelectionChanged;

		/// <summary>Lists the controller software that pass Filter and isCompatible, in the host's order, and selects the first (or none).</summary>
		public void SelectCompatibleMedia(Func<RobotWareInfo, bool> isCompatible, bool showSelectNone)
		{
			List<RobotWareInfo> all = global::ABB.Robotics.RobotStudio.UI.RobotWareHelper.GetRobotWaresAsync().GetAwaiter().GetResult();
			List<Item> items = all.Where(rw => (Filter == null || Filter(rw)) && (isCompatible == null || isCompatible(rw)))
				.Select(rw => new Item(rw, ShowLocations)).ToList();
			_combo.BeginUpdate();
			_combo.Items.Clear();
			if (showSelectNone)
			{
				_combo.Items.Add(new Item(null, false));
			}
			_combo.Items.AddRange(items.ToArray());
			_combo.EndUpdate();
			_combo.SelectedIndex = items.Count > 0 ? (showSelectNone ? 1 : 0) : (showSelectNone ? 0 : -1);
		}

		private class Item
		{
			private readonly bool _showLocation;

			public Item(RobotWareInfo robotWare, bool showLocation)
			{
				RobotWare = robotWare;
				_showLocation = showLocation;
			}

			public RobotWareInfo RobotWare { get; }

			public override string ToString()
			{
				if (RobotWare == null)
				{
					return "(None)";
				}
				string path = RobotWare.RpkInfo?.UnpackedDirectory?.FullName;
				return _showLocation && path != null ? RobotWare + " (" + path + ")" : RobotWare.ToString();
			}
		}
	}

	// ---- dialogs ----

	public enum MessageBoxExButtons
	{
		OK, Cancel, Yes, No, YesNo, YesNoCancel
	}

	/// <summary>A message box that can also offer a "don't ask again" choice.</summary>
	public static class MessageBoxEx
	{
		public static MessageBoxExButtons Show(IWin32Window owner, string text, string caption, MessageBoxExButtons buttons, Icon icon)
		{
			bool dontAsk = false;
			return Show(owner, text, caption, buttons, icon, null, ref dontAsk);
		}

		/// <summary>
		/// Records the message in HostDialogs and takes the answer queued there (HostDialogs.Answers), else Cancel
		/// (No for Yes/No); the check box text is shown under the message and isChecked stays as it is.
		/// </summary>
		public static MessageBoxExButtons Show(IWin32Window owner, string text, string caption, MessageBoxExButtons buttons, Icon icon, string checkBoxText, ref bool isChecked)
		{
			string message = string.IsNullOrEmpty(checkBoxText) ? text : text + System.Environment.NewLine + "[ ] " + checkBoxText;
			DialogResult dismissed = buttons == MessageBoxExButtons.YesNo ? DialogResult.No : buttons == MessageBoxExButtons.OK ? DialogResult.OK : DialogResult.Cancel;
			switch (HostDialogs.Answer("MessageBoxEx", caption + ": " + message, dismissed))
			{
				case DialogResult.Yes: return MessageBoxExButtons.Yes;
				case DialogResult.No: return MessageBoxExButtons.No;
				case DialogResult.Cancel: return MessageBoxExButtons.Cancel;
				default: return MessageBoxExButtons.OK;
			}
		}
	}

	/// <summary>Shows an event log entry given as HTML (as text).</summary>
	public class EventLogForm : Form
	{
		private readonly TextBox _text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };

		public EventLogForm()
		{
			Size = new Size(500, 300);
			Controls.Add(_text);
		}

		public string Html { get; private set; }

		public void SetHTML(string html)
		{
			Html = html;
			_text.Text = html;
		}
	}

	public static class WpfDialog
	{
		/// <summary>A modal WPF dialog around the element: records it in HostDialogs and gives true when OK is queued there, else false.</summary>
		public static bool? Show(System.Windows.FrameworkElement content, string title)
		{
			return HostDialogs.Answer("WpfDialog", title, DialogResult.Cancel) == DialogResult.OK;
		}
	}

	public static class WinFormsUtils
	{
		/// <summary>Widens the drop-down list to the widest item.</summary>
		public static void AdjustDropDown(ComboBox comboBox)
		{
			int width = comboBox.Width;
			foreach (object item in comboBox.Items)
			{
				width = System.Math.Max(width, TextRenderer.MeasureText(comboBox.GetItemText(item), comboBox.Font).Width + SystemInformation.VerticalScrollBarWidth);
			}
			comboBox.DropDownWidth = width;
		}

		/// <summary>Scales the column widths from 96 dpi to the screen's.</summary>
		public static void ScaleColumns(ListView listView)
		{
			float factor;
			using (Graphics g = listView.CreateGraphics())
			{
				factor = g.DpiX / 96f;
			}
			foreach (ColumnHeader c in listView.Columns)
			{
				c.Width = (int)(c.Width * factor);
			}
		}
	}

	public class ExceptionLogMessage : LogMessage
	{
		public ExceptionLogMessage(string text, Exception exception)
			: base(text + ": " + exception.Message, LogMessageSeverity.Error)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
	}

	// ---- WPF ----

	/// <summary>The tree icons by object type name: a blank 16x16 image per name.</summary>
	public static class TreeImageHelper
	{
		private static readonly Dictionary<string, ImageSource> _images = new Dictionary<string, ImageSource>();

		public static ImageSource GetImage(string name)
		{
			if (!_images.TryGetValue(name, out ImageSource image))
			{
				image = BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
				_images.Add(name, image);
			}
			return image;
		}
	}

	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void Notify(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>A template selector (e.g. robot variant choices) as shown in a WPF list: its name, its items and the selected index.</summary>
	public class SelectorInfoVm : INotifyPropertyChanged
	{
		public SelectorInfoVm(SelectorInfo info)
		{
			Info = info;
			Items = info.Items.Select(i => new SelectorItemVm(i)).ToList();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public SelectorInfo Info { get; }

		public string DisplayName
		{
			get { return Info.Caption; }
		}

		public List<SelectorItemVm> Items { get; }

		/// <summary>The selected item of the selector; setting it selects in the selector.</summary>
		public int SelectedIndex
		{
			get { return Info.GetSelection(); }
			set
			{
				Info.SetSelection(value);
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedIndex)));
			}
		}
	}

	public class SelectorItemVm
	{
		public SelectorItemVm(SelectorItem item)
		{
			TempSelectorItem = item;
		}

		public SelectorItem TempSelectorItem { get; }

		/// <summary>The options the item stands for.</summary>
		public List<global::RobotStudio.API.Internal.OptionInfo> Features
		{
			get { return TempSelectorItem.Features; }
		}
	}
}
