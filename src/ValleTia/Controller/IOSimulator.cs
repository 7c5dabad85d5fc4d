/*
 * Shows the I/O signals of one source as a grid of buttons and lets the user set them. The source
 * is either a started IRC5 controller reached over a connection or an object exposing its own
 * signal collection. SetController releases the old source and hooks the new one, then starts a
 * chain of combo selections (filter type, filter value, range) whose handlers end by rebuilding
 * the grid. Controller grids are built by UpdateControllerIOList and kept live by subscriptions;
 * component grids are built by UpdateVirtualIOList and kept live by component events. m_Controls
 * maps each shown signal name to its button, so every incoming change can find its control.
 */
namespace ValleTia.Controller
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Drawing;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;
  using ValleTia.GUISupport;
  using ABB.Robotics.RobotStudio;
  using ABB.Robotics.RobotStudio.Stations;
  using ABB.Robotics.RobotStudio.Diagnostics;
  using RobotStudio.API.Internal;
  using RobotStudio.Services.RobApi;
  using RobotStudio.Services.RobApi.Retained;
  using RobotStudio.Services.Controller;
  using ABB.Robotics.RobotStudio.UI;
  using ABB.Robotics.RobotStudio.Stations.Forms;
  using ABB.Robotics.RobotStudio.Controllers;
  using ABB.Robotics.RobotStudio.Environment;
  using ABB.Robotics.RobotStudio.Documents;

  /// <summary>
  /// Hidden from the designer toolbox; the control is created in code, and SetController looks up
  /// its host window through UIEnvironment.Windows to set the caption.
  /// </summary>
  [System.ComponentModel.DesignTimeVisible(false)]
  public class IOSimulator : UserControl
  {
    /// <summary>
    /// The station whose ProjectObjectRemoved event is currently hooked, kept so the handler is
    /// detached from that same instance when the active project changes or on dispose.
    /// </summary>
    private Station _station;
    /// <summary>
    /// Current signal source: an IRC5 controller, the active station, a graphic component with
    /// signals, or null when nothing can be simulated. Every refresh and every write branches on
    /// its runtime type.
    /// </summary>
    private ProjectObject m_ctrl;
    /// <summary>
    /// Connection to m_ctrl when it is an IRC5 controller, null otherwise. A non-null value marks
    /// the controller path in SetController and gates IsEnabled and InitialUpdateIOs.
    /// </summary>
    private RobControllerConnection _conn;
    private System.ComponentModel.IContainer components;
    private ComboBox comboBoxSystem;
    private Label labelSystem;
    private Label label2;
    private ComboBox comboBoxFilterType;
    private TableLayoutPanel tableLayoutPanel1;
    private Label labelInputs;
    private ComboBox comboBoxFilter;
    private Label labelFilter;
    private Panel panelIOs;
    private TableLayoutPanel tableLayoutPanel2;
    private Label labelOutputs;
    private Panel panelFilter;
    private ToolTip toolTip1;
    private NumericUpDown numericUpDownGroup;
    private Button buttonGroup;
    private Timer timerUpdateGroupValue;
    private Panel panelFilter2;
    private Button buttonEditLists;
    private Label labelRange;
    private ComboBox comboBoxRange;
    private Timer timerSetAnalogValue;
    private SplitContainer splitContainer1;
    /// <summary>
    /// Ids returned by SubscribeOnIOSignal. They are released through TryUnsubscribe before each
    /// resubscription and whenever the source changes.
    /// </summary>
    private readonly List<uint> _subscriptions = new List<uint>();
    /// <summary>
    /// User list name mapped to its signal names, parsed from the source's UserSignalLists
    /// attribute by UpdateUserLists.
    /// </summary>
    private readonly Dictionary<string, StringCollection> m_UserLists = new Dictionary<string, StringCollection>();
    /// <summary>
    /// Signal name mapped to the button showing it. Change handlers use it to route values, and it
    /// is emptied whenever the grid is rebuilt or the source changes.
    /// </summary>
    private readonly Dictionary<string, Control> m_Controls = new Dictionary<string, Control>();

    /// <summary>
    /// Static project and controller events are hooked here and unhooked in Dispose. The station
    /// handler is tracked through _station so it can be moved when the active project changes.
    /// </summary>
    public IOSimulator()
    {
      this.InitializeComponent();
      Project.ActiveProjectChanged += new EventHandler(this.Project_ActiveProjectChanged);
      ControllerManager.ControllerRemoved += new ControllerReferenceChangedEventHandler(this.ControllerManager_ControllerRemoved);
      Project.UndoContext.Undone += new EventHandler(this.UndoContext_UndoneRedone);
      Project.UndoContext.Redone += new EventHandler(this.UndoContext_UndoneRedone);

      _station = Station.ActiveStation;
      _station.ProjectObjectRemoved += ActiveProject_ProjectObjectRemoved;
    }

    /// <summary>
    /// If the object removed from the station is the one picked in the system combo, the view falls
    /// back to the station's own signals instead of showing a removed source.
    /// </summary>
    private void ActiveProject_ProjectObjectRemoved(object sender, ProjectObjectRemovedEventArgs e)
    {
      if (e.RemovedObject == comboBoxSystem.SelectedItem)
      {
        SetController(Station.ActiveStation);
      }
    }

    private void UndoContext_UndoneRedone(object sender, EventArgs e)
    {
      // Handle virtual signal list updates when we perform a mount or unmount as we add or remove signals
      if (m_ctrl is IHasIOSignals)
      {
        // Only the grid is rebuilt; the range combo keeps its current choice.
        this.UpdateVirtualIOList(true);
      }
    }

    /// <summary>
    /// SetController(null) runs first so the current source's events and subscriptions are released
    /// while _conn and m_ctrl are still set. The static Project and ControllerManager events must
    /// be removed too, or their delegates would keep this control reachable after disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.SetController(null);
        Project.ActiveProjectChanged -= new EventHandler(this.Project_ActiveProjectChanged);
        ControllerManager.ControllerRemoved -= new ControllerReferenceChangedEventHandler(this.ControllerManager_ControllerRemoved);
        Project.UndoContext.Undone -= new EventHandler(this.UndoContext_UndoneRedone);
        Project.UndoContext.Redone -= new EventHandler(this.UndoContext_UndoneRedone);

        if (_station != null) _station.ProjectObjectRemoved -= ActiveProject_ProjectObjectRemoved;
        _station = null;

        if (components != null)
        {
          components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// The removal handler is moved from the old station to the new one, so only one station is
    /// watched. The new station's own signals are then shown.
    /// </summary>
    private void Project_ActiveProjectChanged(object sender, EventArgs e)
    {
      if (_station != null) _station.ProjectObjectRemoved -= ActiveProject_ProjectObjectRemoved;
      _station = Station.ActiveStation;
      if (_station != null) _station.ProjectObjectRemoved += ActiveProject_ProjectObjectRemoved;

      this.SetController(_station);
    }

    /// <summary>
    /// Rebuilt from the active station on each call: a string entry for station signals first, then
    /// every IRC5 controller, then only graphic components exposing at least one signal. With no
    /// active station the list stays empty and the selector is disabled.
    /// </summary>
    private void UpdateComboSystem()
    {
      comboBoxSystem.Items.Clear();
      Station activeStation = Station.ActiveStation;
      if (activeStation != null)
      {
        labelSystem.Enabled = true;
        comboBoxSystem.Enabled = true;
        comboBoxSystem.Items.Add(ControllerResource.StationSignals);
        comboBoxSystem.Items.AddRange(activeStation.Irc5Controllers.ToArray());
        foreach (GraphicComponent gc in activeStation.GraphicComponents)
        {
          if (gc is IHasIOSignals && ((IHasIOSignals)gc).IOSignals.Count > 0)
          {
            comboBoxSystem.Items.Add(gc);
          }
        }
      }
      else
      {
        labelSystem.Enabled = false;
        comboBoxSystem.Enabled = false;
      }
    }

    /// <summary>
    /// Reacts only when the removed controller owns the connection in use; the comparison is by
    /// connection object, so removing another controller leaves the view alone.
    /// </summary>
    private void ControllerManager_ControllerRemoved(object sender, ControllerReferenceChangedEventArgs e)
    {
      if (_conn == e.Controller.RobControllerConnection)
      {
        this.SetController(Station.ActiveStation);
      }
    }

    /// <summary>
    /// Any connection state change rebuilds the controller grid. When the connection is down,
    /// UpdateControllerIOList skips its signal loop and removes every button.
    /// </summary>
    private async void IOSimulator_ConnectionStateChanged(object sender, EventArgs e)
    {
      try
      {
        if (m_ctrl is RsIrc5Controller)
        {
          await UpdateControllerIOList();
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// The list is refilled each time it opens so sources added since the last opening appear. The
    /// displayed text is saved and put back around the refill.
    /// </summary>
    private void comboBoxSystem_DropDown(object sender, EventArgs e)
    {
      string text = comboBoxSystem.Text;
      this.UpdateComboSystem();
      comboBoxSystem.Text = text;
    }

    /// <summary>
    /// The string entry stands for the active station's own signals; every other entry is a
    /// ProjectObject and is used as it is.
    /// </summary>
    private void comboBoxSystem_SelectedIndexChanged(object sender, EventArgs e)
    {
      object selItem = comboBoxSystem.SelectedItem;
      this.SetController((selItem is string) ? Station.ActiveStation : (selItem as ProjectObject));
    }

    public ProjectObject Controller
    {
      get { return m_ctrl; }
    }

    /// <summary>
    /// Switches the source in two halves. First the old source's connection handler and
    /// subscriptions, or its component events, are released. Then the new source is stored, the
    /// system combo and window caption are updated, and the panels are set up for the component
    /// path, the controller path or neither. As an async void method it returns to the caller at
    /// its first pending await, and exceptions are logged rather than thrown to the caller.
    /// </summary>
    public async void SetController(ProjectObject value)
    {
      try
      {
        // Returning early on the same source keeps a reselection from resetting filters and
        // subscriptions.
        if (value == m_ctrl)
          return;

        // A controller whose system is not started is treated as no source, so the panels are
        // hidden further down.
        if (value is RsIrc5Controller && ((RsIrc5Controller)value).SystemState != SystemState.Started)
        {
          value = null;
        }

        Window window;

        // A non-null connection means the old source was a controller. Otherwise a signal-carrying
        // source had this control's three event handlers attached, and they are removed.
        if (_conn != null)
        {
          _conn.ConnectionStateChanged -= new EventHandler(this.IOSimulator_ConnectionStateChanged);
          if (_subscriptions.Count > 0)
          {
            // Copying and clearing before the await leaves the shared list already empty if
            // another refresh runs while the unsubscribe is pending.
            uint[] sublist = _subscriptions.ToArray();
            _subscriptions.Clear();
            await _conn.TryUnsubscribe(sublist);
          }
        }
        else if (m_ctrl is IHasIOSignals)
        {
          IHasIOSignals okp = (IHasIOSignals)m_ctrl;
          okp.IOSignalValueChanged -= new IOSignalChangedEventHandler(this.Component_IOSignalValueChanged);
          okp.IOSignalChanged -= new IOSignalChangedEventHandler(this.Component_IOSignalChanged);
          okp.IOSignals.Changed -= new CollectionChangedEventHandler(this.IOSignals_Changed);
        }

        m_ctrl = value;
        // _conn is cleared before the type test, so a non-controller source leaves it null; later
        // branches and IsEnabled rely on that.
        _conn = null;

        if (m_ctrl is RsIrc5Controller)
        {
          _conn = ((RsIrc5Controller)m_ctrl).GetControllerConnection();
          _conn.ConnectionStateChanged += new EventHandler(this.IOSimulator_ConnectionStateChanged);
        }

        // Emptied now so change notifications arriving before the next rebuild find no stale
        // button to update.
        m_Controls.Clear();
        this.UpdateComboSystem();
        if (m_ctrl is Station)
        {
          comboBoxSystem.Text = ControllerResource.StationSignals;
        }
        else if (m_ctrl != null)
        {
          comboBoxSystem.Text = m_ctrl.ToString();
        }
        else
        {
          comboBoxSystem.Text = String.Empty;
        }

        // Resetting to -1 runs comboBoxFilterType_SelectedIndexChanged, which empties the filter
        // combo. On the controller path the later assignment of 0 is then a real index change and
        // restarts the chain.
        comboBoxFilterType.SelectedIndex = -1;

        // The caption names the source: station signals, a formatted title with the source name,
        // or the default caption when nothing is selected. The host window may be absent, so it is
        // null-checked.
        window = UIEnvironment.Windows[this];
        if (window != null)
        {
          window.Caption = (m_ctrl is Station) ? ControllerResource.StationSignals : ((m_ctrl != null) ? String.Format(ControllerResource.IOSIM_SIGNALS, m_ctrl.ToString()) : ControllerResource.IOSIM_CAPTION);
        }

        if (m_ctrl is IHasIOSignals)
        {
          // we are connected to a virtual or other generic io unit
          this.panelIOs.Visible = true;
          this.panelFilter.Enabled = false;
          this.panelFilter2.Enabled = true;

          // We only allow adding/deleting virtual signals in a station
          buttonEditLists.Enabled = (m_ctrl is Station);
          buttonEditLists.Text = ControllerResource.IOSIM_EDIT_SIGNALS;

          // For component sources the range combo is sized from the longer of the input and output
          // lists. Setting it up also builds the grid, either directly or through the range
          // combo's change handler.
          await this.UpdateRangeComboAsync(this.GetNumIOsOfType("VIRTUAL"), false);

          // Events are attached only after the first build. The teardown half removes them the
          // next time the source changes.
          IHasIOSignals okp = (IHasIOSignals)m_ctrl;
          okp.IOSignalValueChanged += new IOSignalChangedEventHandler(this.Component_IOSignalValueChanged);
          okp.IOSignalChanged += new IOSignalChangedEventHandler(this.Component_IOSignalChanged);
          okp.IOSignals.Changed += new CollectionChangedEventHandler(this.IOSignals_Changed);
          return;
        }
        else if (_conn != null)
        {
          // The first filter type is relabelled for the controller version: device wording from
          // 6.0.0 on, board wording before. The index meaning stays the same.
          comboBoxFilterType.Items.RemoveAt(0);
          comboBoxFilterType.Items.Insert(0, (_conn.CheckVersion(6, 0, 0)) ? ControllerResource.IOSIM_FILTER_DEVICE : ControllerResource.IOSIM_FILTER_BOARD);

          // we are connected to an IRC5
          this.panelIOs.Visible = true;
          this.panelFilter.Enabled = true;
          this.panelFilter2.Enabled = true;

          buttonEditLists.Text = ControllerResource.IOSIM_EDIT_LISTS;
        }
        else
        {
          // not an IRC5 nor a generic io, so nothing to simulate
          this.panelIOs.Visible = false;
          this.panelFilter.Enabled = false;
          this.panelFilter2.Enabled = false;
          return;
        }

        // User lists are parsed before a filter type is chosen, so the list filter has data
        // whenever it is picked.
        this.UpdateUserLists();

        // Selecting the unit filter fills the filter combo and selects its first unit. That raises
        // comboBoxFilter_SelectedIndexChanged, which sizes the range combo, whose selection in
        // turn rebuilds the grid.
        comboBoxFilterType.SelectedIndex = 0; // unit filter
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Parses the UserSignalLists attribute, a '|'-separated series of 'name:signal signal'
    /// entries. Example: "A:di1 di2|B:do1" gives A → {di1, di2} and B → {do1}. Entries without a
    /// colon are skipped, text after a second colon is ignored, and a repeated list name makes
    /// Dictionary.Add throw.
    /// </summary>
    private void UpdateUserLists()
    {
      m_UserLists.Clear();
      if (this.m_ctrl != null && this.m_ctrl.Attributes.ContainsAttributeKey("UserSignalLists"))
      {
        string[] lists = (this.m_ctrl.Attributes["UserSignalLists"] as string).Split('|');
        foreach (string l in lists)
        {
          string[] fields = l.Split(':');
          if (fields.Length >= 2)
          {
            StringCollection sigNames = new StringCollection();
            sigNames.AddRange(fields[1].Split(' '));
            m_UserLists.Add(fields[0], sigNames);
          }
        }
      }
    }

    /// <summary>
    /// Lists the names in dictionary order and selects selList if present, otherwise nothing (-1).
    /// Changing SelectedIndex can raise comboBoxFilter_SelectedIndexChanged, which rebuilds the
    /// grid.
    /// </summary>
    private void UpdateUserListCombo(string selList)
    {
      comboBoxFilter.Items.Clear();
      int selIndex = -1;
      foreach (string ln in m_UserLists.Keys)
      {
        int newIndex = comboBoxFilter.Items.Add(ln);
        if (ln == selList)
          selIndex = newIndex;
      }
      comboBoxFilter.SelectedIndex = selIndex;
    }

    /// <summary>
    /// With no controller connection every unit counts as disabled. An empty unit name passes, a
    /// name not found in the retained configuration fails, and otherwise the unit's logical state
    /// must be Connected. Names are matched exactly here, unlike in IsSelectedUnit.
    /// </summary>
    private bool IsEnabled(string unit)
    {
      if (_conn == null)
      {
        return false;
      }
      if (String.IsNullOrEmpty(unit))
      {
        return true;
      }
      RobRetainedIOUnit ioUnit = _conn.GetRetained().IOConfiguration.PumpingResult().Units.FirstOrDefault(u => u.Name == unit);
      if (ioUnit == null)
      {
        return false;
      }

      // skip disabled units
      RobIOUnitProperties unitProperties = _conn.GetRetained().IOState.PumpingResult().GetIOUnitProperties(ioUnit.Bus, ioUnit.Name);
      return unitProperties != null && unitProperties.LogicalState == RobIOUnitLogicalState.Connected;
    }

    /// <summary>
    /// Rebuilds the component-signal grid from scratch. Every existing button is dropped, signals
    /// are sorted by name, hidden ones are skipped, the range filter is applied per direction, and
    /// one button per remaining signal is created and registered in m_Controls. Passing false only
    /// clears the grid.
    /// </summary>
    private void UpdateVirtualIOList(bool bEnabled)
    {
      // Layout stays suspended while the tables are refilled, so the panels are laid out once at
      // the end; both exits resume all three.
      tableLayoutPanel1.SuspendLayout();
      tableLayoutPanel2.SuspendLayout();
      panelIOs.SuspendLayout();

      m_Controls.Clear();
      tableLayoutPanel1.Controls.Clear();
      tableLayoutPanel2.Controls.Clear();
      toolTip1.RemoveAll();
      buttonGroup.Visible = numericUpDownGroup.Visible = false;
      if (!bEnabled)
      {
        tableLayoutPanel1.ResumeLayout();
        tableLayoutPanel2.ResumeLayout();
        panelIOs.ResumeLayout();
        return;
      }

      List<string> IONames = new List<string>();
      foreach (IOSignal ios in ((IHasIOSignals)m_ctrl).IOSignals)
      {
        IONames.Add(ios.Name);
      }
      // Natural order puts di2 before di10, so range positions follow the order the user sees.
      IONames.Sort(UIServices.NaturalOrderSort);

      // Counters number visible signals per direction from 1, matching the one-based ranges
      // IsInRange uses when the filter type is not 0. Example: with range 17-32 selected, the 17th
      // through 32nd visible inputs are shown.
      int inputIndex = 0, outputIndex = 0;

      foreach (string IOName in IONames)
      {
        IOSignal s = ((IHasIOSignals)m_ctrl).IOSignals[IOName];
        if (!s.UIVisible)
          continue;

        if (s.SignalType == IOSignalType.DigitalInput || s.SignalType == IOSignalType.DigitalGroupInput || s.SignalType == IOSignalType.AnalogInput)
        {
          // If we are filtering on a unit (none) show all as there is no unit for virtual signals
          if (!IsInRange(++inputIndex)) continue;
        }
        else if (s.SignalType == IOSignalType.DigitalOutput || s.SignalType == IOSignalType.DigitalGroupOutput || s.SignalType == IOSignalType.AnalogOutput)
        {
          // If we are filtering on a unit (none) show all as there is no unit for virtual signals
          if (!IsInRange(++outputIndex)) continue;
        }

        Control ctrl = null;
        // Digital signals get a DigitalButton built with the negated AutoReset flag and the
        // signal's current value.
        if (s.SignalType == IOSignalType.DigitalInput || s.SignalType == IOSignalType.DigitalOutput)
        {
          DigitalButton db = new DigitalButton(!s.AutoReset) { Value = (int)s.Value };
          db.Click += new EventHandler(this.btnDigital_Click);
          ctrl = db;
        }
        else if (s.SignalType == IOSignalType.AnalogInput || s.SignalType == IOSignalType.AnalogOutput)
        {
          NumericButton nb = new NumericButton(s.GetValueType()) { Value = s.Value };
          nb.Clicked += new EventHandler(this.numericSignal_Clicked);
          ctrl = nb;
        }
        else if (s.SignalType == IOSignalType.DigitalGroupInput || s.SignalType == IOSignalType.DigitalGroupOutput)
        {
          // Group signals use the signal's value type. Its Min and Max become the button's limits
          // only when Min < Max, so a signal with equal or unset limits keeps the button's own
          // limits.
          NumericButton nb = new NumericButton(s.GetValueType());

          // only set this value if there are limits as default values are far too small for values entered into signals
          nb.Value = s.Value;
          if (s.MinValue < s.MaxValue)
          {
            nb.MinValue = System.Convert.ToDecimal(s.MinValue);
            nb.MaxValue = System.Convert.ToDecimal(s.MaxValue);
          }

          nb.Clicked += new EventHandler(this.numericSignal_Clicked);
          ctrl = nb;
        }
        else
          continue;

        // Read-only signals stay visible but disabled. The signal name serves as the m_Controls
        // key and as the lookup key in the click handlers.
        ctrl.Enabled = !s.ReadOnly;
        ctrl.Name = IOName;
        ctrl.Text = IOName;
        // Inputs go to the upper table and outputs to the lower one. Adding without a cell lets
        // each table place controls in arrival order.
        if (s.SignalType == IOSignalType.DigitalInput || s.SignalType == IOSignalType.DigitalGroupInput || s.SignalType == IOSignalType.AnalogInput)
        {
          this.tableLayoutPanel1.Controls.Add(ctrl);
        }
        else
        {
          this.tableLayoutPanel2.Controls.Add(ctrl);
        }
        ctrl.Dock = DockStyle.Fill;
        ctrl.ResumeLayout();
        this.m_Controls.Add(IOName, ctrl);
        toolTip1.SetToolTip(ctrl, s.Description);
      }

      this.tableLayoutPanel1.ResumeLayout(true);
      this.panelIOs.ResumeLayout(true);

      // The output label shows only when outputs exist. It moves to the top when there are no
      // inputs, otherwise it sits 12 pixels below the input table, and the output table follows 3
      // pixels below the label; that table is resumed last so its new Top is applied.
      labelOutputs.Visible = tableLayoutPanel2.Controls.Count > 0;

      if (tableLayoutPanel1.Controls.Count == 0)
      {
        labelInputs.Visible = false;
        labelOutputs.Top = 0;
      }
      else
      {
        labelInputs.Visible = true;
        labelOutputs.Top = tableLayoutPanel1.Bottom + 12;
      }

      tableLayoutPanel2.Top = labelOutputs.Bottom + 3;
      tableLayoutPanel2.ResumeLayout(true);
    }

    /// <summary>
    /// Rebuilds the controller-signal grid for the current filter. Unlike the component path it
    /// reuses buttons cell by cell and removes only the leftovers. It then positions the group
    /// value controls and hands off to InitialUpdateIOs to subscribe and load values.
    /// </summary>
    private async System.Threading.Tasks.Task UpdateControllerIOList()
    {
      // m_Controls and all tooltips are reset up front, so a reused button keeps no old name
      // mapping or cross-connection tooltip. The wait cursor is restored in finally.
      tableLayoutPanel1.SuspendLayout();
      tableLayoutPanel2.SuspendLayout();
      m_Controls.Clear();
      toolTip1.RemoveAll();
      Cursor = Cursors.WaitCursor;
      try
      {
        // inputIndex and outputIndex count signals that pass a type filter, for range checks. gi
        // and go count placed buttons and pick each button's cell.
        int inputIndex = 0, outputIndex = 0, gi = 0, go = 0;
        bool ioInfoFailed = false;

        RobRetainedIOSignal groupsig = null;

        if (_conn != null && _conn.IsConnected)
        {
          // The configuration is awaited once and then read synchronously for every signal. Names
          // are sorted naturally so the grid order stays stable between rebuilds.
          var config = await _conn.GetRetained().IOConfiguration;
          var signalList = config.GetAnalogDigitalSignals();
          string[] names = signalList.Select(s => s.Name).ToArray();
          Array.Sort(names, UIServices.NaturalOrderSort);

          List<string> iosignalnames = new List<string>();

          // With the group filter, groupsig is the chosen group signal. When it cannot be found,
          // every bit signal is skipped below and the group controls are hidden.
          if (comboBoxFilterType.SelectedIndex == 1 && comboBoxFilter.Text.Length > 0)
          {
            groupsig = config.GetSignal(comboBoxFilter.Text);
          }

          // Read cross connection info
          var crossConnCfg = await _conn.GetRetained().GetCfgType("EIO", "EIO_CROSS");
          // Maps each cross-connection's resulting signal (Res) to a readable description. Without
          // EIO_CROSS data the dictionary is empty and no button is marked.
          Dictionary<string, string> crossConnDict = crossConnCfg != null ? crossConnCfg.Instances.ToDictionary(inst => inst["Res"], inst => ParseCrossConnection(inst)) : new Dictionary<string, string>();

          foreach (string s in names)
          {
            // Unit enablement is computed for every signal: the unit, group and list filters still
            // show signals on disabled units, while the type filters drop them.
            RobRetainedIOSignal signal = config.GetSignal(s);

            // skip signals on disabled unit
            bool enabled = IsEnabled(signal.Unit);

            // The first mapped bit is the signal's position on its unit, or -1 without a mapping.
            // Both range filtering and the group test use it.
            int unitMap = signal.UnitMap.Count > 0 ? signal.UnitMap[0] : -1;

            // Unit filter: signals of the selected unit whose first bit falls in the chosen
            // zero-based range. Example: range 16-31 shows a signal mapped to bit 20 but not one
            // mapped to bit 3.
            if (comboBoxFilterType.SelectedIndex == 0)
            {
              // filter on unit
              if (!IsSelectedUnit(signal.Unit)) continue;

              // if range filtering is enabled, filter on it
              if (!IsInRange(unitMap)) continue;
            }
            else if (comboBoxFilterType.SelectedIndex == 1)
            {
              // filter group
              if (groupsig == null || !string.Equals(groupsig.Unit, signal.Unit, StringComparison.OrdinalIgnoreCase)
                || groupsig.Type == RobIOSignalType.GI && signal.Type != RobIOSignalType.DI
                || groupsig.Type == RobIOSignalType.GO && signal.Type != RobIOSignalType.DO)
              {
                continue;
              }

              // A bit signal on the group's unit, with matching direction (DI for GI, DO for GO),
              // shows only if its first bit lies in the group's map. Example: a group on bits 8-15
              // shows a DI mapped to bit 10 but not one on bit 2.
              if (!groupsig.UnitMap.Contains(unitMap)) continue;
            }
            else if (comboBoxFilterType.SelectedIndex == 2)
            {
              // filter on user list
              if (comboBoxFilter.SelectedIndex == -1) continue;
              // The user list is looked up by the selected name, and only signals named in it are
              // shown.
              StringCollection SigNameList = m_UserLists[(string)comboBoxFilter.SelectedItem];
              if (SigNameList == null) continue;
              if (!SigNameList.Contains(s)) continue;
            }
            else
            {
              // Type filters 3-6, and an unset filter type, show only signals on enabled units.
              if (!enabled) continue;
            }

            // we have passed all the test so we should view it
            if (comboBoxFilterType.SelectedIndex == 3)
            {
              // DI
              // sigtype if this is a group signal or a digital
              if (signal.Type != RobIOSignalType.DI) continue;
              // Type filters number matching signals from 1 in sorted order before the range
              // check, so range 1-16 shows the first sixteen DIs. Inputs and outputs keep separate
              // counters.
              if (!IsInRange(++inputIndex)) continue;
            }
            else if (comboBoxFilterType.SelectedIndex == 4)
            {
              // DO
              if (signal.Type != RobIOSignalType.DO) continue;
              if (!IsInRange(++outputIndex)) continue;
            }
            else if (comboBoxFilterType.SelectedIndex == 5)
            {
              // AI
              if (!(signal.Type == RobIOSignalType.AI)) continue;
              if (!IsInRange(++inputIndex)) continue;
            }
            else if (comboBoxFilterType.SelectedIndex == 6)
            {
              // AO
              if (!(signal.Type == RobIOSignalType.AO)) continue;
              if (!IsInRange(++outputIndex)) continue;
            }

            Control ctrl = null;
            bool isNew = true;
            // Buttons sit two per row. Placement index gi or go maps to column index % 2 and row
            // index / 2, so index 5 lands in column 1, row 2. A button of the right kind already
            // in that cell is reused; anything else there is removed and a new button is built.
            if (signal.Type == RobIOSignalType.DI || signal.Type == RobIOSignalType.DO)
            {
              if (signal.Type == RobIOSignalType.DI)
                ctrl = tableLayoutPanel1.GetControlFromPosition(gi % 2, gi / 2);
              else
                ctrl = tableLayoutPanel2.GetControlFromPosition(go % 2, go / 2);

              DigitalButton db = ctrl as DigitalButton;
              if (db == null)
              {
                if (ctrl != null)
                {
                  if (signal.Type == RobIOSignalType.DI)
                    RemoveControl(tableLayoutPanel1, ctrl);
                  else
                    RemoveControl(tableLayoutPanel2, ctrl);
                }
                db = new DigitalButton(true);
                db.Click += new EventHandler(this.btnDigital_Click);
                // isNew stays true for a reused button, which is already in its cell. It is set
                // false for a freshly built one, and only then is the control added to the table
                // below.
                isNew = false;
              }
              // Digital state is set on every build, so a reused button takes on the new signal's
              // inversion, direction and cross-connection flag.
              db.Inverted = signal.Inverted;
              db.IsInput = signal.Type == RobIOSignalType.DI;

              // A cross-connected signal gets its name plus the connection text as tooltip, with
              // trailing spaces trimmed.
              string crossCon = null;
              crossConnDict.TryGetValue(s, out crossCon);
              db.CrossConnection = crossCon != null;
              if (crossCon != null)
                toolTip1.SetToolTip(db, String.Format("{0}\n({1})", s, crossCon.TrimEnd(' ')));

              ctrl = db;
              if (enabled) iosignalnames.Add(s);
            }
            else if (signal.Type == RobIOSignalType.AI || signal.Type == RobIOSignalType.AO)
            {
              if (signal.Type == RobIOSignalType.AI)
                ctrl = tableLayoutPanel1.GetControlFromPosition(gi % 2, gi / 2);
              else
                ctrl = tableLayoutPanel2.GetControlFromPosition(go % 2, go / 2);

              NumericButton ans = ctrl as NumericButton;
              if (ans == null)
              {
                if (ctrl != null)
                {
                  if (signal.Type == RobIOSignalType.AI)
                    RemoveControl(tableLayoutPanel1, ctrl);
                  else
                    RemoveControl(tableLayoutPanel2, ctrl);
                }
                // Analog buttons carry float values. ValueChanged starts the delayed write, and
                // Clicked writes at once.
                ans = new NumericButton(typeof(float));
                ans.ValueChanged += new EventHandler(this.analogSignal_ValueChanged);
                ans.Clicked += new EventHandler(this.numericSignal_Clicked);
                isNew = false;
              }
              ans.IsInput = signal.Type == RobIOSignalType.AI;
              ctrl = ans;
              if (enabled) iosignalnames.Add(s);
            }

            if (ctrl != null)
            {
              // Every placed button starts disabled. InitialUpdateIOs enables it once the signal's
              // properties are read and it is not locked, internal or on a disabled unit.
              ctrl.Enabled = false;
              if (signal.Type == RobIOSignalType.DI || signal.Type == RobIOSignalType.AI)
              {
                // gi or go advances for every placed signal, reused or new, so the next signal
                // looks at the next cell.
                if (!isNew) this.tableLayoutPanel1.Controls.Add(ctrl, gi % 2, gi / 2);
                gi++;
              }
              else
              {
                if (!isNew) this.tableLayoutPanel2.Controls.Add(ctrl, go % 2, go / 2);
                go++;
              }
              ctrl.Dock = DockStyle.Fill;
              ctrl.Name = s;
              ctrl.Text = s;
              this.m_Controls.Add(s, ctrl);
            }
          }
        }

        // remove extra controls
        for (int i = this.tableLayoutPanel1.Controls.Count - 1; i >= gi; --i)
          RemoveControl(tableLayoutPanel1, i);
        // Cells from gi (inputs) or go (outputs) onward held signals from the previous build that
        // no longer pass the filter. They are removed from the highest index down.
        for (int i = this.tableLayoutPanel2.Controls.Count - 1; i >= go; --i)
          RemoveControl(tableLayoutPanel2, i);

        if (ioInfoFailed)
          Logger.AddMessage(new LogMessage(ControllerResource.IOSIM_FAILED_GET_INFO, LogMessageSeverity.Error));

        this.tableLayoutPanel1.ResumeLayout(true);

        labelOutputs.Visible = tableLayoutPanel2.Controls.Count > 0;

        if (tableLayoutPanel1.Controls.Count == 0)
        {
          labelInputs.Visible = false;
          labelOutputs.Top = 0;
        }
        else
        {
          labelInputs.Visible = true;
          labelOutputs.Top = tableLayoutPanel1.Bottom + 12;
        }

        tableLayoutPanel2.Top = labelOutputs.Bottom + 3;
        tableLayoutPanel2.ResumeLayout(true);

        // The group box allows every value the group's bits can hold: 2^n - 1 for n bits below 32,
        // for example 255 for an 8-bit group, and UInt32.MaxValue for 32 bits or more.
        if (groupsig != null)
        {
          // show group value controls
          numericUpDownGroup.Maximum = (groupsig.UnitMap.Count < 32) ? System.Convert.ToDecimal((1 << groupsig.UnitMap.Count) - 1) : System.Convert.ToDecimal(UInt32.MaxValue);
          // The group controls go 12 pixels under the table that holds the group's bits: outputs
          // for GO, inputs otherwise. The button is centred vertically on the numeric box.
          numericUpDownGroup.Top = groupsig.Type == RobIOSignalType.GO ? tableLayoutPanel2.Bottom + 12 : tableLayoutPanel1.Bottom + 12;
          buttonGroup.Top = numericUpDownGroup.Top + (numericUpDownGroup.Height - buttonGroup.Height) / 2;
          numericUpDownGroup.Visible = true;
          buttonGroup.Visible = true;
          buttonGroup.Text = groupsig.Type == RobIOSignalType.GO ? ControllerResource.IOSIM_SET_GROUP_OUTPUT : ControllerResource.IOSIM_SET_GROUP_INPUT;
        }
        else
        {
          numericUpDownGroup.Visible = false;
          buttonGroup.Visible = false;
        }

        // Subscriptions are remade after every rebuild, since the set of shown signals may have
        // changed.
        await InitialUpdateIOs();
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Builds readable text from up to five actor/operator/invert triplets of a cross-connection
    /// instance. Each non-empty actor gets "NOT " when its invert column is TRUE, followed by any
    /// operator. Example: Act1=di1, Oper1=AND, Act2=di2, Act2_invert=TRUE gives "di1 AND NOT di2 ",
    /// with a trailing space the caller trims.
    /// </summary>
    private string ParseCrossConnection(RobRetainedCfgInstance inst)
    {
      string[] cols = { "Res",
                        "Act1", "Oper1", "Act1_invert",
                        "Act2", "Oper2", "Act2_invert",
                        "Act3", "Oper3", "Act3_invert",
                        "Act4", "Oper4", "Act4_invert",
                        "Act5", "Oper5", "Act5_invert" };
      string text = "";
      // i takes 1, 4, 7, 10 and 13, the start of each actor/operator/invert triplet in cols.
      for (int i = 1; i < 5 * 3 + 1; i += 3)
      {
        if (!string.IsNullOrEmpty(inst[cols[i]]))
        {
          if (inst[cols[i + 2]] == "TRUE")
            text += "NOT ";
          text += inst[cols[i]];
          text += " ";
        }
        if (!string.IsNullOrEmpty(inst[cols[i + 1]]))
        {
          text += inst[cols[i + 1]];
          text += " ";
        }
      }

      return text;
    }

    /// <summary>
    /// Maps a placement index to its two-column cell, as UpdateControllerIOList does: index 3 is
    /// column 1, row 1.
    /// </summary>
    private void RemoveControl(TableLayoutPanel panel, int ind)
    {
      RemoveControl(panel, panel.GetControlFromPosition(ind % 2, ind / 2));
    }

    /// <summary>
    /// Takes the button out of its table and detaches this control's handlers from it.
    /// </summary>
    private void RemoveControl(TableLayoutPanel panel, Control ctrl)
    {
      panel.Controls.Remove(ctrl);
      DigitalButton db = ctrl as DigitalButton;
      if (db != null)
      {
        db.Click -= new EventHandler(btnDigital_Click);
      }
      NumericButton nb = ctrl as NumericButton;
      if (nb != null)
      {
        nb.Click -= new EventHandler(this.numericSignal_Clicked);
        nb.ValueChanged -= new EventHandler(this.analogSignal_ValueChanged);
      }
    }

    /// <summary>
    /// Range index k &gt; 0 spans 16 positions. k = 2 gives 16-31 for the unit filter (zero-based
    /// bit positions) and 17-32 for any other filter type (one-based counts). Index 0 (all) or a
    /// disabled range combo accepts every position, including -1.
    /// </summary>
    private bool IsInRange(int n)
    {
      if (!comboBoxRange.Enabled) return true;
      if (comboBoxRange.SelectedIndex == 0) return true;
      int min = comboBoxRange.SelectedIndex * 16 - 16;
      int max = comboBoxRange.SelectedIndex * 16 - 1;
      if (comboBoxFilterType.SelectedIndex != 0)
      {
        min++;
        max++;
      }
      return min <= n && n <= max;
    }

    /// <summary>
    /// Fills the filter combo for the chosen filter type and drives the next step. For unit, group
    /// and user-list filters, selecting the first entry raises comboBoxFilter_SelectedIndexChanged,
    /// and an empty list rebuilds the grid directly. For type filters 3-6 the range combo is
    /// rebuilt from the count of matching signals.
    /// </summary>
    private async void comboBoxFilterType_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        // Skips the work when the handler runs while the filter combo is already disposed.
        if (comboBoxFilter.IsDisposed) return;
        comboBoxFilter.Items.Clear();
        // The edit button is turned off here, and only the user-list branch turns it back on.
        this.buttonEditLists.Enabled = false;

        if (comboBoxFilterType.SelectedIndex == 0)
        {
          labelFilter.Text = (_conn.CheckVersion(6, 0, 0)) ? ControllerResource.IOSIM_FILTER_DEVICE : ControllerResource.IOSIM_FILTER_BOARD;
          comboBoxFilter.Enabled = true;
          var IOUnits = _conn.GetRetained().IOConfiguration.Result.Units;
          foreach (var unit in IOUnits)
          {
            if (this.IsEnabled(unit.Name))
            {
              // Units with an empty name are listed under the virtual-unit label; IsSelectedUnit
              // maps that label back to an empty unit.
              if (String.IsNullOrEmpty(unit.Name))
                comboBoxFilter.Items.Add(ControllerResource.IOSIM_VIRTUALUNIT);
              else
                comboBoxFilter.Items.Add(unit.Name);
            }
          }

          // Version 6 and above allow signals on units that does not have any device unit (virtual)
          if (_conn.CheckVersion(6, 0, 0))
            comboBoxFilter.Items.Add(ControllerResource.IOSIM_NODEVICE);

          if (comboBoxFilter.Items.Count > 0)
            comboBoxFilter.SelectedIndex = 0;
          else
            await UpdateControllerIOList();
        }
        else if (comboBoxFilterType.SelectedIndex == 1)
        {
          labelFilter.Text = ControllerResource.IOSIM_FILTER_GROUP;
          comboBoxFilter.Enabled = true;
          // Group and user-list views show whole sets, so range filtering is switched off.
          labelRange.Enabled = false;
          comboBoxRange.Enabled = false;
          var groupsignallist = _conn.GetRetained().IOConfiguration.Result.GetGroupSignals();
          foreach (var s in groupsignallist)
          {
            // skip disabled unit
            if (!IsEnabled(s.Unit))
              continue;
            comboBoxFilter.Items.Add(s.Name);
          }
          if (comboBoxFilter.Items.Count > 0)
            comboBoxFilter.SelectedIndex = 0;
          else
            await UpdateControllerIOList();
        }
        else if (comboBoxFilterType.SelectedIndex == 2)
        {
          labelFilter.Text = ControllerResource.IOSIM_FILTER_USERLIST;
          comboBoxFilter.Enabled = true;
          labelRange.Enabled = false;
          comboBoxRange.Enabled = false;
          this.buttonEditLists.Enabled = true;
          UpdateUserListCombo("");
          if (comboBoxFilter.Items.Count > 0)
            comboBoxFilter.SelectedIndex = 0;
          else
            await UpdateControllerIOList();
        }
        else
        {
          // Type filters 3-6 and the reset index -1 need no filter value.
          labelFilter.Text = "";
          comboBoxFilter.Enabled = false;
        }

        // Range sizes come from the count of enabled signals of the chosen type. A count of 0
        // disables the range and rebuilds at once.
        if (comboBoxFilterType.SelectedIndex == 3) await this.UpdateRangeComboAsync(this.GetNumIOsOfType("DI"), false);
        else if (comboBoxFilterType.SelectedIndex == 4) await this.UpdateRangeComboAsync(this.GetNumIOsOfType("DO"), false);
        else if (comboBoxFilterType.SelectedIndex == 5) await this.UpdateRangeComboAsync(this.GetNumIOsOfType("AI"), false);
        else if (comboBoxFilterType.SelectedIndex == 6) await this.UpdateRangeComboAsync(this.GetNumIOsOfType("AO"), false);
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Counts signals for sizing the range combo. "VIRTUAL" counts the component's own signals by
    /// direction; any other value counts controller signals of that type on enabled units.
    /// </summary>
    private int GetNumIOsOfType(string type)
    {
      int count = 0;
      if (type == "VIRTUAL")
      {
        // We have to go through all io signals as there is no equivalant of retained config
        int numInputs = 0, numOutputs = 0;
        foreach (IOSignal s in ((IHasIOSignals)m_ctrl).IOSignals)
        {
          if (s.SignalType == IOSignalType.DigitalInput || s.SignalType == IOSignalType.DigitalGroupInput || s.SignalType == IOSignalType.AnalogInput)
            numInputs++;
          else if (s.SignalType == IOSignalType.DigitalOutput || s.SignalType == IOSignalType.DigitalGroupOutput || s.SignalType == IOSignalType.AnalogOutput)
            numOutputs++;
        }
        // The range combo serves both tables, so it must cover the longer one. Example: 20 inputs
        // and 5 outputs give 20, so ranges 1-16 and 17-32.
        count = Math.Max(numInputs, numOutputs);
      }
      else
      {
        // Controller types are matched by enum name, so the type must be spelled like the
        // RobIOSignalType member, for example DI.
        foreach (RobRetainedIOSignal s in _conn.GetRetained().IOConfiguration.Result.GetAnalogDigitalSignals())
        {
          // skip disabled unit
          if (s.Type.ToString() != type || !IsEnabled(s.Unit))
            continue;
          ++count;
        }
      }
      return count;
    }

    private void comboBoxFilter_DropDown(object sender, EventArgs e)
    {
      WinFormsUtils.AdjustDropDown(((ComboBox)sender));
    }

    /// <summary>
    /// The unit filter sizes the range combo, whose selection then rebuilds the grid. The other
    /// filter types rebuild directly.
    /// </summary>
    private async void comboBoxFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        if (comboBoxFilterType.SelectedIndex == 0)
        {
          // The no-device entry has no bit map, so the range is cleared. A non-zero-based max of 0
          // disables the range and rebuilds the grid.
          if (comboBoxFilter.Text == ControllerResource.IOSIM_NODEVICE)
          {
            // Clear range
            await this.UpdateRangeComboAsync(0, false);
          }
          else
          {
            var idsSignalList = _conn.GetRetained().IOConfiguration.Result.Signals;

            // The range is sized from the highest bit any non-group signal on the selected unit
            // maps to. Example: highest bit 20 gives 0-15 and 16-31. A unit with no mapped bits
            // gives 0 and a single 0-15 range.
            IEnumerable<int> n = idsSignalList.Where(s => IsSelectedUnit(s.Unit) && s.Type != RobIOSignalType.GI && s.Type != RobIOSignalType.GO).SelectMany(s => s.UnitMap);
            int max = n.Any() ? n.Max() : 0;
            await this.UpdateRangeComboAsync(max, true);
          }
        }
        else
        {
          await UpdateControllerIOList();
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Fills the range combo with an All entry followed by 16-wide ranges up to max. Non-zero-based
    /// with max 40 gives 1-16, 17-32, 33-48; zero-based with max 20 gives 0-15, 16-31. With a
    /// non-zero-based max of 0 or less, the range is disabled and the grid rebuilt here, since no
    /// range selection will do it.
    /// </summary>
    private async System.Threading.Tasks.Task UpdateRangeComboAsync(int max, bool zerobased)
    {
      comboBoxRange.Items.Clear();
      if (!zerobased && max <= 0)
      {
        this.labelRange.Enabled = false;
        this.comboBoxRange.Enabled = false;

        if (m_ctrl is RsIrc5Controller)
        {
          await UpdateControllerIOList();
        }
        else if (m_ctrl is IHasIOSignals)
        {
          this.UpdateVirtualIOList(true);
        }
        return;
      }
      this.labelRange.Enabled = true;
      this.comboBoxRange.Enabled = true;
      comboBoxRange.Items.Add(ControllerResource.IOSIM_RANGE_ALL);
      for (int i = ((!zerobased) ? 1 : 0); i <= max; i += 16)
      {
        comboBoxRange.Items.Add(String.Format("{0}-{1}", i, i + 15));
      }
      // Selecting the first real range rather than All raises comboBoxRange_SelectedIndexChanged,
      // which rebuilds the grid.
      comboBoxRange.SelectedIndex = 1;
    }

    /// <summary>
    /// Any range change rebuilds the grid for the current source kind.
    /// </summary>
    private async void comboBoxRange_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        if (m_ctrl is RsIrc5Controller)
        {
          await UpdateControllerIOList();
        }
        else if (m_ctrl is IHasIOSignals)
        {
          this.UpdateVirtualIOList(true);
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// For a controller this edits user signal lists stored as an attribute; for a station it opens
    /// the virtual signal editor. Other sources do nothing.
    /// </summary>
    private async void buttonEditLists_Click(object sender, EventArgs e)
    {
      try
      {
        if (m_ctrl is RsIrc5Controller)
        {
          // The dialog gets every analog and digital signal name to build lists from, plus the
          // current serialized lists and the selected list.
          using (EditSignalLists frm = new EditSignalLists(
            _conn.GetRetained().IOConfiguration.Result.GetAnalogDigitalSignals().Select(s => s.Name).ToArray()
            ))
          {
            if (this.m_ctrl.Attributes.ContainsAttributeKey("UserSignalLists"))
            {
              frm.AllLists = this.m_ctrl.Attributes["UserSignalLists"] as string;
            }

            if (this.comboBoxFilter.Items.Count > 0)
            {
              frm.SelectedList = this.comboBoxFilter.SelectedItem as string;
            }

            if (frm.ShowDialog(this) == DialogResult.OK)
            {
              // add undo support...
              try
              {
                // Storing the attribute inside an undo step makes the list edit undoable.
                // EndUndoStep runs in finally, so the step is closed even if Add throws.
                Project.UndoContext.BeginUndoStep(frm.Text);
                this.m_ctrl.Attributes.Add("UserSignalLists", frm.AllLists);
              }
              finally
              {
                Project.UndoContext.EndUndoStep();
              }
              // Lists are re-parsed from the new attribute, and the dialog's selected list is
              // reselected, which can rebuild the grid through the filter handler.
              this.UpdateUserLists();
              this.UpdateUserListCombo(frm.SelectedList);
            }
          }
        }
        else if (m_ctrl is Station)
        {
          using (VirtualSignalControl ctl = new VirtualSignalControl())
          {
            ctl.Station = (Station)m_ctrl;

            // On OK the signal counts may have changed, so the range combo is resized and the grid
            // rebuilt.
            if (DialogBox.Show(UIEnvironment.MainWindow, ctl) == DialogResult.OK)
            {
              // Update virtual signal combo if we are filtering unit (None) and clear outputs
              await this.UpdateRangeComboAsync(this.GetNumIOsOfType("VIRTUAL"), false);
            }
          }
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Toggles a digital signal, on the controller through the API or on the component directly.
    /// </summary>
    private async void btnDigital_Click(object sender, EventArgs e)
    {
      DigitalButton btn = (DigitalButton)sender;

      if (m_ctrl is RsIrc5Controller)
      {
        try
        {
          // Writing 1 - Value toggles the button's current state: 0 becomes 1 and 1 becomes 0. A
          // false result is logged as a warning. The button is not updated here; it follows the
          // signal through the change notification.
          if (!await ApiServices.Controller.SetIOValue((RsIrc5Controller)m_ctrl, btn.Name, 1 - btn.Value, btn.IsInput, false))
          {
            Logger.AddMessage(new LogMessage(String.Format(ControllerResource.FAILED_SET_SIGNAL, btn.Name), LogMessageSeverity.Warning));
          }
        }
        catch (Exception ex)
        {
          ApplicationLogger.LogException(ex);
        }
      }
      else if (m_ctrl is IHasIOSignals)
      {
        try
        {
          // Component writes are wrapped in an undo step so each toggle can be undone, and
          // EndUndoStep in finally closes the step on failure too.
          Project.UndoContext.BeginUndoStep(ControllerResource.IOSIM_SET_VIRTUAL_SIGNAL);
          ((IHasIOSignals)m_ctrl).IOSignals[btn.Name].Value = 1 - btn.Value;
        }
        catch (Exception ex)
        {
          ApplicationLogger.LogException(ex);
        }
        finally
        {
          Project.UndoContext.EndUndoStep();
        }
      }
    }

    /// <summary>
    /// Writes the group box value to the group signal named in the filter combo.
    /// </summary>
    private async void buttonGroup_Click(object sender, EventArgs e)
    {
      try
      {
        // The direction is read back from the button caption, which UpdateControllerIOList set
        // from the group's type.
        bool bIn = buttonGroup.Text == ControllerResource.IOSIM_SET_GROUP_INPUT;
        if (!await ApiServices.Controller.SetIOValue((RsIrc5Controller)m_ctrl, comboBoxFilter.Text, (UInt32)numericUpDownGroup.Value, bIn, false))
        {
          Logger.AddMessage(new LogMessage(String.Format(ControllerResource.FAILED_SET_SIGNAL, comboBoxFilter.Text), LogMessageSeverity.Warning));
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Clamps the typed value to the signal's limits and schedules the write instead of sending
    /// every keystroke.
    /// </summary>
    private void analogSignal_ValueChanged(object sender, EventArgs e)
    {
      if (m_ctrl is RsIrc5Controller)
      {
        NumericButton ans = (NumericButton)sender;

        // Make sure signal is within valid bounds
        double value = System.Convert.ToDouble(ans.Value);

        RobRetainedIOSignal signal = _conn.GetRetained().IOConfiguration.Result.GetSignal(ans.Name);
        if (signal != null)
        {
          // The limits pass through float before widening to double, so they compare at the float
          // precision used when the value is sent.
          double min = (float)signal.Min;
          double max = (float)signal.Max;
          if (value < min)
          {
            ans.Value = min;
          }
          else if (value > max)
          {
            ans.Value = max;
          }

          // Turning the timer off and on restarts its 500 ms interval. Example: typing 1, 2, 5
          // quickly sends only 125, once, half a second after the last change.
          timerSetAnalogValue.Enabled = false;
          timerSetAnalogValue.Tag = sender;
          timerSetAnalogValue.Enabled = true;
        }
      }
    }

    /// <summary>
    /// Sends a numeric button's value: as a float to the controller, or assigned to the component's
    /// signal inside an undo step.
    /// </summary>
    private async void numericSignal_Clicked(object sender, EventArgs e)
    {
      NumericButton ans = (NumericButton)sender;

      if (m_ctrl is RsIrc5Controller)
      {
        try
        {
          // A false result from the write is logged as a warning, naming the signal.
          if (!await ApiServices.Controller.SetIOValue((RsIrc5Controller)m_ctrl, ans.Name, System.Convert.ToSingle(ans.Value), ans.IsInput, false))
          {
            Logger.AddMessage(new LogMessage(String.Format(ControllerResource.FAILED_SET_SIGNAL, ans.Name), LogMessageSeverity.Warning));
          }
        }
        catch (Exception ex)
        {
          ApplicationLogger.LogException(ex);
        }
      }
      else if (m_ctrl is IHasIOSignals)
      {
        try
        {
          Project.UndoContext.BeginUndoStep(ControllerResource.IOSIM_SET_VIRTUAL_SIGNAL);
          ((IHasIOSignals)m_ctrl).IOSignals[ans.Name].Value = ans.Value;
        }
        catch (Exception ex)
        {
          ApplicationLogger.LogException(ex);
        }
        finally
        {
          Project.UndoContext.EndUndoStep();
        }
      }
    }

    /// <summary>
    /// Keeps focus in the box while its value exceeds the Maximum set for the group's bit count.
    /// </summary>
    private void numericUpDownGroup_Validating(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (this.numericUpDownGroup.Value > this.numericUpDownGroup.Maximum)
        e.Cancel = true;
    }

    /// <summary>
    /// Releases the previous subscriptions, then, while connected, reads each shown signal's
    /// properties, subscribes to its changes and sets its value and enabled state. When the group
    /// filter is active, the group signal is read and subscribed first for the group controls.
    /// </summary>
    private async System.Threading.Tasks.Task InitialUpdateIOs()
    {
      if (_conn == null) return;
      // Release comes before the connection test, so old ids are dropped even when the controller
      // is disconnected.
      await this._conn.TryUnsubscribe(this._subscriptions);
      this._subscriptions.Clear();
      if (!this._conn.IsConnected) return;

      if (this.comboBoxFilterType.SelectedIndex == 1 && !string.IsNullOrEmpty(this.comboBoxFilter.Text))
      {
        RobIOSignalProperties properties = null;
        try
        {
          properties = await this._conn.IO.GetIOSignalProperties(this.comboBoxFilter.Text);
          this._subscriptions.Add(await this._conn.IO.SubscribeOnIOSignal(this.comboBoxFilter.Text, false, OnIOSignalChanged));
        }
        catch
        {
          this.numericUpDownGroup.Enabled = false;
          this.buttonGroup.Enabled = false;
        }

        // A failed read or subscribe leaves the group controls disabled. Otherwise they take the
        // group's value and are enabled unless the signal is locked.
        if (properties != null)
        {
          this.numericUpDownGroup.Value = properties.LogicalValue.DigitalValue;
          this.numericUpDownGroup.Enabled = this.buttonGroup.Enabled = (properties.LogicalState != RobIOSignalLogicalState.Locked);
        }
      }

      // A snapshot is iterated so the loop is not disturbed if m_Controls changes while an await
      // is pending.
      foreach (var ctrl in this.m_Controls.Values.ToArray())
      {
        RobIOSignalProperties properties = null;
        try
        {
          properties = await this._conn.IO.GetIOSignalProperties(ctrl.Name);
          this._subscriptions.Add(await this._conn.IO.SubscribeOnIOSignal(ctrl.Name, false, OnIOSignalChanged));
        }
        catch
        {
          // A signal whose properties or subscription cannot be obtained stays disabled and gets
          // no value.
          ctrl.Enabled = false;
          continue;
        }

        bool locked = properties.LogicalState == RobIOSignalLogicalState.Locked;
        if (ctrl is DigitalButton)
        {
          ((DigitalButton)ctrl).Value = (int)properties.LogicalValue.DigitalValue;
        }
        else if (ctrl is NumericButton)
        {
          ((NumericButton)ctrl).Value = properties.LogicalValue.AnalogValue;
        }
        else { continue; }

        ctrl.Enabled = !locked;

        // Unlocked signals are still disabled when their access is INTERNAL or their unit is not
        // connected.
        if (!locked)
        {
          RobRetainedIOSignal signal = _conn.GetRetained().IOConfiguration.Result.GetSignal(ctrl.Name);
          if (signal != null)
          {
            if (String.Equals(signal.Access, "INTERNAL", StringComparison.OrdinalIgnoreCase) || !this.IsEnabled(signal.Unit))
              ctrl.Enabled = false;
          }
        }
      }
    }

    /// <summary>
    /// Subscription callback for controller signals. It updates the matching button, or the group
    /// controls when the group filter is active and the name matches the group signal.
    /// </summary>
    private void OnIOSignalChanged(string signal, RobIOSignalValue value, RobIOSignalLogicalState state)
    {
      Control ctrl;
      bool locked = state == RobIOSignalLogicalState.Locked;
      if (this.m_Controls.TryGetValue(signal, out ctrl))
      {
        if (ctrl is DigitalButton)
        {
          ((DigitalButton)ctrl).Value = (int)value.DigitalValue;
        }
        else if (ctrl is NumericButton)
        {
          NumericButton nc = (NumericButton)ctrl;
          // A numeric button the user is editing keeps the typed value unless the signal has
          // become locked.
          if (nc.IsEditing && !locked) return;
          nc.Value = value.AnalogValue;
        }

        // The enabled state follows the lock on every update, and signals with INTERNAL access
        // stay disabled.
        ctrl.Enabled = !locked;
        if (!locked)
        {
          RobRetainedIOSignal rs = _conn.GetRetained().IOConfiguration.Result.GetSignal(ctrl.Name);
          if (rs != null && String.Equals(rs.Access, "INTERNAL", StringComparison.OrdinalIgnoreCase))
          {
            ctrl.Enabled = false;
          }
        }

      }
      else if (comboBoxFilterType.SelectedIndex == 1 && signal == comboBoxFilter.Text)
      {
        // While the user is working in the group controls, the latest value and lock state are
        // parked in the timer's Tag; later notifications overwrite it, so only the newest is
        // applied.
        if (buttonGroup.Focused || numericUpDownGroup.Focused)
        {
          timerUpdateGroupValue.Tag = new Tuple<uint, bool>(value.DigitalValue, locked);
          return;
        }

        // Applying the value directly clears any parked one, so the timer cannot later overwrite
        // this newer value.
        timerUpdateGroupValue.Tag = null;
        numericUpDownGroup.Value = value.DigitalValue;
        numericUpDownGroup.Enabled = !locked;
        numericUpDownGroup.ForeColor = System.Drawing.SystemColors.ControlText;
      }


    }

    /// <summary>
    /// Applies a parked group value once focus has left the group controls. The timer stops itself,
    /// so each focus loss applies at most one parked value.
    /// </summary>
    private void timerUpdateGroupValue_Tick(object sender, EventArgs e)
    {
      Tuple<uint, bool> tuple = timerUpdateGroupValue.Tag as Tuple<uint, bool>;
      if (tuple != null)
      {
        timerUpdateGroupValue.Tag = null;
        numericUpDownGroup.Value = tuple.Item1;
        numericUpDownGroup.Enabled = !tuple.Item2;
        numericUpDownGroup.ForeColor = System.Drawing.SystemColors.ControlText;
      }
      timerUpdateGroupValue.Enabled = false;
    }

    /// <summary>
    /// One-shot: sends the numeric button stored in Tag after the typing pause, as if it had been
    /// clicked.
    /// </summary>
    private void timerSetAnalogValue_Tick(object sender, EventArgs e)
    {
      timerSetAnalogValue.Enabled = false;

      // If the numerical inputs were changed, but not entered yet (pressing enter), set them anyway
      numericSignal_Clicked(timerSetAnalogValue.Tag, EventArgs.Empty);
    }

    /// <summary>
    /// Any change to the component's signal collection resizes the range, which also rebuilds the
    /// grid.
    /// </summary>
    private async void IOSignals_Changed(object sender, CollectionChangedEventArgs e)
    {
      // Handle virtual signal list updates when we import a configuration without mount and duplicate
      try
      {
        await this.UpdateRangeComboAsync(this.GetNumIOsOfType("VIRTUAL"), false);
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// A mismatch between a signal's visibility and whether it has a button means the set of shown
    /// signals changed, so the range is recomputed, which also rebuilds the grid. A visible signal
    /// that has a button triggers a rebuild to pick up its changed properties.
    /// </summary>
    private async void Component_IOSignalChanged(object sender, IOSignalChangedEventArgs e)
    {
      try
      {
        // Handle virtual signal list updates when we mount an unmodified signal or change modified flag
        // (as we add or remove signals).
        if ((e.Signal.UIVisible) != (m_Controls.ContainsKey(e.Signal.Name)))
        {
          await this.UpdateRangeComboAsync(this.GetNumIOsOfType("VIRTUAL"), false);
        }

        if (e.Signal.UIVisible && m_Controls.ContainsKey(e.Signal.Name))
        {
          this.UpdateVirtualIOList(true);
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }

    /// <summary>
    /// Mirrors component signal values onto their buttons. A numeric button being edited keeps the
    /// typed value.
    /// </summary>
    private void Component_IOSignalValueChanged(object sender, IOSignalChangedEventArgs e)
    {
      if (e.Signal == null) return;
      Control ctrl;
      if (m_Controls.TryGetValue(e.Signal.Name, out ctrl))
      {
        DigitalButton cbdc = ctrl as DigitalButton;
        if (cbdc != null) cbdc.Value = (int)e.Signal.Value;
        NumericButton cbac = ctrl as NumericButton;
        if (cbac != null && !cbac.IsEditing) cbac.Value = e.Signal.Value;
      }
    }

    /// <summary>
    /// Focus on the group box holds parked updates and turns the text blue to mark user editing.
    /// ControlText returns when a controller value is applied.
    /// </summary>
    private void numericUpDownGroup_GotFocus(object sender, EventArgs e)
    {
      timerUpdateGroupValue.Enabled = false;
      numericUpDownGroup.ForeColor = Color.Blue;
    }

    /// <summary>
    /// The parked-update timer restarts only when focus leaves both group controls, so moving
    /// between the box and its button keeps updates on hold.
    /// </summary>
    private void numericUpDownGroup_LostFocus(object sender, EventArgs e)
    {
      if (!buttonGroup.Focused) timerUpdateGroupValue.Enabled = true;
    }

    private void buttonGroup_LostFocus(object sender, EventArgs e)
    {
      if (!numericUpDownGroup.Focused) timerUpdateGroupValue.Enabled = true;
    }

    /// <summary>
    /// An empty unit name matches either the virtual-unit or the no-device label. Other names match
    /// the selected text case-insensitively.
    /// </summary>
    private bool IsSelectedUnit(string unit)
    {
      if (String.IsNullOrEmpty(unit))
      {
        return (comboBoxFilter.Text == ControllerResource.IOSIM_VIRTUALUNIT || comboBoxFilter.Text == ControllerResource.IOSIM_NODEVICE);
      }
      return String.Equals(unit, comboBoxFilter.Text, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds the child controls and wires their handlers. The seven filter types are used by index
    /// elsewhere: 0 unit or device, 1 group, 2 user list, 3 DI, 4 DO, 5 AI, 6 AO.
    /// timerSetAnalogValue waits 500 ms, while timerUpdateGroupValue keeps the default 100 ms
    /// interval.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IOSimulator));
      this.comboBoxSystem = new ComboBox();
      this.labelSystem = new Label();
      this.label2 = new Label();
      this.comboBoxFilterType = new ComboBox();
      this.tableLayoutPanel1 = new TableLayoutPanel();
      this.labelInputs = new Label();
      this.comboBoxFilter = new ComboBox();
      this.labelFilter = new Label();
      this.panelIOs = new Panel();
      this.numericUpDownGroup = new NumericUpDown();
      this.buttonGroup = new Button();
      this.tableLayoutPanel2 = new TableLayoutPanel();
      this.labelOutputs = new Label();
      this.panelFilter = new Panel();
      this.toolTip1 = new ToolTip(this.components);
      this.timerUpdateGroupValue = new Timer(this.components);
      this.panelFilter2 = new Panel();
      this.buttonEditLists = new Button();
      this.labelRange = new Label();
      this.comboBoxRange = new ComboBox();
      this.timerSetAnalogValue = new Timer(this.components);
      this.splitContainer1 = new SplitContainer();
      this.panelIOs.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGroup)).BeginInit();
      this.panelFilter.SuspendLayout();
      this.panelFilter2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.SuspendLayout();
      //
      // comboBoxSystem
      //
      resources.ApplyResources(this.comboBoxSystem, "comboBoxSystem");
      this.comboBoxSystem.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxSystem.FormattingEnabled = true;
      this.comboBoxSystem.Name = "comboBoxSystem";
      this.comboBoxSystem.DropDown += new EventHandler(this.comboBoxSystem_DropDown);
      this.comboBoxSystem.SelectedIndexChanged += new EventHandler(this.comboBoxSystem_SelectedIndexChanged);
      //
      // labelSystem
      //
      resources.ApplyResources(this.labelSystem, "labelSystem");
      this.labelSystem.Name = "labelSystem";
      //
      // label2
      //
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      //
      // comboBoxFilterType
      //
      resources.ApplyResources(this.comboBoxFilterType, "comboBoxFilterType");
      this.comboBoxFilterType.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxFilterType.FormattingEnabled = true;
      this.comboBoxFilterType.Items.AddRange(new object[] {
        resources.GetString("comboBoxFilterType.Items"),
        resources.GetString("comboBoxFilterType.Items1"),
        resources.GetString("comboBoxFilterType.Items2"),
        resources.GetString("comboBoxFilterType.Items3"),
        resources.GetString("comboBoxFilterType.Items4"),
        resources.GetString("comboBoxFilterType.Items5"),
        resources.GetString("comboBoxFilterType.Items6")});
      this.comboBoxFilterType.Name = "comboBoxFilterType";
      this.comboBoxFilterType.SelectedIndexChanged += new EventHandler(this.comboBoxFilterType_SelectedIndexChanged);
      //
      // tableLayoutPanel1
      //
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      //
      // labelInputs
      //
      resources.ApplyResources(this.labelInputs, "labelInputs");
      this.labelInputs.BackColor = System.Drawing.SystemColors.ActiveCaption;
      this.labelInputs.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
      this.labelInputs.Name = "labelInputs";
      //
      // comboBoxFilter
      //
      resources.ApplyResources(this.comboBoxFilter, "comboBoxFilter");
      this.comboBoxFilter.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxFilter.FormattingEnabled = true;
      this.comboBoxFilter.Name = "comboBoxFilter";
      this.comboBoxFilter.SelectedIndexChanged += new EventHandler(this.comboBoxFilter_SelectedIndexChanged);
      this.comboBoxFilter.DropDown += new EventHandler(this.comboBoxFilter_DropDown);
      //
      // labelFilter
      //
      resources.ApplyResources(this.labelFilter, "labelFilter");
      this.labelFilter.Name = "labelFilter";
      //
      // panelIOs
      //
      resources.ApplyResources(this.panelIOs, "panelIOs");
      this.panelIOs.Controls.Add(this.numericUpDownGroup);
      this.panelIOs.Controls.Add(this.buttonGroup);
      this.panelIOs.Controls.Add(this.tableLayoutPanel2);
      this.panelIOs.Controls.Add(this.labelOutputs);
      this.panelIOs.Controls.Add(this.labelInputs);
      this.panelIOs.Controls.Add(this.tableLayoutPanel1);
      this.panelIOs.Name = "panelIOs";
      //
      // numericUpDownGroup
      //
      resources.ApplyResources(this.numericUpDownGroup, "numericUpDownGroup");
      this.numericUpDownGroup.Name = "numericUpDownGroup";
      this.numericUpDownGroup.GotFocus += new EventHandler(this.numericUpDownGroup_GotFocus);
      this.numericUpDownGroup.LostFocus += new EventHandler(this.numericUpDownGroup_LostFocus);
      this.numericUpDownGroup.Validating += new System.ComponentModel.CancelEventHandler(this.numericUpDownGroup_Validating);
      //
      // buttonGroup
      //
      resources.ApplyResources(this.buttonGroup, "buttonGroup");
      this.buttonGroup.Name = "buttonGroup";
      this.buttonGroup.UseVisualStyleBackColor = true;
      this.buttonGroup.Click += new EventHandler(this.buttonGroup_Click);
      this.buttonGroup.LostFocus += new EventHandler(this.buttonGroup_LostFocus);
      //
      // tableLayoutPanel2
      //
      resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      //
      // labelOutputs
      //
      resources.ApplyResources(this.labelOutputs, "labelOutputs");
      this.labelOutputs.BackColor = System.Drawing.SystemColors.ActiveCaption;
      this.labelOutputs.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
      this.labelOutputs.Name = "labelOutputs";
      //
      // panelFilter
      //
      this.panelFilter.Controls.Add(this.label2);
      this.panelFilter.Controls.Add(this.comboBoxFilterType);
      this.panelFilter.Controls.Add(this.labelFilter);
      this.panelFilter.Controls.Add(this.comboBoxFilter);
      resources.ApplyResources(this.panelFilter, "panelFilter");
      this.panelFilter.Name = "panelFilter";
      //
      // timerUpdateGroupValue
      //
      this.timerUpdateGroupValue.Tick += new EventHandler(this.timerUpdateGroupValue_Tick);
      //
      // panelFilter2
      //
      this.panelFilter2.Controls.Add(this.buttonEditLists);
      this.panelFilter2.Controls.Add(this.labelRange);
      this.panelFilter2.Controls.Add(this.comboBoxRange);
      resources.ApplyResources(this.panelFilter2, "panelFilter2");
      this.panelFilter2.Name = "panelFilter2";
      //
      // buttonEditLists
      //
      resources.ApplyResources(this.buttonEditLists, "buttonEditLists");
      this.buttonEditLists.Name = "buttonEditLists";
      this.buttonEditLists.UseVisualStyleBackColor = true;
      this.buttonEditLists.Click += new EventHandler(this.buttonEditLists_Click);
      //
      // labelRange
      //
      resources.ApplyResources(this.labelRange, "labelRange");
      this.labelRange.Name = "labelRange";
      //
      // comboBoxRange
      //
      resources.ApplyResources(this.comboBoxRange, "comboBoxRange");
      this.comboBoxRange.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxRange.FormattingEnabled = true;
      this.comboBoxRange.Name = "comboBoxRange";
      this.comboBoxRange.SelectedIndexChanged += new EventHandler(this.comboBoxRange_SelectedIndexChanged);
      //
      // timerSetAnalogValue
      //
      this.timerSetAnalogValue.Interval = 500;
      this.timerSetAnalogValue.Tick += new EventHandler(this.timerSetAnalogValue_Tick);
      //
      // splitContainer1
      //
      resources.ApplyResources(this.splitContainer1, "splitContainer1");
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Panel1.Controls.Add(this.panelFilter);
      this.splitContainer1.Panel2.Controls.Add(this.panelFilter2);
      //
      // IOSimulator
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.panelIOs);
      this.Controls.Add(this.labelSystem);
      this.Controls.Add(this.comboBoxSystem);
      this.Name = "IOSimulator";
      this.panelIOs.ResumeLayout(false);
      this.panelIOs.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGroup)).EndInit();
      this.panelFilter.ResumeLayout(false);
      this.panelFilter.PerformLayout();
      this.panelFilter2.ResumeLayout(false);
      this.panelFilter2.PerformLayout();
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
