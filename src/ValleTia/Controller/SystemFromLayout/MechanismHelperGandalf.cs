using System;
using System.Linq;
using ABB.Robotics.RIM;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems.TemplateSystems;

namespace ValleTia.Controller.SystemFromLayout
{
    /// <summary>
    /// Sorts mechanisms by the feature IDs of their templates, read for the RobotWare version the
    /// helper was made for.
    /// </summary>
    internal class MechanismHelperGandalf
    {
        public MechanismHelperGandalf(RobMediaVersion rwVersion)
        {
            RwVersion = rwVersion;
        }

        public RobMediaVersion RwVersion { get; }

        public bool IsRobot(string modelName)
        {            
            // Paint external axes also carry the robots feature, so they are left out here.
            return HasOption(modelName, @"abb.robotics.robotware.robots") && !HasOption(modelName, @"abb.robotics.robotware.robots.paintexternalaxis");
        }

        public bool IsMultiArmRobot(string modelName)
        {
            return HasOption(modelName, @"abb.robotics.robotware.robots.irb14000.0_5-0_5");
        }

        public bool IsDynamicTrack(string modelName)
        {
            // Either track family counts as dynamic, which is the family AddTrack handles by
            // parsing the model name.
            return HasOption(modelName, @"abb.robotics.trackmotion.x004.tracks.irbt") || HasOption(modelName, @"abb.robotics.trackmotion.x005");
        }

        public bool IsPaintRobot(string modelName)
        {
            // An "IRB5" prefix in the model name counts as paint even when the paint feature is
            // missing.
            return IsRobot(modelName) && (modelName.StartsWith("IRB5") || HasOption(modelName, "abb.robotics.robotware.applications.paint"));
        }

        public bool IsPositioner(string modelName)
        {
            return HasOption(modelName, "abb.robotics.positioner.mtd");
        }

        public bool IsGearUnit(string modelName)
        {
            var groupChildType = TemplateSystemsGandalf.GetGroupChildType(modelName);
            return groupChildType == "motorUnit" || groupChildType == "gearUnit";
        }

        public bool IsTrack(string modelName)
        {
            return TemplateSystemsGandalf.GetGroupChildType(modelName) == "rttBobin";
        }

        /// <summary>
        /// A positioner gives its family, or "unknown" for none of the three known families. A
        /// dynamic track gives "transfer" when its model is a transfer track,
        /// otherwise "standard". Throws for any other mechanism.
        /// </summary>
        public string GetTypeString(string modelName)
        {
            if (IsPositioner(modelName))
            {
                var features = TemplateSystemsGandalf.GetFeaturesFromTemplate(RwVersion, modelName, true, 1);
                // The order of the checks decides the result when several families match; L is
                // checked first.
                if (features.Any(feature => feature.FeatureId.Contains("positioners.irbp_l")))
                {
                    return "irbp_l";
                }
                if (features.Any(feature => feature.FeatureId.Contains("positioners.irbp_a")))
                {
                    return "irbp_a";
                }
                if (features.Any(feature => feature.FeatureId.Contains("positioners.irbp_c")))
                {
                    return "irbp_c";
                }
                return "unknown";
            }
            if (IsDynamicTrack(modelName))
            {
                return Model.SystemFromLayoutController.IsTransferTrackModel(modelName) ? "transfer" : "standard";
            }
            throw new ArgumentException("The mechanism is not a positioner or a dynamic track.");
        }

        /// <summary>
        /// A robot supports MultiMove at a position when its template has features for that robot
        /// number.
        /// </summary>
        public bool IsMultiMoveSupported(string modelName, int robotNumber)
        {
            return TemplateSystemsGandalf.GetFeaturesFromTemplate(RwVersion, modelName, true, robotNumber).Any();
        }

        /// <summary>
        /// The additional drive units that the template of the mechanism at this task number
        /// brings.
        /// </summary>
        public int GetAdditionalDriveCount(string modelName, int taskNo)
        {
            var features = TemplateSystemsGandalf.GetFeaturesFromTemplate(RwVersion, modelName, true, taskNo);
            return features.Count(feature => feature.FeatureId.StartsWith("abb.robotics.robotcontrol.drivesystems.powerunits.adu"));
        }

        public bool HasOption(string modelName, string featureName)
        {
            var features = TemplateSystemsGandalf.GetFeaturesFromTemplate(RwVersion, modelName, true, 1);
            // Uses a prefix match, so a feature name also matches every more specific feature
            // beneath it.
            return features.Any(feature => feature.FeatureId.StartsWith(featureName));
        }
    }
}
