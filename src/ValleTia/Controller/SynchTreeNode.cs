/*
 * Defines a checkable row of the synchronization tree that carries a project object in Tag, plus
 * its editable module, storage, local and inline settings. Each setting keeps its current value
 * and the first value it was given, and the *ChangedVis properties compare the two so edited cells
 * can be marked. Setters raise change notifications for every display property derived from them.
 * Local and LocalEnabled query the live controller's RAPID symbol table, and ApplyValues writes
 * the edited settings back onto the tagged data declaration or path procedure.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.Rapid.Language;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RapidLanguage.Symbols;
using RobotStudio.Services.RobApi;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ValleTia.Controller
{
    public class SynchTreeNode : ABB.Robotics.RobotStudio.UI.WpfCheckedTreeNode {
        /// <summary>
        /// Indexed by the img constructor argument, so the order of the Add calls fixes the index
        /// values callers pass; for example, 0 is the first image added.
        /// </summary>
        private static readonly List<System.Windows.Media.ImageSource> _images;
        static SynchTreeNode() {
            SynchTreeNode._images = new List<ImageSource>();
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("ControllerVirtual"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("RsTask"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("SpecialNodeDataDeclarations"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("RsToolData"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("SpecialNodeWorkObjects"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("RsWorkObject"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("SpecialNodeTargets"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("RsTarget"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("SpecialNodePaths"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("RsPathProcedure"));
            SynchTreeNode._images.Add(TreeImageHelper.GetImage("RsJointTarget"));
        }
        public SynchTreeNode(string name, int img) {
            this.Name = name;
            // The static list holds 11 images, so img must be 0 to 10, or the indexer throws
            // ArgumentOutOfRangeException.
            this.Image = _images[img];
        }
        /// <summary>
        /// A null argument leaves that setting's backing field null, which later hides the related
        /// column (see LocalVisible and InlineVisible) or selects the empty template.
        /// </summary>
        public SynchTreeNode(string name, int img, string module, bool? local, RapidStorageType? storage, bool? inline) : this(name, img) {
            this.Module = module;
            if (local != null)
                this.Local = (bool)local;
            if (storage != null)
                this.StorageString = SynchHelper.StoreString((RapidStorageType)storage);
            if (inline != null)
                this.Inline = (bool)inline;
        }
        /// <summary>
        /// Reads initial settings from the project object, and a non-null overrideModule replaces
        /// the object's own module name. Objects that are neither data declarations nor path
        /// procedures get only name, image, tag and choice lists.
        /// </summary>
        public SynchTreeNode(ProjectObject projObj, int img, ICollection<string> modules, IEnumerable<string> storeStrings, string overrideModule = null) : this(projObj.Name, img) {
            this.Tag = projObj;
            // Modules is assigned before Module so the Module setter can add the object's module
            // to the choices if it is missing.
            this.Modules = modules;
            this.StorageStrings = storeStrings;

            var declObj = projObj as RsDataDeclaration;
            if (declObj != null) {
                this.Module = overrideModule ?? declObj.ModuleName;
                this.Local = declObj.Local;
                this.StorageString = SynchHelper.StoreString(declObj.StorageType);
                if (declObj is RsRobTarget) {
                    this.Inline = ((RsRobTarget)declObj).IsInline;
                    // InlineEnabled is set only for robtargets and jointtargets, so only those
                    // rows receive inline edits copied by the control.
                    this.InlineEnabled = true;
                }
                if (declObj is RsJointTarget) {
                    this.Inline = ((RsJointTarget)declObj).IsInline;
                    this.InlineEnabled = true;
                }
            }
            var pathProc = projObj as RsPathProcedure;
            if (pathProc != null) {
                this.Module = overrideModule ?? pathProc.ModuleName;
                this.Local = pathProc.Local;
                // Path procedures are marked for delayed population, so their children are filled
                // later rather than at construction.
                this.DelayPopulate = true;
            }
        }

        #region Data

        /// <summary>
        /// Each _orig field captures the first non-null value assigned. That value is the baseline
        /// the *ChangedVis properties compare against.
        /// </summary>
        private string _module;
        private string _origModule;
        private string _storage;
        private string _origStorage;
        private bool? _local;
        private bool? _origLocal;
        private bool? _inline;
        private bool? _origInline;
        #endregion

        public bool Checked {
            get {
                return this.IsChecked == true;
            }
            set {
                this.IsChecked = value;
            }
        }
        public string Name {
            get {
                return this.Text;
            }
            set {
                this.Text = value;
            }
        }

        #region Module
        public string Module {
            get {
                return _module;
            }
            set {
                // Null is ignored, so a module cannot be cleared once set. ValidateModule may
                // throw before any field changes.
                if (value == _module || value == null)
                    return;
                ValidateModule(value);
                _module = value;
                if (_origModule == null)
                    _origModule = value;
                // A new name is added to the choices collection passed in, so the combo box can
                // show it.
                if (Modules != null && !Modules.Contains(value)) {
                    Modules.Add(value);
                }
                OnPropertyChanged("Module");
                OnPropertyChanged("ModuleChangedVis");
                // Local and LocalEnabled depend on the module through DeclExistsInRAPID, which
                // looks the name up inside that module, so they are refreshed too.
                OnPropertyChanged("Local");
                OnPropertyChanged("LocalEnabled");
                OnPropertyChanged("LocalChangedVis");
            }
        }
        public ICollection<string> Modules {
            get;
            private set;
        }
        /// <summary>
        /// Chooses a data template key: a combo when choices exist, plain text when only a value is
        /// set, otherwise empty. The control's module handler also groups rows by this value.
        /// </summary>
        public string ModuleTemplate {
            get {
                if (this.Modules != null)
                    return "moduleComboTemplate";
                else if (this.Module != null)
                    return "moduleTextTemplate";
                else
                    return "emptyTemplate";
            }
        }
        public Visibility ModuleChangedVis {
            get {
                if (!String.Equals(this.Module, this._origModule, StringComparison.Ordinal))
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }
        #endregion

        #region Local
        public bool Local {
            get {
                // TASK PERS storage forces false. When the declaration is not yet in the
                // controller's RAPID, the edited value is returned. Once it exists, the original
                // wins. Example: _origLocal is false, the user sets true, and the symbol is found,
                // so the result is false.
                if (_local == true && IsTaskPers)
                    return false;
                if (!DeclExistsInRAPID())
                    return _local == true;
                return _origLocal == true;
            }
            set {
                // A null _local never equals true or false, so the first assignment always goes
                // through and also sets the baseline.
                if (_local == value)
                    return;
                _local = value;
                if (_origLocal == null)
                    _origLocal = value;
                OnPropertyChanged("Local");
                OnPropertyChanged("LocalChangedVis");
            }
        }
        public Visibility LocalVisible {
            get {
                // Hidden when no local setting was ever supplied, or when the storage is TASK
                // PERS.
                if (_local == null || IsTaskPers)
                    return Visibility.Hidden;

                return Visibility.Visible;
            }
        }
        public bool LocalEnabled {
            get {
                // Only data declarations and path procedures can have their scope changed, and
                // only while no matching symbol exists on the controller.
                if (!(   this.Tag is RsDataDeclaration
                      || this.Tag is RsPathProcedure))
                    return false;

                return !DeclExistsInRAPID();
            }
        }
        public Visibility LocalChangedVis {
            get {
                // Compares the computed Local with the raw baseline. A null _origLocal never
                // equals it, so this reads Visible in that case.
                if (this.Local == _origLocal)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }
        #endregion

        #region Storage
        public string StorageString {
            get {
                return _storage;
            }
            set {
                // Unlike Module, null is accepted. Local and LocalVisible are notified because
                // both test for TASK PERS storage.
                if (value == _storage)
                    return;
                _storage = value;
                if (_origStorage == null)
                    _origStorage = value;
                OnPropertyChanged("StorageString");                
                OnPropertyChanged("StorageChangedVis");
                OnPropertyChanged("Local");
                OnPropertyChanged("LocalVisible");

            }
        }
        public IEnumerable<string> StorageStrings {
            get;
            private set;
        }
        public string StorageTemplate {
            get {
                if (this.StorageStrings != null)
                    return "storageComboTemplate";
                else if (this.StorageString != null)
                    return "storageTextTemplate";
                else
                    return "emptyTemplate";
            }
        }
        public Visibility StorageChangedVis {
            get {
                if (!String.Equals(this.StorageString, this._origStorage, StringComparison.Ordinal))
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }
        #endregion

        #region Inline
        public bool Inline {
            get {
                return _inline == true;
            }
            set {
                if (_inline == value)
                    return;
                _inline = value;
                if (_origInline == null)
                    _origInline = value;
                OnPropertyChanged("Inline");
                OnPropertyChanged("InlineChangedVis");
            }
        }
        public Visibility InlineVisible {
            get {
                if (_inline == null)
                    return Visibility.Hidden;
                
                return Visibility.Visible;
            }
        }
        public Visibility InlineChangedVis {
            get {
                // Compares raw fields, so a node that never had an inline value (null against
                // null) counts as unchanged.
                if (this._inline == this._origInline)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }
        public bool InlineEnabled {
            get;set;
        }
        #endregion

        /// <summary>
        /// Writes the row's settings onto the tagged object. Local is the computed value, so TASK
        /// PERS storage writes false and an existing RAPID declaration keeps its original scope.
        /// Storage text is converted back through SynchHelper.StoreType.
        /// </summary>
        public void ApplyValues() {
            var declObj = this.Tag as RsDataDeclaration;
            if (declObj != null) {
                declObj.ModuleName = this.Module;
                declObj.Local = this.Local;
                declObj.StorageType = SynchHelper.StoreType(this.StorageString);
                if (declObj is RsJointTarget) {
                    ((RsJointTarget)declObj).IsInline = this.Inline;
                }
                if (declObj is RsRobTarget) {
                    ((RsRobTarget)declObj).IsInline = this.Inline;
                }
            }

            var pathProc = this.Tag as RsPathProcedure;
            if (pathProc != null) {
                pathProc.ModuleName = this.Module;
                pathProc.Local = this.Local;
            }
        }

        #region Private methods
        /// <summary>
        /// Checks are skipped on the first assignment, when returning to the original module, and
        /// when Tag has no parent task. Otherwise both task name checks must pass, or
        /// ArgumentException is thrown before the Module setter changes anything.
        /// </summary>
        private void ValidateModule(string newModule) {
            if (_module == null)
                return;
            if (newModule == _origModule)
                return;

            var po = this.Tag as ProjectObject;
            if (po == null)
                return;
            var task = po.Parent as RsTask;
            if (task == null)
                return;

            if (!task.IsValidRapidNameInTaskScope(newModule))
                throw new ArgumentException("Module");
            if (!task.IsValidRapidNameInModuleScope(newModule, this.Name))
                throw new ArgumentException("Module");
        }

        private bool IsTaskPers {
            get {
                // This is an exact, case-sensitive match on the storage text.
                return string.Equals("TASK PERS", this.StorageString, StringComparison.Ordinal);
            }
        }
        /// <summary>
        /// Follows Tag to its task and that task's controller, then the controller's connection and
        /// the task's symbol context. Any missing link yields false. The node's name is looked up
        /// at the RAPID, task, module location. Exceptions are logged and treated as not existing,
        /// which makes Local return the edited value.
        /// </summary>
        private bool DeclExistsInRAPID() {
            bool exists = false;
            try {
                var task = (this.Tag as ProjectObject)?.Parent as RsTask;
                var controller = task?.Parent as RsIrc5Controller;
                if (controller == null)
                    return false;

                var conn = ControllerManager.ControllerReferences[controller.SystemId].RobControllerConnection;
                if (conn == null)
                    return false;
                var taskCtx = ControllerSymbolManager.GetTaskContext(conn, task.Name);
                if (taskCtx == null)
                    return false;

                var url = new RapidUrl(new string[] { "RAPID", task.Name, this.Module });
                exists = taskCtx.SymbolTable.FindSymbolFromLocation(this.Name, url) != null;
            } catch (Exception ex) {
                ApplicationLogger.LogException(ex, false);
            }
            return exists;
        }
        #endregion
    }
}
