/*
 * Shows the system templates from the "TemplateSystemGallery" command-bar gallery as tiles,
 * suggests a free system name when one is picked, and checks the name and target folder with an
 * error provider. When applied, it creates a system from the chosen template and starts its
 * controller. The selected list item's Tag holds the template file path, and the two text boxes
 * hold the target folder and name that CreateSystem and Apply read. Every input change raises
 * CanApplyChanged, so the host reads CanApply again. Activating an item raises Activated only when
 * CanApply holds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValleTia.GUISupport;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.EnvironmentAPI;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace ValleTia.Controller
{	
	/// <summary>
    /// This dialog lists available pre configured system templates and provides a way to create systems based on the templates.
	/// </summary>
	public partial class CreateSystemFromTemplate : UserControl, IDialogPage
	{
		/// <summary>
		/// Set once in the constructor. When true, the library choice is shown, and it is the only
		/// mode in which UseStationLibraries can return true.
		/// </summary>
		private bool addSystemMode;

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateSystemFromTemplate"/> class.
		/// </summary>
        public CreateSystemFromTemplate(bool addSystem)
		{
            addSystemMode = addSystem;
			InitializeComponent();
			// In add mode, import libraries is the default. The station library option is enabled
			// only when the station has a robot or positioner not mapped to an IRC5 controller.
			if (addSystemMode)
			{
                radioButtonImportLib.Checked = true;
                radioButtonStationLib.Enabled = UnmappedMechanisms();
                this.Padding = new Padding(8);
			}
			else
			{
                // Outside add mode the library choice is hidden. UseStationLibraries then stays
                // false whatever the radio buttons hold.
                groupBoxLibraries.Visible = false;
			}
            

            // InitializeComponent has already wired TextChanged, so this assignment runs
            // textBoxSystemLocation_TextChanged and validates the default folder before the
            // templates are listed.
            textBoxSystemLocation.Text = AppConfiguration.UserSystemsDirectory;
			FindTemplates();

		}

        /// <summary>
        /// Gets the path to the RAPID system to create.
        /// </summary>
        public string GetSystemPath
        {
            get
            {
                return textBoxSystemLocation.Text;
            }
        }

        /// <summary>
        /// Gets the name of the RAPID system to create
        /// </summary>
        public string GetSystemName
        {
            get
            {
                return textBoxSystemName.Text;
            }
        }

        /// <summary>
        /// Creates the virtual robot controller.
        /// </summary>
        public void CreateSystem()
        {
            // Needs exactly one selected item, or SelectedItems[0] throws. CanApply checks this.
            // The Tag is the template path copied from the gallery control in FindTemplates.
            string systemFile       = listView1.SelectedItems[0].Tag as string;
            string newControllerDir = Path.Combine(textBoxSystemLocation.Text, textBoxSystemName.Text);

            ConfigurationLogic configurationLogic = new ConfigurationLogic();
            
            // An empty result means no RobotWare was found. The user then picks a folder, and
            // cancelling throws RobotWareMissingException, which Apply reports.
            string versionFolder = configurationLogic.GetLatestRobotWarePath();
            if (versionFolder.Length == 0)
            {
                ShellFolderBrowser fldbrw = new ShellFolderBrowser();
                fldbrw.Title = ControllerResource.SELECT_RW_RELEASE;
                if (DialogResult.OK != fldbrw.ShowDialog(UIEnvironment.MainWindow))
                {
                    throw new RobotWareMissingException();
                }
                versionFolder = fldbrw.SelectedPath;
            }

            // The new system goes under location plus name, for example folder C:\Systems and name
            // Cell1 give C:\Systems\Cell1.
            configurationLogic.CreateSystemFromKeyFile(systemFile, newControllerDir,versionFolder);
        }
        /// <summary>
        /// Gets value indicating if the virtual robot controller should be started in a mode in which station libraries is used.
        /// </summary>
        public bool UseStationLibraries
        {
            get { return addSystemMode && radioButtonStationLib.Checked; }
        }

		/// <summary>
		/// This method find the available system templates and display them.
		/// </summary>
		private void FindTemplates()
		{			
			// Headers in the gallery start a new ListViewGroup. Buttons then go into the latest
			// group, and buttons before any header get a null group.
			CommandBarGalleryPopup popup = CommandBarGalleryPopup.FromID("TemplateSystemGallery");

			// Hack to get the gallery content updated.
			EventDispatcher.RaiseUpdateContent(popup);
			
			ListViewGroup group = null;
			foreach (CommandBarControl control in popup.GalleryControls)
			{
                if (control is CommandBarHeader)
				{
					group = new ListViewGroup(control.Caption);
					this.listView1.Groups.Add(group);
				}
                else if (control is CommandBarButton)
				{
					// The image count before adding is the index the new image will get. For
					// example, with 3 images the next one lands at index 3. Items without an image
					// get -1 and add nothing, so indices stay aligned.
					int imageIndex = this.imageList1.Images.Count; 
					if(control.Image != null)
					{
						//Image might have wrong dimensions, Scale the Image to 32x24
						this.imageList1.Images.Add(new Bitmap(control.Image, 32, 24)); 
					}
					ListViewItem item = new ListViewItem(control.Caption, control.Image != null ? imageIndex : -1, group);
					item.Tag = control.Tag;

					this.listView1.Items.Add(item);
				}
			}
            // The list has just been filled with nothing selected, so subscribers see that
            // CanApply is false.
            if (CanApplyChanged != null)
            {
                CanApplyChanged(this, EventArgs.Empty);
            }
		}

		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
            // MultiSelect is off, so the count is 0 after deselection and 1 otherwise. Only a real
            // selection suggests a name.
            if (listView1.SelectedIndices.Count == 1)
            {
                string systemFile = listView1.SelectedItems[0].Tag as string;
                // The suggestion is the template file name without its extension, for example
                // Basic.xml gives Basic.
                string systemTemplateName = Path.GetFileNameWithoutExtension(systemFile);

                // Default suggested system name.
                string basicSystemName = systemTemplateName;

                string newControllerDir = Path.Combine(textBoxSystemLocation.Text, basicSystemName);

                // ValidSystemName also sets or clears the error icon on the name box, so each
                // candidate tried here updates it.
                bool validName = (!Directory.Exists(newControllerDir) && ValidSystemName(basicSystemName));

                // Candidates after the plain name are Basic_1, Basic_2 and so on, until one is
                // free and valid.
                int index = 1;

                // Append index if existing system found or invalid name.
                while (!validName)
                {
                    basicSystemName = String.Format("{0}_{1}", systemTemplateName, index);

                    newControllerDir = Path.Combine("{0}\\{1}", textBoxSystemLocation.Text, basicSystemName);

                    validName = (!Directory.Exists(newControllerDir) && ValidSystemName(basicSystemName));

                    // A suffixed name that is rejected though no folder or file has it stays
                    // rejected with longer suffixes.
                    if (!validName && !Directory.Exists(newControllerDir) && !File.Exists(newControllerDir))
                    {
                        break;
                    }

                    index++;
                }

                // If the loop ended through the break, the name box keeps its previous text.
                if (validName)
                {
                    textBoxSystemName.Text = basicSystemName;
                }
            }

            // Raised for every selection change, including deselection.
            if (CanApplyChanged != null)
            {
                CanApplyChanged(this, EventArgs.Empty);
            }

		}

        /// <summary>
        /// Validates the suggested name agains reserved words.
        /// </summary>
        /// <param name="systemName">The name to validate.</param>
        /// <returns>True if valid name, otherwise false.</returns>
        private bool ValidSystemName(string systemName)
        {
            // Querying this also changes the error shown next to the name box. CanApply calls it,
            // so reading CanApply updates that icon.
            bool validname = false;
            try
            {
                validname = ConfigurationLogic.IsValidSystemName(textBoxSystemLocation.Text, systemName);
            }
            catch (ArgumentOutOfRangeException)
            {
                // ArgumentOutOfRangeException from the name check is reported as a name that is
                // too long and counts as invalid.
                this.errorProvider1.SetError(this.textBoxSystemName, ControllerResource.SYSTEM_NAME_TO_LONG);
                return false;
            }

            if (validname)
            {
                this.errorProvider1.SetError(this.textBoxSystemName, "");
            }
            else
            {
                this.errorProvider1.SetError(this.textBoxSystemName, ControllerResource.INVALID_SYSTEM_NAME);
            }
            return validname;
        }
		private void textBoxSystemLocation_TextChanged(object sender, EventArgs e)
		{
			// A missing folder is reported before a UNC path, meaning one that starts with two
			// backslashes. CanApply rejects the same two cases.
			if (!Directory.Exists(this.textBoxSystemLocation.Text))
			{
				this.errorProvider1.SetError(this.textBoxSystemLocation, ControllerResource.INVALID_DIR);
			}
            else if (this.textBoxSystemLocation.Text.StartsWith("\\\\"))
            {
                this.errorProvider1.SetError(this.textBoxSystemLocation, ControllerResource.UNCPathNotSupported);
            }
			else
			{
				this.errorProvider1.SetError(this.textBoxSystemLocation, string.Empty);
			}

			if (CanApplyChanged != null)
			{
				CanApplyChanged(this, EventArgs.Empty);
			}
		}

		private void buttonSelectsSystemLocation_Click(object sender, EventArgs e)
		{
			ShellFolderBrowser fldbrw = new ShellFolderBrowser();

			// Cancelling leaves the folder unchanged. On OK the event is raised even when the
			// chosen path equals the current text, since TextChanged does not fire then.
			if (DialogResult.OK == fldbrw.ShowDialog(UIEnvironment.MainWindow))
			{
				this.textBoxSystemLocation.Text = fldbrw.SelectedPath;

				if (CanApplyChanged != null)
				{
					CanApplyChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Name edits are validated only when CanApply is read, not here.
		/// </summary>
		private void textBoxSystemName_TextChanged(object sender, EventArgs e)
		{
			if (CanApplyChanged != null)
			{
				CanApplyChanged(this, EventArgs.Empty);
			}
		}

        /// <summary>
        /// Checks for any unmapped mechanisms.
        /// </summary>
        /// <returns>True if unmapped mechanisms</returns>
        private bool UnmappedMechanisms()
        {
            // Returns true at the first robot or positioner that has no task, or whose task's
            // parent is not an RsIrc5Controller. Apply uses the same test to collect all such
            // mechanisms.
            Station station = Project.ActiveProject as Station;
            foreach (GraphicComponent component in station.GraphicComponents)
            {
                Mechanism mechanism = component as Mechanism;
                if (mechanism != null)
                {
                    RsIrc5Controller controller = mechanism.Task != null ? mechanism.Task.Parent as RsIrc5Controller : null;
                    if (controller == null)
                    {
                        if (mechanism.MechanismType == MechanismType.Robot || mechanism.MechanismType == MechanismType.Positioner)
                        {
                            return true; 
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Occurs when an item is activated and the page can be applied.
        /// </summary>
        public event System.EventHandler Activated;

        /// <summary>
        /// Occurs when listView1 item activated.
        /// </summary>
        private void listView1_ItemActivate(object sender, EventArgs e)
        {
            // Lets activating a tile act like confirming the page, but only when all CanApply
            // conditions hold.
            if (Activated != null && CanApply == true)
            {
                Activated(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Creates the selected system and starts its controller.
        /// </summary>
        public virtual bool Apply()
        {
            // The system must exist before StartController is given its path, so CreateSystem runs
            // first. Any exception it throws skips the start.
            try
            {
                CreateSystem();
                // startController
                string systemPath = GetSystemPath + "\\" + GetSystemName;

                // Stays empty unless station libraries were chosen, so in that case no mechanisms
                // are passed to the controller start.
                List<Mechanism> unmappedMechanism = new List<Mechanism>();
                if(UseStationLibraries)
                {
                    Station station = Project.ActiveProject as Station;
                    foreach (GraphicComponent component in station.GraphicComponents)
                    {
                        Mechanism mechanism = component as Mechanism;
                        if (mechanism != null)
                        {
                            RsIrc5Controller controller = mechanism.Task != null ? mechanism.Task.Parent as RsIrc5Controller : null;
                            if (controller == null)
                            {
                                if (mechanism.MechanismType == MechanismType.Robot || mechanism.MechanismType == MechanismType.Positioner)
                                {
                                    unmappedMechanism.Add(mechanism);                               
                                }
                            }
                        }
                    }
                }
                // Starts the new system in Add mode with a warm restart, passing the collected
                // mechanisms.
                StationVCManager.StartController(StationVCManager.SystemStartMode.Add, systemPath,
                                         global::RobotStudio.API.Internal.ControllerRestartMode.Warm, 
                                         false, unmappedMechanism.ToArray(), true, null);
                
                // After success, clearing the selection makes CanApply false until a new template
                // is picked.
                listView1.SelectedItems.Clear();
                textBoxSystemName.Text = String.Empty; 
            }
            catch (RobotWareMissingException)
            {
                MessageBox.Show(ControllerResource.RW_MISSING, ControllerResource.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.AddMessage(new LogMessage(ControllerResource.RW_MISSING, LogMessageSeverity.Error));
                return false;
            }
            catch (SystemNotCreatedException)
            {
                MessageBox.Show(ControllerResource.NOT_CREATED, ControllerResource.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.AddMessage(new LogMessage(ControllerResource.NOT_CREATED, LogMessageSeverity.Error));
                return false;
            }
            catch (SystemAlreadyInUseException ex)
            {
                MessageBox.Show(ex.Message + ControllerResource.IN_USE_SEL_OTHER, ControllerResource.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.AddMessage(new LogMessage(ex.Message + ControllerResource.IN_USE_SEL_OTHER, LogMessageSeverity.Error));
                return false;
            }

            // Returns true only when none of the errors above was shown and logged.
            return true;
        }

        public bool CanApply
		{
			get
			{
                // The && operators short-circuit, so ValidSystemName and its error icon change run
                // only once exactly one item is selected.
                return listView1.SelectedIndices.Count == 1 &&
					   ValidSystemName(this.textBoxSystemName.Text) && System.IO.Directory.Exists(this.textBoxSystemLocation.Text) 
                        && !this.textBoxSystemLocation.Text.StartsWith("\\\\");
			}
		}

        /// <summary>
        /// Occurs when CanApply changed
        /// </summary>
		public event System.EventHandler CanApplyChanged;

		#region IDialogPage Members

		/// <summary>
		/// Gets the value for setup page icon.
		/// </summary>
		public virtual Bitmap Icon
		{
			get
			{
				// No icon is supplied for this page.
				return null;
			}
		}

        /// <summary>
        /// Gets the value for setup page caption.
        /// </summary>
		public virtual string Caption
		{
			get
			{
                // The caption comes from a resource string, whichever mode the page was built in.
                return ControllerResource.ADD_NEW_ROBOT_SYSTEM_TITLE;
			}
		}

		#endregion

	}
}
