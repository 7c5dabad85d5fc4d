/*
 * Runs the basic checks on a system-from-layout model and records each failure on the shared error
 * info under a property key such as SystemName or Tasks. Validate chains the checks with a
 * non-short-circuiting &=, so every check runs and all errors are collected. The result is true
 * only when no check fails.
 */
using System;
using System.IO;
using System.Linq;
using RobotStudio.Services.RobApi;

namespace ValleTia.Controller.SystemFromLayout.Model.Validation
{
    public class BasicValidator : IModelValidator
    {
        public IModelDataErrorInfo ErrorInfo { get; set; }

        public BasicValidator(IModelDataErrorInfo errorInfo)
        {
            ErrorInfo = errorInfo;
        }

        public bool Validate(ISystemFromLayoutModel model)
        {
            var ret = true;
            ret &= ValidateRWVersion(model);
            ret &= ValidateSystemParentPath(model.SystemParentPath, model.RobotWareInfo?.Version);
            ret &= ValidateSystemName(model);
            ret &= ValidateTask(model);
            ret &= ValidateNotEmpty(model);
            return ret;
        }

        private bool ValidateNotEmpty(ISystemFromLayoutModel model)
        {
            // Flattens all tasks into one sequence of mechanisms. It fails when no task holds a
            // mechanism, which includes a model with zero tasks.
            if (!model.Tasks.SelectMany(m => m).Any())
            {
                ErrorInfo.AddError("Mechanisms", ControllerResource.CFG_WIZ_NO_MECHANISM);
                return false;
            }
            return true;
        }

        private bool ValidateRWVersion(ISystemFromLayoutModel model)
        {
            // Missing RobotWare info counts as invalid; otherwise versions below 5.15 are
            // rejected.
            if (model.RobotWareInfo == null || model.RobotWareInfo.Version < new RobMediaVersion(5, 15))
            {
                ErrorInfo.AddError("RobotWareVersion", ControllerResource.CFG_WIZ_INVALID_RW);
                return false;
            }
            return true;
        }

        private bool ValidateTask(ISystemFromLayoutModel model)
        {
            // Existence is checked first, so the empty-task check never runs on a null or empty
            // task collection.
            if (!ValidateTaskExists(model))
                return false;

            if (!ValidateNoEmptyTask(model))
                return false;

            return true;
        }

        private bool ValidateTaskExists(ISystemFromLayoutModel model)
        {
            if (model.Tasks == null || model.Tasks.Count == 0)
            {
                ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_TASK_DOES_NOT_EXIST);
                return false;
            }
            return true;
        }

        private bool ValidateNoEmptyTask(ISystemFromLayoutModel model)
        {
            if (model.Tasks.Any(task => !task.Any()))
            {
                ErrorInfo.AddError("Tasks", ControllerResource.CFG_WIZ_TASK_EMPTY);
                return false;
            }
            return true;
        }

        private bool ValidateSystemParentPath(string path, RobMediaVersion rwVersion)
        {
            // Rejects a null path or any path containing an invalid path character before the
            // RobApi check. That check gets a null version when the model has no RobotWare info.
            if (path == null || path.Intersect(Path.GetInvalidPathChars()).Any())
            {
                ErrorInfo.AddError("SystemParentPath", ControllerResource.CFG_WIZ_INVALID_DIR);
                return false;
            }

            // The result is a flag set tested in a fixed order, and only the first matching flag
            // is reported, so one call adds at most one error.
            VCPathError error = RobInstall.CheckVCPath(path, false, rwVersion);

            if (error.HasFlag(VCPathError.ERR_ILLEGALPATH))
            {
                ErrorInfo.AddError("SystemParentPath", ControllerResource.CFG_WIZ_INVALID_DIR);
                return false;
            }

            if (error.HasFlag(VCPathError.ERR_NETRESOURCE))
            {
                ErrorInfo.AddError("SystemParentPath", ControllerResource.UNCPathNotSupported);
                return false;
            }

            if (error.HasFlag(VCPathError.ERR_ILLEGALPATHCONCAT))
            {
                ErrorInfo.AddError("SystemParentPath", ControllerResource.InvalidVCPath);
                return false;
            }
            return true;
        }

        private bool ValidateSystemName(ISystemFromLayoutModel model)
        {
            if (string.IsNullOrWhiteSpace(model.SystemName))
            {
                ErrorInfo.AddError("SystemName", ControllerResource.CFG_WIZ_INVALID_SYSTEM_NAME);
                return false;
            }

            if (!RobInstall.IsValidSystemName(model.SystemName))
            {
                ErrorInfo.AddError("SystemName", ControllerResource.CFG_WIZ_INVALID_SYSTEM_NAME);
                return false;
            }

            // The existing-folder check runs only when the parent path is non-null and free of
            // invalid characters. The == false comparison makes a null path skip the check instead
            // of throwing.
            if (model.SystemParentPath?.Intersect(Path.GetInvalidPathChars()).Any() == false
                && Directory.Exists(Path.Combine(model.SystemParentPath, model.SystemName)))
            {
                ErrorInfo.AddError("SystemName", ControllerResource.CFG_WIZ_INVALID_SYSTEM_NAME);
                return false;
            }
            return true;
        }
    }
}
