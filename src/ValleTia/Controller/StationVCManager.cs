/*
 * Manages the virtual controllers of the active RobotStudio station. It adds a system, starts or
 * restarts it, maps its mechanical units to station mechanisms after each start, and removes it
 * again. StartController runs a retry loop through ControllerStartServices.TestStart.
 * PostRestartHandling then maps libraries, remaps or imports mechanisms, reconciles joint limits,
 * base frames, attachments and conveyor data, while PostRestartHandlingCancelled shuts the
 * controller down instead. Each subscribed controller gets one ControllerEventSink, kept in a
 * static table; its helper callbacks are re-raised as the static public events and also sync tasks
 * and run post-restart handling after restarts started outside StartController. All state is
 * static, and the project, logger and exit handlers that drive it are attached in Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Interop.LgRobServices;
using Interop.LgVCHelper;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

using ValleTia.AttachmentManager;
using ValleTia.Controller;
using ValleTia.GUISupport;
using ValleTia.RapidCommands;
using ValleTia.RapidServices;
using ValleTia.RapidSync;
using ValleTia.StationLogic;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;

namespace ValleTia.Controller
{
    public partial class StationVCManager
    {
        /// <summary>
        /// One event sink per subscribed controller. StartSubscription adds an entry only if the
        /// controller has none, StopSubscription removes it, and a change of active station empties
        /// the table. ReliableProcessTime reads and writes the flag on every sink in it.
        /// </summary>
        private static readonly Dictionary<RsIrc5Controller, ControllerEventSink> m_irc5ControllerToEventSinkTable =
            new Dictionary<RsIrc5Controller, ControllerEventSink>();

        /// <summary>
        /// Single virtual FlexPendant manager shared by StartVFP, CloseVFP and CloseAllVFPs;
        /// CloseAllVFPs also runs when the UI environment exits.
        /// </summary>
        private static VirtualFP VFP = new VirtualFP();

        /// <summary>
        /// Process IDs of virtual controller processes, stored as boxed UInt32 values when a helper
        /// reaches the Initialized or Running state. KillOldVCs unboxes them, kills whatever still
        /// runs and clears the list. The same PID can be added more than once across state changes;
        /// a second kill attempt throws into KillOldVCs' swallowed catch.
        /// </summary>
        private static ArrayList m_listPendingVCShutdowns = new ArrayList();
        /// <summary>
        /// Client id passed to the helper's StartVC. It is set by Init or the LocalUserClientId
        /// property and is zero until then.
        /// </summary>
        private static UInt32 localUserClientId = 0;

        /// <summary>
        /// COM object created once in Init and given 20 extra references that nothing in this class
        /// releases, so its COM reference count does not drop to zero when the wrapper goes away.
        /// </summary>
        private static KeepRobCfgBSOinMemCoClass _idleBugWorkaround;


        /// <summary>
        /// Public events re-raised from the sinks' internal events, each carrying the controller's
        /// system path. Every forwarder checks for null before invoking, so with no subscribers
        /// nothing happens.
        /// </summary>
        public static event ControllerStateChangeEventHandler ControllerStateChangeEvent;

        public static event ControllerModeChangeEventHandler ControllerModeChangeEvent;

        /// <summary>
        /// Raised by StartSubscription after a sink is created, so a controller that is already
        /// subscribed does not raise it again.
        /// </summary>
        public static event ControllerAddedToManagerEventHandler ControllerAddedEvent;

        /// <summary>
        /// Raised by RemoveControllerFromStation before it looks up the controller, so it fires
        /// even when no station is active or the path is unknown.
        /// </summary>
        public static event ControllerRemovedFromManagerEventHandler ControllerRemovedEvent;

        public static event ControllerHelperStateChangedEventHandler ControllerHelperStateChangeEvent;

        public static event EaxHelperActUnitChangedEventHandler EaxHelperActUnitChangedEvent;

        public static event ControllerToolDataChangedEventHandler ControllerToolDataChangedEvent;

        public static event ControllerWorkObjectChangedEventHandler ControllerWorkObjectChangedEvent;

        /// <summary>
        /// Start modes accepted by the large StartController overload. Only Add, Restart and Load
        /// have a case there; StartAll reaches the default branch and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public enum SystemStartMode
        {
            Add,
            Restart,
            Load,
            StartAll
        } ;

        /// <summary>
        /// Log entry for an event-log item reported by the controller. It keeps the HTML body so
        /// Logger_LogMessageActivated can show it in an EventLogForm when the user activates the
        /// entry.
        /// </summary>
        public class VirtualControllerLogMessage : LogMessage
        {
            private string m_desc;
            private string m_htmltext;
            private int m_hashCode;

            /// <summary>
            /// elogError maps to Error, elogWarning to Warning, and every other type to
            /// Information; the category is always "Controller".
            /// </summary>
            internal VirtualControllerLogMessage(string desc, string htmlText, VCElogType type)
                : base(desc, "Controller", (type == VCElogType.elogError) ? LogMessageSeverity.Error : ((type == VCElogType.elogWarning) ? LogMessageSeverity.Warning : LogMessageSeverity.Information))
            {
                // The hash comes from the description only. Equals also requires equal
                // descriptions, so equal messages always share a hash code; two entries with the
                // same description but different HTML just collide.
                m_hashCode = desc.GetHashCode();
                m_desc = desc;
                m_htmltext = htmlText;
            }

            public string GetDescription()
            {
                return m_desc;
            }

            public string GetHTML()
            {
                return m_htmltext;
            }

            /// <summary>
            /// Two messages are equal only when the base LogMessage comparison holds and both
            /// description and HTML match exactly, using ordinal, case-sensitive string equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                VirtualControllerLogMessage other = obj as VirtualControllerLogMessage;
                if (other == null)
                {
                    return false;
                }
                return base.Equals(obj) && m_desc.Equals(other.m_desc) && m_htmltext.Equals(other.m_htmltext);
            }

            public override int GetHashCode()
            {
                return m_hashCode;
            }
        }

        /// <summary>
        /// Log entry summarising a RAPID synchronisation. It holds the per-item sync messages and
        /// renders them as HTML only when the entry is activated.
        /// </summary>
        public class RapidSyncLogMessage : LogMessage
        {
            private SyncLogMessage[] m_messages;

            internal RapidSyncLogMessage(string title, SyncLogMessage[] messages, LogMessageSeverity severity)
                : base(title, "Rapid", severity)
            {
                m_messages = messages;
            }

            /// <summary>
            /// Builds one line per sync message: an optional bold severity tag, then the resource
            /// pattern filled with the message's string arguments, then &lt;BR&gt; and a newline.
            /// The whole is wrapped in an HTML body, so no messages give an empty body.
            /// </summary>
            internal string GetHTML()
            {
                StringBuilder strB = new StringBuilder();

                foreach (SyncLogMessage message in m_messages)
                {
                    // The resource key is "SYNCLOGMSG_" plus the enum name of the id, so an id
                    // named Foo looks up SYNCLOGMSG_Foo. IdentifierTooLong is redirected to a
                    // second resource key.
                    string key = string.Format("SYNCLOGMSG_{0}", Enum.GetName(typeof(SyncLogMessageId), message.Id));
                    if (message.Id == (int)SyncLogMessageId.IdentifierTooLong) 
                    {
                        key = "SYNCLOGMSG_IdentifierTooLong2";
                    }
                    // A key with no resource yields null. The pattern is then skipped below, so
                    // the line carries only the severity tag.
                    string pattern = ControllerResource.ResourceManager.GetString(key);
                    // The arguments are copied into a string array so AppendFormat can substitute
                    // them for {0}, {1} and so on. A pattern with more placeholders than arguments
                    // makes AppendFormat throw FormatException.
                    string[] args = new string[message.StringArguments.Count];
                    message.StringArguments.CopyTo(args, 0);

                    string strSeverity = string.Empty;
                    // Only Error, FatalError and Warning get a tag; any other severity leaves
                    // strSeverity empty and no tag is written.
                    switch (message.Severity)
                    {
                        case SyncLogMessageSeverity.Error:
                            strSeverity = ControllerResource.SYNCLOG_SEVERITY_ERROR;
                            break;
                        case SyncLogMessageSeverity.FatalError:
                            strSeverity = ControllerResource.SYNCLOG_SEVERITY_FATAL_ERROR;
                            break;
                        case SyncLogMessageSeverity.Warning:
                            strSeverity = ControllerResource.SYNCLOG_SEVERITY_WARNING;
                            break;
                    }

                    if (strSeverity.Length > 0)
                    {
                        strB.AppendFormat(@"<b>[{0}]</b> ", strSeverity);
                    }
                    if (!string.IsNullOrEmpty(pattern))
                    {
                        strB.AppendFormat(pattern, args);
                    }
                    strB.Append(@"<BR>");
                    strB.Append(Environment.NewLine);
                }
                return string.Format(@"<HTML><BODY>{0}</BODY></HTML>", strB.ToString());
            }

            /// <summary>
            /// Logger_LogMessageActivated uses this to ignore activation of an entry with nothing
            /// to show.
            /// </summary>
            internal bool HasSyncMessages
            {
                get { return m_messages.Length > 0; }
            }
        }

        /// <summary>
        /// Sets up the manager for the session. It keeps the COM object alive, stores the client id
        /// used for StartVC, initialises the status bar, command handlers and task frame services,
        /// and attaches the handlers for exit, log activation and active-project change.
        /// </summary>
        public static void Init(UInt32 registeredLocalUserClientId)
        {
            // The object is created only on the first call; later calls to Init reuse it and add
            // no more references.
            if (_idleBugWorkaround == null)
            {
                _idleBugWorkaround = new KeepRobCfgBSOinMemCoClass();
                IntPtr p = Marshal.GetIUnknownForObject(_idleBugWorkaround);
                for (int i = 0; i < 20; ++i)
                {
                    Marshal.AddRef(p);
                }
            }
            localUserClientId = registeredLocalUserClientId;
            ControllerStatusBarPane.Init();
            ControllerCommandHandler.Register();
            MoveMechanismCommands.Register();
            TaskFrameServices.Init();

            // UIEnvironment.Exited closes all virtual FlexPendants. Log activation opens the
            // event-log dialog. A change of active project re-subscribes and reloads the station's
            // controllers.
            UIEnvironment.Exited += UIEnvironment_Exited;
            Logger.LogMessageActivated += Logger_LogMessageActivated;
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
        }

        public static UInt32 LocalUserClientId
        {
            get { return StationVCManager.localUserClientId; }
            set { StationVCManager.localUserClientId = value; }
       }

        /// <summary>
        /// Creates a controller for a system path in the active station, registers it with
        /// VcManager and subscribes to its helper events. Without an active station it does
        /// nothing. If a controller with the same path already exists, it logs SYSTEM_IN_USE and
        /// throws SystemAlreadyInUseException, which StartController does not catch.
        /// </summary>
        private static void AddController(string systemPath)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
            {
                return;
            }

            //Get controller the controller FROM
            RsIrc5Controller irc5Controller = GetControllerFromSystemPath(systemPath);
            if (irc5Controller != null)
            {
                Logger.AddMessage(new LogMessage(ControllerResource.SYSTEM_IN_USE, LogMessageSeverity.Error));
                throw new SystemAlreadyInUseException(systemPath);
            }

            //Create controller
            irc5Controller = ControllerHelper.CreateController(station, systemPath);

            //add controller to controllers manager
            VcManager.AddController(irc5Controller);

            // Looks the controller up again among the station's controllers by path and subscribes
            // that instance; if none matches, the object returned by CreateController is
            // subscribed instead.
            foreach (RsIrc5Controller contr in station.Irc5Controllers)
            {
                if (contr.SystemPath == systemPath)
                {
                    irc5Controller = contr;
                    break;
                }
            }
            if (irc5Controller != null)
            {
                StartSubscription(irc5Controller);
            }
        }

        /// <summary>
        /// Stops the virtual controller through its helper. When no helper can be obtained
        /// (GetVCHelper returns null on any error), nothing happens and the controller stays
        /// mapped.
        /// </summary>
        public static void ShutdownController(RsIrc5Controller irc5Controller)
        {
            ILgVCHelper helper = GetVCHelper(irc5Controller);
            if (helper != null)
            {
                helper.StopVC();
            }
        }

        /// <summary>
        /// Starts by path; a path with no controller in the active station is ignored.
        /// </summary>
        internal static void StartController(string systemPath, ControllerRestartMode restartMode)
        {
            RsIrc5Controller contr = GetControllerFromSystemPath(systemPath);
            if (contr != null)
            {
                StartController(contr, restartMode);
            }
        }

        /// <summary>
        /// Starts the VC through its helper, passing 1 for a warm restart and 0 for any other mode,
        /// along with the stored local client id. A null controller or a missing helper makes this
        /// a no-op.
        /// </summary>
        internal static void StartController(RsIrc5Controller irc5Controller, ControllerRestartMode restartMode)
        {
            if (irc5Controller == null)
            {
                return;
            }

            ILgVCHelper helper = GetVCHelper(irc5Controller);
            if (helper != null)
            {
                helper.StartVC(irc5Controller.SystemPath, (restartMode == ControllerRestartMode.Warm) ? 1 : 0, LocalUserClientId);
            }
        }

        /// <summary>
        /// Kills each process recorded in m_listPendingVCShutdowns. Any failure is swallowed so the
        /// remaining PIDs are still tried; this includes a PID whose process has already exited,
        /// where GetProcessById throws. The list is cleared in every case.
        /// </summary>
        public static void KillOldVCs()
        {
            IEnumerator enumerator = m_listPendingVCShutdowns.GetEnumerator();
            while (enumerator.MoveNext())
            {
                try
                {
                    // Entries were added as UInt32 values, so they must be unboxed to UInt32. A
                    // different boxed type would throw InvalidCastException here and be swallowed.
                    UInt32 PID = (UInt32)enumerator.Current;
                    Process p = Process.GetProcessById(Convert.ToInt32(PID));
                    if (p != null)
                    {
                        p.Kill();
                    }
                }
                catch (Exception)
                {
                }
            }
            m_listPendingVCShutdowns.Clear();
        }

        /// <summary>
        /// Adds, loads or restarts a system and then maps it to the station. The mode picks the
        /// first TestStart attempt, and each Retry answer repeats TestStart in Restart mode. OK
        /// runs PostRestartHandling and, if requested, the mechanical unit properties dialog; any
        /// other result runs PostRestartHandlingCancelled. Returns true for OK or when the
        /// properties dialog requires a restart, otherwise false.
        /// </summary>
        public static bool StartController(SystemStartMode startMode, string systemPath, ControllerRestartMode restartMode, bool advancedStartup, Mechanism[] mechanismToMap, bool bCheckBaseFrame, LibraryLoadLogic logic)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Cleared so that ControllerEventSink.m_HelperEvents_HelperStateChanged skips its own
            // PostRestartHandling while this method does that work. The finally block sets it back
            // to true.
            m_externalRestartPerformed = false;

            bool exitLoop = false;
            DialogResult dlgResult = DialogResult.Cancel;

            try
            {
                SystemStartMode tmpStartMode = SystemStartMode.Load;
                RsIrc5Controller irc5Controller = GetControllerFromSystemPath(systemPath);
                // Passed to TestStart. For Load it is true only when the system is not running
                // yet; for Restart it is false once VcManager.Restart has been issued; for Add it
                // stays true.
                bool bContinueWithThisStartMode = true;
                // Decides how a failure is undone. It is false for Add, so a cancelled or failed
                // start also removes the newly added controller from the station; Load and Restart
                // keep the controller mapped.
                bool bSetupStationMapping = true;

                switch (startMode)
                {
                    case SystemStartMode.Add:
                        {
                            tmpStartMode = SystemStartMode.Add;
                            AddController(systemPath);
                            // The controller is looked up again because AddController does not
                            // return it.
                            irc5Controller = GetControllerFromSystemPath(systemPath);
                            bSetupStationMapping = false;
                            break;
                        }
                    case SystemStartMode.Load:
                        {
                           tmpStartMode = SystemStartMode.Load;
                           // Load subscribes before starting so the helper's state events during
                           // TestStart reach the sink; StartSubscription ignores a controller that
                           // is already subscribed.
                           StartSubscription(irc5Controller);
                           bContinueWithThisStartMode = (irc5Controller.SystemState == SystemState.NotRunning);

                           break;
                        }
                    case SystemStartMode.Restart:
                        {
                            tmpStartMode = SystemStartMode.Restart;
                            if (irc5Controller.SystemState != SystemState.NotRunning)
                            {
                                VcManager.Restart(irc5Controller, restartMode);
                                bContinueWithThisStartMode = false;
                            }
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException("startMode");
                }

                // Add can leave the controller null when there is no active station, because
                // AddController then returns without creating one.
                if (irc5Controller == null)
                {
                    return false;
                }

                // A supplied logic object is re-initialised for this system path; otherwise a new
                // one is built for it.
                LibraryLoadLogic libraryLoadLogic = logic;

                if (logic != null)
                {
                    logic.Init(systemPath);
                }
                else
                {
                    libraryLoadLogic = new LibraryLoadLogic(systemPath);
                }

                do
                {
                    // On the first pass dlgResult is still Cancel, so the requested mode is used.
                    // After a Retry answer the next pass uses Restart and passes true. For
                    // example, Load, then Retry, then Restart answered with OK ends the loop with
                    // OK; any answer other than Retry ends the loop.
                    SystemStartMode stm = (DialogResult.Retry == dlgResult) ? SystemStartMode.Restart : tmpStartMode;
                    dlgResult = ControllerStartServices.TestStart(libraryLoadLogic, systemPath, stm,
                      restartMode, bContinueWithThisStartMode);
                    bContinueWithThisStartMode = (DialogResult.Retry == dlgResult);
                }
                while (bContinueWithThisStartMode);

                Cursor.Current = Cursors.WaitCursor;
                Station st = Project.ActiveProject as Station;
                if (dlgResult == DialogResult.OK)
                {
                    // bShowDialog is passed by reference; PostRestartHandling clears it after a
                    // mechanism-mapping failure so the properties dialog is not offered a second
                    // time.
                    bool bShowDialog = advancedStartup && !exitLoop;

                    bool bRestarted;
                    bool success = PostRestartHandling(libraryLoadLogic, irc5Controller, mechanismToMap, bCheckBaseFrame, st, ref bShowDialog, out bRestarted);
                    dlgResult = (success) ? DialogResult.OK : DialogResult.Cancel;

                    if (success)
                    {
                        if (bShowDialog)
                        {
                            // If this dialog requires a restart, the method returns true at once
                            // and skips the waiting and connection steps below; the finally block
                            // still runs.
                            MechanicalUnitPropertiesDialog muProperties = new MechanicalUnitPropertiesDialog(systemPath, true); //show
                            muProperties.ShowDialog(UIEnvironment.MainWindow);
                            bRestarted = muProperties.RestartRequired;
                            if (bRestarted)
                            {
                                return true;
                            }
                        }
                    }
                }

                // Covers both a TestStart answer other than OK and a failed PostRestartHandling.
                if (dlgResult != DialogResult.OK)
                {
                    PostRestartHandlingCancelled(irc5Controller, bSetupStationMapping);
                }
            
                // Waits for queued RobServices commands, so the controller connection is checked
                // and initialised only after they complete.
                RobServicesHelper.RobServices.WaitForCmdCompletion();

                ILgRobController robController = RobServicesHelper.GetRobController(irc5Controller.SystemId);
                if (robController != null)
                {
                    try
                    {
                        // Initialises the connection only when the controller reports it is not
                        // yet initialised (0); any exception from either call is ignored.
                        if (robController.IsControllerInitialized() == 0)
                        {

                            robController.InitializeControllerConnection();
                        }
                    }
                    catch
                    {
                    }                
                }
            }
            finally
            {
                // Set to true after every call, whatever the outcome, so a later Running state
                // from a restart started elsewhere triggers post-restart handling in the sink.
                m_externalRestartPerformed = true; 
                Cursor.Current = Cursors.Default;
            }
            return (dlgResult == DialogResult.OK) ? true : false;
        }

        /// <summary>
        /// Undoes a failed or cancelled start: it shuts down the VC and, unless keepSystemMapped is
        /// true, removes the controller from the station. The undo step is ended in finally, so
        /// BeginUndoStep and EndUndoStep stay paired even if shutdown or removal throws.
        /// </summary>
        private static void PostRestartHandlingCancelled(RsIrc5Controller irc5Controller, bool keepSystemMapped)
        {
            ////// Undo the mapping of the system as well
            Project.UndoContext.BeginUndoStep();
            Project.UndoContext.CancelUndoStep(CancelUndoStepType.Silent);
            try
            {
                // Shutdown the controller and disconnect from the contorller.
                ShutdownController(irc5Controller);
                if (!keepSystemMapped)
                {
                    RemoveControllerFromStation(irc5Controller);
                }
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }

        }

        /// <summary>
        /// Maps a started system to the station in this order: library mapping, explicit
        /// mechanisms, remap or import of each loaded unit with joint-limit checks, removal of
        /// station units no longer used, multi-axis pairing, optional base-frame-moved-by
        /// attachments, then conveyor update. Argument errors throw before the undo step begins,
        /// while any later exception is logged and turns into false. restarted is true only when
        /// the properties dialog required a restart, and the method then returns true.
        /// </summary>
        private static bool PostRestartHandling(LibraryLoadLogic libraryLoadLogic, RsIrc5Controller irc5Controller, Mechanism[] mechanismToMap, bool bCheckBaseFrame, Station station, ref bool advancedStartup, out bool restarted)
        {
            restarted = false;

            if (libraryLoadLogic == null)
            {
                throw new ArgumentNullException("libraryLoadLogic");
            }
            if (irc5Controller == null)
            {
                throw new ArgumentNullException("irc5Controller");
            }
            if (!IsControllerAvailable(irc5Controller.SystemPath))
            {
                throw new ArgumentException("Supplied controller is not available!", "irc5Controller");
            }

            ///// Here we do changes to the station
            Project.UndoContext.BeginUndoStep();
            Project.UndoContext.CancelUndoStep(CancelUndoStepType.Silent);

            bool bRes = true;

            try
            {
                //setup mechanical units mapping
                bRes = libraryLoadLogic.SetupMechunitsAndLibrariesMapping();
                // A false mapping result ends the method with false; the caller then runs
                // PostRestartHandlingCancelled.
                if(!bRes)
                {
                    return false;
                }
                if (mechanismToMap != null && mechanismToMap.Length > 0)
                {
                    // Stops at the first mechanism that cannot be connected; later mechanisms in
                    // the array are not tried.
                    foreach (Mechanism mechanism in mechanismToMap)
                    {
                        bRes = ConnectMechanismToSystem(mechanism, libraryLoadLogic, irc5Controller);
                        if (!bRes)
                        {
                            break;
                        }
                    }
                    if (!bRes)
                    {
                        // Cleared so the caller does not open the properties dialog again after
                        // the one offered below.
                        advancedStartup = false;
                        string message = ControllerResource.MAP_MECHUNIT_ERROR;
                        // With a single mechanism the message names it; with several, the generic
                        // mapping error is shown.
                        if (mechanismToMap.Length == 1)
                        {
                            message = string.Format(ControllerResource.UNKNOWN_MECH, mechanismToMap[0]);
                        }
                        DialogResult dlgRes = MessageBox.Show(message, AppConfiguration.ApplicationName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (dlgRes == DialogResult.OK)
                        {
                            MechanicalUnitPropertiesDialog muProperties = new MechanicalUnitPropertiesDialog(irc5Controller.SystemPath, true); //show
                            dlgRes = muProperties.ShowDialog(UIEnvironment.MainWindow);
                            Cursor.Current = Cursors.WaitCursor;
                            // Only OK from the properties dialog counts as success. Cancel on
                            // either box leaves bRes false, and the method returns false below.
                            bRes = (DialogResult.OK == dlgRes);
                            restarted = muProperties.RestartRequired;
                            if (restarted)
                            {
                                //Ok, so we are already OK. 
                                return true;
                            }
                        }
                    }
                    if (!bRes)
                    {
                        return false;
                    }
                }
                // Snapshot of the units mapped before this start. RemapVCMechanicalUnitToStation
                // removes each unit it matches, and whatever remains is treated as obsolete.
                List<RsMechanicalUnit> oldMechUnitList = new List<RsMechanicalUnit>(irc5Controller.MechanicalUnits.ToArray());

                ILgVCHelper vcHelper = GetVCHelper(irc5Controller);
                IExternalAxis externalAxisInterface = vcHelper.ExternalAxis;
                ILgVCConfiguration vcCfg = vcHelper.Config;
                MechUnitInfo[] vcMechUnitsLoaded = libraryLoadLogic.GetLibrariesToLoad();

                foreach (MechUnitInfo t in vcMechUnitsLoaded)
                {
                    // Only the first unit name is used to read the base frame type, even when the
                    // entry lists several names.
                    string vcMechUnitName = t.MechanicalUnitName[0];

                    BaseFrameType frameType = vcCfg.GetMechUnitBaseFrameType(vcMechUnitName);

                    MechUnitInfo vcMechUnitInfo = t;

                    // The remap reuses a mechanism already mapped to a unit with this name. When
                    // there is none it returns false, and a mechanism is taken from the unit info
                    // or imported instead; a failed import ends the whole handling with false.
                    bRes = RemapVCMechanicalUnitToStation(ref vcMechUnitInfo, irc5Controller, frameType, vcHelper, bCheckBaseFrame, ref oldMechUnitList);


                    if (!bRes)
                    {
                        bRes = MapNewCVMechanicalUnitToStation(libraryLoadLogic, ref vcMechUnitInfo, irc5Controller, frameType, vcHelper, vcCfg, station);
                        if (!bRes)
                        {
                            return false;
                        }
                    }

                    // Copies the mechanism from the ref variable back onto the array element,
                    // because the called methods may replace vcMechUnitInfo. The multi-axis and
                    // base-frame steps below read the array again.
                    t.mech = vcMechUnitInfo.mech;
                    // Joint limits are checked again now that the mechanism is mapped, because
                    // HandleJointLimitsDifferences returns early while a mechanism has no task
                    // under an IRC5 controller.
                    HandleJointLimitsDifferences(t, vcCfg);
                }

                //handle the old mechanical units first
                HandleObsoleteMechanicalUnits(oldMechUnitList, station);
                oldMechUnitList.Clear();

                //Call MultiAxisRobot handling after PostRestartHandling because in case of old station, we update the
                //mechanism model after the controller restart ( see RemapVCMechanicalUnitToStation)
                HandleMultiAxisRobots(vcMechUnitsLoaded, vcCfg);

                //handle base frame if requested
                if (bCheckBaseFrame)
                {
                    HandleBaseFrameMovedBy(vcMechUnitsLoaded, vcCfg, irc5Controller);
                }

                // Update rapid conveyor parameters
                if (irc5Controller.ConveyorEncoderUnits.Count > 0)
                {
                    // A warm restart follows only when VcManager reports that the conveyor
                    // parameters changed.
                    bool updated = VcManager.UpdateConveyorParameters(irc5Controller);
                    if (updated)
                    {
                        StartController(irc5Controller, ControllerRestartMode.Warm);
                    }
                }

                return true;
            }
            catch (Exception exp)
            {
                ApplicationLogger.LogException(exp);
                return false;
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
 
        /// <summary>
        /// Connects one station mechanism to a matching unit among the libraries to load. The
        /// mechanism is identified by its library file name in upper case, or by its own name when
        /// it has no library. Returns true only when a match was found and the mechanism has a task
        /// whose content was moved aside and back; otherwise false. An error is logged when no
        /// model matches.
        /// </summary>
        private static bool ConnectMechanismToSystem(Mechanism mechanismToMap, LibraryLoadLogic libraryLoadLogic, RsIrc5Controller irc5Controller)
        {
            string mechanismName;
            if (mechanismToMap.Library == null)
            {
                mechanismName = mechanismToMap.Name;
            }
            else
            {
                mechanismName = Path.GetFileNameWithoutExtension(mechanismToMap.Library.FileInfo.FullName).ToUpper();
            }

            // First find the right library type that corresponds to the imported mechanism.

            MechUnitInfo[] mechUnits = libraryLoadLogic.GetLibrariesToLoad();
            bool modelMatch = false;
            MechUnitInfo matchingunit = null;
            foreach (MechUnitInfo mechunit in mechUnits)
            {
                // A unit matches when its library type is the right model for the name. A
                // mechanism carrying the ExtAxisConf attribute must also have the unit's first
                // name equal to that name; for an ExtAxisConf mechanism named ABC, a unit of the
                // right type whose first name is DEF is skipped.
                if ((!mechanismToMap.Attributes.ContainsAttributeKey("ExtAxisConf") && libraryLoadLogic.IsCorrectModel(mechunit.LibraryType, mechanismName))  || (mechanismToMap.Attributes.ContainsAttributeKey("ExtAxisConf") && libraryLoadLogic.IsCorrectModel(mechunit.LibraryType, mechanismName) && mechunit.MechanicalUnitName[0] == mechanismName))
                {
                    // Make sure that the mechanical unit has not been created already.
                    bool mechunitexists = false;
                    // A controller unit with the same name but bound to a different mechanism
                    // makes this candidate unusable, and the search moves on. A unit already bound
                    // to this same mechanism does not block it.
                    foreach(RsMechanicalUnit unit in irc5Controller.MechanicalUnits)
                    {
                        if(unit.Name == mechunit.MechanicalUnitName[0] && unit.Mechanism != mechanismToMap)
                        {
                            mechunitexists = true;
                            break;
                        }
                    }
                    if(mechunitexists)
                    {
                        continue;
                    }
                    matchingunit = mechunit;
                    modelMatch = true;
                    break;
                }
            }

            if (!modelMatch)
            {
                Logger.AddMessage(
                      new LogMessage(ControllerResource.WARNING_ROBOT_MODEL_MISMATCH, LogMessageSeverity.Error));
            }

            // Now move all work objects and targets from the guessed or created task to the existing one.

            if (matchingunit != null)
            {
                // The task content is parked in a temporary task while the mapping runs and moved
                // back afterwards, so targets and work objects stay with the mechanism's task.
                RsTask guessed = ControllerHelper.CreateTask();

                if (mechanismToMap.Task != null)
                {
                    if (guessed != null)
                    {
                        if (mechanismToMap.Task != null)
                        {
                            ElementServices.MoveTaskContent(mechanismToMap.Task, guessed);
                        }
                    }
                }

                // Create an instance of this mechanism
                VcManager.AddMechInstance_MechUnitMapping(irc5Controller, mechanismToMap, matchingunit.MechanicalUnitName, false);

                matchingunit.mech = mechanismToMap;

                // And move the targets back to their owner.

                if (guessed != null && mechanismToMap.Task != null)
                {
                    ElementServices.MoveTaskContent(guessed, mechanismToMap.Task);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reuses the station mechanism already mapped to the unit named first in vcMechUnitInfo.
        /// It reconciles joint limits, re-registers the mapping, may offer to move the mechanism to
        /// the controller's base frame, and removes that mechanism's units from oldMechUnitList.
        /// Returns false when no unit of that name has a mechanism, leaving the caller to supply
        /// one.
        /// </summary>
        private static bool RemapVCMechanicalUnitToStation(ref MechUnitInfo vcMechUnitInfo,
                                                           RsIrc5Controller irc5Controller, BaseFrameType vcBaseFrameType,
                                                           ILgVCHelper vcHelper, bool bCheckBaseFrame,
                                                           ref List<RsMechanicalUnit> oldMechUnitList)
        {
            RsMechanicalUnit mu = null;
            //// Find the root mechanical unit (for dual arm root and node)
            for (int i = 0; (i < vcMechUnitInfo.MechanicalUnitName.Length) && null == mu; i++)
            {
                // Finds the unit used for the base frame check: the first listed name matching a
                // unit without the SkipBaseFrameCheck attribute. A match that carries the
                // attribute leaves mu null, so the outer loop tries the next name. For example,
                // with names [A, B] and A marked, mu is B.
                foreach (RsMechanicalUnit tmpMechUnit in irc5Controller.MechanicalUnits)
                {
                    if (tmpMechUnit.Name == vcMechUnitInfo.MechanicalUnitName[i])
                    {
                        mu = (!tmpMechUnit.Attributes.ContainsAttributeKey("SkipBaseFrameCheck")) ? tmpMechUnit : null;
                        break;
                    }
                }
            }

            string unitName = vcMechUnitInfo.MechanicalUnitName[0];
            foreach (RsMechanicalUnit tmpMechUnit in irc5Controller.MechanicalUnits)
            {
                // Only the unit named first takes part in the remap; the other names matter only
                // for the root search above.
                if (tmpMechUnit.Name != unitName)
                {
                    continue;
                }
                Mechanism mechanism = tmpMechUnit.Mechanism;
                vcMechUnitInfo.mech = mechanism;

                // A unit with no mechanism is skipped, so the method can fall through to return
                // false.
                if (mechanism == null)
                {
                    continue;
                }

                HandleModelLimitsDifference(vcBaseFrameType, vcMechUnitInfo, vcHelper);

                //Mark this mechanism as the current mechanism.
                VcManager.AddMechInstance_MechUnitMapping(irc5Controller, mechanism, vcMechUnitInfo.MechanicalUnitName, false);

                //// Check the base frame:
                if (bCheckBaseFrame && null != mu)
                {
                    //Check the station to see if the base frame mechanical unit is moved
                    RsMechanicalUnit baseFrameMovedBy = tmpMechUnit.GetBaseFrameMovedBy();
                    // Holds the external axis joint values while the axis is parked at home. It is
                    // overwritten before the axis is parked and is restored only in that case.
                    double[] oldPos = new double[1]; // Empty array
                    // An external axis that moves this unit's base frame is set to its home
                    // position, so the base frame below is computed with the axis at home; its
                    // joints are restored afterwards.
                    if (null != baseFrameMovedBy && baseFrameMovedBy.MechanicalUnitType == MechanicalUnitType.ExternalAxis)
                    {
                        oldPos = baseFrameMovedBy.Mechanism.GetJointValues();
                        double[] homePos = baseFrameMovedBy.Mechanism.GetHomePosition();
                        baseFrameMovedBy.Mechanism.SetJointValues(homePos, false);
                    }

                    // Runs only when the prompt was answered Yes. The new transform is the task
                    // frame multiplied by the base frame computed from the controller; any
                    // exception leaves the mechanism where it was.
                    if (HandleBaseFrameDifference(mu, irc5Controller)) //call will return false na no changes were made
                    {
                        try
                        {
                            // new base frame
                            Matrix4 Nbaseframe = VcManager.CalculateMechPosition(irc5Controller,
                                vcMechUnitInfo.MechanicalUnitName);

                            // calculate the frame coordinates of the station
                            Matrix4 Mframe = vcMechUnitInfo.mech.Task.Frame;
                            
                            // calculate the new base frame in global coordinates
                            vcMechUnitInfo.mech.Transform.Matrix = Mframe * Nbaseframe;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (null != baseFrameMovedBy && baseFrameMovedBy.MechanicalUnitType == MechanicalUnitType.ExternalAxis)
                    {
                        baseFrameMovedBy.Mechanism.SetJointValues(oldPos, false);
                    }
                }

                // Iterates a copy because removing from oldMechUnitList while enumerating it would
                // throw InvalidOperationException. Every old unit sharing this mechanism is
                // removed, so a mechanism serving several units leaves none of them behind.
                List<RsMechanicalUnit> tmpMechUnitList = new List<RsMechanicalUnit>(oldMechUnitList);

                //Remove the matched unit from the oldMechUnitList so that it doesn't count as an unused unit
                foreach (RsMechanicalUnit unit in tmpMechUnitList)
                {
                    if (unit.Mechanism == tmpMechUnit.Mechanism)
                    {
                        oldMechUnitList.Remove(unit);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks whether to move the station mechanism to the controller's base frame. It returns
        /// false without asking for mechanisms with ExtAxisConf and for those VcManager already
        /// reports as updated. Only Yes returns true; No and Cancel log a warning that the station
        /// was not updated.
        /// </summary>
        private static bool HandleBaseFrameDifference(RsMechanicalUnit mechUnit, RsIrc5Controller irc5Controller)
        {
            Mechanism station_mechanism = mechUnit.Mechanism;

            if (station_mechanism.Attributes.ContainsAttributeKey("ExtAxisConf"))
            {
                return false;
            }

            bool useNewMechBaseFrame = false;

            if (!VcManager.IsBaseFrameUpdated(irc5Controller, station_mechanism))
            {
                string text = string.Format(ControllerResource.UPDATE_MECHANISM_BASEFRAME, station_mechanism.Name);
                bool dontask = false;
                MessageBoxExButtons result = MessageBoxEx.Show(UIEnvironment.MainWindow, text, AppConfiguration.ApplicationName, MessageBoxExButtons.YesNoCancel, SystemIcons.Warning, ControllerResource.DONT_ASK_FOR_MECHANISM, ref dontask);
                // Ticking the don't-ask box marks the unit with SkipBaseFrameCheck, so the root
                // search in RemapVCMechanicalUnitToStation passes over it on later starts.
                if (dontask)
                {
                    mechUnit.Attributes.Add("SkipBaseFrameCheck", string.Empty);
                }
                useNewMechBaseFrame = (MessageBoxExButtons.Yes == result);
                
                if (useNewMechBaseFrame)
                {
                    Logger.AddMessage(new LogMessage(string.Format(ControllerResource.BASEFRAME_IN_STATION_UPDATED, station_mechanism.Name), LogMessageSeverity.Information));
                }
                else
                {
                    Logger.AddMessage(new LogMessage(string.Format(ControllerResource.BASEFRAME_IN_STATION_NOT_UPDATED, station_mechanism.Name), LogMessageSeverity.Warning));
                }
            }
            return useNewMechBaseFrame;
        }

        /// <summary>
        /// Gives a loaded unit a mechanism when the remap failed. It uses mechUnitInfo.mech if set,
        /// otherwise imports the library file, or picks a template from LibraryTemplates.xml beside
        /// it when the file does not exist. The mechanism is then mapped with the final flag true
        /// and checked for joint count, limits and base frame type. Any exception logs
        /// LIB_IMPORT_FAILED, shows VC_SHUT_DOWN_NO_LIB and returns false.
        /// </summary>
        private static bool MapNewCVMechanicalUnitToStation(LibraryLoadLogic libraryLoadLogic, ref MechUnitInfo mechUnitInfo,
                                               RsIrc5Controller irc5Controller, BaseFrameType vcBaseFrameType, ILgVCHelper vcHelper, ILgVCConfiguration vcCfg, Station station)
        {
            try
            {
                Mechanism mech = mechUnitInfo.mech;
                if (mechUnitInfo.mech == null)
                {
                    string libFile = mechUnitInfo.LibraryName;
                    if (libFile == null || libFile.Length == 0)
                    {
                        // Library does not exist (even not after directory check).
                        if (libraryLoadLogic.UpdateLibrary(ref mechUnitInfo))
                        {
                            libFile = mechUnitInfo.LibraryName;
                        }
                    }

                    if (libFile == null || libFile.Length == 0)
                    {
                        throw new CommonException("Shut down VC, no lib chosen");
                    }

                    // Read again because UpdateLibrary may also have set the mechanism.
                    mech = mechUnitInfo.mech;
                    if (mech == null)
                    {
                        if (File.Exists(libFile))
                        {
                            // Library is a library, import VSC file
                            GraphicComponent component = ComponentServices.ImportComponent(libFile, true, null, null);
                            mech = component as Mechanism;
                        }
                        else
                        {
                            //The library could not be found, look for it in LibraryTemplates.
                            string libraryDirectory = Path.GetDirectoryName(libFile);

                            string strXmlLibTemplateFile = Path.Combine(libraryDirectory, "LibraryTemplates.xml");
                            if (File.Exists(strXmlLibTemplateFile))
                            {
                                List<String> names = new List<String>();
                                XmlDocument doc = new XmlDocument();
                                // With no resolver, loading the XML does not fetch DTDs or other
                                // external resources.
                                doc.XmlResolver = null;
                                doc.Load(strXmlLibTemplateFile);
                                XPathNavigator nav = doc.CreateNavigator();
                                XmlNamespaceManager mgr = new XmlNamespaceManager(nav.NameTable);
                                mgr.AddNamespace("lc", "urn:abb-robotics-robotstudio-librarycompiler");
                                // source may be an attribute at the node Include 
                                XPathNodeIterator iter = nav.Select("/lc:LibraryCompiler/lc:Include", mgr);

                                // The source attribute of each Include element names another file
                                // to scan, with relative paths resolved against the library
                                // directory. With no Include elements, the template file itself is
                                // scanned.
                                if (iter.Count > 0)
                                {
                                    while (iter.MoveNext())
                                    {
                                        string source = iter.Current.GetAttribute("source", "");
                                        if (!string.IsNullOrEmpty(source))
                                        {
                                            if (!Path.IsPathRooted(source))
                                            {
                                                source = Path.Combine(libraryDirectory, source);
                                            }
                                            GetLibraryNames(source, libFile, ref names);
                                        }
                                    }
                                }
                                else
                                {
                                    GetLibraryNames(Path.Combine(libraryDirectory, "LibraryTemplates.xml"), libFile, ref names);
                                }
                                
                                // After sorting, the last name is chosen, so candidates ABC_1 and
                                // ABC_2 give ABC_2. With no candidates libFile keeps its original
                                // path, and only its file name is looked up in the template.
                                names.Sort();
                                if (names.Count > 0)
                                {
                                    libFile = names[names.Count - 1];
                                }
                                
                                GraphicComponent component = GraphicComponent.ImportXml(strXmlLibTemplateFile,
                                                           Path.GetFileName(libFile));
                                if (component == null)
                                {
                                    throw new FileNotFoundException(libFile);
                                }
                                mech = component as Mechanism;
                                string name = mech.Name;
                                if (string.IsNullOrEmpty(name))
                                {
                                    name = Path.GetFileNameWithoutExtension(libFile);
                                }
                                // The name is made unique within the station before the mechanism
                                // is added. The library file name is the base when the imported
                                // mechanism has no name.
                                mech.Name = NamingManager.GetUniqueNameFromBaseName(name, mech.GetType(), station);
                                station.GraphicComponents.Add(mech);
                            }
                            else
                            {
                                throw new FileNotFoundException(libFile);
                            }
                        }
                    }
                }
                
                if (mech != null)
                {
                    mechUnitInfo.mech = mech;

                    HandleModelLimitsDifference(vcBaseFrameType, mechUnitInfo, vcHelper);

                    try
                    {
                        // Any failure of the mapping call is swallowed; the checks below then run
                        // on whatever units are mapped.
                        VcManager.AddMechInstance_MechUnitMapping(irc5Controller, mech, mechUnitInfo.MechanicalUnitName, true);
                    }
                    catch
                    {
                        //Was just to be sure, but it shouldn't be able to fail so it is OK to swallow the exception.
                    }

                    // Checker for module 
                    RsMechanicalUnit[] mechUnits = irc5Controller.FindMechanicalUnitsByMechanism(mech);
                    // The type check runs only when the mechanism ended up on at least one unit. A
                    // joint- or world-type base frame with any mechanism type other than
                    // ConstantTransformation logs TYPE_MISMATCH as a warning.
                    if (mechUnits.Length > 0)
                    {
                        bool warn = false;
                        MechanismType mechType = mech.MechanismType;
                        if (vcBaseFrameType == BaseFrameType.BaseFrameJoint && mechType != MechanismType.ConstantTransformation)
                        {
                            warn = true;
                        }

                        if (vcBaseFrameType == BaseFrameType.BaseFrameWorld && mechType != MechanismType.ConstantTransformation)
                        {
                            warn = true;
                        }
                        if (warn)
                        {
                            Logger.AddMessage(new LogMessage(string.Format(ControllerResource.TYPE_MISMATCH, mech.Name, vcBaseFrameType.ToString(), mechType.ToString()), LogMessageSeverity.Warning));
                        }
                    }
                }
            }
            catch (Exception)
            {
                Logger.AddMessage(new LogMessage(ControllerResource.LIB_IMPORT_FAILED, LogMessageSeverity.Error));
                Messages.MessageBoxError(string.Format(ControllerResource.VC_SHUT_DOWN_NO_LIB, mechUnitInfo.LibraryType));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs an information message when the controller unit has more axes than the mechanism
        /// has active joints, then aligns the joint limits. A unit info without a mechanism is
        /// skipped.
        /// </summary>
        private static void HandleModelLimitsDifference(BaseFrameType vcBaseFrameType, MechUnitInfo mechUnitInfo, ILgVCHelper vcHelper)
        {
            if (mechUnitInfo.mech == null)
            {
                return;
            }
            // Check number of joints (noOfAxis > activejoints)
            if (mechUnitInfo.noOfAxis > mechUnitInfo.mech.GetActiveJoints().Length)
            {
                Logger.AddMessage(new LogMessage(string.Format(ControllerResource.JOINT_NUMBER_DIFFERS, mechUnitInfo.mech.Name), LogMessageSeverity.Information));
            }

            HandleJointLimitsDifferences(mechUnitInfo, vcHelper.Config);


        }

        /// <summary>
        /// Copies controller joint limits onto the mechanism where they differ. For each unit name
        /// it walks the unit's active joints, skipping those not active on the mechanism or with
        /// logical axis -1. For the rest it reads the controller limits and calls SetJointLimits,
        /// upper before lower, when either bound differs by more than 0.01. For example, a
        /// controller lower bound of -2.00 against -2.005 is kept, while -2.05 is updated and
        /// logged with the joint index plus one.
        /// </summary>
        private static void HandleJointLimitsDifferences(MechUnitInfo mechUnitInfo, ILgVCConfiguration vcCfg)
        {
            if (mechUnitInfo.mech == null)
            {
                return;
            }

            // Check [Joint limits]
            Double[] upper, lower;
            mechUnitInfo.mech.GetStaticJointLimits(out upper, out lower);
            JointType[] jointTypes = mechUnitInfo.mech.GetJointTypes();
            // Get active joints.
            List<int> activeJoints = new List<int>(mechUnitInfo.mech.GetActiveJoints());
            // Check joint limits.
            RsTask task = mechUnitInfo.mech.Task;
            // Returns without changes when the mechanism has no task or its task's parent is not
            // an RsIrc5Controller.
            if (task == null)
            {
                return;
            }
            RsIrc5Controller irc5 = task.Parent as RsIrc5Controller;
            if (irc5 == null)
            {
                return;
            }
            for (int i = 0; i < mechUnitInfo.MechanicalUnitName.Length; i++)
            {
                RsMechanicalUnit unit = irc5.MechanicalUnits[mechUnitInfo.MechanicalUnitName[i]];
                // Jointmapping
                int[] lAxis = unit.GetActiveJoints();
                // LogicalAxis mapping.
                int[] mapping = unit.GetLogicalAxis();
                for (int j = 0; j < lAxis.Length; j++)
                {
                    if (activeJoints.Contains(lAxis[j]) && mapping[j]!=-1)
                    {
                        Double up = 0, low = 0;
                        try
                        {
                            // A joint whose limits the configuration cannot report is skipped, and
                            // the remaining joints are still checked.
                            vcCfg.GetJointLimits(mechUnitInfo.MechanicalUnitName[i], j, ref low, ref up);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        // Mechanismjoint -> Jointmapping
                        int[] lMech = unit.GetMechanismJointIndex();
                        if (lMech[j] < jointTypes.Length && j < lower.Length && j < upper.Length)
                        {
                            if (Math.Abs(low - lower[lMech[j]]) > 0.01 || Math.Abs(up - upper[lMech[j]]) > 0.01)
                            {
                                // lMech[i] is the mechashine joint number.
                                try
                                {
                                    if (mechUnitInfo.mech.SetJointLimits(lMech[j], up, low))
                                    {
                                        Logger.AddMessage(
                                            new LogMessage(
                                                string.Format(ControllerResource.UPDATED_JOINT_DIFFERENCE,
                                                              mechUnitInfo.mech.Name, lMech[j] + 1),
                                                LogMessageSeverity.Information));
                                    }
                                }
                                catch (Exception)
                                {
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches and unmaps each unit left in oldMechUnitList, then asks once per mechanism
        /// whether to keep it; answering No removes the mechanism from the station. ContainerList
        /// stops several units that share one mechanism from asking twice.
        /// </summary>
        private static void HandleObsoleteMechanicalUnits(List<RsMechanicalUnit> oldMechUnitList, Station station)
        {
            List<Mechanism> ContainerList = new List<Mechanism>();
            foreach (RsMechanicalUnit tmpMechUnit in oldMechUnitList)
            {
                object[] childrenAttachments = AttachmentSupport.GetAttachedChildren(tmpMechUnit.Mechanism, false);
                DetachHandler.DoDetach(childrenAttachments);

                VcManager.RemoveMechUnit(tmpMechUnit);
                Mechanism m = tmpMechUnit.Mechanism;
                if ((m != null) && !(ContainerList.Contains(m)))
                {
                    ContainerList.Add(m);
                    string message = string.Format(ControllerResource.UNREFERENCED_MECHANISM, m.Name);
                    DialogResult dr = MessageBox.Show(message, AppConfiguration.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dr == DialogResult.No)
                    {
                        station.GraphicComponents.Remove(m);
                    }
                }
            }
        }

        /// <summary>
        /// For each loaded unit, aligns its mechanism's attachment with the controller's
        /// base-frame-moved-by setting. Without such a setting, an attached non-robot mechanism is
        /// offered a detach; if the user refuses, its non-coordinated motion with its parent is set
        /// up again. With a setting, the mechanism is attached to the moving unit's mechanism and
        /// placed at task frame times the computed position, unless it already hangs on one of that
        /// mechanism's flanges or cannot be attached.
        /// </summary>
        private static void HandleBaseFrameMovedBy(MechUnitInfo[] vcMechUnitsLoaded, ILgVCConfiguration vcCfg, RsIrc5Controller irc5ctrl)
        {
            foreach (MechUnitInfo mechUnit in vcMechUnitsLoaded)
            {
                // Wrapped in a one-element array because CanAttach and DoAttach take an array of
                // objects.
                object[] obj = new object[1];
                obj[0] = mechUnit.mech;
                bool mechanismIsAttached = AttachHandler.IsAttached(obj[0]);

                string baseFrameMovedByMechUnit = mechUnit.BaseFrameMovedByMechUnit;
                if (string.IsNullOrEmpty(baseFrameMovedByMechUnit))
                {
                    if (mechanismIsAttached && mechUnit.mech.MechanismType != MechanismType.Robot)
                    {
                        string message = string.Format(ControllerResource.DETACH_MECHANISM_FROM_HOLDER, mechUnit.mech.Name);
                        DialogResult result = Messages.MessageBoxQuestion(message);
                        if (DialogResult.Yes == result)
                        {
                            DetachHandler.DoDetach(obj[0], false);
                        }
                        else
                        {
                            //reattach
                            Mechanism attachChild = obj[0] as Mechanism;
                            Station station = Project.ActiveProject as Station;
                            if (null == station)
                            {
                                // With no active station the whole method returns, so later units
                                // in the list are not processed.
                                return;
                            }
                            foreach (Attachment attach in station.Attachments)
                            {
                                if (attach.AttachmentChild != null && attach.AttachmentChild.Equals(attachChild))
                                {
                                    Mechanism parent = attach.AttachmentParent as Mechanism;
                                    if (null == parent)
                                    {
                                        // When the attachment parent is not itself a Mechanism,
                                        // its Parent is tried instead, for example a link whose
                                        // parent is the mechanism.
                                        parent = attach.AttachmentParent.Parent as Mechanism;
                                    }

                                    AttachHandler.ResetupNonCoordinatedMotion(attachChild, parent);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    object attachParent = null;
                    if (mechanismIsAttached)
                    {
                        attachParent = AttachmentSupport.GetAttachmentParent(obj[0]);
                    }

                    bool bReady;
                    bReady = false;

                    foreach (MechUnitInfo vcMechUnit in vcMechUnitsLoaded)
                    {
                        foreach (string mName in vcMechUnit.MechanicalUnitName)
                        {
                            // The moving unit is found by comparing each unit's robot name from
                            // the configuration with the moved-by name.
                            string robotName = vcCfg.GetRobotSingleName(mName);
                            //Find the right vc mech unit
                            if (robotName != baseFrameMovedByMechUnit) 
                            {
                                continue;
                            }

                            object attachTo = vcMechUnit.mech;
                            if (mechanismIsAttached)
                            {
                                Flange[] flanges = vcMechUnit.mech.GetFlanges();
                                // Check if the base frame attachment is the same,
                                // before moving mechanical unit
                                foreach (Flange flange in flanges)
                                {
                                    // The mechanism already hangs on a flange link of the moving
                                    // mechanism, so nothing changes and the search ends.
                                    if (attachParent == flange.Link)
                                    {
                                        //same as it is 
                                        bReady = true;
                                        break;
                                    }
                                }
                                if (bReady)
                                {
                                    break;
                                }
                                // else part: log saying that attachmnet will be changed
                                Logger.AddMessage(new LogMessage(string.Format(ControllerResource.UPDATED_MECHANISM_ATTACHMENT, mechUnit.mech.Name), LogMessageSeverity.Information));
                                //Start by detaching the mechanism's containing attachment structure
                                DetachHandler.DoDetach(obj[0], true);
                            }
                            // An attachment that is not allowed is left out but counts as done, so
                            // no other unit is tried.
                            if ((!AttachHandler.CanAttach(obj, attachTo)))
                            {
                                bReady = true;
                                break;
                            }
                            AttachHandler.DoAttach(obj, attachTo, true);
                            try
                            {
                                // Errors while computing or applying the position are ignored; the
                                // attachment made above stays.
                                Matrix4 op = VcManager.CalculateMechPosition(irc5ctrl, mechUnit.MechanicalUnitName);
                                Mechanism newAttach = vcMechUnit.mech;

                                Matrix4 Mframe = newAttach.Task.Frame;
                                (obj[0] as Mechanism).Transform.Matrix = Mframe * op;
                            }
                            catch (Exception)
                            {
                            }
                            bReady = true;
                            break;
                        }

                        if (bReady)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a controller by path. It raises ControllerRemovedEvent first, then, if the
        /// active station holds the controller, removes it from the station, drops its sink,
        /// unregisters it from VcManager, tells the RAPID command handler it was removed and closes
        /// its windows.
        /// </summary>
        private static void RemoveControllerFromStation(string systemPath)
        {
            if (ControllerRemovedEvent != null)
            {
                ControllerRemovedEvent(systemPath);
            }
            Station st = Project.ActiveProject as Station;
            if (null == st)
            {
                return;
            }
            RsIrc5Controller ctrl = GetControllerFromSystemPath(systemPath);
            if (null == ctrl)
            {
                return;
            }
            //Shutdown the controller
            ControllerHelper.RemoveIrc5ControllerFromStation(ctrl);
            StopSubscription(ctrl);
            VcManager.RemoveController(ctrl);

            // Close Rapid programs and signal disconnected
            RapidCommandHandler.Instance.OnControllerRemoved(new SystemId(ctrl.SystemId));

            ControllerWindowServices.CloseControllerWindows(ctrl.SystemId);
        }

        /// <summary>
        /// Null is ignored; otherwise the controller is removed by its system path.
        /// </summary>
        public static void RemoveControllerFromStation(RsIrc5Controller irc5Controller)
        {
            if (irc5Controller == null)
            {
                return;
            }
            RemoveControllerFromStation(irc5Controller.SystemPath);
        }

        /// <summary>
        /// Thin wrappers that hand virtual FlexPendant requests to the shared VFP instance.
        /// </summary>
        public static void StartVFP(string systemGuid)
        {
            VFP.StartVFP(systemGuid);
        }

        public static void CloseAllVFPs()
        {
            VFP.CloseAllVFPs();
        }

        public static void CloseVFP(RsIrc5Controller irc5Controller, bool sync)
        {
            VFP.CloseVFP(irc5Controller, sync);
        }

        /// <summary>
        /// Creates a new COM administration object on every call and opens its main dialog for the
        /// current application domain.
        /// </summary>
        public static void StartSystemBuilder()
        {
            Interop.UiControllerSystem.IUiSystemAdministration upgradeAdmin = new Interop.UiControllerSystem.UiSystemAdministrationClass();
            upgradeAdmin.ShowVKGen(true);
            upgradeAdmin.LaunchSystemAdmToolMainDialog(AppDomain.CurrentDomain);
        }

        /// <summary>
        /// Linear search of the active station's controllers by exact, case-sensitive path; returns
        /// null when there is no station or no match.
        /// </summary>
        public static RsIrc5Controller GetControllerFromSystemPath(string systemPath)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
            {
                return null;
            }
            foreach (RsIrc5Controller irc5Controller in station.Irc5Controllers)
            {
                if (irc5Controller.SystemPath == systemPath)
                {
                    return irc5Controller;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search by system id, compared exactly; GetClientID(string) instead compares ids
        /// ignoring case.
        /// </summary>
        public static RsIrc5Controller GetControllerFromSystemId(string systemId)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
            {
                return null;
            }

            foreach (RsIrc5Controller irc5Controller in station.Irc5Controllers)
            {
                if (irc5Controller.SystemId == systemId)
                {
                    return irc5Controller;
                }
            }
            return null;
        }

        /// <summary>
        /// Null when no helper can be obtained or the helper is still initializing; the id is not
        /// read in that state.
        /// </summary>
        public static string GetSystemIdFromController(RsIrc5Controller irc5Controller)
        {
            string systemId = null;
            ILgVCHelper vcHelper = GetVCHelper(irc5Controller);
            if (vcHelper != null && vcHelper.ControllerState != LgVCHelperState.LgVCHelperStateInitializing)
            {
                systemId = vcHelper.SystemID;
            }
            return systemId;
        }

        /// <summary>
        /// Returns null with no active station but an empty string when no controller has the path,
        /// so callers testing with IsNullOrEmpty treat both as absent.
        /// </summary>
        public static string GetSystemIdFromSystemPath(string systemPath)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
            {
                return null;
            }
            foreach (RsIrc5Controller irc5Controller in station.Irc5Controllers)
            {
                string path = irc5Controller.SystemPath;
                if (path == systemPath)
                {
                    return irc5Controller.SystemId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Zero when there is no helper. A helper that reports client id 0 makes it throw
        /// ClientNotRegisteredException instead.
        /// </summary>
        public static UInt32 GetClientID(RsIrc5Controller irc5Controller)
        {
            ILgVCHelper vcHelper = GetVCHelper(irc5Controller);
            UInt32 clientId = 0;
            if (vcHelper != null)
            {
                clientId = vcHelper.GetClientID();
                if (0 == clientId)
                {
                    throw new ClientNotRegisteredException(irc5Controller.SystemPath);
                }
            }
            return clientId;
        }


        /// <summary>
        /// Throws ApplicationException when there is no active station and ArgumentException when
        /// no controller's id matches, comparing ids ignoring case.
        /// </summary>
        public static UInt32 GetClientID(string systemId)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
            {
                throw new ApplicationException("There is not active station");
            }

            foreach (RsIrc5Controller irc5Controller in station.Irc5Controllers)
            {
                if (string.Compare(irc5Controller.SystemId, systemId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetClientID(irc5Controller);
                }
            }
            throw new ArgumentException("The specified system does not exist in the station");
        }

        /// <summary>
        /// Last path segment: a path ending in Systems/Sys1 gives Sys1, and a path ending in a
        /// separator gives an empty string.
        /// </summary>
        public static string GetSystemNameFromController(RsIrc5Controller controller)
        {
            return Path.GetFileName(controller.SystemPath);
        }

        /// <summary>
        /// Needs an available helper, because GetVCHelper returns null on failure and the result is
        /// used without a check.
        /// </summary>
        public static void GetRobotWareVersionFromController(RsIrc5Controller controller, out uint majorVersion, out uint minorVersion)
        {
            ILgVCHelper helper = GetVCHelper(controller);
            helper.GetRobotWareVersion(out majorVersion, out minorVersion);
        }

        /// <summary>
        /// True when the active station has a controller with this path, whether or not its VC is
        /// running.
        /// </summary>
        public static bool IsControllerAvailable(string systemPath)
        {
            RsIrc5Controller irc5Controller = GetControllerFromSystemPath(systemPath);
            return irc5Controller != null;
        }

        private static void UIEnvironment_Exited(object sender, EventArgs e)
        {
            CloseAllVFPs();
        }

        /// <summary>
        /// Aligns a controller's station tasks with the tasks configured in its VC. Each missing
        /// motion task is taken from an unmatched station task chosen in TaskMappingDialog, or is
        /// created and made active. Missing non-motion tasks are created. Station tasks of either
        /// kind that are absent from the VC lists are removed last.
        /// </summary>
        public static void UpdateTasksInStation(string systemPath)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
            {
                return;
            }
            RsIrc5Controller irc5Controller = GetControllerFromSystemPath(systemPath);
            if (irc5Controller == null)
            {
                return;
            }
            ILgVCHelper vcHelper = GetVCHelper(irc5Controller);
            LgVCConfiguration vcCfg = vcHelper.Config;
            int nTaskStationCount = irc5Controller.Tasks.Count;

            List<string> vcMotionTasks = new List<string>();
            List<string> vcNonMotionTasks = new List<string>();
            string strTaskName = null;
            bool isMotionTask = false;
            for (int i = 0; i < vcCfg.GetNumTasks(); i++)
            {
                vcCfg.GetTaskInfo(i, out strTaskName, out isMotionTask);

                if(isMotionTask)
                {
                    vcMotionTasks.Add(strTaskName);
                }
                else
                {
                    vcNonMotionTasks.Add(strTaskName);
                }
            }
            
            // A single station task facing a single VC motion task is simply renamed, so station
            // task A and VC motion task B rename A to B and keep its content.
            if (nTaskStationCount == 1 && vcMotionTasks.Count == 1)
            {
                if (irc5Controller.Tasks[0].Name != vcMotionTasks[0])
                {
                    RenameTask(irc5Controller.Tasks[0], vcMotionTasks[0]);
                }
            }
            else
            {
                foreach (string tmpName in vcMotionTasks)
                {
                    bool taskFound = false;
                    foreach (RsTask tmpTask in irc5Controller.Tasks)
                    {
                        if (tmpTask.Name == tmpName)
                        {
                            taskFound = true;
                            break;
                        }
                    }

                    if (!taskFound)
                    {
                        // Candidates are the station tasks whose names are not VC motion tasks.
                        // With station tasks A and C and VC motion tasks A and B, B is missing and
                        // C is offered. Choosing C renames it to B; otherwise a new task B is
                        // created, and C is removed further down.
                        ArrayList availOfflineTasks = new ArrayList();

                        foreach (RsTask tmpTask in irc5Controller.Tasks)
                        {
                            if (!vcMotionTasks.Contains(tmpTask.Name))
                            {
                                availOfflineTasks.Add(tmpTask);
                            }
                        }
                        RsTask offlineTask = null;
                        if (availOfflineTasks.Count > 0)
                        {
                            TaskMappingDialog dialog = new TaskMappingDialog(tmpName, (RsTask[])availOfflineTasks.ToArray(typeof(RsTask)));
                            dialog.ShowDialog(UIEnvironment.MainWindow);
                            offlineTask = dialog.SelectedTask;
                        }
                        if (offlineTask != null)
                        {
                            RenameTask(offlineTask, tmpName);
                        }
                        else
                        {
                            RsTask newTask = ControllerHelper.CreateTask();
                            newTask.Name = tmpName;
                            ControllerHelper.AddTaskToController(irc5Controller, newTask);
                            station.ActiveTask = newTask;
                        }
                    }
                }
            }

            // Non-motion tasks are only added here; the mapping dialog applies to motion tasks
            // alone.
            foreach (string tmpName in vcNonMotionTasks)
            {
                bool nonMotiontaskFound = false;
                // Only whether some task has the name matters; the loop keeps going after a match.
                foreach (RsTask tmpTask in irc5Controller.NonMotionTasks)
                {
                    if (tmpTask.Name == tmpName)
                    {
                        nonMotiontaskFound = true;
                    }
                }
                if (!nonMotiontaskFound)
                {
                    RsTask newTask = ControllerHelper.CreateTask(false);
                    newTask.Name = tmpName;
                    ControllerHelper.AddTaskToController(irc5Controller, newTask);
                }
            }


            // Remove no longer existing tasks.
            ArrayList listRemoveTask = new ArrayList();
            
            // Tasks are collected first and removed afterwards, because removing them while
            // enumerating the task collections would change those collections during iteration.
            foreach (RsTask tmpTask in irc5Controller.Tasks)
            {
                if (!vcMotionTasks.Contains(tmpTask.Name))
                {
                    listRemoveTask.Add(tmpTask);
                }
            }
            foreach (RsTask tmpTask in irc5Controller.NonMotionTasks)
            {
                if (!vcNonMotionTasks.Contains(tmpTask.Name))
                {
                    listRemoveTask.Add(tmpTask);
                }
            }
            foreach (RsTask tmpTask in listRemoveTask)
            {
                ControllerHelper.RemoveTaskFromController(tmpTask);
            }
        }

        /// <summary>
        /// Renames the task, then refreshes its node in the ElementBrowser window by calling that
        /// window's non-public InvalidateElementBrowserNodes method through reflection with (task,
        /// null). If the window or method is not found, only the name changes.
        /// </summary>
        internal static void RenameTask(RsTask task, string name)
        {
            //Always use updated code so we can rename on controller with the same name as existing offline task.
            task.Name = name;
            Window appWin = ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows["ElementBrowser"];
            if (appWin != null)
            {
                System.Reflection.MethodInfo methodInfo = appWin.GetType().GetMethod("InvalidateElementBrowserNodes", System.Reflection.BindingFlags.Instance |
                                                                                       System.Reflection.BindingFlags.NonPublic);
                if (methodInfo != null)
                {
                    methodInfo.Invoke(appWin, new object[] { task, null });
                }

            }
        }

        /// <summary>
        /// True when the controller is not in the station, when no helper can be obtained, or when
        /// the helper reports system failure; false only when a helper reports any other state.
        /// </summary>
        public static bool IsControllerInSysFail(string systemPath)
        {
            RsIrc5Controller irc5Controller = GetControllerFromSystemPath(systemPath);
            if (irc5Controller == null)
            {
                return true;
            }
            ILgVCHelper vcHelper = GetVCHelper(irc5Controller);
            if (vcHelper != null)
            {
                LgVCState status = vcHelper.GetControllerState();
                if(status != LgVCState.LgVCStateSystemFailure)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens an EventLogForm for an activated log entry. A VC event-log entry shows its
        /// description as the title plus its HTML. A sync entry with at least one message gets a
        /// sizable form 900 pixels wide. Other entries, and sync entries with no messages, are
        /// ignored.
        /// </summary>
        private static void Logger_LogMessageActivated(object sender, EventArgs e)
        {
            VirtualControllerLogMessage vmsg = sender as VirtualControllerLogMessage;
            if (vmsg != null)
            {

                EventLogForm dlg = new EventLogForm();

                dlg.Text = vmsg.GetDescription();
                dlg.Owner = Form.ActiveForm;
                dlg.Show();
                dlg.SetHTML(vmsg.GetHTML());
                return;
            }

            RapidSyncLogMessage syncMsg = sender as RapidSyncLogMessage;
            if (syncMsg != null)
            {
                if (!syncMsg.HasSyncMessages)
                {
                    return;
                }
                EventLogForm dlg = new EventLogForm();

                dlg.Text = syncMsg.Text;
                dlg.Owner = Form.ActiveForm;
                dlg.FormBorderStyle = FormBorderStyle.Sizable;
                Size tmpSize = dlg.Size;
                tmpSize.Width = 900;
                dlg.Size = tmpSize;
                dlg.Show();
                dlg.SetHTML(syncMsg.GetHTML());
                return;
            }
        }

        /// <summary>
        /// Station whose controllers are currently subscribed; it is compared on each active
        /// project change so repeated notifications are skipped.
        /// </summary>
        private static Station m_activeStation;

        /// <summary>
        /// On a change of active station, unsubscribes every controller in the sink table, reports
        /// each as disconnected and closes its windows. It then loads each controller of the new
        /// station whose units all have a mechanism, using StartController in Load mode with a warm
        /// restart and base frame checking.
        /// </summary>
        private static void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            Station activeStation = Project.ActiveProject as Station;
            if (activeStation == m_activeStation)
            {
                return;
            }
            
            // Update to new controllers, first remove all from the old one.
            if (m_activeStation != null)
            {
                    // The keys are copied first because StopSubscription removes entries from the
                    // table being iterated.
                    List<RsIrc5Controller> controllerList = new List<RsIrc5Controller>(m_irc5ControllerToEventSinkTable.Keys);
                    foreach (RsIrc5Controller irc5 in controllerList)
                    {
                        StopSubscription(irc5);

                        // Close Rapid programs and signal disconnected
                        RapidCommandHandler.Instance.OnControllerDisconnected(new SystemId(irc5.SystemId));
                        ControllerWindowServices.CloseControllerWindows(irc5.SystemId);
                    }
                    m_irc5ControllerToEventSinkTable.Clear();
            }

            m_activeStation = activeStation;


            if (m_activeStation != null)
            {
                foreach (RsIrc5Controller irc5 in m_activeStation.Irc5Controllers)
                {
                    // A controller with any unit lacking a mechanism is not started at all.
                    bool hasValidMu = true;
                    foreach(RsMechanicalUnit unit in irc5.MechanicalUnits)
                    {
                         if(unit.Mechanism == null)
                         {
                             hasValidMu = false;
                             break;
                         }
                    }
                    if (hasValidMu)
                    {
                        // Check if the station is dirty now, since the restart may cause it to be dirty
                        // and we don't want that.
                        bool wasDirty = activeStation.IsDirty;
                        StartController(SystemStartMode.Load, irc5.SystemPath, ControllerRestartMode.Warm, false, null, true, null);
                        if(activeStation.IsDirty && !wasDirty)
                        {
                            StationsHelper.ResetDirtyFlag(activeStation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// False while StartController runs, true otherwise. The sink uses it to tell a Running
        /// state from a restart started elsewhere, which needs post-restart handling, from one that
        /// StartController handles itself.
        /// </summary>
        private static bool m_externalRestartPerformed;

        /// <summary>
        /// Reports Running when no helper can be obtained.
        /// </summary>
        public static LgVCExecutionState GetExecutionState(RsIrc5Controller ctrl)
        {
            ILgVCHelper helper = GetVCHelper(ctrl);
            if (helper == null)
            {
                return LgVCExecutionState.LgVCExecutionStateRunning;
            }
            return helper.GetExecutionState();
        }

        /// <summary>
        /// Any exception from VcManager yields null, so callers must check the result.
        /// </summary>
        public static ILgVCHelper GetVCHelper(RsIrc5Controller irc5Controller)
        {
            try
            {
                return VcManager.GetVCHelper(irc5Controller); 
            }
            catch (Exception)
            {
                
            }
            return null;
        }

        /// <summary>
        /// Maps the sync severity to a log severity and logs one RapidSyncLogMessage. Information
        /// and Warning map directly. Error, FatalError and any other value become Error, and those
        /// use msgFailed as the title; all other results use msgCompleted.
        /// </summary>
        internal static void LogSyncResult(SyncLogMessage[] messages, SyncLogMessageSeverity syncSeverity, string msgCompleted, string msgFailed)
        {
            LogMessageSeverity logSeverity = LogMessageSeverity.Information;
            switch (syncSeverity)
            {
                case SyncLogMessageSeverity.Information:
                    logSeverity = LogMessageSeverity.Information;
                    break;
                case SyncLogMessageSeverity.Warning:
                    logSeverity = LogMessageSeverity.Warning;
                    break;
                case SyncLogMessageSeverity.Error:
                default:
                    logSeverity = LogMessageSeverity.Error;
                    break;
            }
            string messageText = logSeverity == LogMessageSeverity.Error ? msgFailed : msgCompleted;

            RapidSyncLogMessage msg = new RapidSyncLogMessage(messageText, messages, logSeverity);
            Logger.AddMessage(msg);
        }

        // This is a temporary work-around until we get the time from the VC.
        public static bool ReliableProcessTime
        {
            // True only if every sink allows it, and also true when there are no sinks. Setting
            // the property writes the value to every sink currently in the table.
            get
            {
            foreach (ControllerEventSink sink in m_irc5ControllerToEventSinkTable.Values)
            {
                    if (!sink.reliableProcessTime)
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                foreach (ControllerEventSink sink in m_irc5ControllerToEventSinkTable.Values)
                {
                    sink.reliableProcessTime = value;
                }
            }
        }

        /// <summary>
        /// Pairs the mechanisms of the two units in each two-unit group from the configuration with
        /// a bidirectional attachment at identity. Only units whose library type contains
        /// IRB_7AXIS_NON_SP_WRIST are indexed by name, and the first mechanism wins for a repeated
        /// name. A group naming any other unit fails the dictionary lookup; that exception, and any
        /// attachment error, is swallowed and the group is skipped.
        /// </summary>
        private static void HandleMultiAxisRobots(MechUnitInfo[] mechUnits, ILgVCConfiguration vcCfg)
        {
            Dictionary<string, Mechanism> unitToMechanism = new Dictionary<string, Mechanism>();
            foreach (MechUnitInfo mechUnit in mechUnits)
            {
                if (mechUnit.LibraryType.Contains("IRB_7AXIS_NON_SP_WRIST"))
                {
                    foreach (string unitName in mechUnit.MechanicalUnitName)
                    {
                        if (!unitToMechanism.ContainsKey(unitName))
                        {
                            unitToMechanism.Add(unitName, mechUnit.mech);
                        }
                    }
                }
            }

            string[] groups = vcCfg.GetMechUnitGroups();
            if (groups.Length == 0)
            {
                return;
            }
            foreach (string group in groups)
            {
                string[] unitsInGroup = vcCfg.GetMechUnitsInGroup(group);
                if (unitsInGroup.Length == 2)
                {
                    try
                    {
                        Mechanism first = unitToMechanism[unitsInGroup[0]];
                        Mechanism second = unitToMechanism[unitsInGroup[1]];
                        AttachmentModeler.CreateBidirectionalAttachment(first.ContainingProject as Station, first, second, Matrix4.Identity);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Adds to names every fileName attribute of Library and Library/Variant elements in source
        /// that contains the upper-case base name of libraryName. The test is case-sensitive: for
        /// abc.lib the name ABC_1 matches but abc_1 does not. A source file that does not exist
        /// adds nothing.
        /// </summary>
        private static void GetLibraryNames(string source, string libraryName, ref List<string> names)
        {
            if (File.Exists(source))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(source);
                XPathNavigator nav = doc.CreateNavigator();
                XmlNamespaceManager mgr = new XmlNamespaceManager(nav.NameTable);
                mgr.AddNamespace("lc", "urn:abb-robotics-robotstudio-librarycompiler");
                XPathNodeIterator iter = nav.Select("/lc:LibraryCompiler/lc:Library", mgr);
                while (iter.MoveNext())
                {
                    string fileName = iter.Current.GetAttribute("fileName", "");
                    if (fileName.Length > 0)
                    {
                        string baseName = Path.GetFileNameWithoutExtension(libraryName).ToUpper();
                        if (fileName.Contains(baseName))
                        {
                            names.Add(fileName);
                        }
                    }
                }
                iter = nav.Select("/lc:LibraryCompiler/lc:Library/lc:Variant", mgr);
                while (iter.MoveNext())
                {
                    string fileName = iter.Current.GetAttribute("fileName", "");
                    if (fileName.Length > 0)
                    {
                        string baseName = Path.GetFileNameWithoutExtension(libraryName).ToUpper();
                        if (fileName.Contains(baseName))
                        {
                            names.Add(fileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and wires the sink once per controller; a null controller or one already in the
        /// table is ignored. The sink's execution-change event goes to an empty handler, so
        /// execution state is not forwarded from here.
        /// </summary>
        private static void StartSubscription(RsIrc5Controller irc5Controller)
        {
            if (irc5Controller == null)
            {
                return;
            }
            if (m_irc5ControllerToEventSinkTable.ContainsKey(irc5Controller))
            {
                return;
            }
            ControllerEventSink sink = new ControllerEventSink(irc5Controller);
            sink.InternalControllerStateChangeEvent += ControllerEventSink_InternalControllerStateChangeEvent;
            sink.InternalControllerModeChangeEvent += ControllerEventSink_InternalControllerModeChangeEvent;
            sink.InternalControllerHelperStateChangeEvent += ControllerEventSink_InternalControllerHelperStateChangeEvent;
            sink.InternalEaxHelperActUnitChangedEvent += ControllerEventSink_InternalEaxHelperActUnitChangedEvent;
            sink.InternalControllerExecutionChangedEvent += ControllerEventSink_InternalControllerHelperExecutionChangeEvent;
            sink.InternalControllerToolDataChangedEvent += ControllerEventSink_InternalControllerToolDataChangedEvent;
            sink.InternalControllerWorkObjectChangedEvent += ControllerEventSink_InternalControllerWorkObjectChangedEvent;
            m_irc5ControllerToEventSinkTable.Add(irc5Controller, sink);
            if (ControllerAddedEvent != null)
            {
                ControllerAddedEvent(irc5Controller.SystemPath);
            }
        }

        /// <summary>
        /// Unwires all seven handlers, disposes the sink and drops it from the table; a controller
        /// without a sink is ignored.
        /// </summary>
        private static void StopSubscription(RsIrc5Controller irc5Controller)
        {
            if (!m_irc5ControllerToEventSinkTable.ContainsKey(irc5Controller))
            {
                return;
            }
            ControllerEventSink sink = m_irc5ControllerToEventSinkTable[irc5Controller];
            sink.InternalControllerStateChangeEvent -= ControllerEventSink_InternalControllerStateChangeEvent;
            sink.InternalControllerModeChangeEvent -= ControllerEventSink_InternalControllerModeChangeEvent;
            sink.InternalControllerHelperStateChangeEvent -= ControllerEventSink_InternalControllerHelperStateChangeEvent;
            sink.InternalEaxHelperActUnitChangedEvent -= ControllerEventSink_InternalEaxHelperActUnitChangedEvent;
            sink.InternalControllerExecutionChangedEvent -= ControllerEventSink_InternalControllerHelperExecutionChangeEvent;
            sink.InternalControllerToolDataChangedEvent -= ControllerEventSink_InternalControllerToolDataChangedEvent;
            sink.InternalControllerWorkObjectChangedEvent -= ControllerEventSink_InternalControllerWorkObjectChangedEvent;
            sink.Dispose();
            m_irc5ControllerToEventSinkTable.Remove(irc5Controller);
        }

        private static void ControllerEventSink_InternalControllerModeChangeEvent(string systemPath, LgVCMode vcMode)
        {
            if (ControllerModeChangeEvent != null)
            {
                ControllerModeChangeEvent(systemPath, vcMode);
            }
        }

        private static void ControllerEventSink_InternalControllerStateChangeEvent(string systemPath, LgVCState vcState)
        {
            if (ControllerStateChangeEvent != null)
            {
                ControllerStateChangeEvent(systemPath, vcState);
            }
        }

        /// <summary>
        /// Forwards the helper state and updates the RAPID command handler. Initialized and Running
        /// record the VC process id for KillOldVCs and announce the offline controller with a
        /// system token carrying the client id and a mastership object. Dead and Initializing
        /// report a disconnect if the system id is known.
        /// </summary>
        private static void ControllerEventSink_InternalControllerHelperStateChangeEvent(string systemPath, LgVCHelperState controllerState)
        {
            if (ControllerHelperStateChangeEvent != null)
            {
                ControllerHelperStateChangeEvent(systemPath, controllerState);
            }
            switch (controllerState)
            {
                case LgVCHelperState.LgVCHelperStateInitialized:
                case LgVCHelperState.LgVCHelperStateRunning:
                    {
                        ILgVCHelper vcHelper = GetVCHelper(GetControllerFromSystemPath(systemPath));
                        m_listPendingVCShutdowns.Add(vcHelper.GetRobVCProcessID());
                        SystemId systemId = new SystemId(GetSystemIdFromSystemPath(systemPath));
                        LgVcHelperMastership mastership = new LgVcHelperMastership(vcHelper, GetControllerFromSystemPath(systemPath));
                        // GetClientID throws when the helper reports client id 0 or the id is not
                        // found. In that case the announcement is skipped and the exception leaves
                        // this handler.
                        SystemToken token = new SystemToken((string)systemId, systemPath, GetClientID((string)systemId), mastership);
                        RapidCommandHandler.Instance.OnOfflineControllerStarted(systemId, token);
                        break;
                    }
                case LgVCHelperState.LgVCHelperStateDead:
                case LgVCHelperState.LgVCHelperStateInitializing:
                    {
                        SystemId systemId = new SystemId(GetSystemIdFromSystemPath(systemPath));
                        // An empty id means no controller with this path remains in the station,
                        // so there is nothing to disconnect.
                        if (!string.IsNullOrEmpty((string)systemId))
                        {
                            RapidCommandHandler.Instance.OnControllerDisconnected(systemId);
                        }
                        break;
                    }
            }
        }

        private static void ControllerEventSink_InternalControllerToolDataChangedEvent(string systemPath, string mechUnit, string tooldata)
        {
            if (ControllerToolDataChangedEvent != null)
            {
                ControllerToolDataChangedEvent(systemPath, mechUnit, tooldata);
            }
        }

        private static void ControllerEventSink_InternalControllerWorkObjectChangedEvent(string systemPath, string mechUnit, string wobj)
        {
            if (ControllerWorkObjectChangedEvent != null)
            {
                ControllerWorkObjectChangedEvent(systemPath, mechUnit, wobj);
            }
        }

        private static void ControllerEventSink_InternalEaxHelperActUnitChangedEvent()
        {
            if (EaxHelperActUnitChangedEvent != null)
            {
                EaxHelperActUnitChangedEvent();
            }
        }

        /// <summary>
        /// Execution changes from each sink arrive here but are not forwarded any further.
        /// </summary>
        private static void ControllerEventSink_InternalControllerHelperExecutionChangeEvent(string systemPath, LgVCExecutionState executionState)
        {
        }

        private partial class ControllerEventSink : IDisposable
        {
            /// <summary>
            /// Internal events raised by the sink with the system path added; StationVCManager
            /// wires each one to its forwarding handler.
            /// </summary>
            internal event InternalControllerStateChangeEventHandler InternalControllerStateChangeEvent;
            internal event InternalControllerModeChangeEventHandler InternalControllerModeChangeEvent;
            internal event InternalControllerHelperStateChangeEventHandler InternalControllerHelperStateChangeEvent;
            internal event InternalEaxHelperActUnitChangedEventHandler InternalEaxHelperActUnitChangedEvent;
            internal event InternalControllerExecutionChangedEventHandler InternalControllerExecutionChangedEvent;
            internal event InternalControllerToolDataChangedEventHandler InternalControllerToolDataChangedEvent;
            internal event InternalControllerWorkObjectChangedEventHandler InternalControllerWorkObjectChangedEvent;
            private ILgVCHelper m_vcHelper;
            /// <summary>
            /// Last helper state seen; m_HelperEvents_StartFailed uses it to choose which start
            /// error to report.
            /// </summary>
            private LgVCHelperState m_currentState;
            private _ILgVCHelperEvents_Event m_helperEvents;
            private _ILgVCExternalAxisEvents_Event m_ExternalAxisEvents;
            private string m_systemPath;
            /// <summary>
            /// Set on the first SystemFailure state, and nothing shown here clears it. While it is
            /// set, the helper state handler still forwards events but skips task updates and
            /// post-restart handling.
            /// </summary>
            private bool m_systemFailure;

            internal delegate void InternalControllerExecutionChangedEventHandler(string systemPath, LgVCExecutionState executionState);
            internal delegate void InternalControllerHelperStateChangeEventHandler(string systemPath, LgVCHelperState controllerState);
            internal delegate void InternalControllerModeChangeEventHandler(string systemPath, LgVCMode vcMode);
            internal delegate void InternalControllerStateChangeEventHandler(string systemPath, LgVCState vcState);
            internal delegate void InternalControllerToolDataChangedEventHandler(string systemPath, string mechUnit, string tooldata);
            internal delegate void InternalControllerWorkObjectChangedEventHandler(string systemPath, string mechUnit, string wobj);
            internal delegate void InternalEaxHelperActUnitChangedEventHandler();

            // Must be accessible for the StationVCManager static class.
            internal bool reliableProcessTime;

            private void m_ExternalAxisEvents_ActiveMechUnitChanged()
            {
                if (InternalEaxHelperActUnitChangedEvent != null)
                {
                    InternalEaxHelperActUnitChangedEvent();
                }
            }

            /// <summary>
            /// On the first Running state after reliableProcessTime was set, logs the process time
            /// with the system folder name, then clears the flag so later runs are not logged. A
            /// time of zero logs nothing but still clears the flag. The execution state is
            /// forwarded in every case.
            /// </summary>
            private void m_HelperEvents_ExecutionChanged(LgVCExecutionState executionState)
            {
                //This is a temporary work-around until we get the time from the VC.
                // Only the first program start of a system is reliable.
                if (reliableProcessTime && executionState == LgVCExecutionState.LgVCExecutionStateRunning)
                {
                    uint time = m_vcHelper.GetProcessTime();
                    if (time > 0)
                    {
                        Quantity time_quantity = Quantity.GetBuiltinQuantity(BuiltinQuantity.Time);
                        // The format is 0 followed by as many zeros as the active time unit
                        // displays; with one decimal the format is 0.0, so a time of 1500 divided
                        // by 1000 shows as 1.5.
                        string numberFormat = "0";
                        int decimalCount = time_quantity.ActiveMeasuringUnit.DisplayDecimals;
                        if (decimalCount > 0)
                        {
                            numberFormat += ".";
                            numberFormat += new string('0', decimalCount);
                        }
                        string msg = string.Format("{0} {1}", Math.Round(time / 1000.0, decimalCount).ToString(numberFormat), time_quantity.ActiveMeasuringUnit.DisplayName, CultureInfo.CurrentCulture);

                        string systemName = Path.GetFileName(m_systemPath) + ControllerResource.PROC_TIME;
                        Logger.AddMessage(new LogMessage(systemName + msg));
                    }
                    reliableProcessTime = false;
                }

                if (InternalControllerExecutionChangedEvent != null)
                {
                    InternalControllerExecutionChangedEvent(m_systemPath, executionState);
                }
            }

            private void m_HelperEvents_ToolDataChanged(string mechUnit, string tooldata)
            {
                if (InternalControllerToolDataChangedEvent != null)
                {
                    InternalControllerToolDataChangedEvent(m_systemPath, mechUnit, tooldata);
                }
            }

            private void m_helperEvents_WorkObjectChanged(string mechUnit, string wobj)
            {
                if (InternalControllerWorkObjectChangedEvent != null)
                {
                    InternalControllerWorkObjectChangedEvent(m_systemPath, mechUnit, wobj);
                }
            }

            private void m_HelperEvents_ModeChanged(LgVCMode vcMode)
            {
                if (ControllerModeChangeEvent != null)
                {
                    InternalControllerModeChangeEvent(m_systemPath, vcMode);
                }
            }

            /// <summary>
            /// Builds a start-failure message whose opening depends on the helper state at failure
            /// time. Initializing, Connected and Connecting each have their own text, and any other
            /// state gets a generic one. The helper's message follows, then CLOSE_RSO when the
            /// message contains the given code in any case, then a retry prompt. The Retry or
            /// Cancel answer is passed to ControllerStartServices.StartFailed.
            /// </summary>
            private void m_HelperEvents_StartFailed(string message)
            {
                StringBuilder strB = new StringBuilder();
                switch (m_currentState)
                {
                    case LgVCHelperState.LgVCHelperStateInitializing:
                        strB.Append(ControllerResource.VC_INIT_ERROR);
                        break;
                    case LgVCHelperState.LgVCHelperStateConnected:
                        strB.Append(ControllerResource.VC_START_ERROR);
                        break;
                    case LgVCHelperState.LgVCHelperStateConnecting:
                        strB.Append(ControllerResource.VC_CONNECT_ERROR);
                        break;
                    default:
                        strB.Append(ControllerResource.VC_ERROR);
                        break;
                }
                strB.Append("\n\n" + message + "\n\n");
                //Add a message if only rso is connected
                if (message.ToUpper().IndexOf("C0040402") != -1)
                {
                    strB.Append(ControllerResource.CLOSE_RSO + "\n");
                }

                strB.Append(ControllerResource.VC_RETRY_MSG);

                DialogResult dlgResult = MessageBox.Show(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow, strB.ToString(), AppConfiguration.ApplicationName, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                ControllerStartServices.StartFailed(dlgResult);
            }

            /// <summary>
            /// Stores the state, forwards it, and, unless a system failure was seen, reacts to two
            /// states. Initialized syncs the station tasks with the VC and calls
            /// StartEaxSubscription under a wait cursor. Running logs the restart and, when
            /// m_externalRestartPerformed is true, runs PostRestartHandling with base frame
            /// checking. If that neither succeeds nor requests a restart, the start is undone with
            /// the system kept mapped.
            /// </summary>
            private void m_HelperEvents_HelperStateChanged(LgVCHelperState controllerState)
            {
                m_currentState = controllerState;

                if (InternalControllerStateChangeEvent != null)
                {
                    InternalControllerHelperStateChangeEvent(m_systemPath, controllerState);
                }
                if (m_systemFailure)
                {
                    return;
                }
                switch (controllerState)
                {
                    case LgVCHelperState.LgVCHelperStateInitialized:
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            UpdateTasksInStation(m_systemPath);
                            StartEaxSubscription();
                            Cursor.Current = Cursors.Default;
                            break;
                        }
                    case LgVCHelperState.LgVCHelperStateRunning:
                        {
                            //Log controller restarted - The information we have in the rest of the
                            //system shows the state running even if the controller is starting after
                            //an external restart
                            string status = string.Format(ControllerResource.CTRL_RESTARTED, Path.GetFileName(m_systemPath));
                            Logger.AddMessage(new LogMessage(status, "Controller", LogMessageSeverity.Information));

                            //Do the same stuff as after an internal restart, if we are waiting for an external restart to finish
                            if (m_externalRestartPerformed)
                            {
                                Cursor.Current = Cursors.WaitCursor;
                                Station station = Project.ActiveProject as Station;
                                LibraryLoadLogic libraryLoadLogic = new LibraryLoadLogic(m_systemPath);
                                RsIrc5Controller irc5Controller = GetControllerFromSystemPath(m_systemPath);
                                bool restarted = false;
                                bool advancedStartup = false;
                                bool success = PostRestartHandling(libraryLoadLogic, irc5Controller, null, true, station, ref advancedStartup, out restarted);

                                if (!restarted && !success)
                                {
                                    PostRestartHandlingCancelled(irc5Controller, true);
                                }
                                Cursor.Current = Cursors.Default;
                            }
                            break;
                        }
                }
            }

            /// <summary>
            /// Latches m_systemFailure before forwarding, so from then on the helper state handler
            /// stops its task and restart handling.
            /// </summary>
            private void m_HelperEvents_StateChanged(LgVCState vcState)
            {
                if (vcState == LgVCState.LgVCStateSystemFailure)
                {
                    m_systemFailure = true;
                }

                if (InternalControllerStateChangeEvent != null)
                {
                    InternalControllerStateChangeEvent(m_systemPath, vcState);
                }
            }

            /// <summary>
            /// Controller errors are logged as plain error entries prefixed with the system folder
            /// name.
            /// </summary>
            private void m_HelperEvents_ControllerError(string error)
            {
                string description = Path.GetFileName(m_systemPath) + ": " + error;
                Logger.AddMessage(
                    new LogMessage(description, "Controller", LogMessageSeverity.Error));
            }

            /// <summary>
            /// Event-log items become VirtualControllerLogMessage entries prefixed with the system
            /// folder name, keeping their HTML for the event-log dialog.
            /// </summary>
            private void m_HelperEvents_LogEvent(VCElogType elogType, string error, string htmlText)
            {
                string description = Path.GetFileName(m_systemPath) + ": " + error;
                Logger.AddMessage(new VirtualControllerLogMessage(description, htmlText, elogType));
            }
        }
    }
}
