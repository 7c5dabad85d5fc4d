/*
 * A property page that shows a controller's installed system options as HTML and lets the user
 * load a configuration file into that controller. The constructor only stores the system name,
 * connection and configuration data, so InitializeAsync must be awaited afterwards to fetch the
 * options XML, run it through a localized XSL stylesheet and show the result in the embedded
 * browser. Loading a file records the mechanical unit names, replaces the configuration while
 * holding file-system mastership, then compares the names again. If a unit was added and several
 * motion tasks exist, the user picks a task and the unit is written into that task's mechanical
 * unit group. A successful load makes RestartRequired return true and raises ContentChanged
 * through Modified.
 */
using System;
using System.Security;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Configuration;
using ABB.Robotics.RobotStudio;
using System.Linq;



namespace ValleTia.Controller
{
	/// <summary>
	/// Dialog used to set Controller System properties
	/// </summary>
	[DesignTimeVisible(false)]
	public class SystemProperties : System.Windows.Forms.UserControl, IMechUnitPropertyPage
	{
		/// <summary>
		/// Designer container; it is never assigned, so the null check in Dispose skips it.
		/// </summary>
		private readonly System.ComponentModel.Container components = null;

		#region Variables
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonAddParams;
		private readonly string m_SystemName;
		/// <summary>
		/// Set only after a configuration file loads without error, and reported by
		/// RestartRequired.
		/// </summary>
		private bool m_bParametersAdded = false;

		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.WebBrowser webBrowser1;
		private bool m_modified;

		private readonly VcConfigurationData _configData;
		private readonly RobControllerConnection _conn;

		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// SystemProperties constructor 
		/// </summary>
		/// <param name="systemName"> system name</param>
		public SystemProperties(string systemName, VcConfigurationData configData, RobControllerConnection conn)
		{
			this.InitializeComponent();

			m_SystemName = systemName;

			_conn = conn;
			_configData = configData;
			// Hidden until buttonAddParams_Click has loaded a file.
			label3.Visible = label4.Visible = false;
		}

