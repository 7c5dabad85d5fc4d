/*
 * Takes two controller backups into sibling folders under one directory, then builds a merged
 * backup from them and restores it to the controller. CreateOriginalBackup fills the
 * ModifiedBackup folder and CreateResetBackup fills BackupReset. Both must exist before
 * MergeAndRestoreModifiedBackup runs: it copies a few whole files from the reset backup over the
 * modified one, merges MOC.cfg from the two, and restores the edited folder while holding motion
 * mastership. CleanUp removes the shared parent folder.
 */
namespace ValleTia.Controller.ReplaceRobot
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using ABB.Robotics.RobotStudio.Controllers.RemoteFileSystem;
    using ABB.Robotics.RobotStudio.Services.RobApi.DataTypes;

    using RobotStudio.API.Internal;
    using RobotStudio.Services.RobApi;

    internal class BackupMerger
    {
        private const string Syspar = "SYSPAR";
        private const string Moc = "MOC.cfg";
        private const string SystemXml = "system.xml";
        private const string Backinfo = "BACKINFO";
        private const string ControllerRsf = "controller.rsf";
        private const string Rw6SystemXml = "rw6system.xml";

        private readonly RobControllerConnection _conn;
        private readonly string _backupPathReset;
        private readonly string _modifiedBackupPath;

        public BackupMerger(RobControllerConnection conn, string backupDir)
        {
            this._conn = conn;
            // Both paths sit directly under backupDir, so a backupDir of C:\tmp\x gives
            // C:\tmp\x\BackupReset and C:\tmp\x\ModifiedBackup.
            this._backupPathReset = Path.Combine(backupDir, "BackupReset");
            this._modifiedBackupPath = Path.Combine(backupDir, "ModifiedBackup");
        }

        public async Task CreateOriginalBackup(CancellationToken ct)
        {
            await this._conn.GetRobServices().BackupAsync(this._modifiedBackupPath, ct);
        }

        public async Task CreateResetBackup(CancellationToken ct)
        {
            await this._conn.GetRobServices().BackupAsync(this._backupPathReset, ct);
        }

        public async Task MergeAndRestoreModifiedBackup(string mechUnitName)
        {
            // The restore must come last because it sends the folder as edited by the two steps
            // before it; ReplaceBackupFiles does not touch MOC.cfg, so MergeMoc still reads the
            // modified backup's own copy.
            this.ReplaceBackupFiles();
            this.MergeMoc(mechUnitName);
            await this.RestoreModifiedBackup();
        }

        public void CleanUp()
        {
            // GetDirectoryName of the modified path is backupDir itself, so both backups and
            // anything else in that folder are removed.
            FileServices.TryDeleteDirectory(Path.GetDirectoryName(this._modifiedBackupPath));
        }

        public async Task RestoreModifiedBackup()
        {
            await this._conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Motions, () => this._conn.GetRobServices().RestoreAsync(this._modifiedBackupPath), true);
        }

        private void ReplaceBackupFiles()
        {
            var originalSystemXml = Path.Combine(this._backupPathReset, SystemXml);
            var originalController = Path.Combine(this._backupPathReset, Backinfo, ControllerRsf);

            var modifiedSystemXml = Path.Combine(this._modifiedBackupPath, SystemXml);
            var modifiedController = Path.Combine(this._modifiedBackupPath, Backinfo, ControllerRsf);

            // Overwrite is enabled because the modified backup already has its own copies; a file
            // missing from the reset backup makes File.Copy throw and stops the merge before any
            // restore.
            File.Copy(originalSystemXml, modifiedSystemXml, true);
            File.Copy(originalController, modifiedController, true);

            // rw6system.xml is copied only when CheckVersion(7, 0, 0) returns false.
            if (!this._conn.CheckVersion(7, 0, 0))
            {
                var originalrw6SystemXml = Path.Combine(this._backupPathReset, Backinfo, Rw6SystemXml);
                var modifiedrw6SystemXml = Path.Combine(this._modifiedBackupPath, Backinfo, Rw6SystemXml);
                File.Copy(originalrw6SystemXml, modifiedrw6SystemXml, true);
            }
        }

        private void MergeMoc(string mechUnitName)
        {
            // The source text is the modified backup's MOC.cfg and the destination text is the
            // reset backup's; the merged result is written back over the modified copy only.
            var srcText = File.ReadAllText(Path.Combine(this._modifiedBackupPath, Syspar, Moc));
            var dstText = File.ReadAllText(Path.Combine(this._backupPathReset, Syspar, Moc));
            var srcParser = new CfgParser(srcText, false);
            var dstParser = new CfgParser(dstText, false);
            var srcParsed = srcParser.Parse();
            var dstParsed = dstParser.Parse();

            // Attributes of these five types are taken across, except that the base frame and
            // gravity attributes of mechUnitName are excluded.
            var replaceSettings = new ReplaceSettings("ROBOT", "ARM", "ARM_CHECK_POINT", "CFRIC_BLOCK", "SIS_EXTERNAL");
            var positionAttributes = new System.Collections.Generic.List<string> { "base_frame_pos_x", "base_frame_pos_y", "base_frame_pos_z", "base_frame_orient_u0", "base_frame_orient_u1", "base_frame_orient_u2", "base_frame_orient_u3", "gravity_alpha", "gravity_beta", "gamma_rotation" };
            replaceSettings.AddExclusion(mechUnitName, positionAttributes);

            srcParsed.ReplaceTypeAttributes(dstParsed, replaceSettings);

            var instancesToMerge = new[] { "ARM_LOAD", "ROBOT_SERIAL_NUMBER", "MOTOR_CALIB", "AXIS_CALIBRATION_JOINT", "FOOT_INTERFACE", "TOOL_INTERFACE", "ARM_CALIB", "JOINT_CALIB", "PARALLEL_ARM_CALIB" };
            srcParsed.ReplaceTypeInstances(dstParsed, instancesToMerge);

            // The reset backup's MOC.cfg is left unchanged; only the file that
            // RestoreModifiedBackup sends is rewritten.
            File.WriteAllText(Path.Combine(this._modifiedBackupPath, Syspar, Moc), srcParsed.Serialize());
        }
    }
}
