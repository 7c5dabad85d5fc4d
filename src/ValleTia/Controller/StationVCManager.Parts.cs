/*
 * Holds the record type for a mechanical unit a controller reports, and the setup and teardown of
 * ControllerEventSink's subscriptions to a virtual controller helper. The constructor attaches
 * handlers to the helper's events. If the controller is already running, it also attaches to the
 * external-axis ActiveMechUnitChanged event. Dispose detaches the same handlers and clears both
 * event references.
 */
using System;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using Interop.LgRobServices;
using Interop.LgVCHelper;
using ValleTia.RapidSync;

namespace ValleTia.Controller
{
    public partial class StationVCManager
    {
        /// <summary>
        /// A mechanical unit that a running virtual controller reports (LibraryLoadLogic.GetLibrariesToLoad),
        /// with the library found for it and the station mechanism it is mapped to.
        /// </summary>
        public class MechUnitInfo
        {
            /// <summary>
            /// An array, so one entry can carry several unit names.
            /// </summary>
            public string[] MechanicalUnitName;
            public string LibraryType;
            public string LibraryName;
            public Matrix4 MechPosition;
            public int noOfAxis;
            public string BaseFrameMovedByMechUnit;
            public Mechanism mech;
        }

        private partial class ControllerEventSink
        {
            /// <summary>
            /// Forwards the events of the controller's helper; process times are reported for the
            /// first program start only.
            /// </summary>
            internal ControllerEventSink(RsIrc5Controller irc5Controller)
            {
                m_systemPath = irc5Controller.SystemPath;
                m_vcHelper = GetVCHelper(irc5Controller);
                // reliableProcessTime starts true for every new sink.
                reliableProcessTime = true;
                // If the helper does not expose the event interface, or is null, no handler is
                // attached and Dispose has nothing to detach.
                m_helperEvents = m_vcHelper as _ILgVCHelperEvents_Event;
                if (m_helperEvents != null)
                {
                    m_helperEvents.HelperStateChanged += m_HelperEvents_HelperStateChanged;
                    m_helperEvents.StateChanged += m_HelperEvents_StateChanged;
                    m_helperEvents.ModeChanged += m_HelperEvents_ModeChanged;
                    m_helperEvents.ExecutionChanged += m_HelperEvents_ExecutionChanged;
                    m_helperEvents.StartFailed += m_HelperEvents_StartFailed;
                    m_helperEvents.ControllerError += m_HelperEvents_ControllerError;
                    m_helperEvents.LogEvent += m_HelperEvents_LogEvent;
                    m_helperEvents.ToolDataChanged += m_HelperEvents_ToolDataChanged;
                    m_helperEvents.WorkObjectChanged += m_helperEvents_WorkObjectChanged;
                }
                // The external-axis subscription is made here only for a controller that is
                // already running; otherwise none is made in the constructor.
                if (m_vcHelper != null && m_vcHelper.ControllerState == LgVCHelperState.LgVCHelperStateRunning)
                {
                    StartEaxSubscription();
                }
            }

            /// <summary>
            /// The external-axis events exist once the controller is initialized; subscribing twice
            /// does nothing.
            /// </summary>
            private void StartEaxSubscription()
            {
                // A stored reference means the handler is already attached, so a second call adds
                // no duplicate.
                if (m_ExternalAxisEvents != null || m_vcHelper == null)
                {
                    return;
                }
                // If ExternalAxis does not expose the event interface, the field stays null, and a
                // later call tries again.
                m_ExternalAxisEvents = m_vcHelper.ExternalAxis as _ILgVCExternalAxisEvents_Event;
                if (m_ExternalAxisEvents != null)
                {
                    m_ExternalAxisEvents.ActiveMechUnitChanged += m_ExternalAxisEvents_ActiveMechUnitChanged;
                }
            }

            /// <summary>
            /// Detaches exactly the handlers the constructor attached and clears the references, so
            /// a second call does nothing.
            /// </summary>
            public void Dispose()
            {
                if (m_helperEvents != null)
                {
                    m_helperEvents.HelperStateChanged -= m_HelperEvents_HelperStateChanged;
                    m_helperEvents.StateChanged -= m_HelperEvents_StateChanged;
                    m_helperEvents.ModeChanged -= m_HelperEvents_ModeChanged;
                    m_helperEvents.ExecutionChanged -= m_HelperEvents_ExecutionChanged;
                    m_helperEvents.StartFailed -= m_HelperEvents_StartFailed;
                    m_helperEvents.ControllerError -= m_HelperEvents_ControllerError;
                    m_helperEvents.LogEvent -= m_HelperEvents_LogEvent;
                    m_helperEvents.ToolDataChanged -= m_HelperEvents_ToolDataChanged;
                    m_helperEvents.WorkObjectChanged -= m_helperEvents_WorkObjectChanged;
                    m_helperEvents = null;
                }
                if (m_ExternalAxisEvents != null)
                {
                    m_ExternalAxisEvents.ActiveMechUnitChanged -= m_ExternalAxisEvents_ActiveMechUnitChanged;
                    m_ExternalAxisEvents = null;
                }
            }
        }
    }
}
