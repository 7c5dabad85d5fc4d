using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Controller;
using RobotStudio.UI.Controller;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace ValleTia.Controller
{
    public class AddSystemCtrl : ListSystemsCtrl
    {
        private readonly System.Windows.Forms.RadioButton _radioImportLibs;
        private readonly System.Windows.Forms.RadioButton _radioStationLibs;
        private readonly System.Windows.Forms.CheckBox _checkSyncToStation;

        private readonly System.Collections.Generic.List<Mechanism> _unmappedMechs = new System.Collections.Generic.List<Mechanism>();

        public AddSystemCtrl()
            : base()
        {
            // Unmapped mechanisms should only be mapped to virtual controllers.
            var station = Station.ActiveStation;
            if (station != null)
            {
                // Mechanisms already bound to a task of an IRC5 controller are mapped and
                // excluded; only free ones can be reused.
                var mechs = from m in station.GraphicComponents.OfType<Mechanism>()
                            where (m.Task?.Parent as RsIrc5Controller) == null
                            select m;

                foreach (var mech in mechs)
                {
                    // Only serial kine, not tool data
                    if (mech.MechanismType == MechanismType.Robot ||
                        mech.MechanismType == MechanismType.ExternalAxis)
                        _unmappedMechs.Add(mech);
                }
            }

            this._radioImportLibs = new System.Windows.Forms.RadioButton
            {
                Text = ControllerResource.ImportNewLibs,
                Checked = true,
                AutoSize = true
            };
            this._radioStationLibs = new System.Windows.Forms.RadioButton
            {
                Text = ControllerResource.UseExistingLibs,
                Enabled = _unmappedMechs.Count > 0,
                AutoSize = true
            };
            this._checkSyncToStation = new System.Windows.Forms.CheckBox
            {
                Text = ControllerResource.SyncContentsToStation,
                Checked = true,
                AutoSize = true
            };
            // Radio buttons are maybe not the right control since it is used for several different packages.
            // The package can be the same but the mechanics can differ, which is why it is on this GUI.
            this.AddControls(new Control[] { _radioImportLibs, _radioStationLibs, _checkSyncToStation });

            this.CheckBoxIStart.CheckedChanged += new System.EventHandler(this.CheckBoxIStart_CheckedChanged);

            this.ApplyFunc = (new System.Func<Task>(this.AddSystem));
            this.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.Caption = ControllerResource.ADD_EXISTING_ROBOT_SYSTEM_TITLE;
        }

        private void CheckBoxIStart_CheckedChanged(object sender, EventArgs e)
        {
            // Starting the controller and syncing to the station exclude each other, so the sync
            // option is locked and cleared while IStart is checked.
            this._checkSyncToStation.Enabled = !this.CheckBoxIStart.Checked;
            if (this.CheckBoxIStart.Checked) // When a robot controller is started by a virtual controller you can not sync to station due to an internal controller state that prevents you from syncing.
            {
                this._checkSyncToStation.Checked = false;
            }
        }

        private async Task AddSystem()
        {
            RsIrc5Controller ctrl = null;
            try
            {
                if (!_radioStationLibs.Checked)
                {
                    // Clearing the list means StartNewController receives no station mechanisms to
                    // map, so the system's own libraries are imported instead.
                    _unmappedMechs.Clear(); // It shouldn't remain mapped if the user selects to import the mechanics from the selected system.
                }

                // ColdConfigured starts the controller at once; NotStarted only adds it to the
                // station.
                VirtualControllerRestartMode restartMode = this.IStart ?
                    VirtualControllerRestartMode.ColdConfigured : VirtualControllerRestartMode.NotStarted;

                ctrl = await StationVirtualControllerManager.StartNewController(this.SelectedSystem, restartMode, _unmappedMechs, true, null);
                // Syncing a controller in system failure would copy an incomplete state into the
                // station, so it is skipped.
                if (ctrl != null && this._checkSyncToStation.Checked && !VcUtils.IsControllerInSysFail(ctrl))
                {
                    await SynchHelper.SyncAll(ctrl, SyncDirection.SystemToStation);
                }
            }
            catch
            {
                // Something went wrong. Clean up.
                if (ctrl != null && ctrl.Parent != null)
                {
                    // Cleanup runs only when the controller was created and is still attached to a
                    // station; without a parent there is nothing to remove and the cast in
                    // TryCleanUp would fail.
                    await TryCleanUp(ctrl);
                }
                // Rethrow after cleanup so the caller still sees the original error rather than a
                // silent success.
                throw;
            }
        }

        private async Task TryCleanUp(RsIrc5Controller ctrl)
        {
            try
            {
                await ((Station)ctrl.Parent).Irc5Controllers.RemoveAsync(ctrl);
            }
            catch (Exception e)
            {
                // A failure here is logged and swallowed so it never replaces the exception
                // AddSystem is about to rethrow.
                ApplicationLogger.LogException(e);
                // Ignore cleanup error. We have another error to report back instead.
            }
        }
    }
}
