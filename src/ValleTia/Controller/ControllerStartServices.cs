/*
 * Starts a controller through LibraryLoadLogic and blocks the caller in a message-pumping loop
 * until the shared static field m_dr gets a result. In StartAll mode the result comes from the
 * libraries-found event. In other modes it comes from state polling in CheckState. In any mode,
 * StartFailed or a 300000 ms timeout can also end the wait. Because the state is static, only one
 * start can be waited on at a time.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;
using System.Resources;
using System.Xml.Serialization;
using Interop.LgVCHelper;
using ValleTia.RapidCommands;
using RobotStudio.API.Internal;

namespace ValleTia.Controller
{
    internal static class ControllerStartServices
    {
		private static string m_System;
        private static LibraryLoadLogic m_libraryLoadLogic;
        private static StationVCManager.SystemStartMode m_Mode;
        private static DialogResult m_dr = DialogResult.None;

        internal static DialogResult TestStart(LibraryLoadLogic libLoadLogic, string systemName, StationVCManager.SystemStartMode mode, ControllerRestartMode restartMode, bool forceStart)
        {
            // BlockTimer(1) is paired with BlockTimer(0) in the finally block, so it is undone on
            // every exit, including exceptions.
            RobServicesHelper.RobServices.BlockTimer(1);
            try
            {
                m_System = systemName;
                m_libraryLoadLogic = libLoadLogic;
                m_Mode = mode;

                // StartAll always starts with force set to true; other modes pass forceStart
                // through unchanged.
                libLoadLogic.StartController(restartMode, mode == StationVCManager.SystemStartMode.StartAll ? true : forceStart);
                // m_dr is reset after StartController because it is static and keeps the previous
                // call's result. Without the reset, the loop below would return immediately.
                m_dr = DialogResult.None;
                if (mode == StationVCManager.SystemStartMode.StartAll )
                    libLoadLogic.LibrariesFoundEventHandler += new LibrarySearchReadyEventHandler(libLoadLogic_LibrariesFoundEventHandler);
                ControllerStatusBarPane.ShowPopup(true);

                int time = 0;
                int cnt2;
                cnt2 = 3;
                // DoEvents keeps the UI and the event callbacks running while the caller waits
                // here.
                while (m_dr == DialogResult.None)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(5);
                    time += 5;
                    // Integer division makes this true only when time is a multiple of 250. With 5
                    // ms steps, for example, time 250 gives 250/250*250 = 250, while 255 gives
                    // 250, so the state is polled every 250 ms.
                    if (m_dr == DialogResult.None && time / 250 * 250 == time)
                    {
                        CheckState();
                        cnt2++;
                        if (cnt2 == 4)
                            cnt2 = 0;
                    }
                    // After 300000 ms of waiting with no result, the start is reported as Abort.
                    if (m_dr == DialogResult.None && time > 300000)
                    {
                        m_dr = DialogResult.Abort;
                    }
                }
                return m_dr;
            }
            finally
            {
                if (mode == StationVCManager.SystemStartMode.StartAll)
                    libLoadLogic.LibrariesFoundEventHandler -= new LibrarySearchReadyEventHandler(libLoadLogic_LibrariesFoundEventHandler);
                m_libraryLoadLogic = null;
                RobServicesHelper.RobServices.BlockTimer(0);
            }
        }
        private static void CheckState()
        {
            LgVCHelperState state = m_libraryLoadLogic.GetVCState();
            switch (state)
            {
                case LgVCHelperState.STATE_STARTUP_COMPLETE_NO_PATCHES:
                case LgVCHelperState.STATE_VC_STOPPED:
                    // In StartAll mode these states are ignored, so the wait ends only through the
                    // libraries-found event, StartFailed, or the timeout.
                    if (m_Mode != StationVCManager.SystemStartMode.StartAll)
                    {
                        m_dr = DialogResult.OK;
                    }
                    break;
                default:
                    break;
            }
        }

        private static void libLoadLogic_LibrariesFoundEventHandler(string systemId)
        {
            m_dr = DialogResult.OK;
        }

        /// <summary>
        /// A result set here from another callback ends the waiting loop in TestStart on its next
        /// pass.
        /// </summary>
        internal static void StartFailed(DialogResult dlgResult)
        {
            m_dr = dlgResult;
        }


    }
}
