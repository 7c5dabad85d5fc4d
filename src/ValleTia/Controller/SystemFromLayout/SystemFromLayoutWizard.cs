/*
 * Runs a four-page Windows Forms wizard that gathers a system name and location, a RobotWare
 * version and station mechanisms, a mechanism-to-task layout, and options into a
 * SystemFromLayoutModel held by a controller. Control events push each edit into the controller.
 * The model's ErrorsChanged event flows back to show error icons and to enable or disable Next and
 * Finish. Entering the options page prepares the system through a builder, and Finish creates and
 * configures it. Back from the options page, Cancel, Escape or closing the form deletes the
 * prepared system, unless the static Working flag marks a finish in progress. A static map saves
 * user-chosen active tools and reapplies them after the system is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller.SystemFromLayout.Model;
using ValleTia.Controller.SystemFromLayout.Model.Validation;
using ValleTia.Controller.SystemFromLayout.SystemBuilder;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.TemplateSystems;
using RobotStudio.UI.Controller;
using RobotStudio.UI.Controller.Setup;
using Robotics.Images.RobotStudio;
using ValleTia.GUISupport;
using ValleTia.Wizards;

namespace ValleTia.Controller.SystemFromLayout {

    /// <summary>
    /// The controls only mirror the controller's model, and every change the user makes is routed
    /// through the controller rather than kept in the form.
    /// </summary>
    public class SystemFromLayoutWizard : Form {

        /// <summary>
        /// Owns the model for the wizard's lifetime; validation errors raised on its ErrorInfo
        /// drive the error icons and the navigation buttons.
        /// </summary>
        private readonly SystemFromLayoutController _systemFromLayoutController =
            new SystemFromLayoutController(new SystemFromLayoutModel());

        /// <summary>
        /// These indices follow the order in which InitializeComponent adds pages to WizardPages;
        /// they are compared with PageChangedEventArgs.TabIndex and passed to GoToPage.
        /// </summary>
        private const int SystemPage = 0;
        private const int MechanismPage = 1;
        private const int TaskPage = 2;
        private const int OptionsPage = 3;

        /// <summary>
        /// Set only while advancedWizard1_Finish runs. FinishWizardAsync closes the form early,
        /// which raises FormClosed and AbortWizard, so DeleteSystem checks this flag to leave the
        /// system being created alone.
        /// </summary>
        public static bool Working { get; private set; }

        /// <summary>
        /// Null until the options page prepares a system or Finish builds one; set back to null on
        /// Back from the options page and on a cancelled preparation, so the next Finish prepares
        /// again.
        /// </summary>
        private IVirtualSystemBuilder _virtualSystemBuilder;
        /// <summary>
        /// Either the active solution's virtual controllers folder or the initializer's default
        /// path, chosen once in the constructor.
        /// </summary>
        private readonly string _defaultSysLoc;

        private IContainer components;
        private AdvancedWizard advancedWizard1;
        private WizardPage page1SystemPrefs;
        private WizardPage page2Mechanisms;
        private Button buttonSelectsSystemLocation;
        private TextBox textBoxSystemLocation;
        private Label label2;
        private TextBox textBoxSystemName;
        private Label label1;
        private WizardPage page4Options;
        private Panel panelOptions;
        private ErrorProvider errorProviderSystemLayout;
        private Label label5;
        private WebBrowser webBrowser1;
        private Button buttonChangeOptions;
        private HelpTool helpTool1;
        private WizardPage page3Tasks;
        private Label label8;
        private Button buttonAddTask;
        private TreeView treeViewSystemTasks;
        private Button buttonDown;
        private Button buttonUp;
        private ExtendedListView extendedListViewMechanism;
        private ColumnHeader columnHeader2;
        private Button buttonDeleteTask;
        private Label groupBoxAlignTF;
        private CheckBox checkBoxMMCoordinated;
        private ComboBox comboBoxMMCoordinated;
        private ImageList imageList1;
        private Label label3;
        private GroupBox groupBox2;
        private Panel panelSelectors;
        private SelectRobotWareComboBox selectRobotWareComboBox1;
        private CheckBox checkBoxCustomizeOptions;

        /// <summary>
        /// The order matters: ErrorsChanged is hooked before InitializeModel so errors raised
        /// during initialization already reach the UI, and SelectRobotWare runs last because it
        /// reads the checked items that InitializeMechanismPage sets up.
        /// </summary>
        public SystemFromLayoutWizard() {
            InitializeComponent();
            InitializeImages();

            // Only RPK-based RobotWare entries are offered in the selector.
            selectRobotWareComboBox1.Filter = rw => rw.IsRpkBased;

            _systemFromLayoutController.Model.ErrorInfo.ErrorsChanged += Validation_ErrorsChanged;
            SystemFromLayoutModelInitializer.InitializeModel(_systemFromLayoutController);

            // Inside an open solution, systems always go to its virtual controllers folder;
            // InitializeSystemPage then locks the location box.
            if (Solution.ActiveSolutionFolder != null) {
                _defaultSysLoc = System.IO.Path.Combine(Solution.ActiveSolutionFolder,
                    RobotStudio.API.Internal.SolutionFolders.VirtualControllers);
            } else {
                _defaultSysLoc = SystemFromLayoutModelInitializer.GetDefaultSystemPath();
            }

            InitializeSystemPage();
            InitializeMechanismPage();
            UpdateTaskPage();

            SelectRobotWare();
        }

        /// <summary>
        /// Picks a RobotWare whose version has a template for every distinct model name among the
        /// checked mechanisms. For example, two checked robots of the same model give one name to
        /// test. With nothing checked, All is true for every entry.
        /// </summary>
        private void SelectRobotWare() {
            var modelNames = extendedListViewMechanism.CheckedItems.Cast<ExtendedListViewItem>()
                .Select(i => (i.Tag as MechanismFacade)?.ModelName)
                .Where(mn => !string.IsNullOrEmpty(mn))
                .Distinct();
            // modelNames is a deferred query, so CheckedItems is read again each time the
            // predicate runs.
            selectRobotWareComboBox1.SelectCompatibleMedia(
                rw => modelNames.All(mn => TemplateStoreRpk.ModelHasTemplate(rw.Version, mn)), showSelectNone: true);
        }

        /// <summary>
        /// The insertion order sets the image indices used elsewhere: 0 for a task, 1 for a robot,
        /// 2 for any other mechanism.
        /// </summary>
        private void InitializeImages() {
            imageList1.ImageSize = DpiSupport.SmallImageSize;
            imageList1.Images.Add(WinFormsImages.Rapid_Task_sm);
            imageList1.Images.Add(WinFormsImages.Robot_Manipulator_sm);
            imageList1.Images.Add(WinFormsImages.Mechanism_sm);
        }

        /// <summary>
        ///     Helper method to determine to enable or disable the next and finish wizard buttons
        /// </summary>
        private void Update_NavigationButtons() {
            // Next depends on validation only on the task page. It is always on for the first two
            // pages and always off on the options page, which is the last one. Finish follows the
            // error state on every page.
            var errorInfo = _systemFromLayoutController.Model.ErrorInfo;
            if (errorInfo != null && advancedWizard1.CurrentPage == page3Tasks) {
                advancedWizard1.NextButtonEnabled = !errorInfo.HasErrors;
            } else if (advancedWizard1.CurrentPage == page1SystemPrefs ||
                       advancedWizard1.CurrentPage == page2Mechanisms) {
                advancedWizard1.NextButtonEnabled = true;
            } else {
                advancedWizard1.NextButtonEnabled = false;
            }
            if (errorInfo != null) {
                advancedWizard1.FinishButtonEnabled = !errorInfo.HasErrors;
            }
        }

        /// <summary>
        /// Refreshes the buttons first, then routes the first error for the changed property to its
        /// control; property names not listed leave every icon unchanged.
        /// </summary>
        private void Validation_ErrorsChanged(object sender, DataErrorsChangedEventArgs e) {
            var source = sender as INotifyDataErrorInfo;
            if (source == null) {
                return;
            }

            Update_NavigationButtons();

            // If GetErrors returns something other than an IReadOnlyList, errors is null and
            // ShowError clears the icon.
            var errors = source.GetErrors(e.PropertyName) as IReadOnlyList<string>;

            switch (e.PropertyName) {
                case nameof(ModelDataErrorInfo.SystemName):
                    ShowError(textBoxSystemName, errors);
                    break;
                case nameof(ModelDataErrorInfo.SystemParentPath):
                    ShowError(textBoxSystemLocation, errors);
                    break;
                case nameof(ModelDataErrorInfo.RobotWareVersion):
                    ShowError(selectRobotWareComboBox1, errors);
                    break;
                case nameof(ModelDataErrorInfo.Mechanisms):
                    ShowError(extendedListViewMechanism, errors);
                    break;
                case nameof(ModelDataErrorInfo.Tasks):
                    ShowError(treeViewSystemTasks, errors);
                    break;
            }
        }

        /// <summary>
        /// Shows only the first message; passing null to SetError removes the icon when the list is
        /// null or empty.
        /// </summary>
        private void ShowError(Control control, IReadOnlyList<string> errors) {
            if (errors != null && errors.Count > 0) {
                errorProviderSystemLayout.SetError(control, errors[0]);
            } else {
                errorProviderSystemLayout.SetError(control, null);
            }
        }

        private void advancedWizard1_Cancel(object sender, EventArgs e) {
            AbortWizard();
        }

        /// <summary>
        /// A failing delete is only logged, so the form still closes.
        /// </summary>
        private void AbortWizard() {
            try {
                DeleteSystem();
            } catch (Exception ex) {
                ApplicationLogger.LogException(ex);
            } finally {
                Close();
            }
        }

        /// <summary>
        /// Close runs before any work. The resulting FormClosed then calls AbortWizard, whose
        /// DeleteSystem does nothing while Working is true. If the options page never prepared a
        /// system, it is built here. Creation, an optional installation editor, and configuration
        /// then follow in that order. A cancellation ends quietly, and saved tools are reapplied in
        /// every case.
        /// </summary>
        private async Task FinishWizardAsync() {
            // Disable the finish button to prevent the user from clicking it multiple times.
            advancedWizard1.FinishButtonEnabled = false;
            Close();

            Logger.AddMessage(ControllerResource.CreatingSystem);

            try {
                if (_virtualSystemBuilder == null) {
                    await BuildSystemAsync();
                }

                await _virtualSystemBuilder.CreateSystemAsync(_systemFromLayoutController.Model);

                // On RobotWare 7 or later with Customize checked, the installation editor is
                // opened on the created system before configuration.
                if (_systemFromLayoutController.Model.RobotWareInfo.Version.Major >= 7 && checkBoxCustomizeOptions.Checked) {
                    await ShowInstallationEditor.Invoke(null, _systemFromLayoutController.Model.SystemPath.FullName);
                }

                await _virtualSystemBuilder.ConfigureSystemAsync(_systemFromLayoutController.Model);
            } catch (OperationCanceledException) {
                // Do nothing
                return;
            } finally {
                SetActiveTool();
            }
        }

        /// <summary>
        /// Maps each mechanism to the active tool it had when last saved. It is static, so it is
        /// shared by all wizard instances and read after the form has closed.
        /// </summary>
        static Dictionary<Mechanism, RsToolData> _mechToolData = new Dictionary<Mechanism, RsToolData>();

        /// <summary>
        /// Visits every task of every IRC5 controller in the active station and reassigns the saved
        /// tool where it differs; tasks whose mechanism has no entry are left untouched.
        /// </summary>
        private static void SetActiveTool() {
            foreach (var tasks in Station.ActiveStation.Irc5Controllers.Select(c => c.Tasks)) {
                foreach (var task in tasks) {
                    if (_mechToolData.TryGetValue(task.Mechanism, out var td)) {
                        if (task.ActiveTool != td) {
                            task.ActiveTool = td;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An async void handler cannot pass exceptions to its caller, so every failure from
        /// finishing is handled here, and Working and the progress bar are always reset.
        /// </summary>
        private async void advancedWizard1_Finish(object sender, EventArgs e) {
            Working = true;
            try {
               ProgressPane.SetupProgressBar(ControllerResource.CreatingSystem, true);
               await FinishWizardAsync();
            } catch(Exception ex) {
                CreateVcCtrl.HandleVcCreationException(ex);
            } finally {
                Working = false;
                ProgressPane.RemoveProgressBar();
            }
        }

        private void advancedWizard1_Help(object sender, EventArgs e) {
            helpTool1.ShowHelp();
        }

        /// <summary>
        /// Leaving the options page throws away the prepared system. Nulling the builder forces the
        /// options page or Finish to prepare a new one with whatever the user changes.
        /// </summary>
        private void advancedWizard1_Back(object sender, WizardEventArgs e) {
            if (advancedWizard1.CurrentPage == page4Options) {
                try {
                    DeleteSystem();
                } catch (Exception ex) {
                    ApplicationLogger.LogException(ex);
                }
                _virtualSystemBuilder = null;
            }
        }

        /// <summary>
        /// Navigation work is done in PageChanged instead.
        /// </summary>
        private void advancedWizard1_Next(object sender, WizardEventArgs e) {
        }

        /// <summary>
        /// On the task page, the tree is rebuilt and the model validated. If it is valid and has
        /// exactly one mechanism, the page is skipped. For example, moving from options (3) to
        /// tasks (2) counts as backwards and jumps to mechanisms (1). Moving from 1 to 2 jumps to
        /// options (3).
        /// </summary>
        private void advancedWizard1_PageChanged(object sender, PageChangedEventArgs e) {
            Update_NavigationButtons();
            switch (e.TabIndex) {
                case TaskPage:
                    UpdateTaskPage();
                    _systemFromLayoutController.Model.Validate();
                    if (!_systemFromLayoutController.Model.ErrorInfo.HasErrors) {
                        var thisIsLastPage = _systemFromLayoutController.Model.GetMechanisms().Count() == 1;
                        var movingBackwards = e.OldTabIndex > e.TabIndex;
                        if (thisIsLastPage) {
                            advancedWizard1.GoToPage(movingBackwards ? MechanismPage : OptionsPage);
                        }
                    }
                    break;
                case OptionsPage:
                    // Preparing the system and filling this page happens on every entry, which is
                    // why Back from here discards the builder.
                    InitializeOptionPage();
                    break;
            }
        }

        /// <summary>
        /// Setting the text boxes raises TextChanged, which pushes the default name and location
        /// into the model and starts its validation.
        /// </summary>
        private void InitializeSystemPage() {
            textBoxSystemLocation.Text = _defaultSysLoc;

            textBoxSystemName.Text = _systemFromLayoutController.Model.SystemName;
            if (Solution.ActiveSolutionFolder != null) {
                textBoxSystemLocation.ReadOnly = true;
                buttonSelectsSystemLocation.Enabled = false;
            }
        }

        /// <summary>
        /// A new RobotWare can change validation and the available selectors, so the same follow-up
        /// steps run as after a mechanism is checked.
        /// </summary>
        private void robotWareListView1_SelectedRWInfoChanged(object sender, EventArgs e) {
            _systemFromLayoutController.SetRobotWareInfo(selectRobotWareComboBox1.SelectedRobotWare);
            CheckSetDefaultTaskFrame();
            SaveActiveTool();
            UpdateSelectors();
        }

        /// <summary>
        /// Runs only when the model is valid and coordination is on (checked by default). A track
        /// wins over a robot, and with no mechanisms null is passed.
        /// </summary>
        private void CheckSetDefaultTaskFrame() {
            if (!_systemFromLayoutController.Model.ErrorInfo.HasErrors && checkBoxMMCoordinated.Checked) {
                GetMechs(out var robots, out var tracks);
                var firstMech = tracks.FirstOrDefault() ?? robots.FirstOrDefault(); // Track takes priority
                _systemFromLayoutController.SetTaskFrameMechanism(firstMech);
            }
        }

        /// <summary>
        /// Does nothing while the model has errors, which leaves earlier entries in place.
        /// Otherwise the map is rebuilt from scratch. A task with no active tool gets a null entry,
        /// since a null name does not equal "tool0".
        /// </summary>
        private void SaveActiveTool() {
            if (!_systemFromLayoutController.Model.ErrorInfo.HasErrors) {
                GetMechs(out var robots, out var tracks);

                // OfType drops facades whose Mechanism is null.
                var mechanisms = new List<Mechanism>(robots.Select(r => r.Mechanism).Concat(tracks.Select(t => t.Mechanism))).OfType<Mechanism>();

                // Save the tool, if selected by user, and restore it before creating the system.
                _mechToolData.Clear();
                foreach (var mechanism in mechanisms) {
                    if (mechanism.Task != null) {
                        if (mechanism.Task.ActiveTool?.Name != "tool0") {
                            _mechToolData[mechanism] = mechanism.Task.ActiveTool;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens at the current location; on OK the new path goes into the text box, whose
        /// TextChanged updates the model.
        /// </summary>
        private void buttonSelectsSystemLocation_Click(object sender, EventArgs e) {
            var f = new ShellFolderBrowser();
            f.AddPlaces(new[] { AppConfiguration.GetDocumentFolder(FolderType.VirtualSystems, true), AppConfiguration.UserRobotStudioDirectory });
            f.SelectedPath = textBoxSystemLocation.Text;
            if (f.ShowDialog(this) != DialogResult.OK) {
                return;
            }
            textBoxSystemLocation.Text = f.SelectedPath;
        }

        private void textBoxSystemName_TextChanged(object sender, EventArgs e) {
            _systemFromLayoutController.SetSystemName(textBoxSystemName.Text);
        }

        private void textBoxSystemLocation_TextChanged(object sender, EventArgs e) {
            _systemFromLayoutController.SetSystemParentPath(textBoxSystemLocation.Text);
        }

        /// <summary>
        /// ItemChecked is detached while filling, so pre-checking mechanisms already in the model
        /// does not add them a second time. It is re-attached at the end, replacing the
        /// subscription made in InitializeComponent.
        /// </summary>
        private void InitializeMechanismPage() {

            extendedListViewMechanism.ItemChecked -= extendedListViewMechanism_ItemChecked;
            extendedListViewMechanism.Items.Clear();
            var activeMechs = _systemFromLayoutController.Model.GetMechanisms().ToList();
            foreach (var mech in _systemFromLayoutController.GetValidMechanismsFromStation()) {
                var imageIndex = mech.MechanismType == MechanismType.Robot ? 1 : 2;
                var item = new ExtendedListViewItem(mech.Name, imageIndex, mech);
                if (activeMechs.Contains(mech)) {
                    item.Checked = true;
                }
                extendedListViewMechanism.Items.Add(item);
            }
            extendedListViewMechanism.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            extendedListViewMechanism.ItemChecked += extendedListViewMechanism_ItemChecked;
        }

        /// <summary>
        /// After the mechanism set changes, RobotWare is re-picked because the required model names
        /// may differ. The task frame, saved tools and selectors are then refreshed in the same
        /// order as after a RobotWare change.
        /// </summary>
        private void extendedListViewMechanism_ItemChecked(object sender, ItemCheckedEventArgs e) {
            if (e.Item.Checked) {
                _systemFromLayoutController.AddMechanism(e.Item.Tag as MechanismFacade);
            } else {
                _systemFromLayoutController.RemoveMechanism(e.Item.Tag as MechanismFacade, relayout: true);
            }

            SelectRobotWare();
            CheckSetDefaultTaskFrame();
            SaveActiveTool();
            UpdateSelectors();
        }

        /// <summary>
        /// Rebuilds the whole tree from the model and disables the buttons until a node is
        /// selected. Task labels come from position ("name_1", "name_2" and so on), so removing a
        /// task renumbers the ones after it.
        /// </summary>
        private void UpdateTaskPage() {
            buttonUp.Enabled = false;
            buttonDown.Enabled = false;
            buttonDeleteTask.Enabled = false;
            treeViewSystemTasks.Nodes.Clear();

            for (var i = 0; i < _systemFromLayoutController.Model.Tasks.Count; i++) {
                var taskName = $"{ControllerResource.CFG_WIZ_SYSTEM_TASK_NAME}_{i + 1}";
                var taskNode = treeViewSystemTasks.Nodes.Add(taskName, taskName, 0);
                taskNode.Tag = _systemFromLayoutController.Model.Tasks[i];
                foreach (var mech in _systemFromLayoutController.Model.Tasks[i]) {
                    AddMechanismToTreeNode(taskNode, mech);
                }
            }

            treeViewSystemTasks.ExpandAll();
        }

        private void AddMechanismToTreeNode(TreeNode parent, MechanismFacade mech) {
            var imageIndex = mech.MechanismType == MechanismType.Robot ? 1 : 2;
            var mechNode = parent.Nodes.Add(mech.Name, mech.Name, imageIndex, imageIndex);
            mechNode.Tag = mech;
        }

        private void buttonAddTask_Click(object sender, EventArgs e) {
            _systemFromLayoutController.AddTask();
            UpdateTaskPage();
        }

        /// <summary>
        /// AfterSelect enables this button only for a task node with no children, so the selected
        /// node is an empty task.
        /// </summary>
        private void buttonDeleteTask_Click(object sender, EventArgs e) {
            var task = treeViewSystemTasks.SelectedNode.Tag as SystemFromLayoutTask;
            _systemFromLayoutController.RemoveTask(task);
            UpdateTaskPage();
        }

        /// <summary>
        /// An empty task node can be deleted. A mechanism node can move only when more than one
        /// task exists: up from the last task, down from the first, either way in between. For
        /// example, with three tasks, a mechanism in task 2 enables both buttons.
        /// </summary>
        private void treeViewSystemTasks_AfterSelect(object sender, TreeViewEventArgs e) {
            buttonUp.Enabled = false;
            buttonDown.Enabled = false;
            buttonDeleteTask.Enabled = false;

            if (e.Node == null) {
                return;
            }

            if (!(e.Node.Tag is MechanismFacade mechanism)) {
                if (e.Node.Nodes.Count == 0) {
                    buttonDeleteTask.Enabled = true;
                }
            } else if (_systemFromLayoutController.Model.Tasks.Count > 1) {
                if (_systemFromLayoutController.Model.Tasks.Last().Contains(mechanism)) {
                    buttonUp.Enabled = true;
                } else if (_systemFromLayoutController.Model.Tasks.First().Contains(mechanism)) {
                    buttonDown.Enabled = true;
                } else {
                    buttonUp.Enabled = true;
                    buttonDown.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The target is the sibling of the mechanism's task node; MoveMechanismToTaskNode ignores
        /// a missing sibling.
        /// </summary>
        private void buttonUp_Click(object sender, EventArgs e) {
            MoveMechanismToTaskNode(treeViewSystemTasks.SelectedNode.Parent.PrevNode);
        }

        private void buttonDown_Click(object sender, EventArgs e) {
            MoveMechanismToTaskNode(treeViewSystemTasks.SelectedNode.Parent.NextNode);
        }

        /// <summary>
        /// After the model moves the mechanism, the tree is rebuilt from it, so the selection is
        /// lost.
        /// </summary>
        private void MoveMechanismToTaskNode(TreeNode destination) {
            if (destination == null) {
                return;
            }

            var mechanism = treeViewSystemTasks.SelectedNode.Tag as MechanismFacade;
            var nextTask = destination.Tag as SystemFromLayoutTask;
            _systemFromLayoutController.MoveMechanism(mechanism, nextTask);
            UpdateTaskPage();
        }

        /// <summary>
        /// Async void, so every failure is handled inside. Finish, Back, Cancel and Change are
        /// disabled while the builder prepares, and the prior Finish state is restored afterwards.
        /// On RobotWare 7 or later, the Customize check box replaces the Change Options button.
        /// </summary>
        private async void InitializeOptionPage() {

            // Disable buttons that shouldn't be clicked while page is loading
            var finishButtonEnabled = advancedWizard1.FinishButtonEnabled;
            advancedWizard1.FinishButtonEnabled = false;
            advancedWizard1.BackButtonEnabled = false;
            advancedWizard1.CancelButtonEnabled = false;
            buttonChangeOptions.Enabled = false;

            try {
                var isRw7OrLater = _systemFromLayoutController.Model.RobotWareInfo.Version.Major >= 7;
                checkBoxCustomizeOptions.Visible = isRw7OrLater;
                buttonChangeOptions.Visible = !isRw7OrLater;

                // this can result in throwing operation canceled exception, handled below
                await BuildSystemAsync();

                // The form may have been closed during the await; a disposed browser is treated as
                // a closed wizard, and the prepared system is deleted.
                if (webBrowser1.IsDisposed) {
                    AbortWizard();
                    return;
                }

                webBrowser1.DocumentText = _virtualSystemBuilder.GetSystemOptionsAsHtml(_systemFromLayoutController.Model);
                webBrowser1.Update();

                GetMechs(out var robots, out var tracks);

                var mechanisms = robots.Concat(tracks).ToList();
                if (!mechanisms.Any()) {
                    return;
                }
                var firstMech = tracks.FirstOrDefault() ?? robots.FirstOrDefault(); // Track takes priority
                // The model's stored task frame mechanism is kept when set. Otherwise the default
                // is the first track, then the first robot.
                var currentMech = _systemFromLayoutController.Model.TaskFrameMechanism ?? firstMech;

                comboBoxMMCoordinated.DisplayMember = "Name";
                // Setting DataSource and SelectedItem raises SelectedIndexChanged, which writes
                // the selection into the model while coordination is checked.
                comboBoxMMCoordinated.DataSource = mechanisms;
                comboBoxMMCoordinated.SelectedItem = currentMech;

                // Restore button availability
                advancedWizard1.FinishButtonEnabled = finishButtonEnabled;
                advancedWizard1.BackButtonEnabled = true;
                buttonChangeOptions.Enabled = true;
                advancedWizard1.CancelButtonEnabled = true;
            } catch (OperationCanceledException) {
                // Preparation was cancelled, so the user returns to the task page, and Finish
                // builds a fresh system.
                _virtualSystemBuilder = null;
                advancedWizard1.FinishButtonEnabled = finishButtonEnabled;
                advancedWizard1.BackButtonEnabled = true;
                buttonChangeOptions.Enabled = true;
                advancedWizard1.CancelButtonEnabled = true;
                // Returns the user to the task page with the buttons restored; the builder is
                // null, so Finish prepares a fresh system.
                advancedWizard1.GoToPage(TaskPage);
            } catch (Exception ex) {
                ApplicationLogger.LogException(ex);
                // Any other failure is logged and ends the wizard, deleting whatever was prepared.
                AbortWizard();
            }
        }
        /// <summary>
        /// Both results are deferred queries over the model's current mechanisms. External axes
        /// that are not tracks appear in neither list.
        /// </summary>
        private void GetMechs(out IEnumerable<MechanismFacade> robots, out IEnumerable<MechanismFacade> tracks) {
            var model = _systemFromLayoutController.Model;
            var mechs = _systemFromLayoutController.Model.GetMechanisms();
            robots = mechs.Where(m => m.MechanismType == MechanismType.Robot);
            tracks = mechs.Where(m => m.MechanismType == MechanismType.ExternalAxis && model.ModelHelper.GetExternalAxisType(m) == ExternalAxisType.Track);
        }

        /// <summary>
        /// Reachable only before RobotWare 7. After the modal dialog, the option summary is
        /// re-rendered; any failure closes the wizard.
        /// </summary>
        private void buttonChangeOptions_Click(object sender, EventArgs e) {
            try {
                _virtualSystemBuilder.ShowOptionsDialog(Handle);
                webBrowser1.DocumentText = _virtualSystemBuilder.GetSystemOptionsAsHtml(_systemFromLayoutController.Model);
                webBrowser1.Update();
            } catch (Exception ex) {
                ApplicationLogger.LogException(ex);
                AbortWizard();
            }
        }

        /// <summary>
        /// The screen point is converted to tree coordinates. A move happens only when the drop
        /// lands on a task node other than the source and the effect is Move; dropping on a
        /// mechanism node does nothing.
        /// </summary>
        private void treeViewSystemTasks_DragDrop(object sender, DragEventArgs e) {
            var pt = treeViewSystemTasks.PointToClient(new Point(e.X, e.Y));
            var target = treeViewSystemTasks.GetNodeAt(pt);
            var srcNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
            var mech = srcNode.Tag as MechanismFacade;
            var dstNode = target?.Tag as SystemFromLayoutTask;

            if (!srcNode.Equals(target) && dstNode != null && e.Effect == DragDropEffects.Move) {
                _systemFromLayoutController.MoveMechanism(mech, dstNode);
                UpdateTaskPage();
            }
        }

        /// <summary>
        /// Highlights a task node under the cursor as the drop target and clears the selection
        /// elsewhere.
        /// </summary>
        private void treeViewSystemTasks_DragOver(object sender, DragEventArgs e) {
            var pt = treeViewSystemTasks.PointToClient(new Point(e.X, e.Y));
            var target = treeViewSystemTasks.GetNodeAt(pt);

            if (target?.Tag is SystemFromLayoutTask) {
                treeViewSystemTasks.SelectedNode = target;
            } else {
                treeViewSystemTasks.SelectedNode = null;
            }
        }

        /// <summary>
        /// Only mechanism nodes can be dragged, and only with the left button.
        /// </summary>
        private void treeViewSystemTasks_ItemDrag(object sender, ItemDragEventArgs e) {
            var node = (TreeNode)e.Item;
            if (e.Button == MouseButtons.Left && node.Tag is MechanismFacade) {
                DoDragDrop(e.Item, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Accepts whatever effect the drag source allows; ItemDrag offers only Move.
        /// </summary>
        private void treeViewSystemTasks_DragEnter(object sender, DragEventArgs e) {
            e.Effect = e.AllowedEffect;
        }

        /// <summary>
        /// Helper method to delete a System if the user cancels the wizard or navigates back from the options page.
        /// </summary>
        private void DeleteSystem() {
            // Skipped while Working; with no builder yet there is nothing to delete.
            if (!Working) {
                _virtualSystemBuilder?.DeleteSystem(_systemFromLayoutController.Model);
            }
        }

        /// <summary>
        /// Copies the selector choices into the model first, so preparation sees the current
        /// selections. The builder type is chosen from the selected RobotWare.
        /// </summary>
        private async Task BuildSystemAsync() {
            ApplySelectors();
            _virtualSystemBuilder = VirtualSystemBuilderFactory.GetVirtualSystemBuilder(_systemFromLayoutController.Model.RobotWareInfo);
            await _virtualSystemBuilder.PrepareSystemAsync(_systemFromLayoutController.Model);
        }

        /// <summary>
        /// Applies the existing combos before clearing the panel, so selections are not lost when
        /// it is rebuilt. If any two captions are equal, each caption gets the part of its Id
        /// before the first '/'. For example, two "Drive:" selectors with Ids "A/x" and "B/y"
        /// become "Drive (A):" and "Drive (B):".
        /// </summary>
        private void UpdateSelectors() {
            ApplySelectors();
            panelSelectors.Controls.Clear();
            var selectors = _systemFromLayoutController.GetSelectors();
            var multipleSameCaption = selectors.GroupBy(s => s.Caption).Any(g => g.Count() > 1);
            int top = 0;
            foreach (var selector in selectors) {
                var cpt = selector.Caption.TrimEnd(':', ' ');
                if (multipleSameCaption) {
                    cpt = cpt + " (" + selector.Id.Split('/')[0] + ")";
                }
                cpt = cpt + ":";

                var l = new Label() { Top = top, Text = cpt, AutoSize = true };
                panelSelectors.Controls.Add(l);
                // The controls are stacked by hand: label height plus 2 scaled pixels, then combo
                // height plus 4.
                top += l.Height + DpiSupport.Adjust(2);
                var cb = new ComboBox() { Top = top, Width = panelSelectors.Width - SystemInformation.VerticalScrollBarWidth, DropDownStyle = ComboBoxStyle.DropDownList };
                panelSelectors.Controls.Add(cb);
                top += cb.Height + DpiSupport.Adjust(4);
                cb.Items.AddRange(selector.Items.Select(i => i.Caption).ToArray());
                cb.SelectedIndex = selector.GetSelection();
                cb.Tag = selector;
                // The handler is attached after SelectedIndex is set, so filling the combo does
                // not trigger validation.
                cb.SelectedIndexChanged += SelectorCombo_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Writes the choice back and revalidates, so Next and Finish reflect it at once.
        /// </summary>
        private void SelectorCombo_SelectedIndexChanged(object sender, EventArgs e) {
            var cb = (ComboBox)sender;
            ((SelectorInfo)cb.Tag).SetSelection(cb.SelectedIndex);
            _systemFromLayoutController.Model.Validate();
        }

        /// <summary>
        /// Selections live in the combos until copied; this pushes them into each SelectorInfo
        /// before it is rebuilt or read.
        /// </summary>
        private void ApplySelectors() {
            // Ensure the selections have been copied over
            foreach (ComboBox cb in panelSelectors.Controls.OfType<ComboBox>()) {
                ((SelectorInfo)cb.Tag).SetSelection(cb.SelectedIndex);
            }
        }

        /// <summary>
        /// Ignored while coordination is unchecked, so the model keeps a null task frame mechanism.
        /// </summary>
        private void comboBoxMMCoordinated_SelectedIndexChanged(object sender, EventArgs e) {
            if (!checkBoxMMCoordinated.Checked) {
                return;
            }
            SetTaskFrameMechanism();
        }

        private void SetTaskFrameMechanism() {
            var currentMech = comboBoxMMCoordinated.SelectedItem as MechanismFacade;
            _systemFromLayoutController.SetTaskFrameMechanism(currentMech);
        }

        /// <summary>
        /// Unchecking clears the task frame mechanism; re-checking takes the combo's current item.
        /// </summary>
        private void checkBoxMMCoordinated_CheckedChanged(object sender, EventArgs e) {
            if (checkBoxMMCoordinated.Checked) {
                SetTaskFrameMechanism();
            } else {
                _systemFromLayoutController.SetTaskFrameMechanism(null);
            }
        }

        /// <summary>
        /// Any way of closing the form passes through here, so a prepared system is deleted unless
        /// a finish is running.
        /// </summary>
        private void SystemFromLayoutWizard_FormClosed(object sender, FormClosedEventArgs e) {
            AbortWizard();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // Escape closes the form here, since the wizard control has ProcessKeys off.
            if (keyData == Keys.Escape) {
                this.Close();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and event wiring for the four pages. WizardPages gets them in the order of the
        /// page constants, although the Controls collection order differs.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            var resources = new ComponentResourceManager(typeof(SystemFromLayoutWizard));
            advancedWizard1 = new AdvancedWizard();
            page2Mechanisms = new WizardPage();
            panelSelectors = new Panel();
            selectRobotWareComboBox1 = new SelectRobotWareComboBox();
            extendedListViewMechanism = new ExtendedListView();
            columnHeader2 = new ColumnHeader();
            imageList1 = new ImageList(components);
            label5 = new Label();
            page1SystemPrefs = new WizardPage();
            buttonSelectsSystemLocation = new Button();
            textBoxSystemLocation = new TextBox();
            label2 = new Label();
            label1 = new Label();
            textBoxSystemName = new TextBox();
            page4Options = new WizardPage();
            label3 = new Label();
            groupBox2 = new GroupBox();
            checkBoxCustomizeOptions = new CheckBox();
            buttonChangeOptions = new Button();
            checkBoxMMCoordinated = new CheckBox();
            comboBoxMMCoordinated = new ComboBox();
            groupBoxAlignTF = new Label();
            panelOptions = new Panel();
            webBrowser1 = new WebBrowser();
            page3Tasks = new WizardPage();
            treeViewSystemTasks = new TreeView();
            buttonDeleteTask = new Button();
            buttonAddTask = new Button();
            buttonDown = new Button();
            buttonUp = new Button();
            label8 = new Label();
            errorProviderSystemLayout = new ErrorProvider(components);
            helpTool1 = new HelpTool();
            advancedWizard1.SuspendLayout();
            page2Mechanisms.SuspendLayout();
            page1SystemPrefs.SuspendLayout();
            page4Options.SuspendLayout();
            groupBox2.SuspendLayout();
            panelOptions.SuspendLayout();
            page3Tasks.SuspendLayout();
            ((ISupportInitialize)errorProviderSystemLayout).BeginInit();
            this.SuspendLayout();
            //
            // advancedWizard1
            //
            resources.ApplyResources(advancedWizard1, "advancedWizard1");
            advancedWizard1.ButtonLayout = ButtonLayoutKind.Default;
            advancedWizard1.Controls.Add(page2Mechanisms);
            advancedWizard1.Controls.Add(page1SystemPrefs);
            advancedWizard1.Controls.Add(page4Options);
            advancedWizard1.Controls.Add(page3Tasks);
            advancedWizard1.CurrentPageIsFinishPage = false;
            advancedWizard1.FinishButton = true;
            advancedWizard1.FlatStyle = FlatStyle.Standard;
            advancedWizard1.HelpButton = true;
            advancedWizard1.Name = "advancedWizard1";
            advancedWizard1.ProcessKeys = false;
            advancedWizard1.WizardPages.Add(page1SystemPrefs);
            advancedWizard1.WizardPages.Add(page2Mechanisms);
            advancedWizard1.WizardPages.Add(page3Tasks);
            advancedWizard1.WizardPages.Add(page4Options);
            advancedWizard1.Cancel += advancedWizard1_Cancel;
            advancedWizard1.Next += advancedWizard1_Next;
            advancedWizard1.Back += advancedWizard1_Back;
            advancedWizard1.Finish += advancedWizard1_Finish;
            advancedWizard1.Help += advancedWizard1_Help;
            advancedWizard1.PageChanged += advancedWizard1_PageChanged;
            //
            // page2Mechanisms
            //
            page2Mechanisms.Controls.Add(panelSelectors);
            page2Mechanisms.Controls.Add(selectRobotWareComboBox1);
            page2Mechanisms.Controls.Add(extendedListViewMechanism);
            page2Mechanisms.Controls.Add(label5);
            resources.ApplyResources(page2Mechanisms, "page2Mechanisms");
            page2Mechanisms.Header = true;
            page2Mechanisms.HeaderBackgroundColor = Color.White;
            page2Mechanisms.HeaderFont = new Font("Tahoma", 10F, FontStyle.Bold);
            page2Mechanisms.HeaderImageVisible = true;
            page2Mechanisms.Name = "page2Mechanisms";
            page2Mechanisms.PreviousPage = 0;
            page2Mechanisms.SubTitleFont = new Font("Tahoma", 8F);
            //
            // panelSelectors
            //
            resources.ApplyResources(panelSelectors, "panelSelectors");
            panelSelectors.Name = "panelSelectors";
            //
            // selectRobotWareComboBox1
            //
            resources.ApplyResources(selectRobotWareComboBox1, "selectRobotWareComboBox1");
            selectRobotWareComboBox1.Filter = null;
            selectRobotWareComboBox1.Label = "RobotWare:";
            selectRobotWareComboBox1.Name = "selectRobotWareComboBox1";
            selectRobotWareComboBox1.ShowLocations = true;
            selectRobotWareComboBox1.SelectionChanged += robotWareListView1_SelectedRWInfoChanged;
            //
            // extendedListViewMechanism
            //
            resources.ApplyResources(extendedListViewMechanism, "extendedListViewMechanism");
            extendedListViewMechanism.CheckAncestors = true;
            extendedListViewMechanism.CheckBoxes = true;
            extendedListViewMechanism.CheckDescendants = true;
            extendedListViewMechanism.Columns.AddRange(new ColumnHeader[] { columnHeader2 });
            extendedListViewMechanism.HeaderStyle = ColumnHeaderStyle.None;
            extendedListViewMechanism.HideSelection = false;
            extendedListViewMechanism.MultiSelect = false;
            extendedListViewMechanism.Name = "extendedListViewMechanism";
            extendedListViewMechanism.SmallImageList = imageList1;
            extendedListViewMechanism.UseCompatibleStateImageBehavior = false;
            extendedListViewMechanism.View = View.Details;
            extendedListViewMechanism.ItemChecked += extendedListViewMechanism_ItemChecked;
            //
            // columnHeader2
            //
            resources.ApplyResources(columnHeader2, "columnHeader2");
            //
            // imageList1
            //
            imageList1.ColorDepth = ColorDepth.Depth8Bit;
            resources.ApplyResources(imageList1, "imageList1");
            imageList1.TransparentColor = Color.Transparent;
            //
            // label5
            //
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            //
            // page1SystemPrefs
            //
            page1SystemPrefs.Controls.Add(buttonSelectsSystemLocation);
            page1SystemPrefs.Controls.Add(textBoxSystemLocation);
            page1SystemPrefs.Controls.Add(label2);
            page1SystemPrefs.Controls.Add(label1);
            page1SystemPrefs.Controls.Add(textBoxSystemName);
            resources.ApplyResources(page1SystemPrefs, "page1SystemPrefs");
            page1SystemPrefs.Header = true;
            page1SystemPrefs.HeaderBackgroundColor = Color.White;
            page1SystemPrefs.HeaderFont = new Font("Tahoma", 10F, FontStyle.Bold);
            page1SystemPrefs.HeaderImageVisible = true;
            page1SystemPrefs.Name = "page1SystemPrefs";
            page1SystemPrefs.PreviousPage = 0;
            page1SystemPrefs.SubTitleFont = new Font("Tahoma", 8F);
            //
            // buttonSelectsSystemLocation
            //
            resources.ApplyResources(buttonSelectsSystemLocation, "buttonSelectsSystemLocation");
            buttonSelectsSystemLocation.Name = "buttonSelectsSystemLocation";
            buttonSelectsSystemLocation.UseVisualStyleBackColor = true;
            buttonSelectsSystemLocation.Click += buttonSelectsSystemLocation_Click;
            //
            // textBoxSystemLocation
            //
            resources.ApplyResources(textBoxSystemLocation, "textBoxSystemLocation");
            textBoxSystemLocation.Name = "textBoxSystemLocation";
            textBoxSystemLocation.TextChanged += textBoxSystemLocation_TextChanged;
            //
            // label2
            //
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            //
            // label1
            //
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            //
            // textBoxSystemName
            //
            resources.ApplyResources(textBoxSystemName, "textBoxSystemName");
            textBoxSystemName.Name = "textBoxSystemName";
            textBoxSystemName.TextChanged += textBoxSystemName_TextChanged;
            //
            // page4Options
            //
            page4Options.Controls.Add(label3);
            page4Options.Controls.Add(groupBox2);
            page4Options.Controls.Add(panelOptions);
            resources.ApplyResources(page4Options, "page4Options");
            page4Options.Header = true;
            page4Options.HeaderBackgroundColor = Color.White;
            page4Options.HeaderFont = new Font("Tahoma", 10F, FontStyle.Bold);
            page4Options.HeaderImageVisible = true;
            page4Options.Name = "page4Options";
            page4Options.PreviousPage = 0;
            page4Options.SubTitleFont = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            //
            // label3
            //
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            //
            // groupBox2
            //
            resources.ApplyResources(groupBox2, "groupBox2");
            groupBox2.Controls.Add(checkBoxCustomizeOptions);
            groupBox2.Controls.Add(buttonChangeOptions);
            groupBox2.Controls.Add(checkBoxMMCoordinated);
            groupBox2.Controls.Add(comboBoxMMCoordinated);
            groupBox2.Controls.Add(groupBoxAlignTF);
            groupBox2.Name = "groupBox2";
            groupBox2.TabStop = false;
            //
            // checkBoxCustomizeOptions
            //
            resources.ApplyResources(checkBoxCustomizeOptions, "checkBoxCustomizeOptions");
            checkBoxCustomizeOptions.Name = "checkBoxCustomizeOptions";
            checkBoxCustomizeOptions.UseVisualStyleBackColor = true;
            //
            // buttonChangeOptions
            //
            resources.ApplyResources(buttonChangeOptions, "buttonChangeOptions");
            buttonChangeOptions.Name = "buttonChangeOptions";
            buttonChangeOptions.UseVisualStyleBackColor = true;
            buttonChangeOptions.Click += buttonChangeOptions_Click;
            //
            // checkBoxMMCoordinated
            //
            checkBoxMMCoordinated.Checked = true;
            checkBoxMMCoordinated.CheckState = CheckState.Checked;
            resources.ApplyResources(checkBoxMMCoordinated, "checkBoxMMCoordinated");
            checkBoxMMCoordinated.Name = "checkBoxMMCoordinated";
            checkBoxMMCoordinated.UseVisualStyleBackColor = true;
            checkBoxMMCoordinated.CheckedChanged += checkBoxMMCoordinated_CheckedChanged;
            //
            // comboBoxMMCoordinated
            //
            resources.ApplyResources(comboBoxMMCoordinated, "comboBoxMMCoordinated");
            comboBoxMMCoordinated.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBoxMMCoordinated.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxMMCoordinated.FormattingEnabled = true;
            comboBoxMMCoordinated.Name = "comboBoxMMCoordinated";
            comboBoxMMCoordinated.SelectedIndexChanged += comboBoxMMCoordinated_SelectedIndexChanged;
            //
            // groupBoxAlignTF
            //
            resources.ApplyResources(groupBoxAlignTF, "groupBoxAlignTF");
            groupBoxAlignTF.Name = "groupBoxAlignTF";
            //
            // panelOptions
            //
            resources.ApplyResources(panelOptions, "panelOptions");
            panelOptions.BorderStyle = BorderStyle.FixedSingle;
            panelOptions.Controls.Add(webBrowser1);
            panelOptions.Name = "panelOptions";
            //
            // webBrowser1
            //
            resources.ApplyResources(webBrowser1, "webBrowser1");
            webBrowser1.Name = "webBrowser1";
            //
            // page3Tasks
            //
            page3Tasks.Controls.Add(treeViewSystemTasks);
            page3Tasks.Controls.Add(buttonDeleteTask);
            page3Tasks.Controls.Add(buttonAddTask);
            page3Tasks.Controls.Add(buttonDown);
            page3Tasks.Controls.Add(buttonUp);
            page3Tasks.Controls.Add(label8);
            resources.ApplyResources(page3Tasks, "page3Tasks");
            page3Tasks.Header = true;
            page3Tasks.HeaderBackgroundColor = Color.White;
            page3Tasks.HeaderFont = new Font("Tahoma", 10F, FontStyle.Bold);
            page3Tasks.HeaderImageVisible = false;
            page3Tasks.Name = "page3Tasks";
            page3Tasks.PreviousPage = 0;
            page3Tasks.SubTitleFont = new Font("Tahoma", 8F);
            //
            // treeViewSystemTasks
            //
            treeViewSystemTasks.AllowDrop = true;
            resources.ApplyResources(treeViewSystemTasks, "treeViewSystemTasks");
            treeViewSystemTasks.HideSelection = false;
            treeViewSystemTasks.ImageList = imageList1;
            treeViewSystemTasks.Name = "treeViewSystemTasks";
            treeViewSystemTasks.ItemDrag += treeViewSystemTasks_ItemDrag;
            treeViewSystemTasks.AfterSelect += treeViewSystemTasks_AfterSelect;
            treeViewSystemTasks.DragDrop += treeViewSystemTasks_DragDrop;
            treeViewSystemTasks.DragEnter += treeViewSystemTasks_DragEnter;
            treeViewSystemTasks.DragOver += treeViewSystemTasks_DragOver;
            //
            // buttonDeleteTask
            //
            resources.ApplyResources(buttonDeleteTask, "buttonDeleteTask");
            buttonDeleteTask.Name = "buttonDeleteTask";
            buttonDeleteTask.UseVisualStyleBackColor = true;
            buttonDeleteTask.Click += buttonDeleteTask_Click;
            //
            // buttonAddTask
            //
            resources.ApplyResources(buttonAddTask, "buttonAddTask");
            buttonAddTask.Name = "buttonAddTask";
            buttonAddTask.UseVisualStyleBackColor = true;
            buttonAddTask.Click += buttonAddTask_Click;
            //
            // buttonDown
            //
            resources.ApplyResources(buttonDown, "buttonDown");
            buttonDown.ForeColor = Color.Transparent;
            buttonDown.Name = "buttonDown";
            buttonDown.Click += buttonDown_Click;
            //
            // buttonUp
            //
            resources.ApplyResources(buttonUp, "buttonUp");
            buttonUp.ForeColor = Color.Transparent;
            buttonUp.Name = "buttonUp";
            buttonUp.Click += buttonUp_Click;
            //
            // label8
            //
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            //
            // errorProviderSystemLayout
            //
            errorProviderSystemLayout.ContainerControl = this;
            //
            // helpTool1
            //
            helpTool1.HelpFile = null;
            helpTool1.HelpID = "CreateSystemFromLayout";
            helpTool1.HelpParent = this;
            //
            // SystemFromLayoutWizard
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(advancedWizard1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemFromLayoutWizard";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.FormClosed += SystemFromLayoutWizard_FormClosed;
            advancedWizard1.ResumeLayout(false);
            page2Mechanisms.ResumeLayout(false);
            page2Mechanisms.PerformLayout();
            page1SystemPrefs.ResumeLayout(false);
            page1SystemPrefs.PerformLayout();
            page4Options.ResumeLayout(false);
            page4Options.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            panelOptions.ResumeLayout(false);
            page3Tasks.ResumeLayout(false);
            page3Tasks.PerformLayout();
            ((ISupportInitialize)errorProviderSystemLayout).EndInit();
            this.ResumeLayout(false);
        }
    }
}
