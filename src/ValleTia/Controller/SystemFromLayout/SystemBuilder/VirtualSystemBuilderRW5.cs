/*
 * Builds a robot controller virtual system from a layout model, in two phases. PrepareSystemAsync
 * creates the model helper and fills a system-builder XML document with drive modules, option
 * groups, external-axis options and tracks. It then saves that document to a temporary file and
 * runs the system builder on it. FinalizeSystemAsync starts a virtual controller for the built
 * system, loads track, positioner, motor-unit and gear-unit configuration files, then updates
 * joint limits, arm loads and frames, restarting when anything changed. Both phases share
 * _modelHelper and the list of added mechanisms, so PrepareSystemAsync must run first on the same
 * instance. The class also renders System.xml as HTML, deletes a system folder and finds the
 * newest RobotWare media.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.Controller.SystemFromLayout.BuildMap;
using ValleTia.Controller.SystemFromLayout.Model;
using ValleTia.Controller.SystemFromLayout.Model.Validation;
using ValleTia.GUISupport;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace ValleTia.Controller.SystemFromLayout.SystemBuilder
{
    /// <summary>
    /// Defines various operation for the CAP Station Controllers
    /// </summary>
    public class VirtualSystemBuilderRW5 : IVirtualSystemBuilder
    {
        // Keep which mechanisms we have added
        private readonly List<MechanismFacade> _listOfAddedMechanisms = new List<MechanismFacade>();
        /// <summary>
        /// Set only in PrepareSystemAsync. FinalizeSystemAsync, ShowOptionsDialog and every private
        /// builder read it, so calling them before PrepareSystemAsync dereferences null.
        /// </summary>
        private ModelHelperRW5 _modelHelper;
        /// <summary>
        /// Writer for the system-builder input. CreateSystemDocument fills it and CreateSystemAsync
        /// saves it once to a temporary file.
        /// </summary>
        private VirtualSystemBuilderXmlWriter _systemDocument;

        /// <summary>
        /// The build map is chosen by the RobotWare version of the model's install media. The
        /// helper is created first because the document steps read the model and the map through
        /// it. The document must be complete before CreateSystemAsync saves it.
        /// </summary>
        public async Task PrepareSystemAsync(ISystemFromLayoutModel model)
        {
            this._modelHelper = new ModelHelperRW5(SystemBuildMap.Load(model.RobotWareInfo.RobInstallMedia.Version), model);

            this.CreateSystemDocument();
            await this.CreateSystemAsync();
        }
        
        /// <summary>
        /// The writer takes the install media, the system folder and the paint flag. Drive modules
        /// go first, one per task that has a robot. SetSystemOptions runs between a read and a
        /// write of system options. AddExternalOptions ends with its own read only when it added
        /// something. SetExtOptions adds tracks before the closing write.
        /// </summary>
        private void CreateSystemDocument()
        {
            this._systemDocument = new VirtualSystemBuilderXmlWriter(this._modelHelper.Model.RobotWareInfo.RobInstallMedia, this._modelHelper.Model.SystemPath.FullName, this._modelHelper.IsPaintSystem());
            this.AddDriveModules();
            this._systemDocument.AddReadSystemOptions();
            this.SetSystemOptions();
            this._systemDocument.AddWriteSystemOptions();
            this.AddExternalOptions();
            this.SetExtOptions();
            this._systemDocument.AddWriteSystemOptions();
        }
        
        private async Task CreateSystemAsync()
        {
            // GetTempFileName creates an empty uniquely named file. Save then writes the document
            // into it, and the file is removed once the builder has returned.
            var systemDocumentPath = Path.GetTempFileName();
            this._systemDocument.Save(systemDocumentPath);
            // The quotes keep a temporary path that contains spaces as a single argument after
            // -build.
            await RobInstall.RunSystemBuilder(string.Format("-build \"{0}\"", systemDocumentPath));
            this.DeleteTempFile(systemDocumentPath);
        }

        private void DeleteTempFile(string systemDocumentPath)
        {
            File.Delete(systemDocumentPath);
        }

        /// <summary>
        /// The controller is started in PowerOn mode with only the mechanisms recorded during the
        /// build and configuration steps. When no controller comes back, the method returns without
        /// any configuration or restart.
        /// </summary>
        public async Task FinalizeSystemAsync(ISystemFromLayoutModel model)
        {
            var mapper = this.CreateStationVcMapper(model);
            var station = await StationVirtualControllerManager.StartNewController(model.SystemPath.FullName, VirtualControllerRestartMode.PowerOn, this._listOfAddedMechanisms.Select(x => x.Mechanism).ToArray(), false, mapper);
            if (station == null)
            {
                return;
            }
            // Unlike the start call, later restarts get every mechanism in the model. This is a
            // deferred LINQ query, so it is evaluated again each time a restart enumerates it.
            var mechanisms = this._modelHelper.Model.GetMechanisms().Select(x => x.Mechanism);

            var restart = false;
            // Configuration files are loaded and applied by a restart before the joint-limit,
            // arm-load and frame updates run. Those updates therefore act on the controller after
            // that restart.
            if (await this.AddConfigurationFilesAsync(station))
            {
                restart = true;
            }
            if (restart)
            {
                await StationVirtualControllerManager.RestartController(station, VirtualControllerRestartMode.Restart, mechanisms, false, mapper);
            }

            // The flag is cleared so that the second restart happens only if one of the three
            // updates below reports a change. Each update is awaited separately, so all three
            // always run.
            restart = false;

            if (await VirtualSystemBuilderHelper.UpdateJointLimits(station, mapper))
            {
                restart = true;
            }

            if (await VirtualSystemBuilderHelper.UpdateArmLoad(station, mapper))
            {
                restart = true;
            }

            if (await VirtualSystemBuilderHelper.SetTaskAndBaseframes(station, model, mechanisms, mapper))
            {
                restart = true;
            }

            if (restart)
            {
                // A half-second pause comes before the final restart. Only this restart passes
                // true as the fourth argument.
                await Task.Delay(500);
                await StationVirtualControllerManager.RestartController(station, VirtualControllerRestartMode.Restart, mechanisms, true, mapper);
            }
        }

        /// <summary>
        /// Registers each model mechanism under its build-map type. Two positioner types are
        /// expanded into composite strings of three unit types joined by "+". For example, a
        /// mechanism mapped to "IRBP_B" (compared case-insensitively) is registered as
        /// "irbp_k+irbp_a+irbp_a". Mechanisms for which OverrideJointLimits returns true are also
        /// marked so that joint-limit differences are ignored for them.
        /// </summary>
        private StationVcMapper CreateStationVcMapper(ISystemFromLayoutModel model)
        {
            var mapper = new StationVcMapper();
            foreach (var mechanism in model.GetMechanisms())
            {
                var type = this._modelHelper.SystemBuildMap.GetMechanismType(mechanism);
                if (string.Compare(type, "irbp_b", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    type = "irbp_k+irbp_a+irbp_a";
                }
                else if (string.Compare(type, "irbp_d", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    type = "irbp_r+irbp_a+irbp_a";
                }

                mapper.AddMechunitToLibraryMap(type, mechanism.Mechanism);
                if (VirtualSystemBuilderHelper.OverrideJointLimits(mechanism.Mechanism))
                {
                    mapper.IgnoreJointLimitsDifference(mechanism.Mechanism);
                }
            }
            return mapper;
        }

        public void ShowOptionsDialog(IntPtr handle)
        {
            // Wait blocks the calling thread until the options dialog task completes. The system
            // path comes from the helper set by PrepareSystemAsync.
            RobInstall.ShowEditOptionsDialog(this._modelHelper.Model.SystemPath.FullName, handle).Wait();
        }

        /// <summary>
        /// Returns null when the system folder has no System.xml, and throws FileNotFoundException
        /// when the localized stylesheet is missing. Otherwise it transforms the SystemProperties
        /// node into HTML held in memory. When that node is absent, the stream stays empty and the
        /// result is an empty string.
        /// </summary>
        public string GetSystemOptionsAsHtml(ISystemFromLayoutModel model)
        {
            string systemXmlPath = Path.Combine(model.SystemPath.FullName, "System.xml");
            if (!File.Exists(systemXmlPath))
            {
                return null;
            }
            System.Xml.XmlDocument systemXMLDoc = new System.Xml.XmlDocument();
            systemXMLDoc.Load(systemXmlPath);

            var stylesheet = AppConfiguration.FindLocalizedFile(Path.Combine(AppConfiguration.DataDirectory, "XSL"), @"SystemProperties.xsl");
            if (!File.Exists(stylesheet))
            {
                throw new FileNotFoundException();
            }

            var xslTransform = new System.Xml.Xsl.XslCompiledTransform();
            xslTransform.Load(stylesheet);
            // On an XmlDocument this path selects the root element only when it is named
            // SystemProperties.
            var systemPropertiesNode = systemXMLDoc.SelectSingleNode("SystemProperties");

            var systemPropertiesAsHTML = new MemoryStream();
            try
            {
                if (systemPropertiesNode != null)
                {
                    xslTransform.Transform(systemPropertiesNode, null, systemPropertiesAsHTML);
                }

                // The stream is rewound only after a successful transform. If Transform throws,
                // this line is skipped and reading starts from the stream's current position.
                systemPropertiesAsHTML.Seek(0, SeekOrigin.Begin);
            }
            catch
            {
                // muting errors happening inside .xsl file
            }
            
            return new StreamReader(systemPropertiesAsHTML).ReadToEnd();
        }

        /// <summary>
        /// Removes the system folder and everything under it. It does nothing when the model has no
        /// path or the folder does not exist.
        /// </summary>
        public void DeleteSystem(ISystemFromLayoutModel model)
        {
            var directory = model.SystemPath;
            if (directory == null || !directory.Exists)
            {
                return;
            }

            directory.Delete(true);
        }

        internal static RobInstallMedia GetLatestRobotWare()
        {
            // The "as" cast yields null when the stored option is not a string.
            string MediaPoolPath = Options.GetValue("SystemBuilder", "MediaPool") as string;

            // Keeps only media titled RobotWare, compared case-insensitively, and sorts them by
            // version with the highest first. FirstOrDefault returns null when the pool holds
            // none.
            var robots = RobInstall.GetAllMedias(MediaPoolPath)
                .Where(media => string.Equals(media.Title, "RobotWare", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(media => media.Version);
            return robots.FirstOrDefault();
        }
        
        /// <summary>
        /// Combines flags from the task count and the mechanism counts. With two tasks, one
        /// positioner, no tracks and no paint positioners, the result is MultiMove, ExternalAxis
        /// and Arc. With one positioner and one paint positioner, the positioner count becomes 0,
        /// so ExternalAxis is still set through mechUnitCount but Arc is not.
        /// </summary>
        private SystemType GetSystemType()
        {
            int noPositioners = this._modelHelper.GetPositionerCount();
            int noTracks = this._modelHelper.GetTrackCount();
            int mechUnitCount = this._modelHelper.GetPaintPositionerCount();

            // Workaround for paint non-belt(3HAC064157-001) and belt(3HAC064157-003) track
            // in which both rail track and positioner are considered as paint mechanism
            if (mechUnitCount == noPositioners)
            {
                noPositioners = 0;
            }

            SystemType t = this._modelHelper.Model.Tasks.Count > 1 ? SystemType.MultiMove : 0;
            t |= (noPositioners + noTracks + mechUnitCount > 0) ? SystemType.ExternalAxis : 0;
            t |= (noPositioners > 0) ? SystemType.Arc : 0;
            t |= this.IsMultipleAxisOptionNeeded() ? SystemType.MultipleAxisPositioner : 0;
            
            return t;
        }

        /// <summary>
        /// Numbers drive modules from 1 for each task whose mechanisms include a robot, taking the
        /// first robot found. For tasks [robot], [track only], [robot] the modules are 1 and 2,
        /// with no gap for the robotless task. A robot with no library key throws
        /// InvalidMechanismException.
        /// </summary>
        private void AddDriveModules()
        {
            ushort j = 1;
            for (int i = 0; i < this._modelHelper.Model.Tasks.Count; i++)
            {
                foreach (var mech in this._modelHelper.Model.Tasks[i])
                {
                    if (mech.MechanismType == MechanismType.Robot)
                    {
                        bool isPaint;

                        // The key depends on GetSystemType. When external axes are present, the
                        // robot's external-axis key is used instead of its plain key.
                        var key = this.GetKeyString(mech, out isPaint);
                        if (string.IsNullOrEmpty(key))
                        {
                            throw new InvalidMechanismException();
                        }

                        this._systemDocument.AddDriveModule(key, j);
                        j++;
                        // Recording the robot here puts it in the mechanism list passed to
                        // StartNewController in FinalizeSystemAsync.
                        this._listOfAddedMechanisms.Add(mech);

                        // Only needed to add Drive Module etc for main mechanism for task
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any external mechanical unit in any task has more than one
        /// active joint.
        /// </summary>
        private bool IsMultipleAxisOptionNeeded()
        {
            for (int i = 0; i < this._modelHelper.Model.Tasks.Count; i++)
            {
                foreach (var mech in this._modelHelper.Model.Tasks[i])
                {
                    if (mech.MechanismType == MechanismType.ExternalMechanicalUnit && mech.GetActiveJoints().Length > 1)
                    {
                        return ( true );
                    }
                }
            }
            return ( false );
        }

        /// <summary>
        /// Each flag is tested on its own, so several option groups can be added for the same
        /// system.
        /// </summary>
        private void SetSystemOptions()
        {
            var systemType = this.GetSystemType();

            if (systemType.HasFlag(SystemType.ExternalAxis))
            {
                this._systemDocument.AddExternalAxisOptions();
            }

            if (systemType.HasFlag(SystemType.MultiMoveCoordinated))
            {
                this._systemDocument.AddMultiMoveCoordinatedOptions();
            }

            if (systemType.HasFlag(SystemType.MultiMoveIndependent))
            {
                this._systemDocument.AddMultiMoveIndependentOptions();
            }

            if (systemType.HasFlag(SystemType.Arc))
            {
                this._systemDocument.AddArcOption();
            }

            if (systemType.HasFlag(SystemType.MultipleAxisPositioner))
            {
                this._systemDocument.AddMultiAxisOption();
            }
        }

        /// <summary>
        /// Picks one strategy from the mechanism counts, and the first matching branch wins. For
        /// example, one paint track, one track and no positioners use AddPaintTrack. Dynamic tracks
        /// without positioners, or one positioner with no track in a one- or three-task system, use
        /// the single-mechanism option. One positioner in a two-task system with one TCP robot uses
        /// the two-task variant. The listed track and positioner pairs use the multi-mechanism
        /// option.
        /// </summary>
        private void AddExternalOptions()
        {
            int noPositioners = this._modelHelper.GetPositionerCount();
            int noTracks = this._modelHelper.GetTrackCount();
            int noOfRobots = this._modelHelper.GetTcpRobotCount();
            int noDynamicTracks = this._modelHelper.GetDynamicTracksCount();
            int noPaintTracks = this._modelHelper.GetPaintTrackCount();

            // one track per system without positioner, -> special mechunit model
            // one track per system with positioner    -> special mechunit model + positioner model
            // two tracks per system without positioner -> special mechunit model
         
            if (noPositioners == 0 && noDynamicTracks == 0 && noTracks == 0)
            {
                // There are no motion devices in system.
                return;
            }

            if (noPaintTracks == 1 && noTracks == 1 && noPositioners == 0)
            {
                this.AddPaintTrack();
            }

            else if (noDynamicTracks >= 1 && noPositioners == 0)
            {
                this.AddSingleMechExternalOption();
            }
            else if (noPositioners == 1 && noTracks == 0 && (this._modelHelper.Model.Tasks.Count == 1 || this._modelHelper.Model.Tasks.Count == 3))
            {
                this.AddSingleMechExternalOption();
            }
            else if (noPositioners == 1 && noTracks == 0 && this._modelHelper.Model.Tasks.Count == 2 && noOfRobots == 1)
            {
                this.AddTwoTaskSingleMechExternalOption();
            }
            else if ((noTracks == 1 && noPositioners == 1) || (noTracks == 1 && noPositioners == 2) || (noTracks == 0 && noPositioners == 2))
            {
                string[] positionersTypes = this._modelHelper.GetPositionerType();
                this.AddMultipleMechExternalOption(positionersTypes);
            }
            else
            {
                // There are no motion devices in system.
                return;
            }
            
            // Reached only when one of the branches above ran; the early returns skip this read.
            this._systemDocument.AddReadSystemOptions();
        }

        /// <summary>
        /// Handles every external mechanical unit in every task. The option path comes from the
        /// library entry: the single variant when the unit's task has a TCP robot, otherwise the
        /// multiple variant. The option is added and the unit recorded only when both a key and a
        /// directory are resolved. Otherwise the unit is skipped without error.
        /// </summary>
        private void AddSingleMechExternalOption()
        {
            for (int i = 0; i < this._modelHelper.Model.Tasks.Count; i++)
            {
                foreach (var mech in this._modelHelper.Model.Tasks[i])
                {
                    if (mech.MechanismType == MechanismType.ExternalMechanicalUnit)
                    {
                        var info = this._modelHelper.SystemBuildMap.GetExternalAxisLibrary(mech);
                        if (info == null)
                        {
                            throw new InvalidMechanismException();
                        }
                        string KeyString = string.Empty;
                        string path = string.Empty;

                        string exteaxKeyPath = _modelHelper.GetTcpRobotCount(_modelHelper.Model.Tasks[i]) > 0 ?
                            info.ExternalOptionSingle :
                            info.ExternalOptionMultiple;

                        // When the configured value is not an existing file, it is first tried as
                        // a folder under the media pool that holds extkey.kxt. Failing that, it is
                        // treated as the key itself, and a media with the same key is looked up.
                        if (!File.Exists(exteaxKeyPath))
                        {
                            //There is situation possible causing this error - extOption config file can be empty if chosen from source file
                            //not file from media pool
                            string extMaskFileFromMediaPool = string.Empty;
                            // Any exception from building the media pool path leaves
                            // extMaskFileFromMediaPool empty. The existence check below then fails
                            // and the key-lookup branch runs.
                            try
                            {
                                path = Path.Combine(RobInstall.GetMediaPoolPath(), exteaxKeyPath);
                                extMaskFileFromMediaPool = Path.Combine(path, @"extkey.kxt");
                            }
                            catch (Exception)
                            {

                            }
                            if (File.Exists(extMaskFileFromMediaPool))
                            {
                                KeyString = GetKeyString(extMaskFileFromMediaPool);
                            }
                            else
                            {
                                KeyString = exteaxKeyPath;
                                // When no media matches this key, path stays empty and the unit is
                                // not added.
                                path = GetProgramMatchingExtKeyInMediaPool(KeyString, this._modelHelper.Model.RobotWareInfo.Version);
                            }
                        }
                        else
                        {
                            // An existing file gives both values: its folder becomes the option
                            // path and its first non-blank line the key.
                            path = Path.GetDirectoryName(exteaxKeyPath);
                            KeyString = GetKeyString(exteaxKeyPath);
                        }
                        if (!string.IsNullOrEmpty(KeyString) && !string.IsNullOrEmpty(path))
                        {
                            this._systemDocument.AddAdditionalOption(KeyString, path);
                            this._listOfAddedMechanisms.Add(mech);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the two-task option path of each external unit's library entry. A path that is not
        /// an existing file is resolved under the media pool, and its key is read through
        /// GetMediaExtKey. Unlike AddSingleMechExternalOption, the option is added and the unit
        /// recorded whatever key comes back, including null or empty.
        /// </summary>
        private void AddTwoTaskSingleMechExternalOption()
        {
            for (int i = 0; i < this._modelHelper.Model.Tasks.Count; i++)
            {
                foreach (MechanismFacade mech in this._modelHelper.Model.Tasks[i])
                {
                    if (mech.MechanismType == MechanismType.ExternalMechanicalUnit)
                    {
                        var info = this._modelHelper.SystemBuildMap.GetExternalAxisLibrary(mech);
                        if (info == null)
                        {
                            throw new InvalidMechanismException();
                        }

                        string KeyString = string.Empty;
                        string path;
                        if (!File.Exists(info.ExternalOptionSingle2Tasks))
                        {
                            path = Path.Combine(RobInstall.GetMediaPoolPath(), info.ExternalOptionSingle2Tasks);
                            KeyString = this.GetMediaExtKey(path);
                        }
                        else
                        {
                            path = Path.GetDirectoryName(info.ExternalOptionSingle2Tasks);
                            KeyString = GetKeyString(info.ExternalOptionSingle2Tasks);
                        }

                        this._systemDocument.AddAdditionalOption(KeyString, path);
                        this._listOfAddedMechanisms.Add(mech);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the system has no positioners. Units whose model name starts with any
        /// ValidDynamicTracks prefix are numbered 1, 2, 3 and so on, across all tasks in task
        /// order. The break after the first matching prefix keeps a unit from being counted twice.
        /// </summary>
        private void SetExtOptions()
        {
            int noPositioners = this._modelHelper.GetPositionerCount();
            int noTracks = this._modelHelper.GetTrackCount();
            if (noPositioners != 0)
            {
                return;
            }
            int currentTrackNumber = 0;
            for (int i = 0; i < this._modelHelper.Model.Tasks.Count; i++)
            {
                foreach (MechanismFacade mech in this._modelHelper.Model.Tasks[i])
                {
                    if (mech.MechanismType == MechanismType.ExternalMechanicalUnit)
                    {
                        string modelName = this._modelHelper.SystemBuildMap.GetModelName(mech);
                        foreach (string s in LegacyValidator.ValidDynamicTracks)
                        {
                            if (modelName.StartsWith(s))
                            {
                                currentTrackNumber++;
                                this._systemDocument.AddTrack(currentTrackNumber, mech.Mechanism, modelName);
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Joins the types with commas but moves "track" to the end, once. For example, ["track",
        /// "irbp_a", "irbp_b"] gives "irbp_a,irbp_b,track", and two "track" entries still give a
        /// single trailing ",track". The resulting string is the key for
        /// GetExternalAxisLibraryByType.
        /// </summary>
        private static string BuildMultiMechSearchString(IEnumerable<string> types)
        {
            string searchStr = string.Empty;
            bool isTrackAdded = false;
            foreach (string type in types)
            {
                if (type == "track")
                {
                    isTrackAdded = true;
                    continue;
                }
                searchStr += (searchStr.Length > 0) ? ("," + type) : type;
            }

            if (isTrackAdded)
            {
                searchStr += (",track");
            }
            return searchStr;
        }

        private void AddMultipleMechExternalOption(string[] types)
        {
            // All returns true for an empty array as well. So a positioner list that is empty or
            // made only of gear and motor units adds no option; AddConfigurationFilesAsync loads
            // configuration files for those units later.
            if (types.All(t => (t == "gearunit" || t == "motorunit")))
            {
                return;
            }
            
            string searchStr = BuildMultiMechSearchString(types);
 
            var info = this._modelHelper.SystemBuildMap.GetExternalAxisLibraryByType(searchStr);

            if (info == null)
            {
                throw new InvalidMechanismException();
            }

            // A one-task system takes the single option path and any other task count takes the
            // two-task path. The key is read from extkey.kxt inside that media pool folder.
            var path = this._modelHelper.Model.Tasks.Count == 1 ? info.ExternalOptionSingle : info.ExternalOptionSingle2Tasks;
            string sPath = Path.Combine(RobInstall.GetMediaPoolPath(), path);
            string KeyString = GetKeyString(sPath + @"\extkey.kxt");
            this._systemDocument.AddAdditionalOption(KeyString, sPath);

            // One shared option covers the whole combination, so every external unit in every task
            // is recorded as added.
            for (int i = 0; i < this._modelHelper.Model.Tasks.Count; i++)
            {
                foreach (MechanismFacade mech in this._modelHelper.Model.Tasks[i])
                {
                    if (mech.MechanismType == MechanismType.ExternalMechanicalUnit)
                    {
                        this._listOfAddedMechanisms.Add(mech);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns whether loaded configuration requires a restart. It exits with false when there
        /// is nothing to load: no tracks, no paint positioners, and positioners that are not all
        /// motor or gear units. It also exits when such positioners are present and their count
        /// differs from the paint-positioner count. Otherwise it writes and loads configuration for
        /// each external unit that has a configuration file, and for multitask track systems it
        /// also builds mechanical unit groups.
        /// </summary>
        private async Task<bool> AddConfigurationFilesAsync(RsIrc5Controller controller)
        {
            bool isRestartNeeded = false;

            bool isAllPositionersMotorOrGearUnit = false;

            var noPositioners = this._modelHelper.GetPositionerCount();
            var noTracks = this._modelHelper.GetTrackCount();
            var mechUnitCount = this._modelHelper.GetPaintPositionerCount();

            if (noPositioners > 0)
            {
                isAllPositionersMotorOrGearUnit = this._modelHelper.IsAllEaxMotorOrGearUnits();
            }

            if (!isAllPositionersMotorOrGearUnit && noTracks == 0 && mechUnitCount == 0)
            {
                // External axies get priority over paint-positioners.
                return ( false );
            }
            
            if (!isAllPositionersMotorOrGearUnit && noPositioners > 0 && noPositioners != mechUnitCount)
            {
                return ( false );
            }

            RobControllerConnection conn = controller.GetControllerConnection();

            // Generated files go to INTERNAL\CFGWIZARD under the system folder, which is created
            // if needed.
            string installPath = this.CreateInstallFolder();

            // Counter for added MechUnits of which CFG-file need to be added
            int noOfMechUnitsAdded = 0;
            // A single counter is shared by motor units and gear units, so together they pick the
            // M7, M8 and M9 files in the order they are met.
            int addedMotorUnits = 0;
            
            // Keep track of eaxises added to each task. It is important that the lists have the order of the tasks.
            List<List<string>> mechList = new List<List<string>>(this._modelHelper.Model.Tasks.Count);
            for (int taskIndex = 0; taskIndex < this._modelHelper.Model.Tasks.Count; taskIndex++)
            {
                var task = this._modelHelper.Model.Tasks[taskIndex];
                int noTaskMechUnitAdded = 0;
                foreach (MechanismFacade mech in task)
                {
                    int noTracks4task = this._modelHelper.GetTrackCount(task);
                    int iNoTracks = this._modelHelper.GetTrackCount();
                    if (mech.MechanismType == MechanismType.ExternalMechanicalUnit)
                    {
                        string modelName = this._modelHelper.SystemBuildMap.GetModelName(mech);
                        var info = this._modelHelper.SystemBuildMap.GetExternalAxisLibrary(mech);
                        var path = info.ConfigurationFile;
                        if (!string.IsNullOrEmpty(path))
                        {
                            string type = string.Empty;
                            if (info.Type != null)
                            {
                                type = info.Type;
                            }

                            // Tracks are taken from the library Tracks folder only when the
                            // configured path has no root. The first track overall uses the file
                            // as named. Later tracks use "<name>_Task<n>.cfg": for "T.cfg" as the
                            // third track this gives "T_Task3.cfg". A missing file throws
                            // FileNotFoundException. The rewritten copy is saved as moc<n>.cfg.
                            if (string.IsNullOrEmpty(Path.GetPathRoot(path)) && (type == "track"))
                            {
                                noOfMechUnitsAdded++;
                                noTaskMechUnitAdded++;
                                string moc = path;
                                if (noOfMechUnitsAdded > 1)
                                {
                                    moc = Path.ChangeExtension(moc, null);
                                    moc = (moc + "_Task" + noOfMechUnitsAdded + ".cfg");
                                }
                                string toc = Path.Combine(AppConfiguration.ABBLibraryDirectory, "Tracks");
                                toc = Path.Combine(toc, moc);

                                if (!File.Exists(toc))
                                {
                                    throw new FileNotFoundException();
                                }

                                string outputFile = installPath + @"\moc" + noOfMechUnitsAdded + ".cfg";
                                string content = File.ReadAllText(toc);
                                StreamWriter newConfigFile = File.CreateText(outputFile);
                                // When the task holds more than one track, the axis and drive
                                // references are renumbered onto drive module 1. For the second
                                // track of a task that is third overall, "logical_axis 7" becomes
                                // "logical_axis 8", "-drive_module 3" becomes "-drive_module 1",
                                // and "M7DM3" becomes "M8DM1".
                                if (noTracks4task > 1)
                                {
                                    content = content.Replace("logical_axis 7", string.Format("logical_axis {0}", noTaskMechUnitAdded + 6));
                                    content = content.Replace(string.Format("-drive_module {0}", noOfMechUnitsAdded), "-drive_module 1");
                                    content = content.Replace(string.Format("-use_drive_module \"drive_module_{0}\"", noOfMechUnitsAdded), "-use_drive_module \"drive_module_1\"");
                                    content = content.Replace(string.Format("-use_trafo \"trafo_dm{0}\"", noOfMechUnitsAdded), "-use_trafo \"trafo_dm1\"");
                                    content = content.Replace(string.Format("-use_dc_link \"dc_link_dm{0}\"", noOfMechUnitsAdded), "-use_dc_link \"dc_link_dm1\"");
                                    content = content.Replace(string.Format("-use_drive_unit \"M7DM{0}\"", noOfMechUnitsAdded), string.Format("-use_drive_unit \"M{0}DM1\"", noTaskMechUnitAdded + 6));
                                }
                                else if (this._modelHelper.GetTcpRobotCount(task) == 0 && iNoTracks == 1)
                                {
                                    content = content.Replace(string.Format("-drive_module {0}", noOfMechUnitsAdded), "-drive_module 1");
                                    content = content.Replace(string.Format("-use_drive_module \"drive_module_{0}\"", noOfMechUnitsAdded), "-use_drive_module \"drive_module_1\"");
                                    content = content.Replace(string.Format("-use_trafo \"trafo_dm{0}\"", noOfMechUnitsAdded), "-use_trafo \"trafo_dm1\"");
                                    content = content.Replace(string.Format("-use_dc_link \"dc_link_dm{0}\"", noOfMechUnitsAdded), "-use_dc_link \"dc_link_dm1\"");
                                    if (noTracks4task > 1)
                                    {
                                        content = content.Replace("logical_axis 7", string.Format("logical_axis {0}", noTaskMechUnitAdded + 6));
                                        content = content.Replace(string.Format("-use_drive_unit \"M7DM{0}\"", noOfMechUnitsAdded), string.Format("-use_drive_unit \"M{0}DM{1}\"", noTaskMechUnitAdded + 6, (taskIndex >= 4 ? taskIndex - 3 : taskIndex + 1).ToString()));
                                    }
                                }

                                newConfigFile.Write(content);
                                newConfigFile.Close();
                                // From here on, the generated copy rather than the library file is
                                // what gets loaded and recorded.
                                path = outputFile;

                                // A robotless task also gets a drive configuration from the
                                // install media. That file is loaded before the track's own file.
                                // The drive number is taskIndex + 1 for the first four tasks and
                                // taskIndex - 3 from the fifth on. For taskIndex 2 and the task's
                                // first track, this loads EXT_DRIVE_7T_DM3.cfg from drv3_lib.
                                if (this._modelHelper.GetTcpRobotCount(task) == 0)
                                {
                                    string driveNo = (taskIndex >= 4 ? taskIndex - 3 : taskIndex + 1).ToString();
                                    string extdriveCfgFile = this._modelHelper.Model.RobotWareInfo.RobInstallMedia.Path +
                                        string.Format(@"\robots\drv{0}_lib\drvcfg\EXT_DRIVE_{1}T_DM{2}.cfg", driveNo, (noTaskMechUnitAdded + 6).ToString(), driveNo);
                                    await VirtualSystemBuilderHelper.LoadCfgFileAsync(conn, extdriveCfgFile, RobCfgLoadMode.Add);
                                }
                            }
                            else if (type == "irbp")
                            {
                                // Positioner configuration paths are taken relative to the library
                                // Positioners folder and are not checked for existence here.
                                string trackDir = Path.Combine(AppConfiguration.ABBLibraryDirectory, "Positioners");
                                path = Path.Combine(trackDir, path);
                            }
                            else if (type == "motorunit")
                            {
                                string MotorUnitCfgFile = this.GetMotorUnitCfgFile(addedMotorUnits, modelName);
                                addedMotorUnits++;
                                // A missing motor-unit file returns at once. Remaining mechanisms
                                // and the unit-group step are then skipped, and the result
                                // reflects only what was loaded so far.
                                if (!File.Exists(MotorUnitCfgFile))
                                {
                                    return isRestartNeeded;
                                }
                                path = MotorUnitCfgFile;
                            }
                            else if (type == "gearunit")
                            {
                                string GearUnitCfgFile = this.GetGearUnitCfgFile(addedMotorUnits, modelName);
                                addedMotorUnits++;
                                if (!File.Exists(GearUnitCfgFile))
                                {
                                    return isRestartNeeded;
                                }
                                path = GearUnitCfgFile;
                            }
                            
                            // Types other than track, irbp, motorunit and gearunit load the
                            // configured path as given. Every load uses Add mode.
                            await VirtualSystemBuilderHelper.LoadCfgFileAsync(conn, path, RobCfgLoadMode.Add);

                            isRestartNeeded = true;
                            this._listOfAddedMechanisms.Add(mech);
                            
                            // Add the inserted config to a list of mechanisms that later can be used for creating link for a MU in MUGroup. 
                            while (mechList.Count <= taskIndex)
                            {
                                mechList.Add(new List<string>());
                            }
                            mechList[taskIndex].Add(path);
                        }
                    }
                }
            }         
            // Unit groups are built only for systems without positioners that loaded at least one
            // track file and have more than one task.
            if (noPositioners > 0 || noOfMechUnitsAdded == 0)
            {
                return ( isRestartNeeded );
            }
 
            if (this._modelHelper.Model.Tasks.Count == 1)
            {
                return (isRestartNeeded);
            }

            // A separate task section is written when any task has no TCP robot.
            bool useSeparateTask = false;
            foreach (SystemFromLayoutTask task in this._modelHelper.Model.Tasks)
            {
                if (this._modelHelper.GetTcpRobotCount(task) == 0)
                {
                    useSeparateTask = true;
                }
            }
            await this.BuildMechUnitGroupAndTaskAsync(conn, installPath, mechList, useSeparateTask);

            return ( isRestartNeeded );
        }

        /// <summary>
        /// Returns an empty string when the mechanism has no robot library entry, which makes
        /// AddDriveModules throw. The key chosen depends on whether the system type includes
        /// external axes.
        /// </summary>
        private string GetKeyString(MechanismFacade mech, out bool isPaint)
        {
            isPaint = false;
            var robotInfo = this._modelHelper.SystemBuildMap.GetRobotLibrary(mech);
            if (robotInfo == null)
            {
                return ( string.Empty );
            }
            isPaint = robotInfo.IsPaint;
            return ( this.GetSystemType().HasFlag(SystemType.ExternalAxis) ? robotInfo.ExternalAxisKey : robotInfo.Key );
        }
        
        private static string GetKeyString(string path)
        {
            // Returns the first non-blank line, trimmed. It gives an empty string when the file is
            // missing, and null when the file holds only blank lines.
            return ( File.Exists(path) ? File.ReadLines(path).Select(l => l.Trim()).FirstOrDefault(l => !string.IsNullOrEmpty(l)) : string.Empty );
        }
        
        private string CreateInstallFolder()
        {
            string strInstallPath = this._modelHelper.Model.SystemPath.FullName + @"\INTERNAL\CFGWIZARD";
            // CreateDirectory does nothing when the folder already exists, so repeated calls reuse
            // it.
            Directory.CreateDirectory(strInstallPath);
            return strInstallPath;
        }

        /// <summary>
        /// Writes one MECHANICAL_UNIT_GROUP entry per task in mechList, and optionally CAB_TASKS
        /// entries, then loads the file as SYS.cfg. Unit numbers run across tasks. For [[a], [b]]
        /// with a robot only in task 1, the groups are rob1 with Robot "ROB_1" and unit 1 "TRACK",
        /// and rob2 with an empty Robot and unit 2 "TRACK2". The tasks are then T_ROB1 and
        /// T_TRACK2.
        /// </summary>
        private async Task BuildMechUnitGroupAndTaskAsync(RobControllerConnection conn, string path, List<List<string>> mechList, bool useSeparateTask)
        {
            // Build up name of CFG data.
            var strSYSCfg = new System.Text.StringBuilder("SYS:CFG_1.0:5:0::\n#\nMECHANICAL_UNIT_GROUP:\n");

            int muIndex = 1;
            for (int taskIndex = 0; taskIndex < mechList.Count; taskIndex++)
            {
                var strNumRobot = (taskIndex + 1).ToString();
                SystemFromLayoutTask task = this._modelHelper.Model.Tasks[taskIndex];
                strSYSCfg.Append("-Name \"rob" + strNumRobot + "\" " +
                                 " -Robot \"" + ((this._modelHelper.GetTcpRobotCount(task) == 0) ? "" : ("ROB_" + strNumRobot)) + "\"");
                for (int mechIndex = 0; mechIndex < mechList[taskIndex].Count; mechIndex++)
                {
                    strSYSCfg.Append(" -MechanicalUnit_" + muIndex + " \"" + ((muIndex == 1) ? "TRACK" : ("TRACK" + muIndex)) + "\"");
                    // Appends a backslash and a line break after each unit, so the next attribute
                    // follows on a continued line.
                    strSYSCfg.Append("\\\n");
                    muIndex++;
                }

                strSYSCfg.Append(" -UseMotionPlanner \"motion_planner_" + strNumRobot + "\"\n\n");
            }
            
            if (useSeparateTask)
            {
                strSYSCfg.Append("CAB_TASKS:\n ");
                for (int taskIndex = 0; taskIndex < mechList.Count; taskIndex++)
                {
                    var strNumRobot = (taskIndex + 1).ToString();
                    SystemFromLayoutTask task = this._modelHelper.Model.Tasks[taskIndex];
                    strSYSCfg.Append("-Name \"" + ((this._modelHelper.GetTcpRobotCount(task) == 0) ? ("T_TRACK" + strNumRobot) : ("T_ROB" + strNumRobot)) + "\"");
                    strSYSCfg.Append(" -Type \"NORMAL\" -UseMechanicalUnitGroup  \"rob" + strNumRobot + "\" -MotionTask\n");
                }
            }

            // The file is overwritten on each call and then loaded in Add mode.
            path += @"\SYS.cfg";
            StreamWriter sysFile = new StreamWriter(path);

            sysFile.Write(strSYSCfg.ToString());
            sysFile.Close();
            await VirtualSystemBuilderHelper.LoadCfgFileAsync(conn, path, RobCfgLoadMode.Add);
        }

        /// <summary>
        /// Records every external mechanical unit as added without writing any option to the
        /// document.
        /// </summary>
        private void AddPaintTrack()
        {
            for (int i = 0; i < this._modelHelper.Model.Tasks.Count; i++)
            {
                foreach (var mech in this._modelHelper.Model.Tasks[i])
                {
                    if (mech.MechanismType == MechanismType.ExternalMechanicalUnit)
                    {
                        var info = this._modelHelper.SystemBuildMap.GetExternalAxisLibrary(mech);
                        this._listOfAddedMechanisms.Add(mech);
                    }
                }
            }
        }

        /// <summary>
        /// Searches all media, first for one whose extension key equals KeyString and whose version
        /// equals the system's RobotWare version. Failing that, it takes the highest version with
        /// the same key. It returns an empty string when no media matches, and GetMediaExtKey reads
        /// key files for each media it checks.
        /// </summary>
        private string GetProgramMatchingExtKeyInMediaPool(string KeyString, RobMediaVersion rwVersion)
        {
            var media = RobInstall.GetAllMedias();
            var selectedType = media.FirstOrDefault(m => GetMediaExtKey(m.Path) == KeyString && m.Version == rwVersion);
            selectedType = selectedType ?? media.Where(m => GetMediaExtKey(m.Path) == KeyString).OrderByDescending(m => m.Version).FirstOrDefault();
            if (selectedType == null)
            {
                return string.Empty;
            }
            return ( selectedType.Path );
        }

        /// <summary>
        /// Reads the key from extkey.kxt, or from the second key file name when the first is
        /// absent. It returns null when neither file exists.
        /// </summary>
        private string GetMediaExtKey(string mediaDir)
        {
            string mediaExtKeyFilePath = Path.Combine(mediaDir, @"extkey.kxt");
            if (File.Exists(mediaExtKeyFilePath))
            {
                return GetKeyString(mediaExtKeyFilePath);
            }

            mediaExtKeyFilePath = Path.Combine(mediaDir, @"XX-XXXXX_TRACK.kxt");
            if (File.Exists(mediaExtKeyFilePath))
            {
                return GetKeyString(mediaExtKeyFilePath);
            }

            return null;
        }
        
        private string GetMotorUnitCfgFile(int noOfAddedMotorUnits, string modelname)
        {
            return GetMotorUnitOrGearUnitCfgFile("MotorUnits", noOfAddedMotorUnits, modelname);
        }

        private string GetGearUnitCfgFile(int noOfAddedMotorUnits, string modelname)
        {
            return GetMotorUnitOrGearUnitCfgFile("GearUnits", noOfAddedMotorUnits, modelname);
        }

        private string GetMotorUnitOrGearUnitCfgFile(string type,int noOfAddedMotorUnits, string modelname)
        {
            var temp = Path.Combine(this._modelHelper.Model.RobotWareInfo.RobInstallMedia.Path, Path.Combine("utility", type));
            if (!Directory.Exists(temp))
            {
                return string.Empty;
            }
            //remove _ from modelnema.
            modelname = modelname.Replace("_", string.Empty);

            var arrayofDirectories = Directory.GetDirectories(temp);
            foreach (var directory in arrayofDirectories)
            {
                if (directory.Contains(modelname))
                {
                    temp = Path.Combine(directory, "DM1");
                    break;
                }
            }
            // When no subdirectory matches, the search runs in the utility type folder itself.
            // FirstOrDefault returns null when no file has the module name, and the caller's
            // File.Exists check treats that as missing.
            if (noOfAddedMotorUnits < 3)
            {
                var module = noOfAddedMotorUnits == 0 ? "M7" : (noOfAddedMotorUnits == 1 ? "M8" : "M9");
                temp = (Directory.GetFiles(temp)).FirstOrDefault(s => s.Contains(module));
            }
            else
            {
                return string.Empty;
            }
            return temp;
        }
    }
}
