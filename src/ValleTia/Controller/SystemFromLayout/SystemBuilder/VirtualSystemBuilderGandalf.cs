/*
 * Builds a virtual controller system from a layout model in three phases that must run in order.
 * PrepareSystemAsync resets and fills the instance state: the controller system with its products,
 * options and licenses, the configuration files per task, and the mechanisms whose setup comes
 * from templates ("featured"). CreateSystemAsync writes that system to disk as a virtual
 * controller, and it refuses to run before preparation. ConfigureSystemAsync then starts the
 * controller, loads the gathered configuration, applies joint limits, arm loads and frames with
 * restarts between steps, and adds a main module. The options dialog and HTML summary read the
 * same prepared system, and DeleteSystem removes the system folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RIM;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.AttachmentManager;
using ValleTia.Controller.SystemFromLayout.Model;
using ValleTia.Controller.SystemFromLayout.Utility;
using ValleTia.RAPIDSync.Services;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.Gandalf;
using RobotStudio.Services.Systems.SystemBuilder;
using RobotStudio.Services.Systems.TemplateSystems;
using RobotStudio.UI.Controller.GandalfOptions;
using RobotStudio.UI.Controller.SystemBuilder;
using RobotStudio.UI.Packages;
using Mode = ABB.Robotics.RobotStudio.Stations.VirtualControllerRestartMode;

namespace ValleTia.Controller.SystemFromLayout.SystemBuilder
{
    /// <summary>
    /// Builds Systems from KinematicEditor.
    /// </summary>
    internal class VirtualSystemBuilderGandalf : IVirtualSystemBuilder
    {
        #region private fields

        /// <summary>
        /// The system under construction; null until PrepareSystemAsync creates it, and
        /// CreateSystemAsync throws while it is null.
        /// </summary>
        private ControllerSystem2 _controllerSystem;
        /// <summary>
        /// Configuration files collected per task during preparation; when non-empty,
        /// ConfigureSystemAsync loads them, writes task configuration and restarts the controller.
        /// </summary>
        private List<ConfigurationFile> _configurationFiles;
        /// <summary>
        /// Mechanisms configured by templates; handed to the controller at start-up and skipped
        /// when writing mechanical unit groups.
        /// </summary>
        private List<MechanismFacade> _featuredMechanisms;

        #endregion

        #region IVirtualSystemBuilder functions

        /// <summary>
        /// Each call starts from fresh state, so repeated preparations do not accumulate products,
        /// files or mechanisms.
        /// </summary>
        public async Task PrepareSystemAsync(ISystemFromLayoutModel model)
        {
            _controllerSystem = new ControllerSystem2(model.SystemName, string.Empty);
            _configurationFiles = new List<ConfigurationFile>();
            _featuredMechanisms = new List<MechanismFacade>();

            // Expects the model helper to be a ModelHelperGandalf; the 'as' cast yields null
            // otherwise and the property access then throws.
            MechanismHelperGandalf mechHelper = (model.ModelHelper as ModelHelperGandalf).MechHelper;

            List<ProductInfo> prods = new List<ProductInfo>();
            List<OptionInfo> features = new List<OptionInfo>();
            var aduCount = 0;

            // For RobotWare 7 and later, a first pass gathers products and features for every
            // model group, so the system is prepared with them, and counts the ADU groups.
            if (model.RobotWareInfo.Version.Major >= 7)
            {
                //Adding and configuring of transferTracks and track robots done in system products
                foreach (var task in model.Tasks)
                {
                    // One template lookup per distinct model name in a task, with the task number
                    // being the 1-based task index.
                    foreach (var modelGroup in task.GroupBy(m => m.ModelName))
                    {
                        var items = new List<ITemplateItem>();
                        // This overload also fills prods, which is passed to PrepareSystem below;
                        // the orientation is fixed to zero in this pass.
                        TemplateStoreRpk.GetTemplateItems(model.RobotWareInfo.Version, mechHelper,
                                                          model.Tasks.IndexOf(task) + 1, modelGroup.Select(m => m.ModelName),
                                                          Vector3.ZeroVector, items, prods);
                        var newFeatures = TemplateStoreRpk.GetFeatures(items);
                        // A group counts once however many ADU options it yields.
                        if (newFeatures.Any(o =>
                                                o.OptionID.StartsWith(
                                                    "abb.robotics.robotcontrol.drivesystems.powerunits.adu")))
                        {
                            aduCount++;
                        }
                        features.AddRange(newFeatures);
                    }
                }
            }
            // For RobotWare below 7 both lists are still empty here, so the system is prepared
            // without extra products or features.
            await SystemBuilderFactory.GetSystemBuilder(model.RobotWareInfo).PrepareSystem(
                _controllerSystem, model.RobotWareInfo.RpkInfo, prods, features);

            // Upper limit of ADU options kept per task by FilterADUs, lowered when several groups
            // bring ADUs.
            var maxADUs = 6;
            if (model.Tasks.Count > 1)
            {
                if (aduCount > 1)
                {
                    // Integer division: with 2 ADU groups each task keeps 3 ADU options, with 4
                    // groups each keeps 1.
                    maxADUs = 6 / aduCount; // because only one adu group is supported. Reduce number to available.
                }
                //Add features to control the way the multimove system should behave.
                var attributes = new Dictionary<string, string>();
                // A multimove template is only requested with more than one task, and the
                // mechanism count given is the task count.
                attributes["nummechs"] = model.Tasks.Count.ToString();
                // The system is "independent" when any task starts with a transfer track,
                // otherwise "coordinated"; First() throws on an empty task.
                attributes["mmtype"] = model.Tasks.Any(t => t.First().IsTransferTrack())
                                           ? "independent"
                                           : "coordinated";
                var items = TemplateStoreRpk.GetFeatures(TemplateStoreRpk.GetItemsFromBaseTemplate(
                    model.RobotWareInfo.Version, "Multimove", attributes).ToList()).ToList();
                SystemBuilderRpkBase.AddOptions(_controllerSystem, items);
            }

            foreach (var task in model.Tasks)
            {
                // Only a multi-arm robot in the second task (index 1) is treated this way; the
                // same robot in another task goes through the normal template path.
                if (mechHelper.IsMultiArmRobot(task.First().ModelName) && model.Tasks.IndexOf(task) == 1)
                {
                    //Add the second arm (rob2) as featured to prevent baseframes and tasks to be created for it.
                    //The configuration for the second arm is defined in the first arm.
                    _featuredMechanisms.Add(task.First());
                    continue;
                }

                // The 1-based task number used for template items and configuration files.
                var taskNumber = model.Tasks.IndexOf(task) + 1;
                var modelGroups = task.GroupBy(m => m.ModelName);
                var items = new List<ITemplateItem>();
                foreach (var group in modelGroups)
                {
                    // The first robot of the group supplies its global Euler ZYX orientation to
                    // the template; a group without a robot uses the zero vector.
                    var refMech = group.FirstOrDefault(m => m.MechanismType == MechanismType.Robot);

                    // When the template lookup returns true, every mechanism of the group is
                    // marked featured.
                    if (TemplateStoreRpk.GetTemplateItems(
                        model.RobotWareInfo.Version, mechHelper, taskNumber,
                        group.Select(m => m.ModelName),
                        refMech?.Mechanism.Transform.GlobalMatrix.EulerZYX ?? Vector3.ZeroVector, items))
                    {
                        _featuredMechanisms.AddRange(group);
                    }
                }

                //Check for RobotPackages!
                var newFeatures = TemplateStoreRpk.GetFeatures(items).ToList();
                // Filters the option list in place before products are resolved.
                TemplateStoreRpk.FilterOptions(newFeatures);
                if (model.RobotWareInfo.Version.Major >= 7)
                {
                    // Keeps at most maxADUs ADU options for this task.
                    FilterADUs(newFeatures, maxADUs);
                }
                // Resolves add-in features to products; features that cannot be resolved add no
                // product.
                var products = await GetAdditionalProducts(model.RobotWareInfo.RpkInfo, newFeatures);
                var existingProducts = _controllerSystem.GetProducts();
                // Products already in the system are skipped, so each product and its virtual
                // license are added once even when several tasks need it.
                foreach (var p in products
                    .Where(p => !existingProducts.Contains(p.ProductInformation)))
                {
                    SystemBuilderRpkBase.AddProduct(_controllerSystem, p.ProductInformation);
                    LicenseInformation virtualLicense = LicenseHelper.GetVirtualLicense(p);
                    _controllerSystem.AddLicense(virtualLicense);
                }
                SystemBuilderRpkBase.AddOptions(_controllerSystem, newFeatures);

                //Add the configuration.
                var confFilesToAdd = TemplateStoreRpk.GetCfgFilesFromTemplate(task.Select(m => m.ModelName), model.RobotWareInfo, taskNumber);
                _configurationFiles.AddRange(confFilesToAdd);
            }
        }

        /// <summary>
        /// Removes ADUs from features according to specified max number of ADUs
        /// </summary>
        private void FilterADUs(List<OptionInfo> features, int maxADUs)
        {
            // RW7 Graphical Programming does not work with more than one adu power unit
            foreach (var aduItem in features.Where(f => f.OptionID.Contains("powerunits.adu")).ToList().Skip(maxADUs))
            {
                features.Remove(aduItem);
            }
        }

        public async Task CreateSystemAsync(ISystemFromLayoutModel model)
        {
            // Guards the required order: PrepareSystemAsync sets both fields.
            if (_controllerSystem == null || _configurationFiles == null)
                throw new InvalidOperationException("Must call PrepareSystemAsync first.");

            // Creates the parent folder, including missing ancestors, so the controller can be
            // written below it.
            if (!Directory.Exists(model.SystemParentPath))
                Directory.CreateDirectory(model.SystemParentPath);

            // Remains null for RobotWare 7, which needs no unpacked product folder.
            string unpackedParentDir = null;

            SystemBuilderRpkBase systemBuilder;

            if (model.RobotWareInfo.Version.Major >= 7)
            {
                systemBuilder = new SystemBuilderRW7();
            }
            else
            {
                systemBuilder = new SystemBuilderRW6();
                // For RobotWare 6 the required products are unpacked first; when that yields null,
                // the parent of the RobotWare unpacked directory is used instead.
                unpackedParentDir = await SystemBuilderRpkBase.UnpackRequiredProductsAsync(_controllerSystem);
                unpackedParentDir = unpackedParentDir ?? model.RobotWareInfo.RpkInfo.UnpackedDirectory.Parent.FullName;
            }
               
            //Save new system.
            await systemBuilder.CreateVirtualController(
                _controllerSystem, model.SystemPath.FullName, unpackedParentDir);
        }

        public async Task ConfigureSystemAsync(ISystemFromLayoutModel model)
        {
            // The mapper is built once and reused for start-up and for every restart below.
            var mapper = CreateMapper(model); // contains mappings for station to VC

            //Start controller.
            RsIrc5Controller controller = await StationVirtualControllerManager.StartNewController(
                model.SystemPath.FullName, Mode.Initialize,
                _featuredMechanisms.Select(m => m.Mechanism), false, mapper);
            // A failed start logs a usage event and ends configuration without an error.
            if (controller == null)
            {
                UsageLogger.Log("ConfigureSystemAsync", "VCFailedToStartAbort");
                return;
            }
            // The full mechanism list, not only featured ones, is passed to the restarts.
            IEnumerable<Mechanism> mechanisms = model.GetMechanisms().Select(x => x.Mechanism);

            var restart = false;
            //Add configuration from dll.
            if (_configurationFiles.Count > 0)
            {
                // Configuration files are loaded before task configuration, so the task settings
                // are written on top of the loaded files.
                await AddConfigurationFilesAsync(controller);
                await AddTaskConfigurationAsync(controller, model);
                restart = true;
            }

            // Attach any joint bots to a ground robot to use the ground robots base frames.
            foreach (StationVcMapper.MechUnitInfo movedMech in mapper.MechunitsToLibraryList.Where(m =>
                         !string.IsNullOrEmpty(m.BaseFrameMovedByMechUnit) && m.mech != null))
            {
                // The ground robot is the first mapped unit whose name contains the referenced
                // name as a substring; entries without a mechanism give null and no attach
                // happens.
                var groundRobot = mapper.MechunitsToLibraryList.FirstOrDefault(m =>
                    m.MechanicalUnitName.Contains(movedMech.BaseFrameMovedByMechUnit))?.mech;
                if (groundRobot != null && AttachHandler.CanAttach(movedMech.mech, groundRobot))
                {
                    AttachHandler.DoAttach(new[] { movedMech.mech }, groundRobot, true);
                }
            }

            // The restart is only needed when configuration files were loaded.
            if (restart)
            {
                //Config file can have changet the joint limits and should then be restarted before setting other values in order for them not to get overwritten.
                await StationVirtualControllerManager.RestartController(controller, Mode.Restart, mechanisms, false, mapper);
            }
            // Reset so the second restart depends only on the updates below.
            restart = false;

            //Set JointLimits & ArmLoad
            if (await VirtualSystemBuilderHelper.UpdateJointLimits(controller, mapper))
            {
                restart = true;
            }
            if (await VirtualSystemBuilderHelper.UpdateArmLoad(controller, mapper))
            {
                restart = true;
            }

            //Get the virtual TCP and Baseframe offsets from the Kinematiceditor and replace the existing offsets.
            if (await VirtualSystemBuilderHelper.SetTaskAndBaseframes(controller, model, mechanisms, mapper, _controllerSystem))
            {
                restart = true;
            }

            if (restart)
            {
                await Task.Delay(500); //To ensure that the controller has time to have saved the EIO file.
                await StationVirtualControllerManager.RestartController(controller, Mode.Restart, mechanisms, false, mapper);
            }

            // Added last, after any restart, so the main module is not affected by the
            // configuration changes.
            await SystemHelper.AddMainModule(controller.GetControllerConnection());
        }

        /// <summary>
        /// Searches in two stages: first products found for the RobotWare version, then, for
        /// features still unresolved, the RobotWare package. Features found in neither stage are
        /// dropped without error, and Distinct removes duplicate products using RpkInfo's equality.
        /// </summary>
        private static async Task<List<RpkInfo>> GetAdditionalProducts
            (RpkInfo robotWare, List<OptionInfo> features)
        {
            var addinFeatures = features.Where(f => RpkInfo.IsAddinFeature(f.OptionID)).ToList();
            var products = new List<RpkInfo>();
            if (addinFeatures.Any())
            {
                //Find Addins in the RobotWare RPK (typical case with RW7)
                var finder = await RpkFinder.CreateAsync(robotWare.ProductInformation.ProductIdentity.Version, null);
                // Iterates over a copy so resolved features can be removed from addinFeatures
                // inside the loop.
                foreach (var opt in addinFeatures.ToArray())
                {
                    var found = finder.GetProducts(opt.OptionID);
                    if (found.Any())
                    {
                        products.AddRange(found);
                        addinFeatures.Remove(opt);
                    }
                }
            }
            if (addinFeatures.Any())
            {
                // The second stage runs only when the RobotWare has a package to search.
                if (robotWare.PackageComponent?.Package != null)
                {
                    var finder = await RpkFinder.CreateAsync(null, robotWare.PackageComponent.Package);
                    foreach (var opt in addinFeatures.ToArray())
                    {
                        var found = finder.GetProducts(opt.OptionID);
                        if (found.Any())
                        {
                            products.AddRange(found);
                            addinFeatures.Remove(opt);
                        }
                    }
                }
            }
            return products.Distinct().ToList();
        }

        /// <summary>
        /// With a single task no mechanical unit groups are written.
        /// </summary>
        private async Task AddTaskConfigurationAsync(RsIrc5Controller controller, ISystemFromLayoutModel model)
        {
            if (model.Tasks.Count == 1)
            {
                return;
            }

            var conn = controller.GetControllerConnection();
            // Runs the writes while holding configuration mastership.
            await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Configuration, async () =>
            {
                IRobConfiguration config = conn.Configuration;
                var taskNumber = 1;
                foreach (var task in model.Tasks)
                {
                    // For each non-featured mechanism, MechanicalUnit_1 of group "rob{n}" is set
                    // to "TRACK" for task 1 and "TRACK{n}" otherwise, e.g. task 3 gives rob3 and
                    // TRACK3. Several mechanisms in one task write the same value, and the counter
                    // advances for every task, including tasks with no remaining mechanism.
                    foreach (MechanismFacade mech in task.Except(_featuredMechanisms))
                    {
                        var rob = string.Format("rob{0}", taskNumber);
                        var track = taskNumber == 1 ? "TRACK" : string.Format("TRACK{0}", taskNumber);

                        await config.SetAttributeValue(
                            "SYS", "MECHANICAL_UNIT_GROUP", rob, "MechanicalUnit_1", track);
                    }
                    taskNumber++;
                }
            }, true);
        }

        /// <summary>
        /// Loads each file in Replace mode inside a fresh uncollider, which strips external-axis
        /// SYS and CAL ini data before the load and restores it afterwards.
        /// </summary>
        private async Task AddConfigurationFilesAsync(RsIrc5Controller controller)
        {
            foreach (ConfigurationFile cfgfile in _configurationFiles)
            {
                //In VC External Axes cannot have ini files without a corresponding robot in the same Task
                //UncolliderManager in Gandalf VC will fix this by not loading ini files where an ExternalAxis is in its own Task.
                //Remove any SYS and CAL ini data from ExternalAxis. And keeps a list of the axes ot remove. 
                //Load the config file in VC
                //Restore any ini file data for the axes in the list.
                var uncollider = new ExtAxisUncollider(controller.GetControllerConnection());
                await uncollider.ResolveExtAxisCollisionsAsync(async () =>
                {
                    await VirtualSystemBuilderHelper.LoadCfgFileAsync(
                        controller.GetControllerConnection(),
                        cfgfile.FullPath, RobCfgLoadMode.Replace);
                });
            }
        }

        /// <summary>
        /// True when any loaded product's manifest has feature information for the option's
        /// FeatureId.
        /// </summary>
        private bool IsOptionInLoadedProducts(SettingsManager settingsManager, Feature option)
        {
            return settingsManager.GetSettings2.Products.Any(product =>
                ProductManifestReader
                    .ProductManifestFileReader(product.ProductManifestStream)
                    .GetFeatureInformation(option.FeatureId) != null);
        }

        /// <summary>
        /// Maps every model mechanism to the "tcprobot" library entry and ignores joint limit
        /// differences for mechanisms whose limits are overridden.
        /// </summary>
        private StationVcMapper CreateMapper(ISystemFromLayoutModel model)
        {
            var mapper = new StationVcMapper();
            foreach (MechanismFacade mech in model.GetMechanisms())
            {
                mapper.AddMechunitToLibraryMap("tcprobot", mech.Mechanism);
                if (VirtualSystemBuilderHelper.OverrideJointLimits(mech.Mechanism))
                    mapper.IgnoreJointLimitsDifference(mech.Mechanism);
            }
            return mapper;
        }

        #region Options Functions

        /// <summary>
        /// Uses the prepared system, so PrepareSystemAsync must have run first.
        /// </summary>
        public void ShowOptionsDialog(IntPtr handle)
        {
            var platters = new List<string>
                { "Robot", "Drive System", "Additional Drive Units", "Positioners", "Track" };
            // The two paint entries, one of them a regular expression pattern, are added only when
            // the system is not a paint system.
            if (!_controllerSystem.IsPaintSystem())
                platters.AddRange(new[] { "Application Paint", "regex:^Paint robot" });

            GandalfOptionsDialog.ShowDialog(_controllerSystem, platters);
        }

        #endregion
        #region Model Info Functions

        /// <summary>
        /// Builds the page by string concatenation: system name, one Media block with name and
        /// version per product, then each selected option's display name on its own line.
        /// </summary>
        public string GetSystemOptionsAsHtml(ISystemFromLayoutModel model)
        {
            string htmlPage =
                "<html><body style=\"font-family: arial; font-size: 8pt\">";
            htmlPage += "<b>" + ControllerResource.SYSTEM_NAME + " </b>" + model.SystemName + "<br/>";

            htmlPage += "<b>" + ControllerResource.USING_MEDIA + "</b><br/>";

            htmlPage += "<div style=\"margin-left: 7%\">";
            foreach (ProductInformation productInformation in _controllerSystem.GetProducts())
            {
                htmlPage += "<b>" + ControllerResource.MEDIA + "</b><br/>";
                htmlPage += "<div style=\"margin-left: 7%\">";

                htmlPage += ControllerResource.NAME + " " + productInformation.ProductDescription + "<br/>";
                htmlPage += ControllerResource.VERSION + " " + productInformation.ProductIdentity.Version + "<br/>";

                htmlPage += "</div>";
            }
            htmlPage += "</div>";

            htmlPage += "<b>" + ControllerResource.OPTIONS + "</b><br/>";

            htmlPage += "<div style=\"margin-left: 7%\">";
            foreach (OptionManager.Option option in _controllerSystem.SelectedSettings2.Options)
            {
                htmlPage += option.OptionDisplayName + "<br/>" + Environment.NewLine;
            }

            htmlPage += "</div>";

            htmlPage += "</body></html>";

            return htmlPage;
        }

        #endregion
        #region Helpers

        /// <summary>
        /// Deletes the system folder recursively; a missing path returns quietly, and a failed
        /// delete is logged instead of rethrown.
        /// </summary>
        public void DeleteSystem(ISystemFromLayoutModel model)
        {
            DirectoryInfo systemPath = model.SystemPath;
            if (systemPath == null || !systemPath.Exists)
                return;

            try
            {
                systemPath.Delete(true);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
            
        }
        #endregion

        #endregion
    }
}
