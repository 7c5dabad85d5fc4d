/*
 * Measures process time for the active project by following one controller at a time and shows the
 * total in a read-only text box on the command bar. Controllers whose execution resumes are queued
 * in m_RunningControllers, and only the first in the queue is timed. The total is m_TimeOffset
 * plus how far that controller's ProcessTime has moved since m_TimeStamp, and offset and stamp are
 * rebased whenever the timed controller, the enable flag or the project changes. Register must run
 * first: it wires the commands, the clock box and the project-change handler, which in turn
 * attaches the simulator and controller-presence subscriptions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Security.Principal;
using System.ComponentModel;
using System.Collections;

using ABB.Robotics.RobotStudio;
using ABB.Robotics;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;

using Interop.LgVCHelper;
using Interop.LgRobServices;
using ValleTia.Controller;
using RobotStudio.Services.Controller;

namespace ValleTia.Controller
{
    public class ProcessTimerCommands
    {

        static void AddRunningController(RsIrc5Controller irc5Controller)
        {
            m_RunningControllers.Add(irc5Controller);
            // Only the first queued controller is timed, so a later one just waits its turn;
            // restamping here makes its current ProcessTime the zero point.
            if (1 == m_RunningControllers.Count)
            {
                m_RunningController = irc5Controller;
                UpdateTimeStamp(); // we reset time stamp here!
                // m_TimeTotal is not touched since we count total running time
            }
        }

        /// <summary>
        /// A controller that is not in the queue, including a null from a failed path lookup, makes
        /// this return at once.
        /// </summary>
        static void RemoveRunningController(RsIrc5Controller irc5Controller)
        {
            int index = m_RunningControllers.IndexOf(irc5Controller);
            if (index < 0)
            {
                return;
            }

            m_RunningControllers.RemoveAt(index);
            // Removing a waiting controller changes nothing in the time; only removing the timed
            // one (index 0) needs rebasing.
            if (0 == index)
            {
                // These calls must come before m_RunningController is replaced, so the removed
                // controller's last elapsed time is still counted. Example: offset 10, stamp 5,
                // ProcessTime 12 gives total 17 and offset 17; the next controller is then stamped
                // at its own ProcessTime.
                UpdateTimeTotal();
                UpdateTimeOffset();

                m_RunningController = null;
                if (0 != m_RunningControllers.Count)
                {
                    m_RunningController = (RsIrc5Controller)m_RunningControllers[0];
                }
                UpdateTimeStamp();
                UpdateProcessTimerDisplay();
            }
        }

        static void ResetTime()
        {
            // m_TimeStamp is left as it is; every caller restamps right after.
            m_TimeTotal = m_TimeOffset = 0; // reset timers
        }

        #region Subscriptions

        /// <summary>
        /// Passing true adds the handlers and false removes them, so calls must come in matched
        /// pairs to avoid handlers running twice.
        /// </summary>
        static void SetupProcessTimerSubscription(bool doSetup)
        {
            if (doSetup)
            {
                Simulator.ProcessTimerEnableChanged += OnProcessTimerEnableChanged;
                Simulator.ProcessTimerReset += OnProcessTimerReset;
            }
            else
            {
                Simulator.ProcessTimerEnableChanged -= OnProcessTimerEnableChanged;
                Simulator.ProcessTimerReset -= OnProcessTimerReset;
            }
        }
        static void SetupControllerPresenceSubscription(bool doSetup)
        {
            if (doSetup)
            {
                StationVCManager.ControllerAddedEvent += StationVCManager_ControllerAddedEvent;
                StationVCManager.ControllerRemovedEvent += StationVCManager_ControllerRemovedEvent;
            }
            else
            {
                StationVCManager.ControllerAddedEvent -= StationVCManager_ControllerAddedEvent;
                StationVCManager.ControllerRemovedEvent -= StationVCManager_ControllerRemovedEvent;
            }
        }

        #endregion

        #region Update Routines

        static void UpdateActiveProject()
        {
            // do nothing if active project is not changed
            if (m_CurrentProject == Project.ActiveProject)
            {
                return;
            }

            // Handlers and queued controllers belong to the previous project and are dropped
            // before the new one is taken.
            if (m_CurrentProject != null)
            {
                SetupProcessTimerSubscription(false); // remove process timer subscription
                SetupControllerPresenceSubscription(false); // remove controller container event handlers

                m_RunningController = null;
                m_RunningControllers.Clear();
            }

            // new project is opened, either empty or a new one
            m_CurrentProject = Project.ActiveProject;
            if (null == m_CurrentProject)
            {
                return;
            }

            // Order matters: the timers are zeroed before the display is refreshed, so a new
            // project shows zero, and m_Checked is read from the Simulator so the start/stop
            // button matches it.
            ResetTime();
            UpdateTimeStamp();
            UpdateProcessTimerDisplay();
            m_Checked = Simulator.ProcessTimerEnabled;

            SetupProcessTimerSubscription(true); // register process timer subscription
            SetupControllerPresenceSubscription(true); // register controller container event handlers
        }

        /// <summary>
        /// Nothing is shown until Register has created the clock box.
        /// </summary>
        static void UpdateProcessTimerDisplay()
        {
            if (null == m_clockControl)
            {
                return;
            }

            Quantity qt = Quantity.GetBuiltinQuantity(BuiltinQuantity.TimeSec);

            // The format has as many decimals as the time unit shows; with 3 decimals it becomes
            // "0.000", so 12.3456 is shown as "12.346" followed by the unit name.
            string s_format = "0";
            int displayDecimals = qt.ActiveMeasuringUnit.DisplayDecimals;
            if (0 < displayDecimals)
            {
                s_format += ".";
                s_format += new string('0', displayDecimals);
            }
            // format time
            string s_text = string.Format("{0} {1}",
                Math.Round(m_TimeTotal, displayDecimals).ToString(s_format),
                qt.ActiveMeasuringUnit.DisplayName);

            // The box is only written when the text changes; it turns yellow when the process time
            // is reported as unreliable and the total is not zero.
            if (s_text != m_clockControl.Text)
            {
                m_clockControl.ForeColor = (StationVCManager.ReliableProcessTime || 0.0 == m_TimeTotal) ? Color.Lime : Color.Yellow;
                m_clockControl.Text = s_text;
            }
        }
        static void UpdateTimeOffset()
        {
            // Called after UpdateTimeTotal so the time counted so far becomes the new base.
            m_TimeOffset = m_TimeTotal;
        }
        static void UpdateTimeStamp()
        {
            // With no timed controller the stamp is 0, which is harmless because UpdateTimeTotal
            // then adds nothing.
            m_TimeStamp = (null == m_RunningController) ? 0.0 : m_RunningController.ProcessTime;
        }
        static void UpdateTimeTotal()
        {
            // Elapsed time counts only while the timer is enabled and a controller is timed.
            // Example: offset 4, stamp 2, ProcessTime 7.5 gives 9.5.
            m_TimeTotal = m_TimeOffset + ((m_Checked && (null != m_RunningController)) ?
                (m_RunningController.ProcessTime - m_TimeStamp) : 0.0);
        }

        #endregion

        /// <summary>
        /// Returns the first controller of the current station whose SystemPath matches exactly, or
        /// null when there is no project or no match.
        /// </summary>
        static RsIrc5Controller GetControllerFromSystemPath(string systemPath)
        {
            Station station = (Station)m_CurrentProject;
            if (null == station)
            {
                return null;
            }

            foreach (RsIrc5Controller containerController in station.Irc5Controllers)
            {
                if (containerController.SystemPath == systemPath)
                {
                    return containerController;
                }
            }

            return null;
        }

        #region Event Handlers

        /// <summary>
        /// All other execution states leave the queue as it is.
        /// </summary>
        static void VcManager_ExecutionStateChanged(RsIrc5Controller irc5Controller, LgVCExecutionState state)
        {
            if (state == LgVCExecutionState.LgVCExecution_Resume)
            {
                AddRunningController(irc5Controller);
            }
            else if (state == LgVCExecutionState.LgVCExecution_Stopped)
            {
                RemoveRunningController(irc5Controller);
            }
        }

        static void OnProcessTimerEnableChanged(object sender, EventArgs e)
        {
            ProcessTimerEnableChangedEventArgs ee = e as ProcessTimerEnableChangedEventArgs;
            // We need to always stay in sync with the Simulator, even if no commands are running
            if (!ee.Enabled)
            { // Was running -> turned off
                // m_Checked is still true here because it is set last, so the elapsed time up to
                // the switch-off is added to the total before it becomes the offset.
                UpdateTimeTotal();
                UpdateTimeOffset();
            }

            // On switch-on the total stays as it was and the stamp moves to the current
            // ProcessTime, so time that passed while disabled is not counted.
            UpdateTimeStamp(); // resets m_RunningController TimeStamp
            UpdateProcessTimerDisplay();
            m_Checked = ee.Enabled;
        }

        static void OnProcessTimerReset(object sender, EventArgs e)
        {
            ResetTime();
            // The stamp is reset so that time is counted from the reset and not from when the
            // controller started.
            UpdateTimeStamp(); // resets m_RunningController TimeStamp
            UpdateProcessTimerDisplay();
        }

        static void Options_SectionChanged(object sender, ABB.Robotics.RobotStudio.SectionChangedEventArgs e)
        {
            if (e.Section == "RobotStudio.Quantity")
            {
                UpdateProcessTimerDisplay();
            }
        }

        static void ProjectActiveProjectChanged(object sender, EventArgs e)
        {
            UpdateActiveProject();
        }

        static void StationVCManager_ControllerAddedEvent(string systemPath)
        {
            RsIrc5Controller irc5Controller = GetControllerFromSystemPath(systemPath);
            if (null == irc5Controller)
            {
                return;
            }

            // A controller that is already executing when it is added joins the queue at once,
            // since no Resume event would arrive for it.
            if (StationVCManager.GetExecutionState(irc5Controller) == LgVCExecutionState.LgVCExecution_Resume)
            {
                AddRunningController(irc5Controller);
            }
        }

        static void StationVCManager_ControllerRemovedEvent(string systemPath)
        {
            RsIrc5Controller irc5Controller = GetControllerFromSystemPath(systemPath);
            RemoveRunningController(irc5Controller);
        }

        #endregion

        #region Command Event Handlers

        static void ProcessTimerReset_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (null == m_CurrentProject)
            {
                return;
            }

            Simulator.ResetProcessTimer();
        }
        static void ProcessTimerReset_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = false;
            if (null == m_CurrentProject)
            {
                return;
            }
            e.Enabled = true;
        }

        static void ProcessTimerStartStop_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (null == m_CurrentProject)
            {
                return;
            }

            // Only the Simulator is toggled here; m_Checked is updated later in
            // OnProcessTimerEnableChanged, when the Simulator raises its change event.
            Simulator.ProcessTimerEnabled = !m_Checked;
        }
        static void ProcessTimerStartStop_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = false;
            if (null == m_CurrentProject)
            {
                return;
            }

            e.Enabled = true;
            e.Checked = m_Checked;
            if (!m_Checked)
            {
                return;
            }

            // While the timer is enabled, this UI update also refreshes the total and the clock,
            // so the shown time advances between other events.
            UpdateTimeTotal();
            UpdateProcessTimerDisplay();
        }

        #endregion

        #region Fields

        static ABB.Robotics.RobotStudio.Project m_CurrentProject = null;
        static ABB.Robotics.RobotStudio.Stations.RsIrc5Controller m_RunningController = null;

        /// <summary>
        /// Ordered queue of running controllers; only the one at index 0 is timed, and it is the
        /// one kept in m_RunningController.
        /// </summary>
        static ArrayList m_RunningControllers = new ArrayList();
        /// <summary>
        /// Kept equal to Simulator.ProcessTimerEnabled and used to decide whether elapsed time
        /// counts.
        /// </summary>
        static bool m_Checked = false;
        static double m_TimeStamp = 0.0;  // started when simulation starts - in seconds
        static double m_TimeOffset = 0.0; // existing simulation time - in seconds
        static double m_TimeTotal = 0.0;  // full time displayed - in seconds

        static TextBox m_clockControl = null;

        internal ProcessTimerCommands() { }

        #endregion

        #region Plug-In Function

        /// <summary>
        /// Registers the process timer command handlers and inserts the clock control into the command bar.
        /// </summary>
        public static void Register()
        {

            // register UpdateCommandUI event handlers
            CommandBarButton commandBarControl =
                CommandBarButton.FromID("ProcessTimerReset");
            commandBarControl.UpdateCommandUI +=
                new UpdateCommandUIEventHandler(ProcessTimerReset_UpdateCommandUI);
            commandBarControl =
                CommandBarButton.FromID("ProcessTimerStartStop");
            commandBarControl.UpdateCommandUI +=
                new UpdateCommandUIEventHandler(ProcessTimerStartStop_UpdateCommandUI);

            // register ExecuteCommand event handlers
            commandBarControl =
               CommandBarButton.FromID("ProcessTimerReset");
            commandBarControl.ExecuteCommand +=
                new ExecuteCommandEventHandler(ProcessTimerReset_ExecuteCommand);
            commandBarControl =
                CommandBarButton.FromID("ProcessTimerStartStop");
            commandBarControl.ExecuteCommand +=
                new ExecuteCommandEventHandler(ProcessTimerStartStop_ExecuteCommand);

            // insert clock (TextBox with 3 properties) into the command bar
            m_clockControl = new TextBox();
            m_clockControl.ReadOnly = true;
            m_clockControl.Width = 75; // Set width static
            m_clockControl.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            m_clockControl.BackColor = Color.Black;
            m_clockControl.ForeColor = Color.Lime;

            CommandBarCustomControl cbcc =
                UIEnvironment.CommandBarControls["ProcessTimerReference"] as CommandBarCustomControl;
            cbcc.Control = m_clockControl;

            // This shows the starting total of zero in lime before any project is active.
            UpdateProcessTimerDisplay();

            // attach static event handlers
            Options.SectionChanged += new SectionChangedEventHandler(Options_SectionChanged);
            // UpdateActiveProject is not called here, so the simulator and controller-presence
            // handlers are only attached at the next change of active project.
            Project.ActiveProjectChanged += new EventHandler(ProjectActiveProjectChanged);

            // VcManager
            VcManager.ExecutionStateChanged += new Action<RsIrc5Controller, LgVCExecutionState>(VcManager_ExecutionStateChanged);
        }
        #endregion

    }
}
