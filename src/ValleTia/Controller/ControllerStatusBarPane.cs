/*
 * Tracks the virtual controllers of the active station and summarizes them in a status bar pane
 * and a popup list. Init creates the pane once and subscribes to controller add and remove events,
 * project changes and a one-second timer. Each of these updates a shared map from each controller
 * to its last known system state and operating mode. System state arrives through each
 * controller's SystemStateChanged event, while operating mode is only read by polling on the
 * timer. After every change the pane text and colour are recomputed, and if the popup is attached
 * to the main form its rows are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using RobotStudio.Services.RobApi;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using System.Windows.Forms;

namespace ValleTia.Controller
{
    public class ControllerStatusBarPane
    {
        /// <summary>
        /// Created by Init and null until then; the update methods dereference it, so they depend
        /// on Init having run.
        /// </summary>
        private static ABB.Robotics.RobotStudio.Environment.StatusBarPane m_pane;
        private static ControllerStatusControl m_popup = new ControllerStatusControl();
        private static System.Windows.Forms.Timer _timer;

        /// <summary>
        /// The key set is exactly the controllers being counted; values are changed in place by the
        /// state handler and the timer.
        /// </summary>
        private static readonly Dictionary<RsIrc5Controller, StationControllerStatus> _stationControllerStatusMap =
            new Dictionary<RsIrc5Controller, StationControllerStatus>();

        /// <summary>
        /// Last observed status of one controller; Mode stays Unknown until the timer reads it from
        /// a connected controller.
        /// </summary>
        internal class StationControllerStatus
        {
            public SystemState State = SystemState.Stopped;
            public RobControllerOperatingMode Mode = RobControllerOperatingMode.Unknown;
        }

        public static void Init()
        {
            // Repeated calls return early, so the pane, the event subscriptions and the timer are
            // created only once.
            if (m_pane != null)
            {
                return;
            }

            m_pane = new StatusBarPane();
            m_pane.AutoSize = true;
            // Initial visibility depends only on whether the active project is a station;
            // UpdateVisibility later bases it on the controller count.
            m_pane.DefaultTabVisibility = (ABB.Robotics.RobotStudio.Project.ActiveProject is Station);
            m_pane.Click += new EventHandler(m_tb_Click);
            UIEnvironment.StatusBar.Panes.Add(m_pane);

            UpdateStatusBarText();

            m_popup = new ControllerStatusControl();

            ControllerService.Irc5ControllerAdded += AddController;
            ControllerService.Irc5ControllerRemoved += RemoveController;
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;

            // No event reports mode changes here, so this timer polls for them once per second on
            // the UI thread.
            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 1000;
            _timer.Tick += _timer_Tick;
            _timer.Start();
        }

        private static void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            // The map is rebuilt from the newly active station; with no station it stays empty,
            // which hides the pane and clears its colours.
            _stationControllerStatusMap.Clear();

            Station station = Station.ActiveStation;
            if (station != null)
            {
                foreach (RsIrc5Controller ctrl in station.Irc5Controllers)
                {
                    AddController(ctrl);
                }
            }
            UpdateVisibility();
            UpdateStatusBarText();
        }

        private static void AddController(RsIrc5Controller ctrl)
        {
            ctrl.SystemStateChanged += ctrl_SystemStateChanged;
            // Mode is left Unknown here and is filled in by the next timer tick. Adding the same
            // controller again replaces its entry instead of duplicating it.
            _stationControllerStatusMap[ctrl] = new StationControllerStatus() { State = ctrl.SystemState };
            UpdateVisibility();
            UpdateStatusBarText();
            // A newly added controller opens the popup with auto-close, so the popup goes away by
            // itself once every controller reports Started.
            if (IsPopupVisible)
            {
                UpdatePopup();
            }
            else
            {
                ShowPopup(true);
            }
        }

        private static void RemoveController(RsIrc5Controller ctrl)
        {
            ctrl.SystemStateChanged -= ctrl_SystemStateChanged;
            // Removing a controller that is not in the map does nothing.
            _stationControllerStatusMap.Remove(ctrl);
            UpdateVisibility();
            UpdateStatusBarText();
            if (IsPopupVisible)
            {
                UpdatePopup();
            }
        }

        private static void ctrl_SystemStateChanged(object sender, EventArgs e)
        {
            RsIrc5Controller ctrl = (RsIrc5Controller)sender;
            StationControllerStatus scs;
            // Events from controllers that are no longer in the map are ignored.
            if (_stationControllerStatusMap.TryGetValue(ctrl, out scs))
            {
                scs.State = ctrl.SystemState;
                UpdateStatusBarText();
                if (IsPopupVisible)
                {
                    UpdatePopup();
                }
            }
        }

        private static void _timer_Tick(object sender, EventArgs e)
        {
            bool changed = false;
            foreach (var kvp in _stationControllerStatusMap)
            {
                try
                {
                    RobControllerConnection connection = kvp.Key.GetControllerConnection();
                    // A missing or disconnected connection counts as Unknown, so that controller
                    // only counts as started if its system state is Started.
                    RobControllerOperatingMode state = (connection != null && connection.IsConnected)
                        ? connection.GetRetained().State.OperatingMode
                        : RobControllerOperatingMode.Unknown;
                    if (state != kvp.Value.Mode)
                    {
                        changed = true;
                        kvp.Value.Mode = state;
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Timing issue where the station controller might become disposed before this handler is removed.
                }
                
            }

            // only update the status bar text if there are changes
            if (changed)
            {
                UpdateStatusBarText();
                if (IsPopupVisible)
                {
                    UpdatePopup();
                }
            }
        }

        private static void UpdateStatusBarText()
        {
            string name = ControllerResource.CTRL_STATUS;
            int started = 0;
            int manualMode = 0;
            foreach (StationControllerStatus scs in _stationControllerStatusMap.Values)
            {
                // A controller counts as started when its system state is Started or when any
                // operating mode has been read from it.
                if (scs.State == SystemState.Started || scs.Mode != RobControllerOperatingMode.Unknown)
                {
                    started++;
                }
                if (scs.Mode == RobControllerOperatingMode.Auto)
                {
                    manualMode++;
                }
            }
            // Example: with three controllers, two started and one in Auto, the text is the
            // resource prefix followed by "2/3" and the background is tomato; with all three
            // started and one in Auto it would be yellow.
            int total = _stationControllerStatusMap.Count;

            m_pane.Text = $"{name}{started}/{total}";
            if (total > 0)
            {
                // Green needs both counts to equal the total, and yellow needs exactly one of them
                // to.
                if (manualMode == total && started == total)
                {
                    m_pane.BackColor = Color.MediumSeaGreen;
                }
                else if (manualMode == total || started == total)
                {
                    m_pane.BackColor = Color.Yellow;
                }
                else
                {
                    m_pane.BackColor = Color.Tomato;
                }
                m_pane.ForeColor = Color.Black;
            }
            else
            {
                // With no controllers tracked, any earlier warning colour is cleared instead of
                // being left on screen.
                m_pane.BackColor = default(Color);
                m_pane.ForeColor = default(Color);
            }
        }

        private static void UpdateVisibility()
        {
            m_pane.DefaultTabVisibility = _stationControllerStatusMap.Count > 0;
        }

        private static void UpdatePopup()
        {
            // Stays true only if every row that is not in system failure is Started; an empty map
            // also leaves it true.
            bool autoclose = true;
            m_popup.Clear();
            foreach (var vkp in _stationControllerStatusMap)
            {
                string name = Path.GetFileName(vkp.Key.SystemPath);
                // A controller in system failure gets a SysFail row with an empty mode and is
                // skipped by the auto-close check.
                if (vkp.Key.IsControllerInSysFail()) {
                    m_popup.Add(name, ControllerResource.SysFail, "", true);
                    continue;
                }
                // States not listed below, including Stopped, are shown as stopped.
                string state = ControllerResource.VCStopped;
                switch (vkp.Value.State)
                {
                    case SystemState.Stopping:
                        state = ControllerResource.VCStopping;
                        break;
                    case SystemState.Started:
                        state = ControllerResource.VCStarted;
                        break;
                    case SystemState.Starting:
                        state = ControllerResource.VCStarting;
                        break;
                    case SystemState.Connecting:
                        state = ControllerResource.VCConnecting;
                        break;
                    case SystemState.Restarting:
                        state = ControllerResource.VCRestarting;
                        break;

                }
                m_popup.Add(name, state, GetModeString(vkp.Value.Mode), true);
                if (vkp.Value.State != SystemState.Started)
                {
                    autoclose = false;
                }
            }

            if (autoclose)
            {
                // Only a popup opened with auto-close is detached here; one opened by clicking the
                // pane stays until it is closed by hand.
                if (m_popup.AutoClose && (m_popup.Parent != null))
                {
                    m_popup.Parent.Controls.Remove(m_popup);
                }
            }
        }

        private static string GetModeString(RobControllerOperatingMode mode)
        {
            switch (mode)
            {
                case RobControllerOperatingMode.Auto:
                    return ControllerResource.VCAuto;
                case RobControllerOperatingMode.AutoChange:
                    return ControllerResource.VCAutoChange;
                case RobControllerOperatingMode.ManReduced:
                    return ControllerResource.VCManr;
                case RobControllerOperatingMode.ManFullSpeed:
                    return ControllerResource.VCManf;
                case RobControllerOperatingMode.ManReducedChange:
                    return ControllerResource.VCManfChange;
                // Unknown, and any mode not listed, gives an empty mode column.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Clicking the pane toggles the popup; opening it this way turns auto-close off.
        /// </summary>
        private static void m_tb_Click(object sender, EventArgs e)
        {
            UpdateStatusBarText();
            if (IsPopupVisible)
            {
                m_popup.Parent.Controls.Remove(m_popup);
            }
            else
            {
                ShowPopup(false);
            }
        }

        internal static void ShowPopup(bool autoClose)
        {
            // The rows are filled before the control is attached, so it shows current data as soon
            // as it appears.
            UpdatePopup();
            m_popup.AutoClose = autoClose;
            // The popup is hosted as a child control of the form that owns the main window, not as
            // a separate window.
            Form parentForm = Control.FromHandle(UIEnvironment.MainWindow.Handle).FindForm();
            // Keeps the popup from being added to the form twice.
            if (!parentForm.Controls.Contains(m_popup))
            {
                m_popup.Show(parentForm);
            }
        }

        private static bool IsPopupVisible
        {
            get
            {
                // The popup counts as visible exactly while it is attached to a parent, so every
                // close path removes it from its parent's Controls.
                return m_popup.Parent != null;
            }
        }
    }
}
