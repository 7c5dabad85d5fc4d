/*
 * Manages the virtual controllers that belong to the active station. It starts them when a station
 * becomes active, offers a manual start command for a selected controller that has no connection,
 * and maps controllers to the station after a start. Init must run first: it wires the event
 * handlers and callbacks and creates the semaphore that every StartLoadedController call waits on.
 * Each start path checks required media through CheckMedia, which may silently install packages or
 * report what is still missing. The shared static state is the last active station, the flags, and
 * a dictionary of caller-supplied mappers that StartNewController and RestartController fill only
 * while their start is awaited, so the mapping callback can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using static ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Systems;
using RobotStudio.UI.Controller.Commands;
using RobotStudio.UI.Controller;
using RobotStudio.UI.Packages;
using ABB.Robotics.RobotStudio.UI;

namespace ValleTia.Controller
{
    public static class StationVirtualControllerManager
    {
        /// <summary>
        /// Compared by reference in the project-changed handler, so repeated events for the same
        /// station do not start its controllers again.
        /// </summary>
        static Station _activeStation;
        /// <summary>
        /// Holds a mapper only while StartNewController or RestartController awaits StartAsync;
        /// ControllerService_MapController looks the controller up here and calls Reset instead of
        /// building a new mapper.
        /// </summary>
        static readonly Dictionary<RsIrc5Controller, StationVcMapper> _mappers = new Dictionary<RsIrc5Controller, StationVcMapper>();
        /// <summary>
        /// Null until Init runs; limits how many StartLoadedController calls run past WaitAsync at
        /// the same time.
        /// </summary>
        static SemaphoreSlim _startSemaphore;

        /// <summary>
        /// False only when the DontStartStationVCs app setting equals "true" ignoring case (so
        /// "TRUE" disables it); a missing or other value keeps auto-start on.
        /// </summary>
        static bool _autoStartStationVCs;

        public static void Init()
        {
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;

            ControllerService.MapControllerAsync = ControllerService_MapController;
            Logger.MessageActivated += Logger_LogMessageActivated;
            // Gives VcUtils a setter delegate so other code can switch post-restart mapping off
            // and on through it.
            VcUtils.SetSuspendPostRestartHandling = (value) => SuspendPostRestartHandling = value;

            VcManager.Init();

            // A missing or non-numeric setting leaves 0, which is out of range and becomes 6; "3"
            // gives 3 and "12" also becomes 6.
            _ = int.TryParse(ConfigurationManager.AppSettings["NumberOfVCsToStartInParallel"], out int maxVcsInParallel);
            if (maxVcsInParallel < 1 || maxVcsInParallel > 10)
                maxVcsInParallel = 6;

            _startSemaphore = new SemaphoreSlim(maxVcsInParallel);

            _autoStartStationVCs = !string.Equals(ConfigurationManager.AppSettings.Get("DontStartStationVCs"), "true", StringComparison.OrdinalIgnoreCase);

            // The controller context menu rebuilds its content on each opening, which lets
            // CtrlMenu_UpdateContent add or drop the start button for the current selection.
            var ctrlMenu = (CommandBarPopup)UIEnvironment.GetContextMenu(typeof(RsIrc5Controller).Name);
            ctrlMenu.UpdateContent += CtrlMenu_UpdateContent;

            var startCmd = CommandBarButton.FromID("ControllerStartVC");
            startCmd.UpdateCommandUI += startCmd_UpdateCommandUI;
            startCmd.ExecuteCommand += startCmd_ExecuteCommand;

            // The restart handler calls back into the overload that takes a
            // VirtualControllerReference.
            RestartHandler.DoStartStationController = StartLoadedController;
        }

        /// <summary>
        /// When true, loaded controllers start with ColdStart instead of Default.
        /// </summary>
        public static bool ResetLoadedControllers { get; set; }
        /// <summary>
        /// When true, the mapping callback skips PostRestartHandling, so every controller mapped
        /// meanwhile is marked NotMapped.
        /// </summary>
        public static bool SuspendPostRestartHandling { get; set; }

        private static void CtrlMenu_UpdateContent(object sender, EventArgs e)
        {
            var popup = (CommandBarPopup)sender;
            var ctrl = SelectedObjects.SingleSelectedObject as RsIrc5Controller;
            var startCmd = CommandBarButton.FromID("ControllerStartVC");

            // A controller with no connection is treated as not running; the start button is then
            // inserted just before the restart submenu, and the Contains check keeps it from being
            // added twice.
            if (ctrl != null && ctrl.GetControllerConnection() == null)
            {
                if (!popup.Controls.Contains(startCmd))
                {
                    int pos = popup.Controls.IndexOf(CommandBarPopup.FromID("MenuControllerRestart"));
                    popup.Controls.Insert(pos, startCmd);
                }
            }
            else if (popup.Controls.Contains(startCmd))
            {
                popup.Controls.Remove(startCmd);
            }
        }

        private static void startCmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            var ctrl = SelectedObjects.SingleSelectedObject as RsIrc5Controller;
            // Uses the same condition as the context menu, so the button is enabled only where it
            // is shown.
            e.Enabled = ctrl != null && ctrl.GetControllerConnection() == null;
        }

        private static void startCmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var ctrl = SelectedObjects.SingleSelectedObject as RsIrc5Controller;
            if (ctrl != null && ctrl.GetControllerConnection() == null)
            {
                // Handing the task to the command framework lets it track the async start; iStart
                // true forces a cold start.
                e.CompletionTask = StartLoadedController(ctrl, true);
            }
        }

        private static void Logger_LogMessageActivated(object sender, LogMessageActivatedEventArgs e)
        {
            // Only RAPID sync messages are taken over; setting Handled stops the default handling
            // for them.
            if (e.Message is RapidSyncLogMessage rapidMsg)
            {
                e.Handled = true;
                var form = new EventLogForm
                {
                    Text = rapidMsg.Text,
                    Owner = Form.ActiveForm,
                    FormBorderStyle = FormBorderStyle.Sizable,
                };
                // Width is widened to 900 while the height is kept; the HTML is set after Show.
                form.Size = new System.Drawing.Size(900, form.Size.Height);
                form.Show();
                form.SetHTML(rapidMsg.GetHTML());
            }
        }

        /// <summary>
        /// Being async void, nothing awaits this handler, so every exception is caught and logged
        /// here.
        /// </summary>
        private static async void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            try
            {
                var station = Station.ActiveStation;
                if (station == _activeStation)
                    return;

                _activeStation = station;

                // start all VCs in new station
                if (_autoStartStationVCs && _activeStation != null)
                {
                    // The array copy keeps a fixed list of controllers across the awaits below.
                    var validControllers = _activeStation.Irc5Controllers.ToArray();

                    // Starting controllers can mark the station dirty; if it was clean before, the
                    // flag is reset so only opening the station does not look like an edit.
                    bool oldIsDirtyState = _activeStation.IsDirty;

                    // All starts are launched together but each waits on the semaphore;
                    // connections are synchronized afterwards and only for controllers that
                    // reached Started.
                    await Task.WhenAll(validControllers.Select(c => StartLoadedController(c, false)));

                    await Task.WhenAll(validControllers.Where(c => c.SystemState == SystemState.Started)
                                                       .Select(c => ControllerService.SynchronizeConnections(c)));

                    if (_activeStation.IsDirty && !oldIsDirtyState)
                    {
                        StationsHelper.ResetDirtyFlag(_activeStation);
                    }
                }

                // With no active station, station-owned references, such as those
                // AddUnstartedController adds for missing media, are dropped from the controller
                // list.
                if (_activeStation == null)
                {
                    var toRemove = ControllerManager.VirtualControllerReferences
                                                    .Where(vc => vc.IsStationController)
                                                    .ToArray();

                    foreach (var vc in toRemove)
                    {
                        ControllerManager.VirtualControllerReferences.Remove(vc);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Resolves the reference to a controller in the active station by case-insensitive system
        /// path; with no station or no match nothing is started.
        /// </summary>
        private static async Task StartLoadedController(VirtualControllerReference vcRef, bool iStart)
        {
            var ctrl = ABB.Robotics.RobotStudio.Stations.Station.ActiveStation?.Irc5Controllers.FirstOrDefault(c => string.Equals(c.SystemPath, vcRef.SystemPath, StringComparison.OrdinalIgnoreCase));
            if (ctrl != null)
            {
                await StartLoadedController(ctrl, false, iStart);
            }
        }

        /// <summary>
        /// Order matters: wait for a slot, repair the system path, restore from backup, ask the
        /// user, check media, then start.
        /// </summary>
        private static async Task StartLoadedController(RsIrc5Controller ctrl, bool syncConnections, bool iStart = false)
        {
            try
            {
                await _startSemaphore.WaitAsync();

                ProjectFormat format = ctrl.ContainingProject.Format;

                // With a solution folder, e.g. an Rsx project with system "MySys" uses
                // ControllerData\MySys as the backup folder, any other format LegacyBackups\MySys.
                string originalBackupFolder = null;
                // if controller is created from RobApi backup
                if (!string.IsNullOrEmpty(Solution.ActiveSolutionFolder))
                {
                    string systemName = Path.GetFileName(ctrl.SystemPath);
                    originalBackupFolder = Path.Combine(Solution.ActiveSolutionFolder, format == ProjectFormat.Rsx
                                                             ? SolutionFolders.ControllerData 
                                                             : SolutionFolders.LegacyBackups, systemName);

                    // A missing stored path is pointed at VirtualControllers under the solution
                    // without checking that folder; the Directory.Exists tests below decide what
                    // happens next.
                    if (!Directory.Exists(ctrl.SystemPath))
                    {
                        // check in the default location
                        var defaultPath = Path.Combine(Solution.ActiveSolutionFolder, SolutionFolders.VirtualControllers, systemName);

                        ControllerHelper.SetSystemPath(ctrl, defaultPath);
                    }
                }

                // Check possible changes in system in folder
                if (format == ProjectFormat.Rsx && !string.IsNullOrEmpty(originalBackupFolder) && Directory.Exists(originalBackupFolder))
                {
                    // The station is locked while the controller is recreated or restored from its
                    // backup folder, without asking the user.
                    using (StationOperation.Lock())
                    {
                        await VcProjectHelper.RecreateOrRestoreProjectControllerIfNeeded(ctrl.SystemPath, originalBackupFolder, askUserIfNeeded: false);
                    }
                }

                // Ask user to locate the VC if not possible to start
                if (!Directory.Exists(ctrl.SystemPath))
                {
                    // If the user declines or cancels the picker, the path stays as it was and the
                    // else branch below runs.
                    var res = ShellTaskDialog.ShowQuestionYesNo(string.Format(ControllerResource.CANT_FIND_SYSTEM_AT_LOCATION_PLEASE_INDICATE_THE_NEW_DIRECTORY, ctrl.SystemPath));
                    if (res == DialogResult.Yes)
                    {
                        using (var ctrlSelect = new ListSystemsCtrl())
                        {
                            ctrlSelect.Caption = string.Format(ControllerResource.LocateSystem, Path.GetFileName(ctrl.SystemPath));
                            ctrlSelect.HideOptions();
                            ctrlSelect.Padding = new Padding(8);
                            if (ValleTia.GUISupport.DialogBox.Show(ctrlSelect) == DialogResult.OK)
                            {
                                ControllerHelper.SetSystemPath(ctrl, ctrlSelect.SelectedSystem);
                            }
                        }
                    }
                }

                if (Directory.Exists(ctrl.SystemPath))
                {
                    // Missing media leaves the controller unstarted and records it as a reference
                    // carrying the missing-media text.
                    var (success, missingMedia) = await CheckMedia(ctrl.SystemPath);

                    if (!success)
                    {
                        AddUnstartedController(ctrl, missingMedia);
                        return;
                    }

                    // E.g. ResetLoadedControllers false with iStart true gives ColdStart; both
                    // false gives Default.
                    VirtualControllerRestartMode mode = (ResetLoadedControllers || iStart) ? VirtualControllerRestartMode.ColdStart : VirtualControllerRestartMode.Default;
                    await ctrl.StartAsync(mode, null, syncConnections: syncConnections);
                }
                else
                {
                    // if moving controller to disk was interupted it can reside in 
                    // RsTempController next to .rsstn
                    StationsHelper.MoveControllerDataToStation(ctrl.ContainingProject as ABB.Robotics.RobotStudio.Stations.Station, ctrl);
                }
            }
            catch (Exception ex)
            {
                // Reports the failure and sets the controller back to Initialized.
                HandleVcStartException(ctrl, ex);
            }
            finally
            {
                // Released in finally so a failed or skipped start does not keep its slot.
                _startSemaphore.Release();
            }
        }

        private static void AddUnstartedController(RsIrc5Controller ctrl, string missingMedia)
        {
            // The case-insensitive path check keeps one reference per system.
            if (!ControllerManager.VirtualControllerReferences.Any(v => string.Equals(v.SystemPath, ctrl.SystemPath, StringComparison.OrdinalIgnoreCase)))
            {
                ControllerManager.VirtualControllerReferences.Add(new VirtualControllerReference(ctrl.SystemPath, missingMedia)
                {
                    IsStationController = true
                });
            }
        }

        /// <summary>
        /// Installed as ControllerService.MapControllerAsync; a mapper built here for an
        /// unregistered controller is used for this call only and not stored.
        /// </summary>
        private static async Task ControllerService_MapController(MapControllerArgs args)
        {
            var ctrl = args.Ctrl;
            var configData = VcManager.GetConfigData(ctrl);

            StationVcMapper mapper;
            if (_mappers.TryGetValue(ctrl, out mapper))
                mapper.Reset(ctrl, configData);
            else
                mapper = new StationVcMapper(ctrl, configData);

            await mapper.UpdateTasksInStation();

            // The mechanisms are copied to an array, or left null when none are given.
            var mechs = args.Mechs == null ? null : args.Mechs.ToArray();

            bool mapped = false;
            if (!SuspendPostRestartHandling)
            {
                mapped = await mapper.PostRestartHandling(mechs, args.CheckBaseFrame, Station.ActiveStation, args.IgnoreLibraryCheck);
            }

            args.RestartNeeded = mapper.NeedRestart;

            // Mapped only when PostRestartHandling ran and returned true.
            var state = mapped ? ControllerMappingState.Mapped : ControllerMappingState.NotMapped;
            args.Ctrl.SetMappingState(state);
        }

        /// <summary>
        /// Returns null when no station is active, the system is already in use, media is missing,
        /// or the start throws; the controller is added to the station before the start, so a
        /// failed start still leaves it there in the Initialized state.
        /// </summary>
        public static async Task<RsIrc5Controller> StartNewController(string systemPath, VirtualControllerRestartMode restartMode, IEnumerable<Mechanism> mechanismsToMap, bool checkBaseFrame,
                                                                      StationVcMapper mapper = null)
        {
            var station = Station.ActiveStation;
            if (station == null)
                return null;

            var controller = VcUtils.GetControllerFromSystemPath(systemPath);
            if (controller != null)
            {
                Logger.AddMessage(new LogMessage(ControllerResource.SYSTEM_IN_USE, LogMessageSeverity.Error));
                ShellTaskDialog.ShowErrorMessage(ControllerResource.SYSTEM_IN_USE);
                return null;
            }

            var (success, missingMedia) = await CheckMedia(systemPath);
            if (!success)
                return null;
            controller = new RsIrc5Controller(systemPath);
            station.Irc5Controllers.Add(controller);

            // Registered before StartAsync so the mapping callback during the start finds this
            // mapper; the finally block removes it whatever the outcome.
            if (mapper != null)
            {
                _mappers[controller] = mapper;
            }

            try
            {
                await controller.StartAsync(restartMode, mechanismsToMap, checkBaseFrame);
                // A controller that starts in guard stop is still returned, but the user is
                // warned.
                if(controller.GetControllerConnection().GetRetained().State.ControllerState == RobControllerState.GuardStop)
                    ShellTaskDialog.ShowMessage(ControllerResource.SYS_FAIL_INFO, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return controller;
            }
            catch (Exception ex)
            {
                HandleVcStartException(controller, ex);
                return null;
            }
            finally
            {
                if (mapper != null)
                {
                    _mappers.Remove(controller);
                }
            }
        }

        /// <summary>
        /// Uses the same mapper registration as StartNewController and returns false when the start
        /// throws.
        /// </summary>
        public static async Task<bool> RestartController(RsIrc5Controller ctrl, VirtualControllerRestartMode restartMode, IEnumerable<Mechanism> mechanismsToMap, bool checkBaseFrame,
                                                         StationVcMapper mapper = null)
        {
            if (mapper != null)
            {
                _mappers[ctrl] = mapper;
            }

            try
            {
                await ctrl.StartAsync(restartMode, mechanismsToMap, checkBaseFrame);
                return true;
            }
            catch (Exception ex)
            {
                HandleVcStartException(ctrl, ex);
                return false;
            }
            finally
            {
                if (mapper != null)
                {
                    _mappers.Remove(ctrl);
                }
            }
        }

        /// <summary>
        /// The message depends on how far the start got, e.g. a controller still in Starting gets
        /// the connect error; afterwards its state is forced to Initialized.
        /// </summary>
        private static void HandleVcStartException(RsIrc5Controller ctrl, Exception ex)
        {
            string message;
            switch (ctrl.SystemState)
            {
                case SystemState.Initialized:
                    message = ControllerResource.VC_INIT_ERROR;
                    break;
                case SystemState.NotStarted:
                    message = ControllerResource.VC_START_ERROR;
                    break;
                case SystemState.Starting:
                    message = ControllerResource.VC_CONNECT_ERROR;
                    break;
                default:
                    message = ControllerResource.VC_ERROR;
                    break;

            }

            ControllerCommandHelper.HandleVcStartException(ctrl.SystemPath, message, ex);
            ctrl.SetSystemState(SystemState.Initialized);
        }

        /// <summary>
        /// Looks up install packages for each missing product, by distribution title and version
        /// when there is one or otherwise by component id and version, installs those found, then
        /// checks the media again.
        /// </summary>
        private static async Task<(bool Success, string MissingMedia)> CheckMedia(string systemPath)
        {
            var missingMedia = await SystemHelper.EnsureUsedMedia(systemPath);
            // Total list of all packages to install
            if (missingMedia.Any())
            {
                // First list if all packages connected to media of controller or options
                var packages = new List<InstallablePackageVersion>();
                foreach (var product in missingMedia.Select(m => m.Product).Where(p => p != null))
                {
                    InstallablePackageVersion pkg;
                    if (product.DistTitle != null)
                        pkg = await RobotStudioServicesPackages.FindPackageByTitle(product.DistTitle, product.DistVersion);
                    else
                        pkg = await RobotStudioServicesPackages.FindPackageForComponent(new PackageComponentInfo() { Id = product.Id, Version = product.Version });

                    if (pkg != null)
                        packages.Add(pkg);
                }

                // Group all valid packages by product id and select the "last" version (remote service returns with highest version first)
                packages = packages.GroupBy(p => p.PackageId.Name)
                                   .Select(g => g.OrderBy(p => p.PackageId.Version).Last())
                                   .ToList();

                if (packages.Any())
                {
                    PackageUI.ModalInstallPackages(packages, silentInstall: true);
                    // The list is rebuilt from disk after installing, so only media still missing
                    // is reported.
                    missingMedia = SystemHelper.GetMissingMedia(systemPath).ToArray();
                }
            }

            if (missingMedia.Any())
            {
                var info = SystemHelper.GetSystemInfo(systemPath);
                var name = Path.GetFileName(systemPath);
                // The hint names the tool for the RobotWare version, e.g. major 7 or above gives
                // InstallationEditor, 6 gives ToolsInstallationManager, and older versions
                // ToolsSystemBuilder.
                var configToolText = info.RobotWareVersion.Major >= 7 ? CommandBarButton.FromID("InstallationEditor").Caption
                                        : info.RobotWareVersion.Major == 6 ? CommandBarButton.FromID("ToolsInstallationManager").Caption
                                        : CommandBarButton.FromID("ToolsSystemBuilder").Caption;
                string missingMediaText = ControllerCommandHelper.GetMissingMediaText(systemPath, missingMedia);
                ShellTaskDialog.ShowErrorMessage(string.Format(ControllerResource.MissingComponentsMsg, name, configToolText) + Environment.NewLine + missingMediaText);
                // The returned text is what AddUnstartedController stores on the reference.
                return (false, missingMediaText);
            }

            return (true, null);
        }
    }
}
