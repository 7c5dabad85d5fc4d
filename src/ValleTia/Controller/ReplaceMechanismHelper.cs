/*
 * Swaps the mechanism of a controller's mechanical unit for a new one within a single undo step.
 * ReplaceRobot adds the new mechanism to the station and detaches everything from the old one,
 * keeping the objects that were attached to its flanges. It then changes the mechanism in the
 * mechanical unit, positions or attaches the new mechanism, reattaches the kept objects to it, and
 * removes the old mechanism last. An exception rolls back the undo step and is logged rather than
 * rethrown.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using static ABB.Robotics.RobotStudio.Project;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.AttachmentManager;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using System.Linq;

namespace ValleTia.Controller {
    internal static class ReplaceMechanismHelper {
        public static async System.Threading.Tasks.Task ReplaceRobot(RsIrc5Controller ctrl, RsMechanicalUnit mechUnit, Mechanism oldMech, Mechanism newMech) {
            Station stn = Station.ActiveStation;

            UndoContext.BeginUndoStep("Replace Mechanism");
            try {
                stn.GraphicComponents.Add(newMech);
                string[] manipMechUnits = new[] { mechUnit.Name };
                // This is read before the mechanism change; if present, it names the unit that
                // moves this unit's base frame, and it decides below whether the new mechanism is
                // attached to that unit or placed from a calculated position.
                string baseFrameMovedBy = mechUnit.GetBaseFrameMovedBy()?.Name;
                // The result is materialized here, so all detaching is done before the new
                // mechanism is set up.
                var attachedObjs = DeleteAttachments(oldMech).ToList();
                await ApiServices.Controller.ChangeMechanismInMechanicalUnits(ctrl, newMech, manipMechUnits);
                if (!string.IsNullOrEmpty(baseFrameMovedBy)) {
                    AttachMechanism(ctrl, newMech, baseFrameMovedBy);
                }
                else {
                    var mechUnitPos = RobotStudio.Services.Controller.VcManager.CalculateMechanismPosition(ctrl, manipMechUnits);
                    // Without a base-frame mover, the new mechanism's transform is its task frame
                    // multiplied by the position calculated for the mechanical unit.
                    newMech.Transform.Matrix = newMech.Task.Frame * mechUnitPos;
                }
                AttachObjects(attachedObjs, newMech);
                foreach (RsTask task in ctrl.Tasks) {
                    foreach (RsToolData toolData in task.DataDeclarations.OfType<RsToolData>()) {
                        GfxEvents.NotifyChange(toolData, GfxChange.Changed, null);
                    }
                }
                // The old mechanism is removed only after it and its children have been detached
                // and the new mechanism is in place.
                stn.GraphicComponents.Remove(oldMech);
                Logger.AddMessage(new LogMessage(ValleTia.Controller.ControllerResource.LIB_CHANGED));
            }
            catch (System.Exception ex) {
                // EndUndoStep in the finally block still runs after this rollback, so the undo
                // step is closed on both success and failure.
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                ApplicationLogger.LogException(ValleTia.Controller.ControllerResource.LIB_CHANGE_FAILED, ex);
            }
            finally {
                UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Detaches all objects attached to the mechanism, and the mechanism itself.
        /// Returns the objects that were attached to one of the mechanism's flanges.
        /// </summary>
        static System.Collections.Generic.IEnumerable<ProjectObject> DeleteAttachments(Mechanism mech) {
            var prjObjs = AttachmentHelper.GetAttachedChildren(mech, false);
            foreach (var prjObj in prjObjs.OfType<ProjectObject>()) {
                ProjectObject attParent = AttachmentHelper.GetAttachmentParent(prjObj);
                if ((attParent != null) && mech.GetFlanges().Any(f => f.Link == attParent)) {
                    yield return prjObj; //Save it for later use
                }
                // Every attached child is detached, whether or not it was yielded; because this is
                // an iterator, the detach of a yielded object runs only when the caller asks for
                // the next item.
                DetachHandler.DoDetach(prjObj, true);
            }
            // The mechanism itself is detached only once enumeration reaches the end.
            DetachHandler.DoDetach(mech, true);
        }

        static void AttachObjects(System.Collections.Generic.IEnumerable<ProjectObject> objs, Mechanism mech) {
            foreach (var prjObj in objs) {
                object[] sources = new[] { prjObj };
                // Objects that cannot be attached to the new mechanism are skipped and stay
                // detached, with no message.
                if (AttachHandler.CanAttach(sources, mech)) {
                    AttachHandler.DoAttach(sources, mech, true);
                }
            }
        }

        static void AttachMechanism(RsIrc5Controller ctrl, Mechanism mech, string mechunit) {
            var mUnit = ctrl.MechanicalUnits[mechunit];
            // An unknown unit name, or a unit without a mechanism, leaves the new mechanism
            // unattached without an error.
            if ((mUnit != null) && (mUnit.Mechanism != null)) {
                object[] sources = new object[] { mech };
                if (AttachHandler.CanAttach(sources, mUnit.Mechanism)) {
                    AttachHandler.DoAttach(sources, mUnit.Mechanism, true);
                }
            }
        }
    }
}
