/*
 * Runs a whole robot replacement on a virtual controller under a cancellable progress dialog, and
 * can roll the station and system back afterwards. Replace backs up the controller, stops it,
 * takes revert snapshots of the system folder and station, and updates robot options. It then
 * swaps the mechanism through RobotMechanismReplacer, restarts in recovery mode, takes a reset
 * backup and merges and restores backups for the replaced mechanical unit. The controller is
 * renamed last when a new name is given. IsReplacing and two suspension flags on other services
 * hold for the duration and are cleared in finally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller.ReplaceRobot;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.ReplaceRobotOptions;

namespace ValleTia.Controller
{
    /// <summary>
    /// Class responsible for replacing a robot mechanism.
    /// </summary>
    public class RobotReplacer
    {
        private readonly RobotMechanismReplacer _robotMechanismReplacer;
        private readonly string _backupDirectory;
        private readonly BackupMerger _backupMerger;
        private readonly RsIrc5Controller _controller;

        /// <summary>
        /// Null until SetupReverter runs; Revert is reached only when canRevert is true, which is
        /// set after the reverter exists.
        /// </summary>
        private ReplaceRobotReverter _reverter;

        /// <summary>
        /// Indicates if a robot mechanism is currently replacing.
        /// </summary>
        [Browsable(false)]
        public static bool IsReplacing { get; private set; }

        /// <summary>
        /// Construct.
        /// </summary>
        public RobotReplacer(Mechanism oldRobot, string newRobotlibrary)
        {
            // The controller is the old robot's task's, or for a robot that no task programs, the
            // one whose mechanical unit it drives.
            _controller = ReplaceRobotCommands.GetController(oldRobot);
            _robotMechanismReplacer = new RobotMechanismReplacer(_controller, oldRobot, newRobotlibrary);
            // Temporary directory that BackupMerger uses for the backups it creates and merges.
            _backupDirectory = FileServices.GetTempDirectory();
            _backupMerger = new BackupMerger(_controller.GetControllerConnection(), _backupDirectory);
        }

        /// <summary>
        /// Replaces the old robot.
        /// </summary>
        public async Task Replace(RobControllerConnection conn, string newControllerName, IEnumerable<OptionInfo> newRobotFeatures)
        {
            var systemPath = _controller.SystemPath;
            // With system path C:\Systems\Ctrl1 and new name Ctrl2 this gives C:\Systems\Ctrl2; an
            // empty name keeps the current path.
            var newSystemPath = string.IsNullOrEmpty(newControllerName) ? systemPath : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(systemPath), newControllerName);
            var systemId = _controller.SystemId;

            ProgressDialog progressDialog = null;
            IsReplacing = true;

            var canRevert = false;
            // Each exit path of the try decides doRevert, and finally acts on it.
            var doRevert = false;

            // Both services stay suspended while the controller is stopped and restarted;
            // post-restart handling is switched back on before the merge step.
            StationVirtualControllerManager.SuspendPostRestartHandling = true;
            ControllerHelper.SuspendAutoReachProcessing = true;

            try
            {
                progressDialog = await ProgressDialog.ShowThreaded(UIEnvironment.MainWindow);

                progressDialog.SupportsProgress = true;
                progressDialog.SupportsCancel = true;

                var ct = progressDialog.CancellationToken;

                progressDialog.SetState(ControllerResource.ReplacingRobot);
                // Cancelling or failing here does not revert, since no revert snapshot exists yet.
                await _backupMerger.CreateOriginalBackup(ct);
                progressDialog.SetProgress(0.02);
                ct.ThrowIfCancellationRequested();

                // The controller is stopped before SetupReverter copies its system folder.
                await RobVcFactory.StopVCKindlyAndThenHard(systemId, true);

                SetupReverter(_controller, newSystemPath);
                progressDialog.SetProgress(0.04);
                // From this point on, cancellation or an exception leads to a revert.
                canRevert = true;
                ct.ThrowIfCancellationRequested();

                // The RobotWare version is read from the system folder and passed to the option
                // replacement; a warning is logged if a virtual license had to be added.
                var robotVersion = RobotStudio.Services.Systems.SystemHelper.GetSystemInfo(_controller.SystemPath).RobotWareVersion;
                var res = await RobotOptionReplacer.Replace(_controller.SystemPath, robotVersion, newRobotFeatures);
                if (res == RobotOptionReplacer.InfoMessage.AddedVirtualLicense)
                    Logger.AddMessage(ControllerResource.VirtualLicenseAdded, LogMessageSeverity.Warning);

                progressDialog.SetProgress(0.13);
                ct.ThrowIfCancellationRequested();

                // The station-side swap happens while the controller is stopped; the restart in
                // recovery mode follows it.
                await _robotMechanismReplacer.Replace();

                progressDialog.SetProgress(0.16);
                ct.ThrowIfCancellationRequested();

                await _controller.StartAsync(VirtualControllerRestartMode.Recovery);

                progressDialog.SetProgress(0.59);
                ct.ThrowIfCancellationRequested();

                await _backupMerger.CreateResetBackup(ct);

                progressDialog.SetProgress(0.74);
                ct.ThrowIfCancellationRequested();

                // Post-restart handling is re-enabled here, ahead of the merge and restore, rather
                // than only in finally.
                StationVirtualControllerManager.SuspendPostRestartHandling = false;
                // The backups are merged for the mechanical unit that the mechanism replacer
                // found.
                await _backupMerger.MergeAndRestoreModifiedBackup(_robotMechanismReplacer.MechUnit.Name);
                ct.ThrowIfCancellationRequested();

                progressDialog.SetProgress(0.85);

                if (!string.IsNullOrEmpty(newControllerName))
                {
                    await VcUtils.RenameController(_controller, newControllerName, ct);
                    ct.ThrowIfCancellationRequested();
                }

                // Backup files are cleaned up only on this path; paths that end in an exception
                // skip it.
                _backupMerger.CleanUp();

                progressDialog.SetProgress(1.0);

                // A controller left in system failure after the process is treated as failed, and
                // the user is asked whether to revert.
                if (conn.GetRetained().State.ControllerState == RobControllerState.SysFail)
                {
                    Logger.AddMessage(ControllerResource.ReplaceRobotFailed, LogMessageSeverity.Error);
                    // A revert happens only if the user answers Yes.
                    doRevert = PromptRevert();
                }
                else
                {
                    Logger.AddMessage(String.Format(ControllerResource.RobotReplacedDone, _robotMechanismReplacer.OldRobot.DisplayName, _robotMechanismReplacer.NewRobot.DisplayName), LogMessageSeverity.Information);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.AddMessage(ControllerResource.ReplaceRobotCancelled);
                // A revert on cancel happens only if the snapshot was already taken.
                doRevert = canRevert;
            }
            catch (Exception ex)
            {
                // With a snapshot available, the user is told that a revert follows; otherwise the
                // failure is only logged.
                ApplicationLogger.LogException(ex, false);

                if (canRevert)
                    ShellTaskDialog.ShowMessage(ControllerResource.ReplaceRobotReverting, ControllerResource.ReplaceRobotFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    Logger.AddMessage(ControllerResource.ReplaceRobotFailed, LogMessageSeverity.Error);

                doRevert = canRevert;
            }
            finally
            {
                ControllerHelper.SuspendAutoReachProcessing = false;
                StationVirtualControllerManager.SuspendPostRestartHandling = false;
                IsReplacing = false;
                progressDialog?.Close();

                // The undo history is cleared in every outcome, before any revert.
                Project.UndoContext.Clear();

                // The revert runs after the flags are cleared and the progress dialog is closed.
                if (doRevert)
                    await _reverter.Revert();

                // Once created, the revert snapshots are deleted whether or not they were used.
                _reverter?.CleanUp();
            }
        }

        private void SetupReverter(RsIrc5Controller ctrl, string newSystemPath)
        {
            _reverter = new ReplaceRobotReverter(ctrl, newSystemPath);
            _reverter.SetUpReverter();
        }


        private bool PromptRevert()
        {
            var message = ControllerResource.SYS_FAIL_REPLACE_ROBOT;

            // Returns true only for a Yes answer.
            return DialogResult.Yes == ShellTaskDialog.ShowMessage(message, ControllerResource.SysFail, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        }


        /// <summary>
        /// Keeps a copy of the controller's system folder and a saved copy of the station in
        /// temporary directories. On revert it puts both back at their original paths and reopens
        /// the station.
        /// </summary>
        private class ReplaceRobotReverter
        {
            private readonly string _revertSystemPath;
            private readonly string _revertStationFilePath;
            private readonly string _systemPath;

            private readonly string _vcCopyPath;
            private readonly string _stationCopyPath;

            public ReplaceRobotReverter(RsIrc5Controller ctrl, string renamedSystemPath)
            {
                // _systemPath is the possibly renamed system folder, which a revert deletes;
                // _revertSystemPath is the original folder, which receives the copy.
                _systemPath = renamedSystemPath;
                _revertSystemPath = ctrl.SystemPath;
                _revertStationFilePath = ctrl.ContainingProject.FileInfo.FullName;

                _vcCopyPath = FileServices.GetTempDirectory();
                // The station copy keeps its file name inside its own temporary directory, and
                // CleanUp deletes that whole directory.
                _stationCopyPath = System.IO.Path.Combine(FileServices.GetTempDirectory(), System.IO.Path.GetFileName(_revertStationFilePath));
            }

            /// <summary>
            /// Exceptions are logged and not rethrown, and the progress bar is removed in every
            /// case.
            /// </summary>
            internal async Task Revert()
            {
                ProgressPane.SetupProgressBar(string.Empty, true);

                try
                {
                    // The dirty flag is reset before the station is closed, and the station copy
                    // is restored after it is closed.
                    StationsHelper.ResetDirtyFlag(Station.ActiveStation);
                    await ApiServices.Gui.CloseStation(false);
                    // The replaced system folder is deleted before the snapshot is copied to the
                    // original path.
                    FileServices.TryDeleteDirectory(_systemPath);
                    FileServices.CopyDirectory(_vcCopyPath, _revertSystemPath, true);
                    FileServices.CopyFile(_stationCopyPath, _revertStationFilePath, true);
                    await ApiServices.Gui.OpenProject(_revertStationFilePath);
                }
                catch(Exception error)
                {
                    ApplicationLogger.LogException(error, false);
                }
                finally
                {
                    ProgressPane.RemoveProgressBar();
                }
            }

            /// <summary>
            /// Must run while the controller is stopped and before any change to its system;
            /// Replace calls it right after stopping the controller.
            /// </summary>
            internal void SetUpReverter()
            {
                FileServices.CopyDirectory(_revertSystemPath, _vcCopyPath, true);
                Project.ActiveProject.SaveCopyAs(_stationCopyPath);
            }

            internal void CleanUp()
            {
                FileServices.TryDeleteDirectory(_vcCopyPath);
                FileServices.TryDeleteDirectory(System.IO.Path.GetDirectoryName(_stationCopyPath));
            }
        }
    }
}
