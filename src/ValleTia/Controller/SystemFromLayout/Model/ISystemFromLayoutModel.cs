/*
 * Describes the layout model that a virtual system is built from. It holds the controller tasks,
 * the task frame mechanism, and the system name and parent path. It also carries RobotWare info,
 * error info and a list of validators. Its methods validate the model, list its mechanisms, map a
 * mechanism to its task, and expose a model helper.
 */
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller.SystemFromLayout.Model.Validation;
using RobotStudio.Services;
using RobotStudio.Services.Systems;
using System.Collections.Generic;
using System.IO;

namespace ValleTia.Controller.SystemFromLayout.Model
{
    public interface ISystemFromLayoutModel
    {
        List<SystemFromLayoutTask> Tasks { get; }
        MechanismFacade TaskFrameMechanism { get; set; }
        string SystemParentPath { get; set; }
        string SystemName { get; set; }
        RobotWareInfo RobotWareInfo { get; set; }
        DirectoryInfo SystemPath { get; }
        ModelDataErrorInfo ErrorInfo { get; }
        IList<IModelValidator> Validators { get; }
        bool Validate();
        IEnumerable<MechanismFacade> GetMechanisms();
        SystemFromLayoutTask GetTask(MechanismFacade mechanism);
        IModelHelper ModelHelper { get; }
    }
}
