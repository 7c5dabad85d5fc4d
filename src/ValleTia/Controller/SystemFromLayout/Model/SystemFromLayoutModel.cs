/*
 * Holds the state that the layout controller edits: the task list, the system name and parent
 * path, the task-frame mechanism and the RobotWare info. Setting RobotWareInfo rebuilds
 * Validators: a BasicValidator always, plus a version-specific validator when the info is set and
 * the factory returns one. Every validator writes into the same ErrorInfo instance, which Validate
 * clears before running them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValleTia.Controller.SystemFromLayout.SystemBuilder;
using ValleTia.Controller.SystemFromLayout.Model.Validation;
using RobotStudio.Services.Systems;

namespace ValleTia.Controller.SystemFromLayout.Model
{
    public class SystemFromLayoutModel: ISystemFromLayoutModel
    {   
        private RobotWareInfo _robotWareInfo;

        public List<SystemFromLayoutTask> Tasks { get; private set; }
        public MechanismFacade TaskFrameMechanism { get; set; }

        public string SystemParentPath { get; set; }

        public string SystemName { get; set; }

        public virtual RobotWareInfo RobotWareInfo 
        {
            get => _robotWareInfo;

            set
            {
                _robotWareInfo = value;
                this.UpdateValidators();
            }
        }

        public ModelDataErrorInfo ErrorInfo { get; private set; }
        public IList<IModelValidator> Validators { get; private set; }

        /// <summary>
        /// Path.Combine throws ArgumentNullException if either the parent path or the name is still
        /// null.
        /// </summary>
        public DirectoryInfo SystemPath => new DirectoryInfo(Path.Combine(SystemParentPath, SystemName));

        public SystemFromLayoutModel()
        {
            this.Tasks = new List<SystemFromLayoutTask>();
            this.ErrorInfo = new ModelDataErrorInfo();
            this.Validators = new List<IModelValidator>();
            // ErrorInfo is created first because every validator built here is bound to it.
            this.UpdateValidators();
        }

        /// <summary>
        /// The non-short-circuit &amp;= runs every validator even after one fails, so ErrorInfo
        /// collects all errors. The result is true only if all of them pass.
        /// </summary>
        public bool Validate()
        {
            var isValid = true;
            this.ErrorInfo.ClearErrors();
            foreach (var validator in this.Validators)
            {
                isValid &= validator.Validate(this);
            }

            return isValid;
        }

        private ModelHelperGandalf _modelHelperGandalf;

        /// <summary>
        /// A single helper instance is reused and pointed back at this model on each read.
        /// </summary>
        public IModelHelper ModelHelper
        {
            get
            {
                if (RobotWareInfo.IsRpkBased)
                {
                    if (_modelHelperGandalf == null)
                        _modelHelperGandalf = new ModelHelperGandalf();
                    _modelHelperGandalf.Model = this;
                    return _modelHelperGandalf;
                }
                throw new NotSupportedException("RobotWare 5.x not supported");
            }
        }

        private void UpdateValidators()
        {
            this.Validators.Clear();

            this.Validators.Add(new BasicValidator(this.ErrorInfo));

            if (this.RobotWareInfo != null)
            {
                var modelValidator = VirtualSystemBuilderFactory.GetModelValidator(this.RobotWareInfo, this.ErrorInfo);
                if (modelValidator != null)
                {
                    this.Validators.Add(modelValidator);
                }
            }
        }

        /// <summary>
        /// Lazy view over Tasks: it reflects later changes, so callers must copy it before clearing
        /// the tasks.
        /// </summary>
        public IEnumerable<MechanismFacade> GetMechanisms()
        {
            return this.Tasks.SelectMany(x => x);
        }

        /// <summary>
        /// Returns the first task containing the mechanism, or null.
        /// </summary>
        public SystemFromLayoutTask GetTask(MechanismFacade mechanism)
        {
            return this.Tasks.Find(x => x.Contains(mechanism));
        }
    }

}
