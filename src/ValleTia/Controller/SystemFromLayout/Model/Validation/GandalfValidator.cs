/*
 * Applies mechanism-combination checks for models whose helper is a ModelHelperGandalf. Each
 * failure adds an error to the error info, and checking continues, so one call reports every
 * problem. It enforces paint-robot limits, template support for each mechanism under the RobotWare
 * version, MultiMove rules when there is more than one task, and additional-drive counts per task.
 * It ends with a ValidationEngine pass over all tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.TemplateSystems;

namespace ValleTia.Controller.SystemFromLayout.Model.Validation
{
    class GandalfValidator : IModelValidator
    {
        public IModelDataErrorInfo ErrorInfo { get; set; }

        public GandalfValidator(IModelDataErrorInfo errorInfo)
        {
            // A null error sink is refused at construction, because every check writes to it.
            if (errorInfo != null)
                ErrorInfo = errorInfo;
            else
                throw new ArgumentNullException("Argument errorInfo cannot be null");
        }

        public bool Validate(ISystemFromLayoutModel model)
        {
            var ret = true;
            var mechHelper = (model.ModelHelper as ModelHelperGandalf).MechHelper;

            var paintRobotCount = model.ModelHelper.GetPaintRobotCount();
            if (paintRobotCount > 0 && model.RobotWareInfo.Version < new RobMediaVersion(6, 2))
            {
                ErrorInfo.AddError("RobotWareVersion",
                    ControllerResource.CFG_WIZ_RW_PAINT);
                ret = false;
            }
            if (paintRobotCount > 1)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_MAX_NO_PAINTROBOTS);
                ret = false;
            }
            int NonPaintRobot = model.ModelHelper.GetTcpRobotCount();
            // Any paint robot must be matched by an equal TCP robot count. For example, one paint
            // robot with two TCP robots fails, while a model with no paint robots skips this rule.
            if (paintRobotCount > 0 && paintRobotCount != NonPaintRobot)
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_PAINT_NOT_COMBINED_NONPAINT);
                ret = false;
            }
            if (!model.GetMechanisms().All(m => TemplateStoreRpk.ModelHasTemplate(model.RobotWareInfo.Version, m.ModelName)))
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_MECHANISM_NOT_SUPPORTED);
                ret = false;
            }
            if (model.Tasks.Count > 1)
            {
                // A null item list for the Multimove base template means this RobotWare version
                // cannot run several tasks.
                if (TemplateStoreRpk.GetItemsFromBaseTemplate(model.RobotWareInfo.Version, "Multimove") == null)
                {
                    ErrorInfo.AddError("Mechanisms", string.Format(ControllerResource.CFG_WIZ_MULTIMOVE_NOT_SUPPORTED, model.RobotWareInfo));
                    ret = false;
                }
                if (model.RobotWareInfo.Version.Major >= 7)
                {
                    List<MechanismFacade> nonSupportingMechanisms = new List<MechanismFacade>();
                    foreach (var task in model.Tasks)
                    {
                        // IndexOf gives the task's zero-based position, so robots in the first
                        // task are checked as robot number 1 and those in the second task as 2.
                        int robotNumber = model.Tasks.IndexOf(task) + 1;
                        nonSupportingMechanisms.AddRange(task.Where(m => mechHelper.IsRobot(m.ModelName) && !mechHelper.IsMultiMoveSupported(m.ModelName, robotNumber)));
                    }
                    if (nonSupportingMechanisms.Count > 0)
                    {
                        ErrorInfo.AddError("Mechanisms", string.Format(ControllerResource.CFG_WIZ_MULTIMOVE_NOT_SUPPORTED_ROBOTS, string.Join(", ", nonSupportingMechanisms.Select(m=>m.Name))));
                        ret = false;
                    }
                }
            }

            foreach (var task in model.Tasks)
            {
                // Tracks and positioner drives both consume additional drives. For example, two
                // tracks plus one positioner drive need three, and the error is added when the
                // task offers fewer.
                var adUsCount = model.ModelHelper.GetDynamicTracksCount(task) +
                                 model.ModelHelper.GetPositionersDriveCount(task);
                if (adUsCount > 0 && adUsCount > model.ModelHelper.GetAdditionalDriveCount(task))
                {
                    ErrorInfo.AddError("Mechanisms", string.Format(ControllerResource.CFG_WIZ_X_ADUS_REQUIRED, adUsCount));
                    ret = false;
                }
            }

            var validationEngine = new ValidationEngine(mechHelper);
            if (!validationEngine.Validate(model.Tasks))
            {
                // The same message is recorded under both the Mechanisms and Tasks keys.
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_COMBINATION_NOT_SUPPORTED);
                ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_COMBINATION_NOT_SUPPORTED);
                ret = false;
            }

            return ret;
        }
    }
}
