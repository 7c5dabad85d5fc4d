/*
 * Swaps one robot mechanism in a station for another imported from a library file, keeping its
 * world placement, the parts mounted on its flange and the task's active tool and work object.
 * Replace finds the robot-type mechanical unit driven by the old robot and records the active work
 * object and tool by name. It then detaches the old robot's attached children, remembering those
 * on its mounting flange, and imports the new mechanism at the old global matrix. Next it points
 * the mechanical unit at the new mechanism, reattaches everything, removes the old robot and
 * restores the task selection. MechUnit and NewRobot are only set by Replace, so callers read them
 * after it completes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.AttachmentManager;
using ValleTia.StationLogic;
using ABB.Robotics.Math;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using AttachmentHelper = RobotStudio.API.Internal.AttachmentHelper;

namespace ValleTia.Controller
{
    /// <summary>
    /// Responsible for replacing a robot with another robot.
    /// </summary>
    internal class RobotMechanismReplacer
    {
        /// <summary>
        /// Controller whose mechanical units are searched for the old robot and re-pointed to the
        /// new one.
        /// </summary>
        private readonly RsIrc5Controller _controller;
        private readonly string _newRobotLibraryPath;

        /// <summary>
        /// The old mechanical unit.
        /// </summary>
        public RsMechanicalUnit MechUnit { get; private set; }

        /// <summary>
        /// The old robot.
        /// </summary>
        public Mechanism OldRobot { get; private set; }
        /// <summary>
        /// The new robot.
        /// </summary>
        public Mechanism NewRobot { get; private set; }

        /// <summary>
        /// Constructs the RobotMechanismReplacer.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="oldRobot">The robot that's going to be replaced.</param>
        /// <param name="newRobotLibraryPath">The path to the robot library containing the robot
        /// that will be replacing the old robot.</param>
        public RobotMechanismReplacer(RsIrc5Controller controller, Mechanism oldRobot, string newRobotLibraryPath)
        {
            _controller = controller;
            OldRobot = oldRobot;
            _newRobotLibraryPath = newRobotLibraryPath;
        }

        /// <summary>
        /// Replaces #OldRobot with #NewRobot.
        /// </summary>
        public async Task Replace()
        {
            // Takes the first mechanical unit of type Robot that is driven by the old robot; the
            // later steps read its name, so Replace needs such a unit to exist.
            MechUnit = _controller.FindMechanicalUnitsByMechanism(OldRobot)
                .FirstOrDefault(m => m.MechanicalUnitType == MechanicalUnitType.Robot);


            var stn = OldRobot.ContainingProject as Station;
            var task = stn.ActiveTask;
            // The active work object and tool are kept as name plus module name, and at the end of
            // Replace these are used to look the declarations up again in the task.
            var activeWobjName = task.ActiveWorkObject.Name;
            var activeWobjModuleName = task.ActiveWorkObject.ModuleName;
            var activeToolName = task.ActiveTool.Name;
            var activeToolModuleName = task.ActiveTool.ModuleName;

            // Make sure that deletion of the old robot is in default task.
            stn.ActiveTask = stn.DefaultTask;

            // Captured before the old robot is detached and removed, then applied to the new
            // robot, so both have the same world pose.
            var oldRobotMatrix = OldRobot.Transform.GlobalMatrix;
            var attachments = DeleteAttachments(OldRobot);

            NewRobot = await ImportNewMechanism(_newRobotLibraryPath);
            NewRobot.Transform.GlobalMatrix = oldRobotMatrix;

            // Rebinds the unit found above, by its name, to the newly imported mechanism.
            VcManager.ChangeMechanismInMechUnits(_controller, NewRobot, new[] { MechUnit.Name });

            // When another mechanical unit moves this unit's base frame, its name is used to
            // attach the new robot to that unit's mechanism; an empty or missing name skips the
            // step.
            var baseFrame = MechUnit.GetBaseFrameMovedBy()?.Name;
            if (!string.IsNullOrEmpty(baseFrame))
                AttachMechanism(_controller, NewRobot, baseFrame);

            AttachToRobot(NewRobot, attachments);

            // The old robot is removed only after the new one is wired up, and then the task that
            // was active on entry is made active again.
            stn.GraphicComponents.Remove(OldRobot);
            stn.ActiveTask = task;
            stn.ActiveTask.ActiveWorkObject = (RsWorkObject)task.FindDataDeclarationFromModuleScope(activeWobjName, activeWobjModuleName);
            stn.ActiveTask.ActiveTool = (RsToolData)task.FindDataDeclarationFromModuleScope(activeToolName, activeToolModuleName);
        }

        /// <summary>
        /// Imports the single library file and returns the first Mechanism among the imported
        /// components, or null if the import yields none.
        /// </summary>
        private static async Task<Mechanism> ImportNewMechanism(string robotPath)
        {
            return (await ComponentServices.ImportComponents(new List<string> { robotPath }))
                .OfType<Mechanism>()
                .FirstOrDefault();
        }

        /// <summary>
        /// Each attached child is detached, and so is the mechanism itself at the end. A child is
        /// recorded only if its attachment parent is the link of flange 0. The record holds the
        /// child, its offset relative to that flange and its restore motion control. Example: with
        /// an identity flange offset, the stored offset equals the station attachment's offset.
        /// </summary>
        private static IEnumerable<(ProjectObject, Matrix4, PhysicsMotionControl)> DeleteAttachments(Mechanism mech)
        {
            var attachments = new List<(ProjectObject, Matrix4, PhysicsMotionControl)>();
            var attachedComponents = AttachmentHelper.GetAttachedChildren(mech, false);
            foreach (var attachmentChild in attachedComponents)
            {
                var parent = AttachmentHelper.GetAttachmentParent(attachmentChild);
                if (parent != null)
                {
                    var mountingFlange = mech.GetFlange(0);
                    if (mountingFlange.Link == parent)
                    {
                        var attachment = (mech.ContainingProject as Station).Attachments
                            .FirstOrDefault(a => a.AttachmentChild == attachmentChild);
                        // Multiplying by the inverse flange offset expresses the attachment
                        // relative to the flange, so it can be reapplied on a robot whose flange
                        // offset differs.
                        attachments.Add((attachmentChild, mountingFlange.Offset.Inverse() * attachment.Offset, AttachmentHelper.GetRestoreMotionControl(attachment)));
                    }
                }
                DetachHandler.DoDetach(attachmentChild);
            }
            DetachHandler.DoDetach(mech);
            return attachments;
        }

        /// <summary>
        /// Each saved child is attached to the new robot's flange with its stored offset, and only
        /// if CanAttach allows it; rejected children stay detached. After attaching, the station's
        /// attachment record for that child gets back its saved restore motion control.
        /// </summary>
        private static void AttachToRobot(Mechanism mech, IEnumerable<(ProjectObject, Matrix4, PhysicsMotionControl)> attachments)
        {
            foreach (var attachment in attachments)
            {
                object [] objs = { attachment.Item1 };
                if (AttachHandler.CanAttach(objs, mech))
                {
                    mech.AttachToFlange(attachment.Item1 as GraphicComponent, true, attachment.Item2);
                    AttachmentHelper.SetRestoreMotionControl((mech.ContainingProject as Station).Attachments
                        .FirstOrDefault(a => a.AttachmentChild == attachment.Item1)
                        , attachment.Item3);
                }
            }
        }

        /// <summary>
        /// Looks up the mechanical unit by name and attaches the given mechanism to that unit's
        /// mechanism. It does nothing when the unit or its mechanism is missing, or when attaching
        /// is not allowed.
        /// </summary>
        private static void AttachMechanism(RsIrc5Controller ctrl, Mechanism mech, string mechunit)
        {
            var mu = ctrl.MechanicalUnits[mechunit];
            if (mu != null && mu.Mechanism != null)
            {
                object[] objs = { mech };
                if (AttachHandler.CanAttach(objs, mu.Mechanism))
                {
                    AttachHandler.DoAttach(objs, mu.Mechanism);
                }
            }
        }
    }
}
