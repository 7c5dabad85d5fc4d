/*
 * Shows the I/O signals of one source in the active station and lets the user filter them and
 * toggle digital ones. The source can be a started IRC5 controller, the station itself, or a smart
 * component with signals. Setting SelectedSystem updates the hosting window caption, then drops
 * the old signal wrappers and refills the shared Signals collection asynchronously. For a
 * controller it also sets up the filter combo boxes. The grid's default view is filtered by
 * FilterSignal, which combines a name text filter with a unit or type choice for controllers.
 * Scrolling subscribes only the rows that currently have containers, so value updates flow only
 * for those signals.
 */
namespace ValleTia.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using System.Windows.Threading;
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Diagnostics;
    using ABB.Robotics.RobotStudio.Environment;
    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Stations.Forms;
    using ValleTia.GUISupport;
    using RobotStudio.API.Internal;
    using RobotStudio.Services.Controller;
    using RobotStudio.Services.RobApi;
    using RobotStudio.Services.RobApi.Retained;
    using RobotStudio.UI.Controller;
    using Window = ABB.Robotics.RobotStudio.Environment.Window;

    /// <summary>
    /// Interaction logic for IOSimulatorCtrl.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class IOSimulatorCtrl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null means nothing is selected; the caption then falls back to the generic simulator
        /// caption.
        /// </summary>
        private ProjectObject selectedSystem;

        // Keep track of where we are updating contents due to scroll changes
        private int currentUpdate;

        public IOSimulatorCtrl()
        {
            this.InitializeComponent();

            // Debounces the text filter: each keystroke restarts the timer, so the filter runs
            // once, 500 ms after the last change, and the tick stops the timer so it does not
            // repeat.
            this.filterTimer.Interval = TimeSpan.FromMilliseconds(500.0);
            this.filterTimer.Tick += (sender, args) =>
            {
                this.filterTimer.Stop();
                this.UpdateFilter();
            };

            // ItemsSource is assigned by binding after construction and may change, and each
            // collection has its own default view, so the filter is attached again whenever the
            // source changes.
            DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ListBox)).AddValueChanged(this._grid, delegate(object sender, EventArgs args)
            {
                CollectionViewSource.GetDefaultView(this._grid.ItemsSource).Filter = this.FilterSignal;
            });

            // XAML bindings to Systems, SelectedSystem and Signals resolve against the control
            // itself.
            this.DataContext = this;
        }

        /// <summary>
        /// The PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the collection of systems to show I/O signals for.
        /// These are ProjectObjects instead of Systems since we can have a station also.
        /// </summary>
        public IEnumerable<ProjectObject> Systems
        {
            get
            {
                // A new list is built on every read. Its order is started controllers, then the
                // station if it has signals, then smart components with signals. With no active
                // station the list is empty.
                List<ProjectObject> systems = new List<ProjectObject>();
                Station station = Station.ActiveStation;
                if (station == null)
                {
                    return systems;
                }

                systems.AddRange(station.Irc5Controllers.Where(ctrl => ctrl.SystemState == SystemState.Started));
                if (station.IOSignals.Count > 0)
                {
                    systems.Add(station);
                }

                systems.AddRange(station.GraphicComponents.OfType<SmartComponent>().Where(sc => sc.IOSignals.Count > 0));
                return systems;
            }
        }

        /// <summary>
        /// Gets or sets the system to show I/O signals for.
        /// </summary>
        public ProjectObject SelectedSystem
        {
            get
            {
                return this.selectedSystem;
            }

            set
            {
                this.selectedSystem = value;
                // Raised before the slower work below, so bound views reflect the new selection at
                // once.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedSystem"));

                // Update caption on tab/window
                Window myWindow = UIEnvironment.Windows.FirstOrDefault(w => w.Control is ElementHost
                    && ((ElementHost)w.Control).Child == this);
                // Only a window whose ElementHost wraps this control is retitled; if the control
                // is not hosted that way, the caption is left alone. A Station gets the station
                // caption, any other non-null source gets its ToString in the format, and null
                // gets the generic caption.
                if (myWindow != default(Window))
                {
                    myWindow.Caption = (this.selectedSystem is Station) ?
                        ControllerResource.StationSignals : (this.selectedSystem != null ?
                        string.Format(ControllerResource.IOSIM_SIGNALS, this.selectedSystem.ToString()) : ControllerResource.IOSIM_CAPTION);
                }

                // UpdateSignals is async void and runs only until its first pending await, so the
                // signal list may still be filling when the lines below run. It rebuilds the unit
                // choices once the list is filled.
                this.UpdateSignals();

                // Set up and enable/disable controls only valid for IRC5 systems
                if (this.selectedSystem is RsIrc5Controller)
                {
                    this._cboFilterType.IsEnabled = true;
                    // Index 0 is the unit filter in FilterSignal.
                    this._cboFilterType.SelectedIndex = 0;
                }
                else
                {
                    // For other sources FilterSignal ignores both combo boxes, so they are just
                    // disabled here.
                    this._cboFilterType.IsEnabled = false;
                    this._cboFilterItem.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Gets the collection of I/O signals to show in the grid.
        /// </summary>
        public ObservableCollection<object> Signals
        {
            get
            {
                return this._signals;
            }
        }

        private async void UpdateSignals()
        {
            try
            {
                // Old controller wrappers are unsubscribed together before the list is cleared, so
                // dropped items stop receiving value updates.
                await Task.WhenAll(this.Signals.OfType<VmIOSignal>().Select(s => s.Subscribe(false)));

                foreach (VmVirtualIOSignal vs in this.Signals.OfType<VmVirtualIOSignal>())
                {
                    vs.Subscribe(false);
                }

                // Cleared in place because the grid is bound to this same collection instance.
                this.Signals.Clear();

                RsIrc5Controller ctrl = this.selectedSystem as RsIrc5Controller;
                if (ctrl != null)
                {
                    RobControllerConnection conn = ctrl.GetControllerConnection();
                    // A missing or disconnected connection leaves the list empty; the return still
                    // runs the finally block.
                    if (conn == null || !conn.IsConnected)
                    {
                        return;
                    }

                    // A failure while reading controller signals is swallowed, and any signals
                    // added before it stay in the list.
                    try
                    {
                        // The retained configuration is read once, and each live signal is paired
                        // with its configuration by name.
                        RobRetainedIOConfiguration ioCfg = await conn.GetRetained().IOConfiguration;
                        RobIOSignalSearchProperties prop = new RobIOSignalSearchProperties()
                        {
                            Method = RobIOSignalSearchMethod.ByType
                        };

                        foreach (RobIOSignalObject signal in await conn.IO.SearchIOSignals(prop))
                        {
                            RobRetainedIOSignal sigCfg = ioCfg.GetSignal(signal.Name);
                            VmIOSignal vs = new VmIOSignal(conn, signal, sigCfg, string.Empty);
                            this.Signals.Add(vs);
                        }
                    }
                    catch
                    {
                    }
                }

                // Any source implementing IHasIOSignals has each of its signals wrapped as a
                // virtual signal.
                IHasIOSignals sc = this.selectedSystem as IHasIOSignals;
                if (sc != null)
                {
                    this.Signals.AddRange(sc.IOSignals.Select(s => new VmVirtualIOSignal(s)));
                }
            }
            catch (Exception e)
            {
                // Errors are logged rather than rethrown, because an exception escaping an async
                // void method is raised on the dispatcher.
                ApplicationLogger.LogException(e);
            }
            finally
            {
                // The unit choices are built again from the signals now loaded.
                if (this.selectedSystem is RsIrc5Controller && this._cboFilterType.SelectedIndex == 0)
                {
                    // Setting SelectedIndex to the value it already has raises no
                    // SelectionChanged, so the handler is called directly; it does not read the
                    // null event args.
                    this._cboFilterType_SelectionChanged(this._cboFilterType, null);
                }
            }
        }

        private async void _grid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (this._grid.ItemsSource == null)
                {
                    return;
                }

                // Generation counter for overlapping scroll events. Scroll A takes 1 and awaits,
                // scroll B takes 2, and when A resumes it sees 1 != 2 and stops, so only the
                // latest pass keeps changing subscriptions.
                int myUpdate = ++this.currentUpdate;
                foreach (object o in this.Signals)
                {
                    if (myUpdate != this.currentUpdate)
                    {
                        break;
                    }

                    // With virtualization, ContainerFromItem returns null for rows that are not
                    // realized, so only those rows are unsubscribed.
                    bool wantSignal = (this._grid.ItemContainerGenerator.ContainerFromItem(o) != null);
                    VmIOSignal rs = o as VmIOSignal;
                    VmVirtualIOSignal vs = o as VmVirtualIOSignal;
                    if (rs != null)
                    {
                        // Awaited one signal at a time, which lets a newer scroll event start and
                        // end this pass through the counter check.
                        await rs.Subscribe(wantSignal);
                    }
                    else
                    {
                        vs.Subscribe(wantSignal);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        private async void _grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                VmIOSignal rs = this._grid.SelectedItem as VmIOSignal;
                VmVirtualIOSignal vs = this._grid.SelectedItem as VmVirtualIOSignal;
                if (rs != null)
                {
                    if (rs.Connection.IsConnected)
                    {
                        // Only digital signals are toggled; analog and group signals ignore a
                        // double-click.
                        if (rs.Type == "DI" || rs.Type == "DO")
                        {
                            uint val = rs.SignalObject.LogicalValue.DigitalValue;
                            // 1 minus the current value flips the bit: 1 becomes 0 and 0 becomes
                            // 1.
                            RobIOSignalValue sigVal = new RobIOSignalValue()
                            {
                                DigitalValue = 1 - rs.SignalObject.LogicalValue.DigitalValue,
                                IsDigital = true,
                            };

                            // Simulated writes are allowed only for digital inputs, and only when
                            // the connection passes CheckVersion(5, 13, 0).
                            bool allowSimulation = rs.Connection.CheckVersion(5, 13, 0) && rs.Type == "DI";

                            // Just ignore any error, e.g when signal is cross_connected. Those signals will not be set by the write.
                            try
                            {
                                await rs.Connection.IO.WriteIOSignal(rs.Name, RobIOSignalWriteMode.LogicalValue, sigVal, new RobIOSignalWriteArguments(), allowSimulation, false);
                                // The cached value is updated only after the write returns without
                                // error; a failed write leaves it unchanged.
                                rs.SignalObject.LogicalValue = sigVal;
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                if (vs != null)
                {
                    if (vs.Type == "DI" || vs.Type == "DO")
                    {
                        // The value is flipped between 0 and 1 through the signal itself. A
                        // subscribed VmVirtualIOSignal then refreshes its shown value from the
                        // parent's change event.
                        int val = (int)vs.SignalObject.Value;
                        vs.SignalObject.TrySetValue(1 - val);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the filter item list for the chosen filter type. Type 0 lists the units of the
        /// loaded controller signals, 1 lists analog-mapped digital signal names, 2 enables an
        /// empty list, and other types disable the item box.
        /// </summary>
        private async void _cboFilterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this._cboFilterItem.Items.Clear();
            RobControllerConnection conn = (this.selectedSystem as RsIrc5Controller).GetControllerConnection();
            switch (this._cboFilterType.SelectedIndex)
            {
                case 0:
                    this._cboFilterItem.IsEnabled = true;
                    // Distinct collapses units shared by many signals into one entry each.
                    this._cboFilterItem.Items.AddRange(this._signals.OfType<VmIOSignal>().Select(s => s.Unit).Distinct());
                    break;
                case 1:
                    this._cboFilterItem.IsEnabled = true;
                    // The retained configuration is awaited, and a controller that is not
                    // connected lists nothing. Only signals of types DigitalOutputAnalog and
                    // DigitalInputAnalog are listed.
                    if (conn != null && conn.IsConnected)
                    {
                        this._cboFilterItem.Items.AddRange(
                            (await conn.GetRetained().IOConfiguration).Signals.Where(s =>
                            s.Type == RobIOSignalType.DigitalOutputAnalog || s.Type == RobIOSignalType.DigitalInputAnalog)
                            .Select(s => s.Name).ToArray());
                    }

                    break;
                case 2:
                    this._cboFilterItem.IsEnabled = true;
                    break;
                default:
                    this._cboFilterItem.IsEnabled = false;
                    break;
            }

            // Items.Clear above resets SelectedIndex to -1, so setting it to 0 always counts as a
            // change and raises the item handler.
            if (this._cboFilterItem.IsEnabled && this._cboFilterItem.Items.Count > 0)
            {
                // Will trigger an update too
                this._cboFilterItem.SelectedIndex = 0;
            }
            else
            {
                // Just update here
                this.UpdateFilter();
            }
        }

        private void _cboFilterItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateFilter();
        }

        /// <summary>
        /// One collection is kept for the control's lifetime and refilled in place, so bindings
        /// never need a new source.
        /// </summary>
        private readonly ObservableCollection<object> _signals = new ObservableCollection<object>();
        private readonly DispatcherTimer filterTimer = new DispatcherTimer();

        private void _textBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stop then Start restarts the full interval instead of letting a running one finish
            // early.
            this.filterTimer.Stop();
            this.filterTimer.Start();
        }

        /// <summary>
        /// Update filtering.
        /// </summary>
        public void UpdateFilter()
        {
            ICollectionView itemsView = CollectionViewSource.GetDefaultView(this._grid.ItemsSource);
            // Assigning Filter applies it at once; otherwise Refresh runs FilterSignal again over
            // every item.
            if (itemsView.Filter == null)
            {
                itemsView.Filter = this.FilterSignal;
            }
            else
            {
                itemsView.Refresh();
            }
        }

        /// <summary>
        /// Signal filter based on filter string in textbox.
        /// </summary>
        /// <param name="o">Signal object.</param>
        /// <returns>Result.</returns>
        public bool FilterSignal(object o)
        {
            VmIOSignal rs = o as VmIOSignal;
            VmVirtualIOSignal vs = o as VmVirtualIOSignal;
            // Name and type are read from whichever wrapper the item is.
            string name = rs != null ? rs.Name : vs.Name;
            string type = rs != null ? rs.Type : vs.Type;

            // Case-insensitive substring match on the trimmed text. For example, " do1 " matches
            // "diDO1"; whitespace-only text trims to empty, IndexOf returns 0, and every name
            // passes.
            if (!string.IsNullOrEmpty(this._textBoxFilter.Text) && name.IndexOf(this._textBoxFilter.Text.Trim(), StringComparison.OrdinalIgnoreCase) == -1)
            {
                return false;
            }

            // Only check IRC5 specifics for IRC5 signals
            if (this.selectedSystem is RsIrc5Controller)
            {
                string selItem = this._cboFilterItem.SelectedItem as string;
                switch (this._cboFilterType.SelectedIndex)
                {
                    case 0: // Unit
                        // Only controller signals whose Unit equals the selected unit pass; with
                        // no unit selected, selItem is null.
                        return rs != null && rs.Unit == selItem;
                    case 1: // Unit Mapping
                        // Unit mapping and access level do not narrow the list here.
                        return true;
                    case 2: // Access level
                        return true;
                    case 3: // DI
                        // Type filters compare the short codes that the wrappers produce.
                        return type == "DI";
                    case 4: // DO
                        return type == "DO";
                    case 5: // AI
                        return type == "AI";
                    case 6: // AO
                        return type == "AO";
                    default:
                        return true;
                }
            }
            else
            {
                // The station and smart components are filtered by name text only.
                return true;
            }
        }
    }
}
