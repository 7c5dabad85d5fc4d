/*
 * Removes a virtual controller system from the active station after asking the user whether to
 * keep its data. Cancel stops the removal. Otherwise the controller's mechanisms are taken out of
 * the station first. A Yes answer then moves every RAPID task into the station, while No only
 * detaches any attached work objects. Last, the controller is removed from the station manager,
 * and the selection and undo history are cleared.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.AttachmentManager;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ValleTia.Controller
{
    public static class ControllerCommandsServices
    {

        static void DetachRapidData(RsIrc5Controller ctrl)
        {
            if (ctrl == null)
                return;
            // Each task of the controller gets the same work-object detach pass. Tasks with no
            // work-object declarations return early in DetachWorkObjects.
            foreach (RsTask task in ctrl.Tasks)
            {
                DetachWorkObjects(task);
            }
        }

        static void DetachWorkObjects(RsTask task)
        {
            if (task == null)
                return;
            RsDataDeclaration[] dataDecs = task.FindDataDeclarationsByType(typeof(RsWorkObject));
            if (dataDecs.Length == 0)
                return;
            foreach (RsDataDeclaration dataDec in dataDecs)
            {
                // The cast relies on FindDataDeclarationsByType having returned only work-object
                // declarations.
                RsWorkObject wobj = (RsWorkObject)dataDec;
                // Only work objects that are currently attached are detached, so unattached ones
                // are left untouched.
                if (AttachHandler.IsAttached(wobj))
                    DetachHandler.DoDetach(wobj);
            }
        }

        static void MoveTasksFromControllerToStation(RsIrc5Controller ctrl)
        {
            // Without an active Station there is nowhere to move the tasks to, so nothing happens.
            Station station = Project.ActiveProject as Station;
            if (station == null)
                return;
            try
            {
                // ToArray takes a snapshot, so removing tasks from the controller does not change
                // the sequence being enumerated.
                foreach (RsTask rsTask in ctrl.Tasks.ToArray())
                {
                    ControllerHelper.RemoveTaskFromController( rsTask);
                    ControllerHelper.AddTaskToStation(station, rsTask);
                }
            }
            catch (System.Exception e)
            {
                // A failure stops moving any further tasks, but it is only logged. RemoveSystem
                // still goes on to remove the controller.
                ApplicationLogger.LogException("MoveTasksFromControllerToStation", e, false);
            }
        }

        static DialogResult SaveAllDataBeforeRemovingSystemQuestion()
        {
            string msg = ControllerResource.KEEP_DATA_QUESTION;
            return MessageBox.Show(msg, AppConfiguration.ApplicationName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        static void RemoveMechanisms(RsIrc5Controller ctrl)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
                return;
            if (ctrl == null)
                return;
            foreach (RsMechanicalUnit unit in ctrl.MechanicalUnits)
            {
                RemoveMechanismFromStation(unit.Mechanism);
            }
        }

        internal static void RemoveSystem(RsIrc5Controller ctrl)
        {
            if (ctrl == null)
                return;
            // Yes keeps the data by moving tasks into the station, No discards it, and Cancel
            // aborts before anything is changed.
            DialogResult dlgResult = SaveAllDataBeforeRemovingSystemQuestion();
            if (dlgResult == DialogResult.Cancel)
                return;
            // Mechanisms are removed in both the Yes and No branches, before the RAPID data is
            // handled.
            RemoveMechanisms(ctrl);
            if (dlgResult == DialogResult.Yes)
            {
                MoveTasksFromControllerToStation(ctrl);
            }
            else
                DetachRapidData(ctrl);
            StationVCManager.RemoveControllerFromStation(ctrl);
            Project.ActiveProject.Selection.Clear();
            Project.UndoContext.Clear();
        }

        public static  void RemoveMechanismFromStation(Mechanism mechToRemove)
        {
            Station station = Project.ActiveProject as Station;
            if (station == null)
                return;
            // Only mechanisms that are direct children of the station are removed. A null
            // mechanism or one nested under another component is ignored.
            if (mechToRemove == null || mechToRemove.Parent != station)
                return;
            AttachmentSupport.DetachFirstLevelChilds(mechToRemove);
            
            station.GraphicComponents.Remove(mechToRemove);
        }

    }
}
