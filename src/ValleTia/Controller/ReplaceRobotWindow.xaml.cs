/*
 * Backs a WPF dialog in which the user picks a robot family and variant to replace an existing
 * mechanism on an IRC5 controller, and can optionally give the controller a new name. When the
 * window loads, it fetches the RobotWare list and the current robot's feature IDs from the
 * controller's system info XML. It then fills the family list and preselects the variant whose
 * model names contain the current robot's model. Choosing a family refills the variants and
 * selects the first one. Choosing a variant rebuilds the selector combo boxes and starts an
 * asynchronous check that sets IsVariantValid and VariantErrorMessage. IsOkButtonEnabled combines
 * that result with the typed-name check.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.Controller.SystemFromLayout;
using ValleTia.Controller.SystemFromLayout.Model;
using ValleTia.Controller.SystemFromLayout.Model.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.Systems;
using System.Xml.Linq;

namespace ValleTia.Controller
{
    public partial class ReplaceRobotWindow : Window, INotifyPropertyChanged
    {
        private readonly Mechanism _robot;
        private readonly RobMediaVersion _rwVersion;
        /// <summary>
        /// Position of the robot in the controller; used to pick its features from the info XML and
        /// its template selectors.
        /// </summary>
        private readonly int _robotNumber;
        /// <summary>
        /// Restored into ControllerName whenever the rename option is turned off.
        /// </summary>
        private readonly string _originalControllerName;
        private readonly MechanismHelperGandalf _mechanismHelper;

        private string _controllerName;
        private string _filterText;
        private bool _isRenameChecked;
        private bool _isVariantValid;
        private bool _isControllerNameValid;
        private string _variantErrorMessage;
        /// <summary>
        /// Stays null until loading succeeds; while null, GetTemplate returns null for every model.
        /// </summary>
        private List<RobotWareInfo> _robotWares;
        private RobotFamily _selectedRobotFamily;
        private RobotVariant _selectedRobotVariant;
        /// <summary>
        /// Option IDs the controller reports for this robot, or null when there is no connection or
        /// no info XML; a null set matches no selector item.
        /// </summary>
        private IEnumerable<string> _features;
        /// <summary>
        /// Parent controller of the robot's task, or null when there is no task or the parent is
        /// not an RsIrc5Controller.
        /// </summary>
        private RsIrc5Controller _controller;

        /// <summary>
        /// Prefers the title of the robot's library project and falls back to the mechanism's model
        /// name.
        /// </summary>
        public string ExistingRobotModel => (_robot.Library as Project)?.DocumentInfo?.Title ?? _robot.ModelName;

        public string ControllerName
        {
            get { return _controllerName; }
            set
            {
                if (_controllerName != value)
                {
                    _controllerName = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Toggling recomputes ControllerName before notifying, so the view sees the new name and
        /// the new flag together.
        /// </summary>
        public bool IsRenameChecked
        {
            get { return _isRenameChecked; }
            set
            {
                if (_isRenameChecked != value)
                {
                    _isRenameChecked = value;
                    UpdateControllerName();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The computed properties IsOkButtonEnabled and ShowVariantError have no setters, so their
        /// change is raised here as well.
        /// </summary>
        public bool IsVariantValid
        {
            get { return _isVariantValid; }
            set
            {
                if (_isVariantValid != value)
                {
                    _isVariantValid = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(IsOkButtonEnabled));
                    RaisePropertyChanged(nameof(ShowVariantError));
                }
            }
        }

        /// <summary>
        /// Stays false while ValidateVariant is running, because the message is cleared at its
        /// start; an unfinished check therefore shows no error.
        /// </summary>
        public bool ShowVariantError => !IsVariantValid && !string.IsNullOrEmpty(VariantErrorMessage);

        public bool IsControllerNameValid
        {
            get { return _isControllerNameValid; }
            set
            {
                if (_isControllerNameValid != value)
                {
                    _isControllerNameValid = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(IsOkButtonEnabled));
                }
            }
        }

        public string VariantErrorMessage
        {
            get { return _variantErrorMessage; }
            set
            {
                if (_variantErrorMessage != value)
                {
                    _variantErrorMessage = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(ShowVariantError));
                }
            }
        }

        public bool IsOkButtonEnabled => IsVariantValid && IsControllerNameValid;

        /// <summary>
        /// Each change reapplies the list view filter at once.
        /// </summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (_filterText != value)
                {
                    _filterText = value;
                    FilterRobotFamilies();
                    RaisePropertyChanged();
                }
            }
        }

        public RobotFamily SelectedRobotFamily
        {
            get { return _selectedRobotFamily; }
            set
            {
                // Reference comparison, so the variant list is only rebuilt when a different
                // family object is selected.
                if (!ReferenceEquals(_selectedRobotFamily, value))
                {
                    _selectedRobotFamily = value;
                    UpdateRobotVariants();
                    RaisePropertyChanged();
                }
            }
        }

        public RobotVariant SelectedRobotVariant
        {
            get { return _selectedRobotVariant; }
            set
            {
                if (!ReferenceEquals(_selectedRobotVariant, value))
                {
                    // Selectors are rebuilt synchronously, while validation runs without being
                    // awaited; its own stale-result check handles overlapping selections.
                    _selectedRobotVariant = value;
                    UpdateSelectors();
                    ValidateVariant().Observe();
                    RaisePropertyChanged();
                }
            }
        }

        public ObservableCollection<RobotFamily> RobotFamilies { get; } = new ObservableCollection<RobotFamily>();
        public ObservableCollection<RobotVariant> RobotVariants { get; } = new ObservableCollection<RobotVariant>();
        public ObservableCollection<SelectorInfoVm> SelectorInfos { get; } = new ObservableCollection<SelectorInfoVm>();

        /// <summary>
        /// Fields are assigned before InitializeComponent, so bindings evaluated during it see
        /// them; the slow loading waits for the Loaded event.
        /// </summary>
        public ReplaceRobotWindow(Mechanism robot, int robotNumber, RobMediaVersion rwVersion, string originalControllerName)
        {
            _robot = robot;
            _rwVersion = rwVersion;
            _originalControllerName = originalControllerName;
            _controllerName = originalControllerName;
            _robotNumber = robotNumber;
            _mechanismHelper = new MechanismHelperGandalf(_rwVersion);
            _controller = robot.Task?.Parent as RsIrc5Controller;
            InitializeComponent();
            Loaded += ReplaceRobotWindow_Loaded;
        }

        /// <summary>
        /// Gets the features of the robot.
        /// </summary>
        public IEnumerable<OptionInfo> GetFeatures()
        {
            // Uses the first model name of the selected variant, which is null when nothing is
            // selected.
            var modelName = SelectedRobotVariant?.ModelNames.FirstOrDefault();
            return TemplateSystems.TemplateStoreRpk.GetFeaturesFromTemplate(_rwVersion, modelName, _robotNumber);
        }

        /// <summary>
        /// An async void handler has no caller to observe failures, so every exception is logged
        /// here; on failure the family list stays empty.
        /// </summary>
        private async void ReplaceRobotWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // RobotWares must be loaded before the families are filled, because preselecting a
                // variant calls GetTemplate, which needs _robotWares.
                _robotWares = await RobotWareHelper.GetRobotWaresAsync();
                // Features are read before preselection, because SelectCurrentRobot matches
                // selector items against them.
                _features = await GetRobotFeaturesAsync(_robot, _robotNumber);

                UpdateRobotFamilies();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Rebuilds from scratch; the list stays empty when no variant is selected or the RobotWare
        /// version is unknown.
        /// </summary>
        private void UpdateSelectors()
        {
            SelectorInfos.Clear();
            var modelName = SelectedRobotVariant?.ModelNames.FirstOrDefault();
            if (_rwVersion != null && modelName != null)
            {
                var itemsinfo =
                    SelectorInfoHelper.GetSelectors(modelName, _robotNumber, _rwVersion)
                        .Select(s => new SelectorInfoVm(s));
                SelectorInfos.AddRange(itemsinfo);
            }
        }

        /// <summary>
        /// Returns null when the library fails to load or its root component is not a Mechanism.
        /// </summary>
        private static async Task<Mechanism> LoadMechanism(string robotPath)
        {
            var library = await GraphicComponentLibrary.LoadAsync(robotPath);
            return library?.RootComponent.CopyInstance() as Mechanism;
        }

        /// <summary>
        /// Validate if the new robot can be added in the system
        /// </summary>
        private bool ValidateCombination(Mechanism oldRobot, Mechanism newRobot)
        {
            // Builds a model of every mechanical unit that has a mechanism and lets the layout
            // controller assign them to tasks.
            var systemFacade = new SystemFromLayoutTask();
            systemFacade.AddRange(_controller.MechanicalUnits.Where(mu => mu.Mechanism != null).Select(mu => new MechanismFacade(mu.Mechanism)));
            var systemFacadeController = new SystemFromLayoutController(new SystemFromLayoutModel());
            systemFacadeController.SetMechanismsAndTasks(systemFacade);

            // Swaps the old robot for the new one in the first task that holds it; if no task
            // holds it, the existing set is validated unchanged.
            foreach (SystemFromLayoutTask task in systemFacadeController.Model.Tasks)
            {
                var oldMechanism = task.FirstOrDefault(t => t.Mechanism == oldRobot);
                if (oldMechanism != null)
                {
                    task.Remove(oldMechanism);
                    task.Add(new MechanismFacade(newRobot));
                    break;
                }
            }

            var validationEngine = new ValidationEngine(new MechanismHelperGandalf(_rwVersion));
            return validationEngine.Validate(systemFacadeController.Model.Tasks);
        }

        /// <summary>
        /// Validates the combination and updates the IsVariantValid boolean.
        /// </summary>
        private async Task ValidateVariant()
        {
            // Cleared first so that a previous variant's valid state cannot enable OK while the
            // new library is loading.
            VariantErrorMessage = string.Empty;
            IsVariantValid = false;

            if (SelectedRobotVariant == null)
            {
                return;
            }

            var modelName = SelectedRobotVariant.ModelNames.FirstOrDefault();
            // The template check runs before loading, because a model without a template for this
            // RobotWare cannot be used at all; the message shows the version as
            // Major.Minor.Revision.
            if (GetTemplate(modelName) == null)
            {
                VariantErrorMessage = string.Format(ControllerResource.NotCompatibleWithRobotWareVersion, $"{_rwVersion.Major}.{_rwVersion.Minor}.{_rwVersion.Revision}");
                return;
            }

            // Captures the selection before the await, so the result can be compared against any
            // later selection.
            var variant = _selectedRobotVariant;
            var newRobot = await LoadMechanism(variant.LibraryPath);
            // A newer selection has started its own validation, so this result is discarded.
            if (!ReferenceEquals(variant, _selectedRobotVariant))
            {
                return;
            }
            if (newRobot == null)
            {
                VariantErrorMessage = string.Format(ControllerResource.CouldNotLoadMechanism, SelectedRobotVariant.DisplayName);
                return;
            }

            // The following checks each compare the same property on the old and new robot, so a
            // mismatch in either direction is rejected, and the first failing check sets the
            // message.
            if (newRobot.MultiAxisRobot)
            {
                VariantErrorMessage = ControllerResource.MultiMechanismRobotsNotSupported;
                return;
            }

            bool isNewPaintRobot = _mechanismHelper.IsPaintRobot(modelName);
            bool isPaintRobot = _mechanismHelper.IsPaintRobot(_robot.ModelName);
            if (isNewPaintRobot != isPaintRobot)
            {
                VariantErrorMessage = ControllerResource.PaintRobotCombinationNotSupported;
                return;
            }

            bool isNewUsingScaraKinematics = newRobot.IsScaraType();
            bool isUsingScaraKinematics = _robot.IsScaraType();
            if (isNewUsingScaraKinematics != isUsingScaraKinematics)
            {
                VariantErrorMessage = ControllerResource.ScaraCombinationNotSupported;
                return;
            }

            bool isNewPicker = newRobot.IsPickerType();
            bool isPicker = _robot.IsPickerType();
            if (isNewPicker != isPicker)
            {
                VariantErrorMessage = ControllerResource.PickerCombinationNotSupported;
                return;
            }

            bool isNewPalletizer = newRobot.IsPalletizerType();
            bool isPalletizer = _robot.IsPalletizerType();
            if (isNewPalletizer != isPalletizer)
            {
                VariantErrorMessage = ControllerResource.PalletizerCombinationNotSupported;
                return;
            }

            // Skipped when the new robot reports zero active joints; for example, new 6 against
            // old 4 is rejected, while new 0 passes.
            if (newRobot.NumActiveJoints > 0 && newRobot.NumActiveJoints != _robot.NumActiveJoints)
            {
                VariantErrorMessage = ControllerResource.JointCountCombinationNotSupported;
                return;
            }

            // The whole-system validation runs last, since it builds a model of every mechanism on
            // the controller.
            if (!ValidateCombination(_robot, newRobot))
            {
                VariantErrorMessage = ControllerResource.CFG_WIZ_COMBINATION_NOT_SUPPORTED;
                return;
            }


            IsVariantValid = true;
        }

        /// <summary>
        /// Setting SelectedRobotVariant to the first entry, or to null for a null or empty family,
        /// starts selector rebuilding and validation.
        /// </summary>
        private void UpdateRobotVariants()
        {
            RobotVariants.Clear();
            var selectedRobotFamily = SelectedRobotFamily;
            if (selectedRobotFamily != null)
            {
                RobotVariants.AddRange(selectedRobotFamily.Variants);
            }
            SelectedRobotVariant = RobotVariants.FirstOrDefault();
        }

        private void UpdateRobotFamilies()
        {
            RobotFamilies.Clear();
            RobotFamilies.AddRange(RobotModelHelper.GetRobotFamilies());
            // Filtering happens before preselection, so ScrollIntoView works against the filtered
            // view.
            FilterRobotFamilies();
            SelectCurrentRobot();
        }

        /// <summary>
        /// Does nothing when the robot has no model name or no family contains it.
        /// </summary>
        private void SelectCurrentRobot()
        {
            var modelName = _robot.ModelName;

            if (string.IsNullOrEmpty(modelName))
            {
                return;
            }

            //Find our current robot
            foreach (var family in RobotFamilies)
            {
                var variant = family.Variants.FirstOrDefault(v => v.ModelNames.Contains(modelName));
                if (variant != null)
                {
                    // Setting the family first selects its first variant; the matching variant
                    // then replaces it, which rebuilds SelectorInfos for that variant before the
                    // loop below.
                    SelectedRobotFamily = family;
                    _robotFamilyListView.ScrollIntoView(family); // If it's not visible make it visible
                    SelectedRobotVariant = variant;

                    // Select currently selected items in the selector item combo boxes
                    foreach (var selectorInfoVm in SelectorInfos)
                    {
                        // Picks the first item whose features are non-empty and all reported; for
                        // example, item features {A, B} against reported {A, B, C} match. With no
                        // match, index 0 is used.
                        var selectedItem = selectorInfoVm.Items
                            .FirstOrDefault(item => item.Features.Count > 0 && item.Features.All(f => _features?.Contains(f.OptionID) == true));
                        var selectedIndex = selectorInfoVm.Items.IndexOf(selectedItem);
                        selectorInfoVm.SelectedIndex = selectedIndex == -1 ? 0 : selectedIndex;
                    }

                    return;
                }
            }
        }

        private void FilterRobotFamilies()
        {
            var filterText = FilterText;
            // The text is copied into a local, so the predicate uses the value at assignment time;
            // the filter applies to the list view's items, not to RobotFamilies.
            _robotFamilyListView.Items.Filter = f => SearchHelper.FilterAll(filterText, ((RobotFamily)f).DisplayName);
        }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Event handlers
        private void ControllerNameChanged(object sender, TextChangedEventArgs e)
        {
            string controllerName = ((TextBox)sender).Text;
            // A name is valid when it is non-empty and accepted by RobInstall; only when renaming
            // must no system folder of that name already exist, so the original name stays valid
            // with rename off.
            IsControllerNameValid = !string.IsNullOrEmpty(controllerName)
                && RobInstall.IsValidSystemName(controllerName)
                && (!IsRenameChecked || !SystemDirectoryExists(controllerName));
        }
        #endregion

        /// <summary>
        /// Updates the controller name based on the selected robot variant and rename option.
        /// If 'IsRenameChecked' is true, the controller name is updated to a unique system name based on the selected robot variant.
        /// If 'IsRenameChecked' is false, the controller name is reset to the original controller name.
        /// <br/>
        /// If the robot is null, the method returns without updating the controller name.
        /// </summary>
        private void UpdateControllerName()
        {
            if (_robot == null)
            {
                return;
            }

            if (IsRenameChecked)
            {
                var selectedVariant = SelectedRobotVariant;
                if (selectedVariant == null)
                {
                    return;
                }

                var modelName = selectedVariant.ModelNames.FirstOrDefault();
                if (string.IsNullOrEmpty(modelName))
                {
                    return;
                }

                // Returns silently when there is no template or default name, leaving the previous
                // ControllerName in place.
                var template = GetTemplate(modelName);

                if (template?.DefaultSystemName == null)
                {
                    return;
                }

                // For example, if a folder for the default name already exists, the first free
                // name with a suffix is taken, such as the name followed by _1.
                ControllerName = GetUniqueSystemName(template.DefaultSystemName);
            }
            else
            {
                ControllerName = _originalControllerName;
            }
        }

        /// <summary>
        /// Returns null until the version and the RobotWare list are both known.
        /// </summary>
        private TemplateSystemRpk GetTemplate(string modelName)
        {
            if (modelName == null || _rwVersion == null || _robotWares == null)
            {
                return null;
            }

            // Chooses the RobotWare that matches _rwVersion, then the first RPK template whose
            // model names contain modelName.
            return TemplateSystems.TemplateStore
                .GetCompatibleTemplates(RobotWareHelper.SelectCompatibleRobotWare(_robotWares, _rwVersion))
                .OfType<TemplateSystemRpk>()
                .FirstOrDefault(t => t.ModelNames?.Contains(modelName) ?? false);
        }

        /// <summary>
        /// Checks if a system directory with the specified system name exists.
        /// </summary>
        /// <param name="systemName">The name of the system directory to check.</param>
        /// <returns>True if the system directory exists, false otherwise.</returns>
        private bool SystemDirectoryExists(string systemName)
        {
            try
            {
                var systemFolder = GetSystemFolder();
                // With no system folder known, every name counts as free, so GetUniqueSystemName
                // returns the suggested name unchanged.
                if (systemFolder == null)
                {
                    return false;
                }
                return Directory.Exists(Path.Combine(systemFolder, systemName));
            }
            catch
            {
                // If any exception is thrown, return false
                return false;
            }
        }

        /// <summary>
        /// Gets the system folder path for the current controller.
        /// </summary>
        /// <returns>The system folder path if available, otherwise null.</returns>
        private string GetSystemFolder()
        {
            // The system folder is the parent directory of the controller's system path.
            var systemFilePath = _controller?.SystemPath;
            if (systemFilePath == null)
            {
                return null;
            }

            return Path.GetDirectoryName(systemFilePath);
        }

        /// <summary>
        /// Returns a unique system name by appending a number to the suggested system name if a system directory with the same name already exists.
        /// </summary>
        /// <param name="suggestedSystemName">The suggested system name.</param>
        /// <returns>A unique system name.</returns>
        private string GetUniqueSystemName(string suggestedSystemName)
        {
            // Suffixes always build on the original name; for example, if Sys and Sys_1 exist, the
            // result is Sys_2.
            var name = suggestedSystemName;
            int count = 1;
            while (SystemDirectoryExists(name))
            {
                name = $"{suggestedSystemName}_{count++}";
            }
            return name;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Pushes the combo box's index into the selector bound as its DataContext; an index of -1
        /// (no selection) is ignored.
        /// </summary>
        private void SelectorItem_Selected(object sender, RoutedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            var selectedItem = comboBox.DataContext as SelectorInfo;
            if (selectedItem is null)
            {
                return;
            }
            var selectedIndex = comboBox.SelectedIndex;
            if (selectedIndex > -1)
            {
                selectedItem.SetSelection(selectedIndex);
            }
        }

        private void OK_Clicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal WPF window closes it and returns true to the caller.
            DialogResult = true;
        }

        /// <summary>
        /// Retrieves the features of a robot asynchronously.
        /// </summary>
        /// <param name="robot">The robot.</param>
        /// <param name="robotNumber">The number of the robot in the controller.</param>
        /// <returns>An enumerable collection of feature strings.</returns>
        private async Task<IEnumerable<string>> GetRobotFeaturesAsync(Mechanism robot, int robotNumber)
        {
            // Returns null when there is no RobControllerConnection, which callers treat as an
            // empty feature set.
            var connection = _controller.ControllerConnection?.RobConnection as RobControllerConnection;
            if (connection == null)
            {
                return null;
            }

            var infoXml = await connection.Controller.GetControllerInfoXml(RobControllerInfoType.SystemObject);
            if (string.IsNullOrEmpty(infoXml))
            {
                return null;
            }

            var doc = XDocument.Parse(infoXml);
            // Takes the id of each Feature and Setting element whose robot attribute equals the
            // number as text, for example robot="1"; the query is lazy and is re-run each time it
            // is enumerated.
            return doc.Root.Descendants("Feature").Concat(doc.Root.Descendants("Setting"))
                .Where(f => f.Attribute("robot")?.Value == robotNumber.ToString())
                .Select(f => f.Attribute("id").Value);
        }
    }
}
