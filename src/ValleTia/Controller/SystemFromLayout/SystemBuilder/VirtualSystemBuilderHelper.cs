/*
 * Static helpers that push a laid-out station into a virtual controller. Configuration writes run
 * inside the connection's mastership helper: CfgFileWrite for files, joint limits and arm loads,
 * and MotionTasks for arm poses. SetTaskAndBaseframes moves the task frame and, when a robot side
 * option is selected, rotates the task-frame mechanism's base frame. It then runs
 * UpdateBaseFrames, and the booleans returned report whether anything changed that needs a
 * restart. UpdateJointLimits and UpdateArmLoad use StationVcMapper to map mechanisms to their ARM
 * and ARM_LOAD configuration instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller.SystemFromLayout.Model;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.TemplateSystems;

namespace ValleTia.Controller.SystemFromLayout.SystemBuilder
{
    internal class VirtualSystemBuilderHelper
    {
        /// <summary>
        /// Loads the configuration file with CfgFileWrite mastership held for the whole load.
        /// </summary>
        public static async Task LoadCfgFileAsync(RobControllerConnection conn, string path, RobCfgLoadMode mode)
        {
            await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.CfgFileWrite, async () =>
            {
                await conn.Configuration.Load(path, mode);
            }, true);
        }

        /// <summary>
        /// The task-frame step runs only when a controller and a task-frame mechanism are both set.
        /// The base-frame update runs in every case, and its result is returned.
        /// </summary>
        public static async Task<bool> SetTaskAndBaseframes(RsIrc5Controller controller, ISystemFromLayoutModel model, IEnumerable<Mechanism> mechanisms, StationVcMapper mapper, ABB.Robotics.RIM.ControllerSystem2 controllerSystem)
        {
            if (controller != null && model.TaskFrameMechanism != null)
            {
                var mech = model.TaskFrameMechanism.Mechanism;
                // The task frame is the mechanism's world transform composed with its model base
                // frame.
                var taskframeTransform = mech.Transform.GlobalMatrix * mech.ModelBaseFrame;

                if (mech.IsPickerType())
                {
                    // For picker types the rotation part is reset to identity, so only the
                    // translation is kept.
                    taskframeTransform.UpperLeft = Matrix3.Identity;
                }

                var tasks = controller.Tasks.ToArray();
                await TaskFrameServices.MoveTaskFrameAsync(controller, tasks, taskframeTransform, true, true, true);

                var option = controllerSystem.SelectedSettings2.Options.FirstOrDefault(i =>
                    i.OptionID.StartsWith("abb.robotics.robotware.robots.side.", StringComparison.OrdinalIgnoreCase))
                    ?.OptionID;
                if (option != null)
                {
                    // A ".right" option rotates +90 degrees about Z; any other side option rotates
                    // -90 degrees.
                    int facing = option.EndsWith(".right", StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                    taskframeTransform.Rotate(Vector3.ZVector, facing * Math.PI / 2.0);
                    await TaskFrameServices.MoveBaseFrameAsync(model.TaskFrameMechanism.Mechanism, taskframeTransform, true, false);
                }
            }
            return await VirtualSystemBuilderHelper.UpdateBaseFrames(controller);
        }

        /// <summary>
        /// Writes each qualifying mechanism's static joint limits into its ARM instances, setting
        /// the bound and the bound_min or bound_max attributes to the same value. Configuration
        /// data is fetched once, on first need. Returns true when any mechanism qualified, even if
        /// no arm was written.
        /// </summary>
        public static async Task<bool> UpdateJointLimits(RsIrc5Controller ctrl, StationVcMapper mapper)
        {
            VcConfigurationData configData = null;
            bool updated = false;
            RobControllerConnection conn = ctrl.GetControllerConnection();
            await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.CfgFileWrite, async () =>
            {
                foreach (var info in mapper.GetMechUnits())
                {
                    if (VirtualSystemBuilderHelper.OverrideJointLimits(info.mech))
                    {
                        updated = true;
                        if (configData == null)
                            configData = VcManager.GetConfigData(ctrl);
                        var arms = configData.GetMechUnitArms(info.MechanicalUnitName[0]);
                        info.mech.GetStaticJointLimits(out var max, out var min);
                        // Arms and limits pair by index and stop at the shorter list. Invariant
                        // culture keeps '.' as the decimal separator.
                        for (var i = 0; i < arms.Length && i < min.Length; i++)
                        {
                            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[i], "lower_joint_bound_min", min[i].ToString(CultureInfo.InvariantCulture));
                            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[i], "upper_joint_bound_max", max[i].ToString(CultureInfo.InvariantCulture));
                            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[i], "lower_joint_bound", min[i].ToString(CultureInfo.InvariantCulture));
                            await conn.Configuration.SetAttributeValue("MOC", "ARM", arms[i], "upper_joint_bound", max[i].ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
            }, true);
            return updated;
        }

        public static async Task<bool> UpdateArmLoad(RsIrc5Controller ctrl, StationVcMapper mapper)
        {
            VcConfigurationData configData = null;
            bool updated = false;
            RobControllerConnection conn = ctrl.GetControllerConnection();
            await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.CfgFileWrite, async () =>
            {
                foreach (var info in mapper.GetMechUnits())
                {
                    string load;
                    // Mechanisms without an ArmLoad attribute are skipped. Note that updated is
                    // set before the single-arm and CustomLoad checks below.
                    if (info.mech == null || !info.mech.Attributes.TryGetValue("ArmLoad", out load)) continue;
                    updated = true;
                    if (configData == null)
                        configData = VcManager.GetConfigData(ctrl);
                    string[] arms = configData.GetMechUnitArms(info.MechanicalUnitName[0]);
                    if (arms.Length != 1) continue;
                    var arm = configData.Arms[arms[0]];
                    if (string.IsNullOrEmpty(arm.CustomLoad)) continue;
                    // The attribute holds key=value pairs separated by spaces or semicolons;
                    // "a=1;b=2" gives two writes to the arm's custom load instance.
                    foreach (var attr in load.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] keyVal = attr.Split(new[] { '=' });
                        await conn.Configuration.SetAttributeValue("MOC", "ARM_LOAD", arm.CustomLoad, keyVal[0], keyVal[1]);
                    }
                }
            }, true);
            return updated;
        }

        /// <summary>
        /// The definition attribute wins when it parses as true. XmlConvert accepts true, false, 1
        /// and 0 and throws FormatException on anything else. Otherwise the result depends on the
        /// listed model-name prefixes.
        /// </summary>
        internal static bool OverrideJointLimits(Mechanism mech)
        {
            if (mech == null)
                return false;
            if (mech.GetDefinition().Attributes.TryGetValue("OverrideJointLimits", out var value) &&
                XmlConvert.ToBoolean(value))
            {
                return true;
            }
            return mech.ModelName.StartsWith("IRBT2005") || mech.ModelName.StartsWith("IRBT4004_DBL") || mech.ModelName.StartsWith("IRBT6004_DBL") || mech.ModelName.StartsWith("IRBT7004_DBL") || mech.ModelName.StartsWith("IRB5350_Rail") || mech.ModelName.StartsWith("PAINT_RAIL") || mech.ModelName.StartsWith("ElevRail");
        }

        private static async Task<bool> UpdateBaseFrames(RsIrc5Controller irc5ctrl)
        {
            bool bRestartNeeded = false;
            if (irc5ctrl == null)
                return bRestartNeeded;
            VcConfigurationData configData = VcManager.GetConfigData(irc5ctrl);
            // False sorts before true, so units not moved by another unit are handled first and
            // their frames are set before the units they carry.
            var mechUnits = irc5ctrl.MechanicalUnits.OrderBy((RsMechanicalUnit m) => m.GetBaseFrameMovedBy() != null);
            foreach (RsMechanicalUnit mechunit in mechUnits)
            {
                var mech = mechunit.Mechanism;
                // Every unit whose base frame is not yet updated marks a restart as needed; the
                // configuration decides whether it gets an arm pose or a base frame.
                if (!VcManager.IsBaseFrameUpdated(irc5ctrl, mech))
                {
                    bRestartNeeded = true;
                    if (configData.UseArmPose(mechunit.Name))
                    {
                        await VirtualSystemBuilderHelper.SetArmPose(irc5ctrl, mech, mechunit);
                    }
                    else
                    {
                        await VirtualSystemBuilderHelper.SetBaseFrame(irc5ctrl, mechunit);
                    }
                }
            }

            bool moveByUpdated = await VirtualSystemBuilderHelper.HandleBaseFrameMovedBy(irc5ctrl);
            bRestartNeeded |= moveByUpdated;
            return bRestartNeeded;
        }

        /// <summary>
        /// The pose starts from the unit's current calibration position. When a workobject or
        /// positioner unit carries this one, the pose is expressed relative to that unit's
        /// calibration pose. It is then made relative to the task frame and cleaned to a rigid
        /// transform before it is written.
        /// </summary>
        private static Task SetBaseFrame(RsIrc5Controller cmIrc5Ctrl, RsMechanicalUnit mechunit)
        {
            VcManager.GetCurrentMechUnitCalibPosition(mechunit, out var pose);
            var parentMechUnit = mechunit.GetBaseFrameMovedBy();
            if (parentMechUnit != null && (parentMechUnit.MechanicalUnitType == MechanicalUnitType.Workobject || parentMechUnit.MechanicalUnitType == MechanicalUnitType.Positioner))
            {
                VcManager.GetCurrentMechUnitCalibPosition(parentMechUnit, out var parentpose);
                pose = parentpose.Inverse() * pose;
            }

            if (mechunit.Mechanism != null)
            {
                pose = mechunit.Mechanism.Task.Frame.Inverse() * pose;
                pose.CleanRigid();
                return mechunit.SetBaseFrameAsync(pose, false);
            }
            // Without a mechanism nothing is written, and a completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// For each mapped joint, the calibration position is taken to world coordinates and then
        /// made relative to the task frame. It is written as the axis pose at that loop index. The
        /// first failed write stops the loop, and earlier axes stay written.
        /// </summary>
        private static async Task SetArmPose(RsIrc5Controller ctrl, Mechanism mech, RsMechanicalUnit mechunit)
        {
            Matrix4 calibPose = default;
            var conn = ctrl.GetControllerConnection();
            var taskFrameInv = mechunit.Mechanism.Task.Frame.Inverse();
            var jointindex = mechunit.GetMechanismJointIndex();
            await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.MotionTasks, async () =>
            {
                for (var index = 0; index < jointindex.Length; index++)
                {
                    calibPose = mech.GetCalibrationPosition(jointindex[index]);
                    calibPose = taskFrameInv * mechunit.Mechanism.Transform.GlobalMatrix * calibPose;
                    try
                    {
                        await conn.Motion.SetAxisPose(mechunit.Name, index, calibPose.ConvertPose());
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }, true);
        }

        /// <summary>
        /// Only the first attached child of each carrier is considered. Every unit whose mechanism
        /// is that child has its base frame moved by the carrier, and each such change marks a
        /// restart as needed.
        /// </summary>
        private static async Task<bool> HandleBaseFrameMovedBy(RsIrc5Controller irc5ctrl)
        {
            bool bRestartNeeded = false;
            foreach (var mechUnitCarrier in irc5ctrl.MechanicalUnits)
            {
                var attachedChildren = mechUnitCarrier.Mechanism?.GetAttachedChildren(false);
                if (attachedChildren == null || attachedChildren.Length == 0)
                    continue;
                foreach (RsMechanicalUnit mech in irc5ctrl.MechanicalUnits)
                {
                    if (attachedChildren[0] != mech.Mechanism)
                        continue;
                    await ApiServices.Controller.SetBaseFrameMovedByAsync(mech, mechUnitCarrier.GetRobotSingleName());
                    bRestartNeeded = true;
                }
            }
            return bRestartNeeded;
        }
    }
}
