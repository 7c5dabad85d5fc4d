using System;
using System.Linq;
using ABB.Robotics.RIM;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems.TemplateSystems;

namespace ValleTia.Controller.SystemFromLayout
{
    /// <summary>
    /// Sorts mechanisms by feature IDs from their template, always read for media 6.0.
    /// </summary>
    internal class MechanismHelperGandalf
    {
        public bool IsRobot(MechanismFacade m)
        {            
            // Paint external axes also carry the robots feature, so they are left out here.
            return HasFeature(m, @"abb.robotics.robotware.robots") && !HasFeature(m, @"abb.robotics.robotware.robots.paintexternalaxis");
        }

        public bool IsYuMi(MechanismFacade m)
        {
            return HasFeature(m, @"abb.robotics.robotware.robots.irb14000.0_5-0_5");
        }

        public bool IsDynamicTrack(MechanismFacade m)
        {
            // Either track family counts as dynamic, which is the family AddTrack handles by
            // parsing the model name.
            return HasFeature(m, @"abb.robotics.trackmotion.x004.tracks.irbt") || HasFeature(m, @"abb.robotics.trackmotion.x005");
        }

        public bool IsPaintRobot(MechanismFacade m)
        {
            // An "IRB5" prefix in the model name counts as paint even when the paint feature is
            // missing.
            return IsRobot(m) && (m.ModelName.StartsWith("IRB5") || HasFeature(m, "abb.robotics.robotware.applications.paint"));
        }

        public bool IsPositioner(MechanismFacade m)
        {
            return HasFeature(m, "abb.robotics.positioner.mtd");
        }

        public bool IsGearUnit(MechanismFacade mechanismFacade)
        {
            var groupChildType = TemplateSystemsGandalf.GetGroupChildType(mechanismFacade.ModelName);
            return groupChildType == "motorUnit" || groupChildType == "gearUnit";
        }

        public bool IsTrack(MechanismFacade m)
        {
            return TemplateSystemsGandalf.GetGroupChildType(m.ModelName) == "rttBobin";
        }

        /// <summary>
        /// Throws for any mechanism that is not a positioner; a positioner of none of the three
        /// known families returns "unknown".
        /// </summary>
        public string GetTypeString(MechanismFacade mech)
        {
            if (IsPositioner(mech))
            {
                var features = TemplateSystemsGandalf.GetFeaturesFromTemplate(new RobMediaVersion(6, 0), mech.ModelName, true, 1);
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
            throw new ArgumentException("The mechanism is not a positioner.");
        }

        private bool HasFeature(MechanismFacade m, string featureName)
        {
            var modelName = m.ModelName;
            var features = TemplateSystemsGandalf.GetFeaturesFromTemplate(new RobMediaVersion(6, 0), modelName, true, 1);
            // Uses a prefix match, so a feature name also matches every more specific feature
            // beneath it.
            return features.Any(feature => feature.FeatureId.StartsWith(featureName));
        }
    }
}
