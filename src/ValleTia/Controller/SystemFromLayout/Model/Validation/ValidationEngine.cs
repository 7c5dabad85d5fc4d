/*
 * Decides whether a list of tasks, each an enumeration of mechanisms, fits an allowed controller
 * layout described in AllowedCombinations.xml, extended once at type load with Combination
 * elements from robot packages. Validate tries each System element in turn. A System passes when
 * its GlobalConditions hold and every task, numbered from 1, matches some Combination. Such a
 * Combination must pass its own attribute checks and conditions and have prescribed mechanisms
 * that together use up every mechanism in the task. Optional minVer and maxVer attributes bound
 * conditions and combinations by the helper's RobotWare version. Matching marks mechanisms in a
 * per-combination dictionary, so one mechanism never fills two prescriptions.
 */
namespace ValleTia.Controller.SystemFromLayout.Model.Validation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using ABB.Robotics.RobotStudio.Diagnostics;
    using ABB.Robotics.RobotStudio.Stations;
    using RobotStudio.API.Internal;
    using RobotStudio.API.Internal.ExtensionManagement;
    using RobotStudio.Services.RobApi;
    using RobotStudio.Services.Systems;

    internal class ValidationEngine
    {
        /// <summary>
        /// Runs once before first use of the type; if the base file fails to load, every later use
        /// of ValidationEngine throws a TypeInitializationException.
        /// </summary>
        static ValidationEngine()
        {
            AllowedCombinations = XDocument.Load(Path.Combine(ApiConfiguration.DataDirectory, "Template Systems", "AllowedCombinations.xml"));
            IEnumerable<PackageComponent> packages = ExtensionManager.Instance.GetComponentsByType(PackageComponentType.Robot, true, true);
            foreach (PackageComponent package in packages)
            {
                string filePath = Path.Combine(package.FullPath, "ControllerTemplates.xml");
                if (File.Exists(filePath))
                {
                    try
                    {
                        XDocument xml = XDocument.Load(filePath);

                        foreach (var element in xml.Root.DescendantsAndSelf())
                        {
                            // Namespaces are stripped so the unqualified names used below, and in
                            // Validate, match package files written with a default namespace.
                            element.Name = element.Name.LocalName;
                        }

                        foreach (var combination in xml.Root.Elements("AllowedCombinations").Elements("Combination"))
                        {
                            // Each package combination is copied into the first System element
                            // only; any error in one package file, including a base file without a
                            // System element, is logged and that package skipped.
                            AllowedCombinations.Root.Element("System").Add(new XElement(combination));
                        }
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogException(ex);
                    }
                }
            }
        }

        public ValidationEngine(MechanismHelperGandalf mechHelper)
        {
            this.MechanismHelper = mechHelper;
        }

        private static XDocument AllowedCombinations { get; }

        private MechanismHelperGandalf MechanismHelper { get; set; }

        public bool Validate(List<SystemFromLayoutTask> tasks)
        {
            // The first System that accepts the tasks wins; with no System elements the result is
            // false.
            foreach (var systemCombinations in AllowedCombinations.Element("AllowedCombinations").Elements("System"))
            {
                if (this.ValidateSystem(tasks, systemCombinations))
                {
                    return true;
                }
            }

            return false;
        }

        private bool ValidateSystem(List<SystemFromLayoutTask> tasks, XElement systemCombinations)
        {
            var globalConditionSets = systemCombinations.Elements("GlobalConditions");
            if (!this.ValidateGlobal(tasks, globalConditionSets))
            {
                return false;
            }

            // Task numbers are 1-based because maxtask and onlylasttask compare against them; an
            // empty task list passes whenever the global conditions do.
            for (var i = 0; i < tasks.Count; ++i)
            {
                var task = tasks[i];
                var taskNumber = i + 1;
                if (!this.CombinationExists(task, taskNumber, tasks, systemCombinations))
                {
                    return false;
                }
            }

            return true;
        }

        private bool ValidateGlobal(IEnumerable<SystemFromLayoutTask> tasks, IEnumerable<XElement> conditionSets)
        {
            foreach (var conditionSet in conditionSets)
            {
                foreach (var condition in conditionSet.Elements())
                {
                    if (!this.ValidateCondition(condition, tasks))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// minVer is inclusive and maxVer exclusive, so a version equal to maxVer fails; an
        /// attribute that does not parse is ignored rather than rejected.
        /// </summary>
        private bool CheckRwVersion(XElement elem)
        {
            var minVerStr = elem.Attribute("minVer")?.Value;
            var maxVerStr = elem.Attribute("maxVer")?.Value;
            if (minVerStr != null && RobMediaVersion.TryParse(minVerStr, out var minVer) && this.MechanismHelper.RwVersion < minVer)
            {
                return false;
            }

            if (maxVerStr != null && RobMediaVersion.TryParse(maxVerStr, out var maxVer) && this.MechanismHelper.RwVersion >= maxVer)
            {
                return false;
            }

            return true;
        }

        private bool ValidateCondition(XElement conditionElement, IEnumerable<SystemFromLayoutTask> tasks)
        {
            // A condition outside its version range counts as satisfied, whereas a combination
            // outside its range is excluded.
            if (!this.CheckRwVersion(conditionElement))
            {
                return true;
            }

            int isVal;
            switch (conditionElement.Name.ToString())
            {
                // Counts differ in scope: Robot, DynamicTrack and Track count mechanisms across
                // all tasks, while PositionerTask counts tasks holding at least one positioner, so
                // one task with two positioners gives 1.
                case "Task":
                    isVal = tasks.Count();
                    break;
                case "Robot":
                    isVal = tasks.SelectMany(m => m).Count(m => this.MechanismHelper.IsRobot(m.ModelName));
                    break;
                case "PositionerTask":
                    isVal = tasks.Count(t => t.Any(m => this.MechanismHelper.IsPositioner(m.ModelName)));
                    break;
                case "DynamicTrack":
                    isVal = tasks.SelectMany(m => m).Count(m => this.MechanismHelper.IsDynamicTrack(m.ModelName));
                    break;
                case "Track":
                    isVal = tasks.SelectMany(m => m).Count(m => this.MechanismHelper.IsTrack(m.ModelName));
                    break;
                default:
                    throw new InvalidOperationException("Invalid condition found");
            }

            // The operator is read from the element's first attribute, so min, max or equals must
            // precede minVer or maxVer, otherwise EvaluateCondition throws; a non-integer value
            // makes int.Parse throw.
            var opName = conditionElement.FirstAttribute.Name.ToString();
            var shouldVal = int.Parse(conditionElement.FirstAttribute.Value);
            return this.EvaluateCondition(opName, isVal, shouldVal);
        }

        private bool EvaluateCondition(string opName, int isVal, int shouldVal)
        {
            // All three bounds are inclusive: with min 3, a count of 3 passes and 2 fails.
            switch (opName)
            {
                case "min":
                    if (isVal < shouldVal)
                    {
                        return false;
                    }

                    break;
                case "max":
                    if (isVal > shouldVal)
                    {
                        return false;
                    }

                    break;
                case "equals":
                    if (isVal != shouldVal)
                    {
                        return false;
                    }

                    break;
                default: throw new ArgumentException("Invalid operation name");
            }

            return true;
        }

        private bool CombinationExists(IEnumerable<MechanismFacade> mechanisms, int taskNumber, IEnumerable<SystemFromLayoutTask> tasks, XElement systemCombinations)
        {
            // The filter is lazy, so ValidCombination runs for each combination only as the loop
            // reaches it.
            var possibleCombinations = systemCombinations.Elements("Combination").Where(conf => this.ValidCombination(conf, taskNumber, tasks));
            foreach (XElement conf in possibleCombinations)
            {
                var isValid = false;
                // A fresh all-false map per combination keeps marks from an earlier attempt from
                // leaking; a task listing a mechanism equal to an earlier one makes Add throw.
                var mechsToMatch = mechanisms.Aggregate(new Dictionary<MechanismFacade, bool>(), (total, m) =>
                {
                    total.Add(m, false);
                    return total;
                });
                // Prescriptions are applied in document order and each marks what it takes, so
                // earlier ones get first pick; a combination with no prescriptions leaves isValid
                // false and never matches.
                foreach (var prescribedMechanism in conf.Elements().Where(x => x.Name != "GlobalConditions"))
                {
                    isValid = this.FindAndMarkMatches(prescribedMechanism, mechsToMatch);
                    if (!isValid)
                    {
                        break;
                    }
                }

                // Any unmarked mechanism left over rejects the combination, so a task must be
                // fully covered, not merely contain the prescribed mechanisms.
                if (isValid && mechsToMatch.All(kv => kv.Value))
                {
                    return true;
                }
            }

            return false;
        }

        private bool ValidCombination(XElement combination, int taskNumber, IEnumerable<SystemFromLayoutTask> tasks)
        {
            if (!this.CheckRwVersion(combination))
            {
                return false;
            }

            var taskCount = tasks.Count();
            var match = true;

            // tasks requires the total task count exactly, maxtask caps the 1-based task number,
            // e.g. maxtask 2 rejects task 3, and onlylasttask restricts the combination to the
            // final task.
            var tasksAttr = combination.Attribute("tasks");
            if (tasksAttr != null)
            {
                match &= int.Parse(tasksAttr.Value) == taskCount;
            }

            var maxTasksAttr = combination.Attribute("maxtask");
            if (maxTasksAttr != null)
            {
                match &= int.Parse(maxTasksAttr.Value) >= taskNumber;
            }

            var onlyLastTaskAttr = combination.Attribute("onlylasttask");
            if (onlyLastTaskAttr != null && onlyLastTaskAttr.Value == "true")
            {
                match &= taskNumber == taskCount;
            }

            var globalConditions = combination.Elements("GlobalConditions");
            // A combination without GlobalConditions yields an empty sequence, which
            // ValidateGlobal accepts.
            if (globalConditions != null)
            {
                match &= this.ValidateGlobal(tasks, globalConditions);
            }

            return match;
        }

        private bool FindAndMarkMatches(XElement prescribedMechanism, Dictionary<MechanismFacade, bool> mechsToMatch)
        {
            // A prescription without count claims exactly one mechanism.
            var count = 1;
            if (prescribedMechanism.Attribute("count") != null)
            {
                count = int.Parse(prescribedMechanism.Attribute("count").Value);
            }

            IEnumerable<KeyValuePair<MechanismFacade, bool>> matches;
            switch (prescribedMechanism.Name.ToString())
            {
                case "Mechanism":
                    var model = prescribedMechanism.Attribute("model").Value;
                    // Model names match by case-insensitive prefix, and only among mechanisms not
                    // yet claimed.
                    matches = mechsToMatch.Where(kv => kv.Key.ModelName.StartsWith(model, StringComparison.OrdinalIgnoreCase) && !kv.Value);
                    break;
                case "Robot":
                    // Multi-arm robots never satisfy a Robot prescription.
                    matches = mechsToMatch.Where(kv => this.MechanismHelper.IsRobot(kv.Key.ModelName) && !this.MechanismHelper.IsMultiArmRobot(kv.Key.ModelName) && !kv.Value);
                    break;
                case "Positioner":
                    matches = mechsToMatch.Where(kv => this.MechanismHelper.IsPositioner(kv.Key.ModelName) && !kv.Value);
                    var type = prescribedMechanism.Attribute("type");
                    if (type != null && type.Value != null)
                    {
                        matches = matches.Where(kv => this.MechanismHelper.GetTypeString(kv.Key.ModelName) == type.Value.ToString());
                    }

                    break;

                case "GearUnit":
                    matches = mechsToMatch.Where(kv => this.MechanismHelper.IsGearUnit(kv.Key.ModelName) && !kv.Value);
                    break;
                case "Track":
                    matches = mechsToMatch.Where(kv => this.MechanismHelper.IsTrack(kv.Key.ModelName) && !kv.Value);
                    break;
                case "DynamicTrack":
                    // The first robot in the task is used whether or not it is already marked;
                    // without one the key is null and only the four trailing track names are
                    // allowed.
                    var robot = mechsToMatch.Where(kv => this.MechanismHelper.IsRobot(kv.Key.ModelName)).FirstOrDefault().Key?.Mechanism;
                    var validDynamicTracks = this.GetValidDynamicTracks(robot);
                    if (!validDynamicTracks.Any())
                    {
                        return false;
                    }

                    // This prefix test uses the default comparison, not the case-insensitive one
                    // used for Mechanism models.
                    matches = mechsToMatch.Where(kv => this.MechanismHelper.IsDynamicTrack(kv.Key.ModelName) && !kv.Value && validDynamicTracks.Any(c => kv.Key.ModelName.StartsWith(c)));

                    var trackType = prescribedMechanism.Attribute("type");
                    if (trackType != null)
                    {
                        matches = matches.Where(kv => this.MechanismHelper.GetTypeString(kv.Key.ModelName) == trackType.Value);
                    }

                    break;
                default:
                    // An unknown element name throws out of Validate instead of just failing the
                    // combination.
                    throw new ArgumentException();
            }

            return this.MarkMatches(mechsToMatch, count, matches);
        }

        private bool MarkMatches(Dictionary<MechanismFacade, bool> mechsToMatch, int count, IEnumerable<KeyValuePair<MechanismFacade, bool>> matches)
        {
            // matches is a lazy query over mechsToMatch, so it is re-evaluated here and below
            // before any entry changes.
            if (matches.Count() < count)
            {
                return false;
            }

            // When more than one is required, all candidates must share one model: candidates X, X
            // and Y with count 2 fail, even though two X exist.
            if (count > 1)
            {
                var distinctCount = matches.GroupBy(kv => kv.Key.ModelName).Select(grp => grp.First()).Count();
                if (distinctCount > 1)
                {
                    return false;
                }
            }

            // ToArray reads the query fully before any value is written, so marking cannot alter
            // the set being walked.
            foreach (MechanismFacade mech in matches.Take(count).Select(kv => kv.Key).ToArray())
            {
                mechsToMatch[mech] = true;
            }

            return true;
        }

        /// <summary>
        /// Builds, lazily, the track model prefixes allowed beside a robot. A robot's
        /// AllowedTrackModels attribute, split on commas and spaces, takes precedence over the
        /// built-in prefix table. Either way, a model such as IRB1600 also yields
        /// IRT710_STD_IRB_1600 and IRT710_MIR_IRB_1600. Without the attribute IRB1600 adds IRBT2005
        /// and IRT510, and IRB2600 matches two rows, giving IRBT4004, IRBT2005 and IRT510.
        /// </summary>
        private IEnumerable<string> GetValidDynamicTracks(Mechanism robot)
        {
            if (robot != null)
            {
                if (robot.GetDefinition().Attributes.TryGetValue<string>("AllowedTrackModels", out var strAttr))
                {
                    foreach (var model in strAttr.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        yield return model;
                        if (model == "IRBT2005")
                        {
                            // Manually add alternative track, where applicable
                            yield return "IRT510";
                        }
                    }
                }
                else
                {
                    if (robot.ModelName.StartsWith("IRB2600") || robot.ModelName.StartsWith("IRB44") || robot.ModelName.StartsWith("IRB46"))
                    {
                        yield return "IRBT4004";
                    }

                    if (robot.ModelName.StartsWith("IRB66") || robot.ModelName.StartsWith("IRB67"))
                    {
                        yield return "IRBT6004";
                    }

                    if (robot.ModelName.StartsWith("IRB76"))
                    {
                        yield return "IRBT7004";
                    }

                    if (robot.ModelName.StartsWith("IRB1520") || robot.ModelName.StartsWith("IRB1600") || robot.ModelName.StartsWith("IRB2600") || robot.ModelName.StartsWith("IRB4600") || robot.ModelName.StartsWith("IRB1660"))
                    {
                        yield return "IRBT2005";
                        yield return "IRT510";
                    }
                }

                // The digits after the prefix IRB or CRB name the IRT710 variants, and this step
                // runs for both branches above.
                var match = System.Text.RegularExpressions.Regex.Match(robot.ModelName, @"^[IC]RB(\d+)");
                if (match.Success)
                {
                    yield return "IRT710_STD_IRB_" + match.Groups[1].Value;
                    yield return "IRT710_MIR_IRB_" + match.Groups[1].Value;
                }
            }

            // These ones should always be valid
            yield return "IRBT2005_TRF";
            yield return "IRT710_STD_TRF";
            yield return "IRT710_MIR_TRF";
            yield return "IRT510_TRF";
        }
    }
}