		/// <summary>
		/// Must be awaited after construction, because the constructor does not contact the
		/// controller.
		/// </summary>
		public async System.Threading.Tasks.Task InitializeAsync()
		{
			await this.AddInformation();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemProperties));
			this.label2 = new System.Windows.Forms.Label();
			this.buttonAddParams = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// buttonAddParams
			// 
			resources.ApplyResources(this.buttonAddParams, "buttonAddParams");
			this.buttonAddParams.Name = "buttonAddParams";
			this.buttonAddParams.Click += new System.EventHandler(this.buttonAddParams_Click);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// webBrowser1
			// 
			this.webBrowser1.AllowWebBrowserDrop = false;
			resources.ApplyResources(this.webBrowser1, "webBrowser1");
			this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.WebBrowserShortcutsEnabled = false;
			// 
			// SystemProperties
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.webBrowser1);
			this.Controls.Add(this.buttonAddParams);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Name = "SystemProperties";
			this.ResumeLayout(false);
		}
		#endregion

		#region private methods

		private async System.Threading.Tasks.Task AddInformation()
		{
			string documentText = string.Empty;
			try
			{
				var xml = await _conn.Controller.GetControllerInfoXml(RobControllerInfoType.SystemOptions);

				var doc = new XmlDocument();

				// Setting XmlResolver to null stops the reader from fetching external DTDs or
				// entities that the returned XML refers to.
				using (var sr = new StringReader(xml))
				using (var xmlReader = XmlReader.Create(sr, new XmlReaderSettings { XmlResolver = null }))
				{
					doc.Load(xmlReader);
				}

				var xslFilename = GUISupport.AppConfiguration.FindLocalizedFile(Path.Combine(GUISupport.AppConfiguration.DataDirectory, "XSL"), "SystemProperties.xsl");

				var xslt = new System.Xml.Xsl.XslCompiledTransform();

				xslt.Load(xslFilename);
				using (var sw = new StringWriter())
				{
					// Only the SystemProperties element is transformed, and the output is an HTML
					// fragment that SetHTML later wraps in a body.
					xslt.Transform(doc.SelectSingleNode("SystemProperties"), null, sw);

					documentText = sw.ToString();
				}
			}
			catch (Exception ex)
			{
				// Any failure in fetching, parsing, loading the stylesheet or transforming
				// replaces the whole page with a "not valid" heading followed by a reason.
				documentText = String.Format("<big><b>{0}</b></big>", ControllerResource.SystemOptionsNotValid);

				// Normal case if RobotStudio is  connected to VC with no license installed
				string htmlBreak = String.Format("<br><br><big>{0}</big><br>", ControllerResource.Reason);
				// A COMException carrying the one error code compared here shows the
				// program-missing reason, and every other exception shows the unknown reason.
				if (ex is System.Runtime.InteropServices.COMException)
				{
					int errorCode = (ex as System.Runtime.InteropServices.COMException).ErrorCode;
					if (errorCode == -1073478370)
						htmlBreak += ControllerResource.ErrorProgramMissing;
					else
						htmlBreak += ControllerResource.Unknown;
				}
				else
					htmlBreak += ControllerResource.Unknown;

				documentText += htmlBreak;
			}

			this.SetHTML(String.Format("<HTML><BODY>{0}</BODY></HTML>", documentText));
		}

		/// <summary>
		/// Set new HTML text in browser
		/// </summary>
		/// <param name="htmltext">HTML String</param>
		public void SetHTML(string htmltext)
		{
			// Assigning DocumentText makes the browser render the string directly, with no
			// navigation to a file.
			this.webBrowser1.DocumentText = htmltext;
		}
		#endregion

		#region  EventHandlers

		private async void buttonAddParams_Click(object sender, EventArgs e)
		{
			ValleTia.GUISupport.ShellOpenFileDialog dlg = new GUISupport.ShellOpenFileDialog();

			dlg.InitialDirectory = RobotStudio.API.Internal.ApiConfiguration.ABBLibraryDirectory;

			dlg.SetFilter(ControllerResource.CFG_OPEN_FILTER_DEFINITION);
			dlg.AddPlaces(RobotStudio.API.Internal.ApiConfiguration.ABBLibraryDirectory, GUISupport.AppConfiguration.UserRobotStudioDirectory);

			if (dlg.ShowDialog(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow) == DialogResult.OK)
			{
				// The names from before the load are kept so that a newly added unit can be found
				// by difference afterwards.
				var oldlist = await GetMechUnits();
				try
				{
					// Add them if the load of config was OK
					await _conn.MastershipHelper.ExecuteWithResourceAsync(
						RobMastershipResource.FileSystem,
						async () =>
						{
							// ReplaceAll mode, run while file-system mastership is held for the
							// duration of the load.
							await _conn.Configuration.Load(dlg.FileName, RobCfgLoadMode.ReplaceAll);
						});
				}
				catch
				{
					// A failed load returns before the flags are set, so RestartRequired stays
					// unchanged.
					GUISupport.ShellTaskDialog.ShowErrorMessage(ControllerResource.INVALID_CFG_FILE);
					return;
				}

				try
				{
					var newlist = await GetMechUnits(); // Find new RAPID mechunit prefixes
					// The task prompt appears only when the unit count grew and more than one
					// motion task exists, so with a single motion task no unit is assigned here.
					if (oldlist.Length < newlist.Length && (GetMotionTasks().Count > 1))
					{
						// Ask selection of correct task
						using (SelectTask dlgSelectTask = new SelectTask(GetMotionTasks()))
						{
							if (DialogResult.OK == dlgSelectTask.ShowDialog(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow))
							{
								// Connect new mechunit to selected task
								string foundMechUnit = string.Empty;
								// Takes the first name in the new list that is missing from the
								// old one, so old {ROB_1} and new {ROB_1, STN1} give STN1. Only
								// that first new unit is connected, even if the file added
								// several.
								foreach (string newMechunit in newlist)
								{
									bool found = false;
									foreach (string oldMechUnit in oldlist)
									{
										if (newMechunit == oldMechUnit)
										{
											found = true;
											break;
										}
									}
									if (!found)
									{
										foundMechUnit = newMechunit;
										break;
									}
								}
								string taskName = dlgSelectTask.GetSelectedTask();
								await this.AddMechUnitToTask(foundMechUnit, taskName);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Failures in task assignment are logged but not shown, and the load still
					// counts as done.
					ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
				}
				// Reveals the restart notice labels.
				label3.Visible = label4.Visible = true;
				m_bParametersAdded = true;
				Modified = true;
			}
		}

		private async System.Threading.Tasks.Task AddMechUnitToTask(string mechUnitName, string taskName)
		{
			VcConfigurationData.CfgTask cfgTask = _configData.Tasks.FirstOrDefault(t => t.Name == taskName);

			int counter = 1;
			// Probes MechanicalUnit_1, _2 and so on until it finds an empty value. For example, if
			// _1 and _2 are set, the unit is written to _3.
			while (true)
			{
				string attribValue = await _conn.Configuration.GetAttributeValue("SYS", "MECHANICAL_UNIT_GROUP", cfgTask.MechUnitGroup, "MechanicalUnit_" + counter, true);
				if (!string.IsNullOrEmpty(attribValue))
				{
					counter++;
					continue;
				}

				string attributeName = "MechanicalUnit_" + counter;
				await _conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.FileSystem,
					async () =>
					{
						await _conn.Configuration.SetAttributeValue("SYS", "MECHANICAL_UNIT_GROUP", cfgTask.MechUnitGroup, attributeName, mechUnitName);
					}
				);
				break;
			}
		}

		#endregion

		#region  IMechUnitPropertyPage Members

		/// <summary>
		/// Restart required when adding parameters
		/// </summary>
		/// <returns>True if parameters have been added</returns>
		public bool RestartRequired()
		{
			return m_bParametersAdded;
		}

		/// <summary>
		/// Get Mechanical units found on the target
		/// </summary>
		/// <returns></returns>
		private async System.Threading.Tasks.Task<string[]> GetMechUnits()
		{
			try
			{
				// Returns null instead of throwing if the query fails.
				return await _conn.Configuration.GetInstanceNames("MOC", "MECHANICAL_UNIT");
			}
			catch (Exception)
			{
				return null;
			}
		}

		private ArrayList GetMotionTasks()
		{
			// Collects the names of tasks flagged as motion tasks, or returns null if enumerating
			// them throws.
			ArrayList MotionTasks = new ArrayList();
			try
			{

				foreach (var task in _configData.Tasks)
				{
					if (task.IsMotionTask)
					{
						MotionTasks.Add(task.Name);
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
			return MotionTasks;
		}


		/// <summary>
		/// Get the System name
		/// </summary>
		public string DisplayName
		{
			get
			{
				try
				{
					// Returns the text after the last backslash, so "C:\Systems\Sys1" gives
					// "Sys1". With no backslash, LastIndexOf gives -1 and the whole name is
					// returned. A null name throws, and the catch turns that into "".
					return m_SystemName.Substring(m_SystemName.LastIndexOf("\\") + 1);
				}
				catch
				{ }
				return "";
			}
		}

		public bool Modified
		{
			get
			{
				return m_modified;
			}
			set
			{
				// ContentChanged is raised on every assignment, even when the value does not
				// change.
				m_modified = value;
				if (this.ContentChanged != null)
					this.ContentChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Nothing to undo, because the configuration is written to the controller as soon as it is
		/// loaded.
		/// </summary>
		public void Reset()
		{
		}

		public System.Threading.Tasks.Task<bool> ApplyAsync()
		{
			// Always succeeds, because loading already applied the changes in
			// buttonAddParams_Click.
			return System.Threading.Tasks.Task.FromResult(true);
		}

		public event EventHandler ContentChanged;

		/// <summary>
		/// If configuration is valid.
		/// </summary>
		public bool IsValid
		{
			// The page has no user input to validate, so it always reports valid.
			get { return true; }
		}
		#endregion
	}
}
