/*
 * Checks a system-from-layout model against the limits of controllers that have no SWID, adding an
 * error to ErrorInfo for each broken rule. Validate stores the model and a helper obtained for it
 * in fields, then runs five rule groups: mechanism counts and media, paint robots, dynamic tracks,
 * mechanism combinations, and per-task limits. Each group stops at its first broken rule and
 * reports it under a "Mechanisms" or "Tasks" key. Most counts come from the helper, either for the
 * whole model or for a single task.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using System.Globalization;
using ValleTia.Controller.SystemFromLayout.SystemBuilder;

namespace ValleTia.Controller.SystemFromLayout.Model.Validation
{
    /// <summary>
    /// Validation of system from layout constraints for restrictions that only applies to 
    /// controllers associated with a Robot Media Pool (one without SWID).
    /// </summary>
    class LegacyValidator : IModelValidator
    {
        /// <summary>
        /// Upper limit on TCP robots in the whole model; a fifth robot fails ValidateMechanisms.
        /// </summary>
        public const int MaxNumRobots = 4;
        public const int MaxNumMotionTasks = 6;
        /// <summary>
        /// Positioner limit used by ValidateMechanismCombinations unless the motor-or-gear-unit
        /// shortcut applies first.
        /// </summary>
        private const int MaxNumPositioners = 2;
        /// <summary>
        /// Per-task track limit; ValidateMechanismCombinations also multiplies it by the robot
        /// count to get a model-wide limit.
        /// </summary>
        private const int MaxNumTracksPerTask = 3;
        /// <summary>
        /// Together with MaxNumPositionersWithTracks: more than one track combined with more than
        /// two positioners fails.
        /// </summary>
        private const int MaxNumTracksWithPositioners = 1;
        private const int MaxNumPositionersWithTracks = 2;

        /// <summary>
        /// Model-name prefixes, compared without regard to case, that mark a positioner-type
        /// mechanism as the dynamic track of its task.
        /// </summary>
        public static readonly string[] ValidDynamicTracks = { "IRBT4004", "IRBT6004", "IRBT7004" };

        public IModelDataErrorInfo ErrorInfo { get; set; }

        /// <summary>
        /// Helper created for the current model in Validate; every rule method reads counts through
        /// it, so Validate must run before them.
        /// </summary>
        private IModelHelper _mh;
        private ISystemFromLayoutModel _model;
        /// <summary>
        /// Pairs of track prefix and robot prefix; a dynamic track is accepted only with a robot
        /// whose upper-cased model name starts with the second entry of a pair whose first entry
        /// starts the track name.
        /// </summary>
        private readonly string[][] ValidRobotTrackCombinations = new[]
        {
            new [] { "IRBT4004", "IRB44" }, new[] { "IRBT4004", "IRB46" }, new[] {"IRBT6004", "IRB66"}, new[] { "IRBT6004", "IRB67" }, new[] {"IRBT7004", "IRB76" }
        };
      
        public LegacyValidator(IModelDataErrorInfo errorInfo)
        {
            ErrorInfo = errorInfo;
        }

        /// <summary>
        /// Combines the results with &amp;= rather than returning early, so every rule group runs
        /// and can add its own error even after an earlier group has failed.
        /// </summary>
        public bool Validate(ISystemFromLayoutModel model)
        {
            _model = model;
            _mh = VirtualSystemBuilderFactory.GetModelHelper(model);
            bool r = true;
            r &= ValidateMechanisms();
            r &= ValidatePaintRobots();
            r &= ValidateDynamicTracks();
            r &= ValidateMechanismCombinations();
            r &= ValidateTasks();
            return r;
        }

        private bool ValidateMechanisms()
        {
            var mechanismFacades = _model.GetMechanisms();
            // Checks the robot count before looking at media, so a model with too many robots
            // reports only that error.
            if (_mh.GetTcpRobotCount() > MaxNumRobots)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_MAX_NO_TCPROBOTS, false);
                return false;
            }
            foreach (var mechanism in mechanismFacades)
            {
                if (!_mh.IsLibraryMediaAvailable(mechanism))
                {
                    ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_MEDIA_UNAVAILABLE, false);
                    return false;
                }
            }
            return true;
        }

        private bool ValidatePaintRWCompatibility()
        {
            // Paint is accepted only with RobotWare older than 5.60; 5.60 and later add the paint
            // version error.
            if (_model.RobotWareInfo.Version < new RobMediaVersion(5, 60))
            {
                return true;
            }
            ErrorInfo.AddError("RobotWareVersion", ControllerResource.CFG_WIZ_RW_PAINT, false);
            return false;
        }

        private bool ValidatePaintRobots()
        {
            // The paint branch applies its rules in order: RobotWare version, exactly one paint
            // robot, exactly one TCP robot, every track a paint track, and then limits on tracks
            // and positioners.
            if (_mh.GetPaintRobotCount() > 0)
            {
                var paintRobotCnt = _mh.GetPaintRobotCount();
                if (paintRobotCnt > 0)
                {
                    if (!ValidatePaintRWCompatibility())
                        return false;
                }
                if (paintRobotCnt != 1)
                {
                    ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_MAX_NO_PAINTROBOTS, false);
                    return false;

                }

                if (_mh.GetTcpRobotCount() != 1)
                {
                    ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_ROBOTS_NOT_SUPPORTED, false);
                    return false;
                }

                var trackCnt = _mh.GetTrackCount();
                var posiotinerCnt = _mh.GetPositionerCount();
                int paintTrackCnt = 0;
                int paintPositionerCnt = 0;

                paintTrackCnt = _mh.GetPaintTrackCount();
                paintPositionerCnt = _mh.GetPaintPositionerCount();

                // Track then only able to support paint.
                if (trackCnt != paintTrackCnt)
                {
                    ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_TRACKS_NOT_SUPPORTED, false);
                    return false;
                }

                // Limit number of tracks for paint robots.
                if (paintTrackCnt > 0)
                {
                    if (paintTrackCnt != 1)
                    {
                        ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_MAX_NO_TRACKS_EXCEEDED, false);
                        return false;
                    }

                    //1 paint robot controller and no other kinematics
                    if (trackCnt != 1 || posiotinerCnt != 0)
                    {
                        ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_TRACK_POS_NOT_SUPPORTED, false);
                        return false;
                    }
                    
                }

                // Limit number of positioners for paint robots.
                if (posiotinerCnt > 0)
                {
                    // Rule out paint robot and positioner combinations, if it don't support positioner mediapool.
                    if (posiotinerCnt != paintPositionerCnt || !_mh.AllTCPRobotsSupportsExtAxis())
                    {
                        ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_ROBOT_POS_NOT_SUPPORTED, false);
                        return false;
                    }
                    else if (paintPositionerCnt > 1)
                    {
                        //Paint controller only supports 1 positioner.
                        ErrorInfo.AddError("Mechanism", ControllerResource.CFG_WIZ_NO_IRBP_EXCEEDED, false);
                        return false;
                    }
                    
                }
            }
            else //Rule out paint robot and other mechanism combinations
            {
                // Without paint robots, a paint track in the model is rejected.
                if (_mh.GetPaintTrackCount() != 0)
                {
                    ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_ROBOT_TRACK_NOT_SUPPORTED, false);
                    return false;
                }
            }

            return true;
        }

        private bool ValidateDynamicTracks()
        {
            foreach (SystemFromLayoutTask task in _model.Tasks)
            {
                // More than one dynamic track in a task fails at once; exactly one triggers the
                // pairing checks below.
                int dynTrackCount = _mh.GetDynamicTracksCount(task);
                if (dynTrackCount > 1)
                {
                    ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_NO_DYN_TRACKS, false);
                    return false;
                }
                if (dynTrackCount == 1)
                {
                    MechanismFacade robot = null;
                    MechanismFacade track = null;
                    // If several robots or several matching tracks sit in the task, the last one
                    // found in the loop is the one used.
                    foreach (MechanismFacade mech in task)
                    {
                        if (mech.MechanismType == MechanismType.Robot)
                            robot = mech;
                        if (mech.MechanismType == MechanismType.Positioner)
                        {
                            foreach (string validTrack in ValidDynamicTracks)
                            {
                                if (mech.ModelName.StartsWith(validTrack, StringComparison.OrdinalIgnoreCase))
                                    track = mech;
                            }
                        }

                    }
                    if (robot == null || track == null)
                    {
                        ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_ROBOT_TRACK_NOT_SUPPORTED, false);
                       return false;
                    }

                    // Media for the track is looked up by the helper's model name for it, not by
                    // the raw ModelName used for pairing.
                    if (!_mh.IsDynamicTrackMediaAvailable(_mh.GetModelName(track)))
                    {
                        ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_TRACK_MEDIA_UNAVAILABLE, false);
                        return false;
                    }
                    var trackName = track.ModelName.ToUpper(CultureInfo.InvariantCulture);
                    var robotName = robot.ModelName.ToUpper(CultureInfo.InvariantCulture);
                    // For example, a track named "IRBT4004..." with a robot named "IRB4600..."
                    // matches the pair of IRBT4004 and IRB46, while the same track with an IRB66
                    // robot matches no pair.
                    var valid = ValidRobotTrackCombinations.Any(pair => trackName.StartsWith(pair[0]) && robotName.StartsWith(pair[1]));
                    if (!valid)
                    {
                        ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_ROBOT_TRACK_NOT_SUPPORTED, false);
                        return false;
                    }
                }
               
            }
            // Second pass over tasks in order: the flag is set by any task without a dynamic
            // track, so a task with one that comes after such a task fails; for example, tasks
            // [none, track] fail, while [track, none] pass.
            bool existDynTrackTask = false;
            foreach (SystemFromLayoutTask task in _model.Tasks)
            {
                var existDynTrack = _mh.GetDynamicTracksCount(task) == 1;
                if (existDynTrackTask && existDynTrack)
                {
                    ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_TRACK_TASK_INVALID, false);
                    return false;
                }
                if (!existDynTrack)
                    existDynTrackTask = true;
            }
            return true;
        }

        private bool ValidateTasks()
        {
            foreach (SystemFromLayoutTask task in _model.Tasks)
            {
                // A task may hold at most one TCP robot.
                if (_mh.GetTcpRobotCount(task) > 1)
                {
                    ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_NO_TCPROBOT_IN_TASK, false);
                    return false;

                }
                int trackCnt = _mh.GetTrackCount(task);
                int positionerCnt = _mh.GetPositionerCount(task);
                if (trackCnt > MaxNumTracksPerTask)
                {
                    ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_MAX_NO_TRACKS_EXCEEDED, false);
                    return false;
                }
                // With one robot in the task, its tracks must also fit its additional drives; for
                // example, two tracks on a robot with one additional drive fail.
                if (_mh.GetTcpRobotCount(task) == 1)
                {
                    var mech = task.Where(m => m.MechanismType == MechanismType.Robot).First();
                    if (trackCnt > _mh.GetAdditionalDriveCount(mech))
                    {
                        ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_MAX_NO_TRACKS_EXCEEDED, false);
                        return false;
                    }
                }

            }

            return true;
        }

        private bool ValidateMechanismCombinations()
        {
            
            int trackCnt = _mh.GetTrackCount();
            int positionerCnt = _mh.GetPositionerCount();
            int robotCnt = _mh.GetTcpRobotCount();
            string[] positerTypes = _mh.GetPositionerType();

            // More than one robot combined with both tracks and positioners is rejected before any
            // other combination rule.
            if(robotCnt > 1 && trackCnt != 0 && positionerCnt > 0)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMBINATION_NOT_SUPPORTED, false);
                return false;
            }
            // Positioners alone in a task must be able to run in their own task
            var positionerOnlyTask = (from t in _model.Tasks where t.Count() == 1 from m in t where m.MechanismType == MechanismType.Positioner select m);
            if(positionerOnlyTask.Count() != 0)
            {
                foreach (var posMech in positionerOnlyTask)
                {
                    if (_mh.CanRunInOwnTask(posMech) == false)
                    {
                        ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_POS_IN_TASK_NOT_SUPP, false);
                        return false;
                    }
                }
            }

            // When every external axis is a motor or gear unit and there are at most three
            // positioners, the model passes at once and the remaining combination rules are
            // skipped.
            if(_mh.IsAllEaxMotorOrGearUnits() && positionerCnt <= 3)
            {
                return true;
            }

            if(positionerCnt > MaxNumPositioners)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_NO_IRBP_EXCEEDED, false);
                return false;
            }
            // The model-wide track limit grows with the robot count: two robots allow up to six
            // tracks, and with no robots any track fails.
            if(trackCnt > MaxNumTracksPerTask * robotCnt)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_NO_TRACKS_EXCEEDED, false);
                return false;
            }
            if (trackCnt > MaxNumTracksWithPositioners && positionerCnt > MaxNumPositionersWithTracks)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_NO_TRACKS_AND_IRBP_EXCEEDED, false);
                return false;
            }

            if(trackCnt == 0 && positionerCnt > MaxNumPositioners)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_NO_IRBP_EXCEEDED, false);
                return false;
            }
            // One track with one or two positioners needs media covering those positioner types
            // together.
            if(trackCnt == 1 && positionerCnt > 0 && positionerCnt <= MaxNumPositioners &&  !_mh.IsMultipleMechanismsMediaAvailable(positerTypes))
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_TRACK_POS_NOT_SUPPORTED, false);
                return false;
            }  
            // Invalid combination than robot and positioners are in same task.
            if (robotCnt > 2 && positionerCnt > 0 || robotCnt > 1 && positionerCnt > 1 ||
                  positionerCnt > 1 && !positerTypes.All(type => type == "irbp_l" || type == "track"))
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMB_ROBOT_POS_NOT_SUPPORTED, false);
                return false;
            }
            // Invalid combination than dynamic track & robot are in same task for 2 DA.
            // Invalid combination than positioner & robot are in same task for single DA.
            if (robotCnt == 2 && positionerCnt == 1 && _model.Tasks.Count != 3 || robotCnt == 1 && positionerCnt == 1 && trackCnt == 1 && _model.Tasks.Count != 1)
            {
                ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_COMB_ROBOT_POS_NOT_SUPPORTED, false);
                return false;
            }
            
            return true;
        }


    }
}
