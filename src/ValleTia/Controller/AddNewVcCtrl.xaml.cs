/*
 * Adds a new virtual controller to the active station through a WPF user control. The user chooses
 * either to import (the default) or to attach existing mechanisms that have no IRC5 controller
 * yet. Input validity comes from the embedded createVcCtrl and is re-raised here. ApplyAsync
 * creates the controller, starts it with the chosen mechanisms and can add a main module.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.UI.Controller;
using RobotStudio.Services.Systems;

namespace ValleTia.Controller
{
    public partial class AddNewVcCtrl : UserControl, IIsInputOk, INotifyPropertyChanged
    {
        public AddNewVcCtrl()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            radioButtonImport.IsChecked = true;
            // The existing-mechanisms option is enabled only if at least one unmapped robot or
            // external axis is present.
            radioButtonExisting.IsEnabled = UnmappedMechanisms().Any();
            createVcCtrl.Init();
            // With no active solution the location model gets null; otherwise it gets the
            // solution's virtual controllers folder.
            createVcCtrl.LocationModel.Init(string.IsNullOrEmpty(Solution.ActiveSolutionFolder) ? null : Path.Combine(Solution.ActiveSolutionFolder, SolutionFolders.VirtualControllers));
        }

        public bool IsInputOk
        {
            get
            {
                return createVcCtrl.IsInputOk;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void createVcCtrl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsInputOk changes are forwarded, so the host can re-check validity; other
            // property changes are dropped.
            if (e.PropertyName == "IsInputOk")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsInputOk"));
            }
        }

        private IEnumerable<Mechanism> UnmappedMechanisms()
        {
            Station station = Station.ActiveStation;
            foreach (GraphicComponent gc in station.GraphicComponents)
            {
                Mechanism mc = gc as Mechanism;
                if (mc != null)
                {
                    // A mechanism counts as unmapped when it has no task or when its task's parent
                    // is not an RsIrc5Controller.
                    if (mc.Task?.Parent as RsIrc5Controller == null)
                    {
                        if (mc.MechanismType == MechanismType.Robot || mc.MechanismType == MechanismType.ExternalAxis)
                        {
                            yield return mc;
                        }
                    }
                }
            }
        }

        public virtual async Task ApplyAsync()
        {
            try
            {
                ProgressPane.SetupProgressBar(ControllerResource.ADD_NEW_ROBOT_SYSTEM_TITLE, true);

                List<Mechanism> mechs = new List<Mechanism>();
                // With the import option the list stays empty, so the controller starts without
                // mechanisms.
                if (radioButtonExisting.IsChecked == true)
                {
                    mechs.AddRange(UnmappedMechanisms());
                }

                string controllerPath;
                // The station lock covers only controller creation and is released before the
                // controller starts.
                using (StationOperation.Lock(false))
                {
                    controllerPath = await createVcCtrl.CreateController();
                }

                // A null path means no controller was created, so nothing is started.
                if (controllerPath != null)
                {
                    RsIrc5Controller controller = await StationVirtualControllerManager.StartNewController(controllerPath, VirtualControllerRestartMode.Reset, mechs, true, null);

                    if (controller != null && createVcCtrl.IsTemplateChecked)
                    {
                        await SystemHelper.AddMainModule(controller.GetControllerConnection());
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers never see a failure.
                ApplicationLogger.LogException(ex);
            }
            finally
            {
                // Runs on every path, including cancellation, so the progress bar is always
                // removed.
                ProgressPane.RemoveProgressBar();
            }
        }
    }
}
