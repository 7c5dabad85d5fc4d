/*
 * Turns a set of station mechanisms into an ordered list of controller tasks held in an
 * ISystemFromLayoutModel, and keeps that model validated after most edits. The public edit methods
 * change Model.Tasks and then call Model.Validate. SetMechanismsAndTasks clears every task and
 * rebuilds the layout from the mechanisms it is given, so any earlier manual moves are lost
 * whenever it runs. GetValidMechanismsFromStation supplies the candidate mechanisms from the
 * active station. GetSelectors queries template items for each task's mechanism models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller.SystemFromLayout.SystemBuilder;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.TemplateSystems;

namespace ValleTia.Controller.SystemFromLayout.Model
{
    public class SystemFromLayoutController
    {
        public ISystemFromLayoutModel Model { get; private set; }

        /// <summary>
        /// True whenever the model holds more than one task, whatever those tasks contain; two
        /// tasks holding only independent machines still count.
        /// </summary>
        public bool IsCoordinatedMultimove
        {
            get
            {
                if (this.Model.Tasks.Count > 1)
                {
                    return true;
                }
                return false;
            }
        }

        public SystemFromLayoutController(ISystemFromLayoutModel model)
        {
            Model = model;
        }

        /// <summary>
        /// Adds a new empty task to the model and revalidates the model.
        /// </summary>
        /// <remarks>If you need to add a task without validating the model, use AddTaskInternal.</remarks>
        public SystemFromLayoutTask AddTask()
        {
            // Validation runs after the add so the new empty task is part of what the validators
            // see.
            var task = AddTaskInternal();

            this.Model.Validate();

            return task;
        }

        public void RemoveTask(SystemFromLayoutTask task)
        {
            Model.Tasks.Remove(task);

            this.Model.Validate();
        }

        /// <summary>
        /// A mechanism already in some task is ignored. Otherwise it is appended and the whole list
        /// is laid out again, so existing task assignments are rebuilt rather than kept; validation
        /// happens inside SetMechanismsAndTasks.
        /// </summary>
        public void AddMechanism(MechanismFacade mechanism)
        {
            if (this.Model.GetMechanisms().Contains(mechanism))
                return;

            // ToList copies the current mechanisms before SetMechanismsAndTasks clears the tasks
            // they are read from; without the copy the lazy sequence would be empty by then.
            var newMechanismList = this.Model.GetMechanisms().ToList().Concat(new []{ mechanism });

            SetMechanismsAndTasks(newMechanismList);
        }

        /// <summary>
        /// Places the mechanism without relayout or validation; the layout and move paths call this
        /// repeatedly and validate once at the end.
        /// </summary>
        private void AddMechanism(MechanismFacade mechanism, SystemFromLayoutTask destinationTask)
        {
            destinationTask.Add(mechanism);
        }

        /// <summary>
        /// With relayout the remaining mechanisms are rebuilt into fresh tasks, which also drops
        /// any task the removal emptied. Without relayout that task stays in the list even if it is
        /// empty.
        /// </summary>
        public void RemoveMechanism(MechanismFacade mechanism, bool relayout = true)
        {
            RemoveMechanismInternal(mechanism);

            // Copied for the same reason as in AddMechanism: the relayout clears the tasks this
            // sequence would read.
            var remainingMechanisms = this.Model.GetMechanisms().ToList();

            if (relayout)
            {
                // Relayout the mechanisms.
                SetMechanismsAndTasks(remainingMechanisms);
            }

            this.Model.Validate();
        }

        public void SetRobotWareInfo(RobotWareInfo robotWareInfo)
        {
            // Have we changed the major RobotWare version?  If so,2 things happen:
            // 1) A new model validator is created appropriate for the new version,
            // 2) The model is re-laid-out to take the new version limitations into account.
            bool versionChanged = this.Model.RobotWareInfo?.Version.Major != robotWareInfo?.Version.Major;

            // On SystemFromLayoutModel this setter rebuilds the validators, so it must come before
            // relayout and Validate. The relayout also reads this version for the positioner
            // fallback.
            this.Model.RobotWareInfo = robotWareInfo;

            if (versionChanged)
            {
                // ToArray snapshots the mechanisms before SetMechanismsAndTasks clears
                // Model.Tasks.
                this.SetMechanismsAndTasks(this.Model.GetMechanisms().ToArray());
            }

            this.Model.Validate();
        }

        /// <summary>
        /// Unlike the other setters, this one does not revalidate.
        /// </summary>
        public void SetTaskFrameMechanism(MechanismFacade taskFrameMechanism)
        {
            this.Model.TaskFrameMechanism = taskFrameMechanism;
        }

        public void SetSystemParentPath(string systemPath)
        {
            this.Model.SystemParentPath = systemPath;
            this.Model.Validate();
        }

        public void SetSystemName(string name)
        {
            this.Model.SystemName = name;
            this.Model.Validate();
        }

        /// <summary>
        /// The source task is kept even if the move empties it, and no relayout happens. A
        /// mechanism not yet in any task is simply added to the destination.
        /// </summary>
        public void MoveMechanism(MechanismFacade mechanism, SystemFromLayoutTask destinationTask)
        {
            RemoveMechanismInternal(mechanism);
            AddMechanism(mechanism, destinationTask);

            this.Model.Validate();
        }

        /// <summary>
        /// A transfer track forces the one-task-per-robot layout even when there is a single robot.
        /// </summary>
        internal static bool IsTransferTrack(MechanismFacade m)
        {
            return m.MechanismType == MechanismType.IndependentMovable && IsTransferTrackModel(m.ModelName);
        }

        internal static bool IsTransferTrackModel(string modelName)
        {
            return modelName.StartsWith("IRT710_STD_TRF_") || modelName.StartsWith("IRT710_MIR_TRF_");
        }

        /// <summary>
        /// Counts as a positioner when it is independent movable and its model name starts with
        /// "IRBP" or "IRP".
        /// </summary>
        private bool IsPositioner(MechanismFacade m)
        {
            return m.MechanismType == MechanismType.IndependentMovable &&
                   (m.ModelName.StartsWith("IRBP") || m.ModelName.StartsWith("IRP"));
        }

        /// <summary>
        /// Primary logic that dictates how the given list of mechanisms is fit into tasks.<br/>
        /// </summary>
        /// <remarks>
        /// The general strategy is:<br/>
        /// - If there is only one robot and no transfer track, put all the mechanisms in one task.<br/>
        /// - Otherwise, put each robot in its own task, 
        ///     along with the independent machine it's mounted on if there is one.<br/>
        /// - Finally, put all remaining independent machines in their own task.
        /// </remarks>
        public void SetMechanismsAndTasks(IEnumerable<MechanismFacade> mechanisms)
        {
            Model.Tasks.Clear();

            // If there is only one robot and no transfer track, put all the mechanisms in one task.
            // Otherwise, put each robot in its own task, along with the independent machine it's mounted on if there is one.
            // Finally, put all remaining independent machines in their own task.

            IOrderedEnumerable<MechanismFacade> robots = mechanisms.Where(m => m.MechanismType == MechanismType.Robot)
                .OrderBy(m => m, new RobotSorter());

            var independentMachines =
                mechanisms.Where(m => m.MechanismType == MechanismType.IndependentMovable).ToList();
            var transferTracks = mechanisms.Where(IsTransferTrack);

            // Example: one robot plus one positioner and no track gives a single task holding
            // both. One robot plus a transfer track goes to the per-robot branch.
            if (robots.Count() == 1 && !transferTracks.Any())
            {
                var task = AddTaskInternal();

                foreach (var mechanism in mechanisms)
                {
                    // Task-frame mechanisms never join a task. The other branch places only robots
                    // and independent machines, so there any other type is dropped as well.
                    if (mechanism.MechanismType != MechanismType.TaskFrame)
                        AddMechanism(mechanism, task);
                }
            }
            else
            {
                foreach (var robot in robots)
                {
                    var task = AddTaskInternal();
                    AddMechanism(robot, task);

                    // When the robot is mounted on a mechanism link, the owning machine is that
                    // link's parent. It is then matched by reference against the unclaimed
                    // independent machines.
                    var attachment = robot.Mechanism.GetAttachmentParent();

                    var machine = attachment is IMechanismLink ? attachment.Parent : attachment;
                    var im = independentMachines.FirstOrDefault(e => (object)e.Mechanism == (object)machine);
                    if (im == null)
                    {
                        // For version 7 or later, a robot not mounted on any machine takes the
                        // first unclaimed positioner. With two unmounted robots and one
                        // positioner, the robot first in sorted order gets it.
                        RobotWareInfo robotWareInfo = this.Model.RobotWareInfo;
                        if (robotWareInfo != null && robotWareInfo.Version.Major >= 7)
                            im = independentMachines.FirstOrDefault(IsPositioner);
                    }

                    if (im != null)
                    {
                        AddMechanism(im, task);
                        // Removing the machine stops a later robot from claiming it too.
                        independentMachines.Remove(im);
                    }
                }

                // Leftover machines, such as tracks carrying no robot and unclaimed positioners,
                // share one final task.
                if (independentMachines.Count > 0)
                {
                    var task = AddTaskInternal();
                    foreach (var machine in independentMachines)
                        AddMechanism(machine, task);
                }
            }

            Model.Tasks.Sort(CompareTasks);

            this.Model.Validate();
        }

        /// <summary>
        /// Orders tasks with robots first, then tasks with independent machines, then larger tasks
        /// first. Example: robot plus track against robot alone gives -1, because only the left
        /// side has an independent machine. List.Sort is unstable, so tasks comparing equal may
        /// change places.
        /// </summary>
        private static int CompareTasks(SystemFromLayoutTask left, SystemFromLayoutTask right)
        {
            var leftHasRobot = left.Any(m => m.MechanismType == MechanismType.Robot);
            var rightHasRobot = right.Any(m => m.MechanismType == MechanismType.Robot);
            if (leftHasRobot && !rightHasRobot)
                return -1;
            if (rightHasRobot && !leftHasRobot)
                return 1;

            var leftHasIndependent = left.Any(m => m.MechanismType == MechanismType.IndependentMovable);
            var rightHasIndependent = right.Any(m => m.MechanismType == MechanismType.IndependentMovable);
            if (leftHasIndependent && !rightHasIndependent)
                return -1;
            if (rightHasIndependent && !leftHasIndependent)
                return 1;

            return right.Count.CompareTo(left.Count);
        }

        private void RemoveMechanismInternal(MechanismFacade mechanism)
        {
            // A mechanism not found in any task is a no-op.
            SystemFromLayoutTask task = this.Model.GetTask(mechanism);
            if (task == null)
                return;

            task.Remove(mechanism);
        }

        /// <summary>
        /// Appends without validating; the callers decide when to validate.
        /// </summary>
        private SystemFromLayoutTask AddTaskInternal()
        {
            var task = new SystemFromLayoutTask();
            this.Model.Tasks.Add(task);
            return task;
        }

        /// <summary>
        /// Lazily yields every mechanism with at least one joint among the active station's
        /// descendant components. Tools and mechanisms whose task already belongs to a controller
        /// are skipped. With no active station it yields nothing.
        /// </summary>
        internal IEnumerable<MechanismFacade> GetValidMechanismsFromStation()
        {
            if (Station.ActiveStation == null)
                yield break;

            var mechanisms = Station.ActiveStation.GraphicComponents.Descendants(g => g.ChildInstances)
                .OfType<Mechanism>()
                .Where(m => m.GetJointTypes().Length > 0);
            foreach (var mechanism in mechanisms)
                if (mechanism.MechanismType != MechanismType.Tool && (!(mechanism.Task?.Parent is RsIrc5Controller)))
                    yield return new MechanismFacade(mechanism);
        }

        /// <summary>
        /// Names containing "_R" sort before names containing "_L"; every other pair compares as
        /// equal. Example: "X_R" against "X_L" returns -1.
        /// </summary>
        private class RobotSorter : IComparer<MechanismFacade>
        {
            public int Compare(MechanismFacade x, MechanismFacade y)
            {
                if (x.ModelName.Contains("_R") && y.ModelName.Contains("_L"))
                    return -1;
                if (x.ModelName.Contains("_L") && y.ModelName.Contains("_R"))
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Yields nothing unless the model helper is a ModelHelperGandalf. On SystemFromLayoutModel
        /// that getter throws NotSupportedException when the RobotWare info is not RPK based.
        /// </summary>
        public IEnumerable<SelectorInfo> GetSelectors()
        {
            var templateItems = new List<ITemplateItem>();
            if (Model.ModelHelper is ModelHelperGandalf modelhelper)
            {
                foreach (var task in Model.Tasks)
                {
                    foreach (var grp in task.GroupBy(m => m.ModelName))
                    {
                        // Each task's mechanisms are grouped by model name and passed with the
                        // task's 1-based position in Model.Tasks; the first task is number 1.
                        TemplateStoreRpk.GetTemplateItems(
                            Model.RobotWareInfo.Version, 
                            modelhelper.MechHelper, 
                            Model.Tasks.IndexOf(task) + 1,
                            grp.Select(m => m.ModelName),
                            Vector3.ZeroVector,
                            templateItems,
                            null);
                    }
                }
            }
            // Keeps only SelectorInfo items and removes duplicates by Id, keeping the first one
            // seen.
            return templateItems.OfType<SelectorInfo>().GroupBy(s => s.Id).Select(g => g.First());
        }
    }
}
