/*
 * Collects the selector templates for one robot model and RobotWare version, returning one
 * selector per distinct Id.
 */
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.TemplateSystems;
using RobotStudio.Services.RobApi;
using ABB.Robotics.Math;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using ValleTia.Controller.SystemFromLayout;

namespace ValleTia.Controller
{
    internal static class SelectorInfoHelper
    {
        public static IEnumerable<SelectorInfo> GetSelectors(string modelName, int robotNumber, RobMediaVersion rwVersion)
        {
            var templateList = new List<ITemplateItem>();
            var mechTemplateHelper = new MechanismHelperGandalf(rwVersion);
            // The call fills templateList, since it is read afterwards; the zero vector and null
            // are fixed arguments.
            TemplateStoreRpk.GetTemplateItems(rwVersion, mechTemplateHelper, robotNumber, new List<string>() { modelName }, Vector3.ZeroVector, templateList, null);

            // Drops items that are not SelectorInfo and keeps the first per Id in list order, so
            // Ids A, B, A yield A (first), B; the query runs lazily when enumerated.
            return templateList.OfType<SelectorInfo>().GroupBy(s => s.Id).Select(g => g.First());
        }
    }
}
