// Stand-in for the host program's API: WinForms value editors (numeric text box, position and orientation controls) and conveyor connections.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
	public enum CmMechUnitErrorType
	{
		NoCmMechUnitError
	}

	public enum RobIOSignalType
	{
		DI, DO, AI, AO, GI, GO, DigitalInputAnalog, DigitalOutputAnalog
	}

	/// <summary>A configuration file to load into a controller.</summary>
	public class ConfigurationFile
	{
		public ConfigurationFile(string fullPath)
		{
			FullPath = fullPath;
		}

		public string FullPath { get; }
	}

	/// <summary>The connection of a conveyor to a mechanical unit of a controller.</summary>
	public class ConveyorConnection : ProjectObject
	{
		public RsIrc5Controller Irc5Controller { get; set; }

		public string MechanicalUnitName { get; set; }

		/// <summary>The name shown to the user: "conveyor/mechanical unit" unless set.</summary>
		public string DisplayName
		{
			get { return _displayName ?? (Parent?.Name + "/" + MechanicalUnitName); }
			set { _displayName = value; }
		}

		private string _displayName;

		/// <summary>The connection frame.</summary>
		public Transform Transform => _transform ?? (_transform = new Transform(this));

		private Transform _transform;

		public RsMechanicalUnit GetMechanicalUnit()
		{
			return Irc5Controller?.MechanicalUnits[MechanicalUnitName];
		}

		/// <summary>The task that holds the connected mechanical unit.</summary>
		public RsTask GetTask()
		{
			return GetMechanicalUnit()?.GetTask();
		}
	}

	/// <summary>A text box for a number with limits; IsValid tells whether the text is a number within them.</summary>
	public class NumericTextBox : UserControl
	{
		private readonly TextBox _box = new TextBox { Dock = DockStyle.Fill, TextAlign = HorizontalAlignment.Right };
		private readonly Label _unit = new Label { Dock = DockStyle.Right, AutoSize = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
		private double _value;
		private bool _isValid = true;
		private bool _setting;
		private BuiltinQuantity _quantity;

		public NumericTextBox()
		{
			Controls.Add(_box);
			Controls.Add(_unit);
			Height = _box.Height;
			_box.TextChanged += (s, e) => { if (!_setting) ReadText(); };
			ShowText();
		}

		public double Value
		{
			get { return _value; }
			set
			{
				_value = value;
				ShowText();
				SetValid(InRange(value));
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public double MinValue { get; set; } = double.MinValue;

		public double MaxValue { get; set; } = double.MaxValue;

		public int StepSize { get; set; } = 1;

		public BuiltinQuantity Quantity
		{
			get { return _quantity; }
			set { _quantity = value; _unit.Text = ShowLabel ? UnitText(value) : string.Empty; }
		}

		/// <summary>Whether the unit of Quantity is shown after the number.</summary>
		public bool ShowLabel
		{
			get { return _unit.Visible; }
			set { _unit.Visible = value; _unit.Text = value ? UnitText(_quantity) : string.Empty; }
		}

		public bool ReadOnly
		{
			get { return _box.ReadOnly; }
			set { _box.ReadOnly = value; }
		}

		/// <summary>Whether the user typed the value (set by typing; the owner may reset it).</summary>
		public bool UserEdited { get; set; }

		public bool IsValid => _isValid;

		/// <summary>Gets the error text when the value is invalid.</summary>
		public ErrorProvider ErrorProviderControl { get; set; }

		public event EventHandler ValueChanged;

		public event EventHandler IsValidChanged;

		internal static string UnitText(BuiltinQuantity q)
		{
			switch (q)
			{
				case BuiltinQuantity.Length: return "m";
				case BuiltinQuantity.Angle:
				case BuiltinQuantity.Rotation: return "rad";
				case BuiltinQuantity.Time:
				case BuiltinQuantity.TimeSec: return "s";
				default: return string.Empty;
			}
		}

		private bool InRange(double v)
		{
			return v >= MinValue && v <= MaxValue;
		}

		private void ShowText()
		{
			_setting = true;
			_box.Text = _value.ToString("0.###", CultureInfo.CurrentCulture);
			_setting = false;
		}

		private void ReadText()
		{
			if (double.TryParse(_box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double v) && InRange(v))
			{
				_value = v;
				UserEdited = true;
				SetValid(true);
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				SetValid(false);
			}
		}

		private void SetValid(bool valid)
		{
			ErrorProviderControl?.SetError(this, valid ? string.Empty : string.Format(CultureInfo.CurrentCulture, "Enter a number from {0} to {1}.", MinValue, MaxValue));
			if (valid != _isValid)
			{
				_isValid = valid;
				IsValidChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>Three numeric boxes for a vector (x, y, z) under a label.</summary>
	public abstract class VectorControl : UserControl
	{
		private readonly Label _label = new Label { Dock = DockStyle.Top, AutoSize = true };
		private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
		private readonly NumericTextBox[] _boxes = new NumericTextBox[3];
		private bool _setting;
		private bool _verticalLayout;
		private BuiltinQuantity _labelQuantity;

		protected VectorControl()
		{
			for (int i = 0; i < 3; i++)
			{
				_boxes[i] = new NumericTextBox { Dock = DockStyle.Fill };
				_boxes[i].ValueChanged += (s, e) => { if (!_setting) ValueChanged?.Invoke(this, EventArgs.Empty); };
				_boxes[i].IsValidChanged += (s, e) => IsValidChanged?.Invoke(this, EventArgs.Empty);
				_table.Controls.Add(_boxes[i]);
			}
			Controls.Add(_table);
			Controls.Add(_label);
		}

		public Vector3 Value
		{
			get { return new Vector3(_boxes[0].Value, _boxes[1].Value, _boxes[2].Value); }
			set
			{
				_setting = true;
				for (int i = 0; i < 3; i++)
				{
					_boxes[i].Value = value[i];
				}
				_setting = false;
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public string LabelText
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		public BuiltinQuantity LabelQuantity
		{
			get { return _labelQuantity; }
			set { _labelQuantity = value; foreach (NumericTextBox b in _boxes) b.Quantity = value; }
		}

		/// <summary>How many of the boxes are shown (1 to 3).</summary>
		public int NumTextBoxes
		{
			get { return _boxes.Count(b => b.Visible); }
			set { for (int i = 0; i < 3; i++) _boxes[i].Visible = i < value; }
		}

		public bool ReadOnly
		{
			get { return _boxes[0].ReadOnly; }
			set { foreach (NumericTextBox b in _boxes) b.ReadOnly = value; }
		}

		public bool ShowLabel
		{
			get { return _label.Visible; }
			set { _label.Visible = value; }
		}

		/// <summary>Boxes under each other instead of side by side.</summary>
		public bool VerticalLayout
		{
			get { return _verticalLayout; }
			set
			{
				_verticalLayout = value;
				_table.ColumnCount = value ? 1 : 3;
				_table.RowCount = value ? 3 : 1;
			}
		}

		public bool IsValid => _boxes.All(b => b.IsValid);

		public ErrorProvider ErrorProviderControl
		{
			get { return _boxes[0].ErrorProviderControl; }
			set { foreach (NumericTextBox b in _boxes) b.ErrorProviderControl = value; }
		}

		public event EventHandler ValueChanged;

		public event EventHandler IsValidChanged;
	}

	public class PositionControl : VectorControl
	{
		/// <summary>The orientation control edited together with this one.</summary>
		public OrientationControl OrientationControl { get; set; }

		/// <summary>The frame the position is given in; null for world.</summary>
		public ProjectObject RefCoordSys { get; set; }
	}

	public class OrientationControl : VectorControl
	{
		/// <summary>The position control edited together with this one.</summary>
		public PositionControl PositionControl { get; set; }

		/// <summary>Whether the user may switch between Euler angles and quaternion.</summary>
		public bool EnableModeChange { get; set; }

		/// <summary>Whether the orientation is shown as a quaternion instead of Euler angles.</summary>
		public bool QuaternionMode { get; set; }
	}
}
