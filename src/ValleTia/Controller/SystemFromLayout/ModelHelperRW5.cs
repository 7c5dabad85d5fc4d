/*
 * Answers questions about a station layout model by looking up each mechanism's robot or
 * external-axis library in the build map: how many TCP robots, paint robots, positioners and
 * tracks there are, per task or in total, and whether the needed RobotWare media are installed.
 * Both the model and the build map are given once to the constructor and read by every method, so
 * results follow whatever those objects hold at call time. External-axis kinds come from library
 * type prefixes in GetExternalAxisType. Media checks combine a library's ExternalOptionSingle with
 * the RobInstall media pool and the key files found in media folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValleTia.Controller.SystemFromLayout.BuildMap;
using ValleTia.Controller.SystemFromLayout.Model;
using ValleTia.Controller.SystemFromLayout.SystemBuilder;
using ValleTia.Controller.SystemFromLayout.Model.Validation;
using RobotStudio.Services.RobApi;

namespace ValleTia.Controller.SystemFromLayout
{
    public class ModelHelperRW5 : IModelHelper
    {
        #region Properities

        public SystemBuildMap SystemBuildMap { get; private set; }
        public ISystemFromLayoutModel Model { get; private set; }

        #endregion


        #region Constuctors

        /// <summary>
        /// Stores both references as given; no method checks them for null, so later calls fail if
        /// either is missing.
        /// </summary>
        public ModelHelperRW5(SystemBuildMap systemBuildMap, ISystemFromLayoutModel model)
        {
            this.SystemBuildMap = systemBuildMap;
            this.Model = model;
        }

        #endregion


        #region IControllerModel Members

        public int GetTcpRobotCount()
        {
            // Model.GetMechanisms() yields the mechanisms of the whole layout, while the overload
            // below counts only the ones in a single task.
            return this.Model.GetMechanisms().Count(IsTcpRobot);
        }

        public int GetTcpRobotCount(SystemFromLayoutTask task)
        {
            return task.Count(IsTcpRobot);
        }

        /// <summary>
        /// A mechanism counts only if it is a Robot, has a robot library in the build map and that
        /// library's Type is exactly "tcprobot"; robots without a library are not counted.
        /// </summary>
        private bool IsTcpRobot(MechanismFacade mechanism)
        {
            if (mechanism.MechanismType != ABB.Robotics.RobotStudio.Stations.MechanismType.Robot)
                return false;
            
            SystemBuildMapRobotLibrary library = SystemBuildMap.GetRobotLibrary(mechanism);
            if (library == null)
                return false;
            if (library.Type == "tcprobot")
                return true;

            return false;
        }
        public int GetPaintRobotCount()
        {
            int paintRobots = 0;
            // Robots whose library cannot be found add nothing, so the count covers only mapped
            // robots with IsPaint set.
            foreach (MechanismFacade m in this.Model.GetMechanisms().Where(x => x.MechanismType == ABB.Robotics.RobotStudio.Stations.MechanismType.Robot))
            {
                SystemBuildMapRobotLibrary library = SystemBuildMap.GetRobotLibrary(m);
                if (library != null)
                {
                    if (library.IsPaint) { paintRobots++; }
                }
            }
            return paintRobots;
        }
        public int GetPaintTrackCount()
        {
            int tracks = 0;
            foreach (MechanismFacade m in this.Model.GetMechanisms().Where(x => x.MechanismType == ABB.Robotics.RobotStudio.Stations.MechanismType.ExternalAxes))
            {
                SystemBuildMapExternalAxisLibrary library = SystemBuildMap.GetExternalAxisLibrary(m);
                // Needs an exact "track" type, unlike GetTrackCount, which matches any type
                // starting with "track".
                if (library != null && library.Type == "track" && library.IsPaint) { tracks++; }
            }
            return tracks;
        }
        public int GetDynamicTracksCount()
        {
            // Aggregate has no seed, so it needs at least one task; with an empty task list it
            // throws InvalidOperationException instead of returning 0.
            return this.Model.Tasks.Select(t => GetDynamicTracksCount(t)).Aggregate((int t, int u) => t + u);
        }
        public int GetDynamicTracksCount(SystemFromLayoutTask task)
        {
            return task.Count(IsDynamicTrack);
        }
        public int GetPositionerCount()
        {
            // Because GetExternalAxisType also maps motorunit and gearunit types to Irbp, this
            // count includes motor and gear units as well as positioners.
            return this.Model.GetMechanisms().Select(GetExternalAxisType).Count(type => type == ExternalAxisType.Irbp);
        }
        public int GetPositionerCount(SystemFromLayoutTask task)
        {
            return task.Select(GetExternalAxisType).Count(type => type == ExternalAxisType.Irbp);
        }
        public int GetTrackCount()
        {
            return this.Model.GetMechanisms().Select(GetExternalAxisType).Count(type => type == ExternalAxisType.Track);
        }
        public int GetTrackCount(SystemFromLayoutTask task)
        {
            return task.Select(GetExternalAxisType).Count(type => type == ExternalAxisType.Track);
        }
        public int GetPaintPositionerCount()
        {            
            // Only libraries whose Type is exactly "irbp" and marked IsPaint count; motor and gear
            // units, which GetPositionerCount includes, are left out here.
            return this.Model.GetMechanisms().Where(x => x.MechanismType == ABB.Robotics.RobotStudio.Stations.MechanismType.ExternalAxes).Select(mech => SystemBuildMap.GetExternalAxisLibrary(mech)).Where(library => library != null).Where(library => library.Type == "irbp" && library.IsPaint).Count();
        }
        public bool IsPaintSystem()
        {
            // Returns as soon as one mapped paint robot is found; a layout with no robots, or only
            // unmapped ones, is not a paint system.
            foreach (MechanismFacade m in this.Model.GetMechanisms())
            {
                if (m.MechanismType == ABB.Robotics.RobotStudio.Stations.MechanismType.Robot)
                {
                    SystemBuildMapRobotLibrary library = SystemBuildMap.GetRobotLibrary(m);
                    if (library != null && library.IsPaint) {return true;}
                }
            }
            return false;
        }
        public bool IsDynamicTrackMediaAvailable(string modelName)
        {
            SystemBuildMapExternalAxisLibrary library = this.SystemBuildMap.GetExternalAxisLibrary(modelName);
            // A dynamic track library must name an external option, otherwise the mechanism is
            // rejected with InvalidMechanismException.
            if (string.IsNullOrEmpty(library.ExternalOptionSingle))
            {
                throw new InvalidMechanismException();
            }
            string key = String.Empty;
            string program = String.Empty;
            // When ExternalOptionSingle is not a file path, it is first treated as a folder name
            // inside the media pool whose extkey.kxt gives the key.
            if (!File.Exists(library.ExternalOptionSingle))
            {
                string keyFile = String.Empty;
                try
                {
                    program = Path.Combine(RobInstall.GetMediaPoolPath(), library.ExternalOptionSingle);
                    keyFile = Path.Combine(program, "extkey.kxt");
                }
                catch (Exception)
                {
                }

                if (File.Exists(keyFile))
                {
                    key = GetKeyString(keyFile);
                }
                else
                {
                    // Here ExternalOptionSingle is used as the key itself, and the newest media
                    // with a matching key supplies the program path.
                    key = library.ExternalOptionSingle;
                    program = GetProgramMatchingExtKeyInMediaPool(key);
                }
            }

            // Media count as available only when both a program folder and a key were found.
            return !string.IsNullOrEmpty(program) && !string.IsNullOrEmpty(key);
        }

        public bool IsLibraryMediaAvailable(MechanismFacade mechanism)
        {
            string modelName = SystemBuildMap.GetModelName(mechanism);

            // FlexTrack_ and FlexPLP_ models always report missing media, whatever is installed.
            if (!IsSupportedMechanism(modelName))
            {
                return false;
            }

            if (IsDynamicTrack(modelName, mechanism.MechanismType))
            {
                if (!IsDynamicTrackMediaAvailable(modelName))
                {
                    return false;
                }
            }
            else
            {
                // Mechanisms that are not dynamic tracks need only a model name from the build
                // map.
                return modelName != String.Empty;
            }

            return true;
        }

        public bool IsAllEaxMotorOrGearUnits()
        {
            // Iterate through all mechanisms
            bool allMotorOrGearUnit = Model.Tasks.SelectMany(m => m).
                Where(m => m.MechanismType == ABB.Robotics.RobotStudio.Stations.MechanismType.ExternalAxes).
                Select(m => SystemBuildMap.GetExternalAxisLibrary(m)).
                All(l => l != null && (l.Type.Contains("motorunit") || l.Type.Contains("gearunit")));
            return allMotorOrGearUnit;
        }

        /// <summary>
        /// Collects the raw library Type of every mapped external axis across all tasks, including
        /// duplicates and non-positioner types such as tracks.
        /// </summary>
        public string[] GetPositionerType()
        {
            var types = new List<string>();
            foreach (var task in Model.Tasks)
            {
                foreach (var mechanism in task)
                {
                    if (mechanism.MechanismType != ABB.Robotics.RobotStudio.Stations.MechanismType.ExternalAxes)
                        continue;

                    var library = SystemBuildMap.GetExternalAxisLibrary(mechanism);
                    if (library != null)
                        types.Add(library.Type);
                }
            }
            return types.ToArray();
        }


        /// <summary>
        /// A mechanism can run in its own task only if its external-axis library defines
        /// ExternalOptionSingle2Tasks.
        /// </summary>
        public bool CanRunInOwnTask(MechanismFacade mechanism)
        {
            var library = SystemBuildMap.GetExternalAxisLibrary(mechanism);
            return library != null && !String.IsNullOrEmpty(library.ExternalOptionSingle2Tasks);
        }

        #endregion


        #region private methods

        /// <summary>
        /// For the moment we only skip FlexTracks and FlexPLPs
        /// </summary>
        static bool IsSupportedMechanism(string modelName)
        {
            // The prefix test ignores case, so "flextrack_x" is skipped as well.
            foreach (var modelFilter in new[] { "FlexTrack_", "FlexPLP_"})
                if (modelName.StartsWith(modelFilter, StringComparison.OrdinalIgnoreCase))
                    return false;


            return true;
        }

        private ExternalAxisType GetExternalAxisType(string modelName, ABB.Robotics.RobotStudio.Stations.MechanismType mechanismType)
        {
            if (mechanismType != ABB.Robotics.RobotStudio.Stations.MechanismType.ExternalAxes)
                return ExternalAxisType.Invalid;

            SystemBuildMapExternalAxisLibrary library = SystemBuildMap.GetExternalAxisLibrary(modelName);
            if (library == null)
                return ExternalAxisType.Invalid;

            // Order matters only for types sharing a prefix; motorunit and gearunit are grouped
            // with irbp positioners, and any other type is Invalid.
            if (library.Type.StartsWith("irbp"))
                return ExternalAxisType.Irbp;

            if (library.Type.StartsWith("track"))
                return ExternalAxisType.Track;

            if (library.Type.StartsWith("motorunit"))
                return ExternalAxisType.Irbp;

            if (library.Type.StartsWith("gearunit"))
                return ExternalAxisType.Irbp;

            return ExternalAxisType.Invalid;
        }

        private string GetProgramMatchingExtKeyInMediaPool(string KeyString)
        {

            var mediaDirs = RobInstall.GetAllMedias();
            // Each installed media folder is probed for a key file; among those whose key equals
            // KeyString, the one with the highest Version wins.
            var media = mediaDirs.Where(m => { return ModelHelperRW5.GetMediaExtKey(m.Path) == KeyString; }).OrderByDescending(m => m.Version).FirstOrDefault();

            if (media == null)
            {
                return string.Empty;
            }
            else
            {
                return media.Path;
            }
        }

        private static string GetMediaExtKey(string mediaDir)
        {
            // extkey.kxt is tried first and XX-XXXXX_TRACK.kxt second; null means neither file
            // exists, which never equals a real key.
            string path = Path.Combine(mediaDir, "extkey.kxt");
            if (File.Exists(path))
            {
                return GetKeyString(path);
            }

            path = Path.Combine(mediaDir, "XX-XXXXX_TRACK.kxt");
            if (File.Exists(path))
            {
                return GetKeyString(path);
            }
            return null;
        }


        private static string GetKeyString(string path)
        {
            if (File.Exists(path))
            {
                // The key is the first non-blank line, trimmed; a file with only blank lines gives
                // null.
                return File.ReadLines(path).Select(l => l.Trim()).FirstOrDefault(l => !String.IsNullOrEmpty(l));
            }
            return string.Empty;
        }



        #endregion

        public ExternalAxisType GetExternalAxisType(MechanismFacade mech)
        {
            return GetExternalAxisType(SystemBuildMap.GetModelName(mech), mech.MechanismType);
        }

        private bool IsDynamicTrack(MechanismFacade mech)
        {
            return IsDynamicTrack(SystemBuildMap.GetModelName(mech), mech.MechanismType);
        }

        /// <summary>
        /// A dynamic track is a Track-type external axis whose model name starts with one of
        /// LegacyValidator.ValidDynamicTracks.
        /// </summary>
        private bool IsDynamicTrack(string modelName, ABB.Robotics.RobotStudio.Stations.MechanismType mechType)
        {
            ExternalAxisType axisType = GetExternalAxisType(modelName, mechType);
            if (axisType == ExternalAxisType.Track)
            {
                foreach (string dynTrack in LegacyValidator.ValidDynamicTracks)
                {
                    if (modelName.StartsWith(dynTrack))
                        return true;
                }
            }
            return false;
        }

        public bool IsMultipleMechanismsMediaAvailable(string[] types)
        {
            // Media for a combination exist when the build map has an external-axis library for
            // the joined type string.
            string typeString = BuildMultiMechSearchString(types);

            var alternatives = GetExternalAxisLibraryByType(typeString);
            return alternatives != null;
        }

        /// <summary>
        /// Non-track types keep their order and any number of "track" entries become a single
        /// trailing one, e.g. {"track","irbp","motorunit","track"} gives "irbp,motorunit,track".
        /// </summary>
        public static string BuildMultiMechSearchString(string[] types)
        {
            string searchTypes = String.Empty;
            bool containsDynamicTrack = false;
            foreach (string type in types)
            {
                if (type == "track")
                {
                    containsDynamicTrack = true;
                }
                else
                {
                    searchTypes += (searchTypes.Length > 0 ? "," + type : type);
                }
            }

            if (containsDynamicTrack)
            {
                searchTypes += ",track";
            }
            return searchTypes;
        }

        public bool AllTCPRobotsSupportsExtAxis()
        {
            // With no TCP robot the answer is false even though nothing would fail the loop.
            if (GetTcpRobotCount() == 0)
                return false;

            for (int i = 0; i < Model.Tasks.Count; i++)
            {
                foreach (var m in Model.Tasks[i])
                {
                    // Every Robot mechanism is checked, not only TCP robots, and one without a
                    // library or ExternalAxisKey makes the result false.
                    if (m.MechanismType == ABB.Robotics.RobotStudio.Stations.MechanismType.Robot)
                    {
                        var library = SystemBuildMap.GetRobotLibrary(m);
                        if (library == null || string.IsNullOrEmpty(library.ExternalAxisKey))
                            return false;
                    }
                }
            }
            return true;
        }

        public string GetModelName(MechanismFacade track)
        {
            return SystemBuildMap.GetModelName(track);
        }

        /// <summary>
        /// Passes straight through to the build map, which gives the drive count for the robot.
        /// </summary>
        public int GetAdditionalDriveCount(MechanismFacade tcpRobot)
        {
            return SystemBuildMap.GetAdditionalDriveCount(tcpRobot);
        }

        /// <summary>
        /// Returns null when no library matches; IsMultipleMechanismsMediaAvailable relies on that
        /// null.
        /// </summary>
        public object GetExternalAxisLibraryByType(string searchTypes)
        {
            return SystemBuildMap.GetExternalAxisLibraryByType(searchTypes);
        }
    }
}
