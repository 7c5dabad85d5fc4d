/*
 * Reconciles a station's virtual controller with its configuration data: motion and non-motion
 * tasks in the station are renamed, reused, created or removed to match the configured task list,
 * and each configured mechanical unit is bound to a mechanism or conveyor in the station. A static
 * map from mechanical-unit type to candidate libraries is built from a main mapping XML plus one
 * per installed library package, and is rebuilt when extensions change; library searches use it
 * and fall back to online packages, configuration dialogs or a file picker. A caller creates or
 * resets a mapper for one controller and its configuration data, then calls PostRestartHandling.
 * That call builds the per-instance list of MechUnitInfo, connects any given mechanisms, then
 * remaps existing units or imports new ones. It finishes by removing obsolete units, reconciling
 * base frames and attachments, and copying joint limits and offsets from the configuration onto
 * mechanisms.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using ValleTia.AttachmentManager;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.Math;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.UI.Modeling;
using RobotStudio.UI.Packages;
using RobotStudio;
using ValleTia.StationLogic;
using ValleTia.GUISupport;

namespace ValleTia.Controller
{
	/// <summary>
	/// Per-controller state (controller, configuration data, the unit list, the restart flag and
	/// mechanisms exempt from joint-limit updates) lives on the instance, while the library map and
	/// option template map are static and shared by every instance.
	/// </summary>
	public class StationVcMapper
	{
		/// <summary>
		/// One candidate for a unit type: LibraryId is a library file path, the UniqueId of a
		/// component already in a station, or empty when the entry carries a library-type template
		/// element that must be configured through a dialog.
		/// </summary>
		internal class LibraryInfo
		{
			/// <summary>
			/// The caption is the component name prefixed by each ancestor up to, but not
			/// including, the station, so a component "Track" under a group "Cell" gets
			/// "Cell/Track".
			/// </summary>
			internal LibraryInfo(GraphicComponent component)
			{
				LibraryId = component.UniqueId;
				_caption = component.ToString();
				for (ProjectObject obj = component.Parent; obj != null && !(obj is Station); obj = obj.Parent)
				{
					_caption = obj.ToString() + "/" + _caption;
				}
			}

			/// <summary>
			/// Path-based entry; the caption drops folder and extension, so "Libs\Track.rslib" is
			/// shown as "Track".
			/// </summary>
			internal LibraryInfo(string library)
			{
				LibraryId = library;
				_caption = Path.GetFileNameWithoutExtension(library);
			}

			/// <summary>
			/// Template-based entry; SearchForLibrary treats an empty LibraryId with a non-null
			/// LibraryType as needing ShowLibraryConfigDlg before anything can be imported.
			/// </summary>
			internal LibraryInfo(XElement libraryTypeElem, string caption)
			{
				LibraryId = string.Empty;
				LibraryType = libraryTypeElem;
				_caption = caption;
			}

			public string LibraryId { get; private set; }
			public XElement LibraryType;
			/// <summary>
			/// Optional logic expression whose {name} placeholders IsCorrectModel fills from regex
			/// groups before evaluating it.
			/// </summary>
			public string LibraryTypeCondition;
			/// <summary>
			/// Compared with the requested track length within 0.1 in SearchForLibrary; 0 when the
			/// mapping gives no length.
			/// </summary>
			public double TrackLength;
			/// <summary>
			/// Each entry is matched as a substring of the carried-robot string during track
			/// filtering, so an empty array never passes that filter.
			/// </summary>
			public string[] IrbCarried;
			/// <summary>
			/// Hidden entries are dropped from SearchForLibrary results but still count in
			/// IsCorrectModel.
			/// </summary>
			public bool Hidden;
			/// <summary>
			/// Copied to MechUnitInfo.LibraryTemplateReplacements and handed to
			/// GraphicComponent.ImportXmlAsync when a template library is imported.
			/// </summary>
			public Dictionary<string, string> TemplateReplacements;
			private readonly string _caption;

			public override string ToString()
			{
                return _caption;
            }
        }

		/// <summary>
		/// One configured manipulator; MechanicalUnitName[0] is the name used for every lookup
		/// against the controller, and mech or cnv are filled in as the unit is bound to the
		/// station.
		/// </summary>
		public class MechUnitInfo
		{
			private string _libraryId;
			internal string[] MechanicalUnitName { get; set; }
			public string LibraryType { get; set; }
			public string LibraryId { 
				get { return _libraryId; }
				set { _libraryId = value; }
			}
			public Dictionary<string, string> LibraryTemplateReplacements { get; set; }
			/// <summary>
			/// Axis count from the configuration; HandleMechanismModelLimitsDifference logs when it
			/// exceeds the mechanism's active joints.
			/// </summary>
			public int noOfAxis { get; set; }
			/// <summary>
			/// Name of the unit that carries this one; HandleBaseFrameMovedBy attaches the
			/// mechanism to it, and an empty value means the unit should not be carried.
			/// </summary>
			public string BaseFrameMovedByMechUnit { get; set; }
			public Mechanism mech { get; set; }
			public bool IsConveyor { get; set; }
			public Conveyor cnv { get; set; }
		}

		/// <summary>
		/// Filled by SetupMechunitsAndLibrariesMapping and cleared only by Reset.
		/// </summary>
		private List<MechUnitInfo> _mechunitsToLibraryList = new List<MechUnitInfo>();

		public List<MechUnitInfo> MechunitsToLibraryList
		{
			get { return _mechunitsToLibraryList; }
			private set { _mechunitsToLibraryList = value; }
		}

		/// <summary>
		/// Every mapping file's root must be in this namespace, otherwise loading rejects the file
		/// before schema validation.
		/// </summary>
		static readonly XNamespace _ns = "urn:abb-robotics-robotstudio-mechunitlibrarymap";

		/// <summary>
		/// Mechanisms added through IgnoreJointLimitsDifference keep their own joint limits;
		/// offsets from the configuration are still applied to them.
		/// </summary>
		private readonly HashSet<Mechanism> _ignoreJointLimitsDiff = new HashSet<Mechanism>();

		private RsIrc5Controller _irc5Controller;
		private string m_systemPath;
		private VcConfigurationData _configData;
		/// <summary>
		/// Matches a trailing "_0" followed by 1 to 9, so "Track_03" matches while "Track_00" and
		/// "Track_10" do not.
		/// </summary>
		private static readonly Regex _revisionRegex = new Regex("_0[1-9]$");

		/* DATABASE */
		private static Dictionary<string, List<LibraryInfo>> m_mechunitToLibraryMap = null;
		/// <summary>
		/// Maps an option description to a semicolon-separated list of instruction template file
		/// names.
		/// </summary>
		private static Dictionary<string, string> _optionTemplateMap;


		/// <summary>
		/// Runs once per process before first use; only the library map is rebuilt later when the
		/// extension set changes.
		/// </summary>
		static StationVcMapper()
		{
			// Initialize mechunit to library map.
			InitMechunitToLibraryMapping();
			InitOptionTemplateMap();
			ExtensionManager.Instance.Updated += ExtensionManager_Updated;
		}

		private static void ExtensionManager_Updated(object sender, EventArgs e)
		{
			// Clearing the field first is required, because InitMechunitToLibraryMapping returns
			// at once while the map is non-null.
			m_mechunitToLibraryMap = null;
			InitMechunitToLibraryMapping();
		}

		public StationVcMapper()
		{

		}

		public StationVcMapper(RsIrc5Controller ctrl, VcConfigurationData cfgData) : this()
		{
			Reset(ctrl, cfgData);
		}

		private bool _needRestart;
		public bool NeedRestart => _needRestart;


		/// <summary>
		/// Rebinds the mapper to a controller and clears the unit list so entries from an earlier
		/// controller are not mapped again; _needRestart and the ignore set keep their values.
		/// </summary>
		public void Reset(RsIrc5Controller ctrl, VcConfigurationData cfgData)
		{
			m_systemPath = ctrl.SystemPath;
			_irc5Controller = ctrl;
			_configData = cfgData;
			_mechunitsToLibraryList.Clear();
		}

		/// <summary>
		/// Returns without changes when the controller is not in a station; otherwise motion tasks
		/// are matched by name, missing ones are taken from unused station tasks or created, and
		/// station tasks not in the configuration are removed at the end.
		/// </summary>
		public async Task UpdateTasksInStation()
		{
			Station stn = _irc5Controller.ContainingProject as Station;
			if (stn == null)
				return;
			
			// Counts only motion tasks; non-motion tasks are kept in NonMotionTasks.
			int noOfMotionTasksInStation = _irc5Controller.Tasks.Count;
			List<string> listMotionTasksInCtrl = new List<string>();
			List<string> listNonMotionTasksInCtrl = new List<string>();

			foreach (var t in _configData.Tasks)
			{
				if (t.IsMotionTask)
					listMotionTasksInCtrl.Add(t.Name);
				else
					listNonMotionTasksInCtrl.Add(t.Name);
			}

			// With exactly one motion task on both sides the station task is renamed to the
			// configured name, so no prompt appears and no instruction templates are applied.
			if (noOfMotionTasksInStation == 1 && listMotionTasksInCtrl.Count == 1)
			{
				if (_irc5Controller.Tasks[0].Name != listMotionTasksInCtrl[0])
					_irc5Controller.Tasks[0].Name = listMotionTasksInCtrl[0];
			}
			else
			{
				//Handle cases where to add motion tasks
				foreach (string taskName in listMotionTasksInCtrl)
				{
					// For each configured motion task missing from the station, a station task
					// whose name is not configured can be reused instead of creating a new one.
					bool bMotionTaskPresentInStn = false;
					foreach (RsTask t in _irc5Controller.Tasks)
					{
						if (t.Name == taskName)
						{
							bMotionTaskPresentInStn = true;
							break;
						}
					}

					if (bMotionTaskPresentInStn == false)
					{
						// Candidates are station motion tasks the removal step below would delete
						// anyway, so reusing one keeps its content under the new name.
						List<RsTask> listTaskAvailableInStn = new List<RsTask>();
						foreach (RsTask stnTask in _irc5Controller.Tasks)
						{
							if (listMotionTasksInCtrl.Contains(stnTask.Name) == false)
							{
								listTaskAvailableInStn.Add(stnTask);
							}
						}

						RsTask selectedTask = null;
						
						{
							if (listTaskAvailableInStn.Count > 0)
							{
								// The dialog appears only when there is something to reuse; a null
								// selection, including a cancelled dialog, leads to a new task.
								TaskMappingDialog dialog = new TaskMappingDialog(taskName, listTaskAvailableInStn);
								dialog.ShowDialog(UIEnvironment.MainWindow);
								selectedTask = dialog.SelectedTask;
							}
							if (selectedTask != null)
							{
								selectedTask.Name = taskName;
							}
							else
							{
								selectedTask = ControllerHelper.CreateTask(_irc5Controller);
								selectedTask.Name = taskName;
								ControllerHelper.AddTaskToController(_irc5Controller, selectedTask);
								// A freshly created task becomes the station's active task; a
								// reused task does not change the active task.
								stn.ActiveTask = selectedTask;
							}
							// Reused and newly created tasks alike get the instruction templates
							// for the controller's options.
							await UpdateInstructionTemplatesInTask(selectedTask);
						}
					}
				}
			}

			//Handle cases where to add non-motion task in the station
			foreach (string nonMotionTaskName in listNonMotionTasksInCtrl)
			{
				// This loop runs to the end even after a match, so duplicate names change nothing.
				bool bNonMotionTaskPresentInStn = false;
				foreach (RsTask t in _irc5Controller.NonMotionTasks)
				{
					if (t.Name == nonMotionTaskName)
					{
						bNonMotionTaskPresentInStn = true;
					}
				}

				if (bNonMotionTaskPresentInStn == false)
				{
					// Missing non-motion tasks are always created, never chosen from existing
					// ones.
					RsTask newTask = ControllerHelper.CreateTask(false, _irc5Controller);
					newTask.Name = nonMotionTaskName;
					ControllerHelper.AddTaskToController(_irc5Controller, newTask);
				}
			}
			// Handle Tasks in station not in olp
			List<RsTask> tasksToRemove = new List<RsTask>();
			// Motion tasks renamed above now carry configured names and survive this check.
			foreach (RsTask t in _irc5Controller.Tasks)
			{
				if (listMotionTasksInCtrl.Contains(t.Name) == false)
					tasksToRemove.Add(t);
			}
			foreach (RsTask t in _irc5Controller.NonMotionTasks)
			{
				if (listNonMotionTasksInCtrl.Contains(t.Name) == false)
					tasksToRemove.Add(t);
			}

			// Removal happens after both scans so neither task collection is changed while being
			// enumerated.
			foreach (RsTask t in tasksToRemove)
			{
				ControllerHelper.RemoveTaskFromController(t);
			}
		}

		/// <summary>
		/// For each controller option listed in the option template map, each template file is
		/// loaded from the data directory and applied to the task after its base symbol table is
		/// complete. Missing symbols trigger one hidden-symbol lookup and one more Apply; anything
		/// still missing is only logged. A failing template is logged and the next one is tried.
		/// </summary>
		private async Task UpdateInstructionTemplatesInTask(RsTask selectedTask)
		{
			foreach (var option in _configData.Options)
			{
				if (_optionTemplateMap.TryGetValue(option, out string optionTemplates))
				{
					// A map value such as "A.xml;B.xml" yields two template files, applied in that
					// order.
					foreach (string template in optionTemplates.Split(';'))
					{
						var path = Path.Combine(AppConfiguration.DataDirectory, "Instruction Templates", template);
						try
						{
							var conn = _irc5Controller.GetControllerConnection();
							var ctx = RobotStudio.Services.Rapid.Language.ControllerSymbolManager.GetTaskContext(conn, selectedTask.Name);
							// Apply resolves instructions against the task's symbols, so the
							// symbol table must be complete first or every symbol would be
							// reported missing.
							await ctx.BaseSymbolTableComplete;
							var xdoc = XDocument.Load(path);
							var doc = RobotStudio.Services.Controller.InstructionTemplates.InstructionDefinitionDocument.FromXml(xdoc);
							var result = doc.Apply(selectedTask, true);
							if (result.MissingSymbols.Any())
							{
								await RobotStudio.Services.Rapid.Language.ControllerSymbolManager.GetManager(conn).HandleMissingHiddenSymbols(ctx, result.MissingSymbols);
								result = doc.Apply(selectedTask, true);
                                if (result.MissingSymbols.Any())
                                {
                                    InternalLogger.AddDeveloperMessage($"Instructions in {template} not found in controller: {string.Join(", ", result.MissingSymbols)}", LogMessageSeverity.Information);
                                }

                            }
						}
						catch (Exception ex)
						{
							ApplicationLogger.LogException(ex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false when any step fails or the user declines to continue, true once every
		/// configured unit is handled. It throws ArgumentException when no controller exists for
		/// the system path, before the undo step is opened. Step order matters: the unit list must
		/// be built before mechanisms are connected, and units are remapped before obsolete ones
		/// are removed and attachments are set up.
		/// </summary>
		public async Task<bool> PostRestartHandling(Mechanism[] mechanismToMap, bool bCheckBaseFrame, Station station, bool ignoreLibraryCheck)
		{
			bool bRet;
			// If target controller is emulated, we need to 'wake it up'
			if (_irc5Controller.SystemPath.GetControllerFromSystemPath() == null)
				throw new ArgumentException("Supplied controller is not available!", "irc5Controller");

			// The undo step opened here is closed in the finally block, so every return path below
			// ends it.
			Project.UndoContext.BeginUndoStep();
			Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);

			bRet = true;
			try
			{

				// Handle Mechanisms
				// Setup search table for selected mechunits and suggested libraries
				bRet = await SetupMechunitsAndLibrariesMapping();
				if(bRet == false)
					return false;

				// Mechanisms supplied by the caller are bound first, stopping at the first one
				// that cannot be matched.
				if(mechanismToMap != null && mechanismToMap.Length > 0)
                {
					// Connecting mechanism from with mechunit
					foreach (var mech in mechanismToMap)
					{
						bRet = ConnectMechanismToSystem(mech, _irc5Controller, ignoreLibraryCheck);
						// Post-process the getting and setting joints in order to avoid mechanisms
						//ending up with an intermediate state before mathcing the controller's
						//state. This is necessary given mechanisms are not switched entirely
						double[] cjoints = mech.GetJointValues();
						mech.SetJointValues(cjoints, true);
						if (bRet == false)
							break;
					}

					if (bRet == false)
					{
						string strMsg = ControllerResource.MAP_MECHUNIT_ERROR;
						// With a single mechanism the message names it; otherwise a generic
						// mapping error is shown.
						if (mechanismToMap.Length == 1)
							strMsg = string.Format(ControllerResource.UNKNOWN_MECH, mechanismToMap[0]);
						DialogResult result = MessageBox.Show(strMsg, AppConfiguration.ApplicationName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
						if (result == DialogResult.OK)
						{
							// Pressing OK in the properties dialog counts as recovery and
							// processing continues; any other answer ends with false, leaving the
							// station mechanisms unchanged.
							MechanicalUnitPropertiesDialog dlg = new MechanicalUnitPropertiesDialog(_irc5Controller.SystemPath, false);
							var dialogResult = dlg.ShowDialog(UIEnvironment.MainWindow);
							Cursor.Current = Cursors.WaitCursor;
							bRet = dialogResult == DialogResult.OK;
							if (dlg.RestartRequired)
								_needRestart = true;
						}
					}
					if (bRet == false)
						return false; //Do not change mechanism on system
                }
				// Get all mechunits currently in station before updation
				var oldMechUnitList = new List<RsMechanicalUnit>(_irc5Controller.MechanicalUnits.ToArray());
				var usedMechs = new HashSet<Mechanism>();

				// map Controller mechunit configuration to Station configuration
				MechUnitInfo[] vcMechUnitsNeeded = _mechunitsToLibraryList.OrderBy(m => MechUnitOrder(m.MechanicalUnitName[0])).ToArray();
				foreach (var mechUnitInfo in vcMechUnitsNeeded)
				{
					string stationMechUnitName = mechUnitInfo.MechanicalUnitName[0];
					RobBaseFrameType systemBaseFrameType = _configData.GetMechUnitBaseFrameType(stationMechUnitName);
					var tempInfo = mechUnitInfo;
					// A unit already present on the controller is reused; only when none with that
					// name exists is a mechanism imported or created.
					if (!RemapVCMechanicalUnitToStation(tempInfo, _irc5Controller, systemBaseFrameType, bCheckBaseFrame, oldMechUnitList))
					{
						// setup mechunit+mechanism
						bRet = await MapNewMechanicalUnitToStation(tempInfo, _irc5Controller, systemBaseFrameType, station);
						if (bRet == false)
							return false;
					}

					mechUnitInfo.mech = tempInfo.mech; // transfer mech if expressly imported for scenario
					if (mechUnitInfo.mech != null)
					{
						usedMechs.Add(mechUnitInfo.mech);
						// Initialize new mechanism joints to zero; this
						// is done in an 'atomic' fashion in the core as well,
						// but we'll force it here as well anyway.
						try
						{
							// A failure to commit the joint values is ignored and mapping goes on.
							await ControllerHelper.CommitJointValues(mechUnitInfo.mech);
						}
						catch { }

						// Only mechanisms without the Robot kinematics flag get joint limits
						// copied here.
						if ((mechUnitInfo.mech.KinematicsFlags & KinematicsFlags.Robot) != KinematicsFlags.Robot)
							HandleJointLimitsDifferences(mechUnitInfo);
					}
				}

				// An old unit whose mechanism is now used by a mapped unit loses that mechanism
				// first, so HandleObsoleteMechanicalUnits, which only prompts for non-null
				// mechanisms, never offers to delete it.
				var removers = from mu in oldMechUnitList
							   where usedMechs.Contains(mu.Mechanism)
							   select mu;

				foreach (var mu in removers)
					ControllerHelper.SetMechUnitMechanism(mu, null);

				HandleObsoleteMechanicalUnits(oldMechUnitList, station);
				oldMechUnitList.Clear();

				if (bCheckBaseFrame)
					HandleBaseFrameMovedBy(vcMechUnitsNeeded, _irc5Controller);

				// AbsAcc removal runs unless the app setting RemoveAbsAcc is exactly "disabled";
				// the && skips the call entirely in that case.
				bool noAbsAccRemoval = true;
				if (ConfigurationManager.AppSettings["RemoveAbsAcc"] == "disabled")
					noAbsAccRemoval = false;
				var removedAbsAcc = noAbsAccRemoval && await VcManager.RemoveAbsAcc(_irc5Controller);
				if (removedAbsAcc)
				{
					// Add Log for Abs Acc Removal
					Logger.AddMessage(new LogMessage(string.Format(ControllerResource.ABSACC_REMOVED, Path.GetFileName(_irc5Controller.SystemPath)), LogMessageSeverity.Warning));
					// Callers read this through NeedRestart after the method returns.
					_needRestart = true;
				}

				return true;
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
				return false;
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		/// <summary>
		/// Sort key: 0 for units with an eBase base frame, 1 for everything else.
		/// </summary>
		private int MechUnitOrder(string mechUnit)
		{
			if (_configData.GetMechUnitBaseFrameType(mechUnit) == RobBaseFrameType.eBase)
				return 0;
			return 1;
		}

		/// <summary>
		/// Creates one MechUnitInfo per configured manipulator in base-first order and looks up a
		/// library without prompting or downloading. A unit whose base frame type cannot be read is
		/// skipped with a log entry. Returns false only when the search throws CommonException,
		/// after telling the user.
		/// </summary>
		private async Task<bool> SetupMechunitsAndLibrariesMapping()
		{
			foreach (var mech in _configData.MechanismData.Manipulators.OrderBy(m => MechUnitOrder(m.MechUnitNames[0])))
			{
				MechUnitInfo map = new MechUnitInfo();
				map.MechanicalUnitName = mech.MechUnitNames.ToArray();
				map.LibraryType = mech.LibraryType;
				map.noOfAxis = mech.NumAxis;
				map.BaseFrameMovedByMechUnit = mech.MovedByMechUnitName;

                //The lenght parameters in the track setups are only used when restring VC. Leave them fixed here.

                double trackLength = 0;
                string trackType = string.Empty;

                // Only single-name units are checked for track or conveyor; multi-name units keep
                // length 0 and their configured library type.
                if (map.MechanicalUnitName.Length == 1)
				{
					try
					{
                        var type = _configData.GetMechUnitBaseFrameType(map.MechanicalUnitName[0]);
						if (type == RobBaseFrameType.eTrack)
                        {
                            // The track type string is passed to SearchForLibrary as its
                            // carried-robot filter, and the length as the track length.
                            _configData.MechanismData.GetTrackType(map.MechanicalUnitName[0], out trackLength, out trackType);
                        }
						else if(type == RobBaseFrameType.eConveyor || type == RobBaseFrameType.eConveyorGroup)
                        {
                            // Renaming the type to "Conveyor" sends SearchForLibrary into its
                            // conveyor branch, which never returns a library.
                            map.LibraryType = "Conveyor";
                            map.IsConveyor = true;
                        }
                    }
					catch (Exception ex)
					{
						ApplicationLogger.LogException("Failed to get BaseFrame type", ex, false);
						continue;
					}
				}

				try
				{
                    LibraryInfo libInfo = await SearchForLibrary(map.LibraryType, map.MechanicalUnitName, Path.GetFileName(m_systemPath), trackLength, trackType, false);
					// An empty id marks the unit for a second, interactive lookup through
					// UpdateLibrary in MapNewMechanicalUnitToStation.
					map.LibraryId = libInfo?.LibraryId ?? string.Empty;
					map.LibraryTemplateReplacements = libInfo?.TemplateReplacements;
				}
				catch (CommonException)
				{
					ShellTaskDialog.ShowErrorMessage(string.Format(ControllerResource.VC_SHUT_DOWN_NO_LIB, map.LibraryType));
					return false;
				}

				_mechunitsToLibraryList.Add(map);
			}

			return true;
		}

		/// <summary>
		/// Interactive library lookup for a unit that had none after setup: handles positioner
		/// configuration dialogs, existing conveyor connections and units that need no library,
		/// then searches with prompts and downloads allowed. Returns true when a library id is set
		/// or the unit is a conveyor; a short-circuit case may instead fill mech directly.
		/// </summary>
		private async Task<bool> UpdateLibrary(RsIrc5Controller irc5Controller, MechUnitInfo mechUnitInfo)
		{
			// This function handles libraries with configurations
			double trackLength = 0;
			string trackType = string.Empty;

			// The base frame type is read for every unit, though it is only acted on when the unit
			// has a single name.
			var type = _configData.GetMechUnitBaseFrameType(mechUnitInfo.MechanicalUnitName[0]);

			if (mechUnitInfo.MechanicalUnitName.Length == 1)
			{
				try
				{
					if (type == RobBaseFrameType.eTrack)
					{
						_configData.MechanismData.GetTrackType(mechUnitInfo.MechanicalUnitName[0], out trackLength, out trackType);
					}

					//Special handling of positioner library configuration (prompt for left/right)
					if(mechUnitInfo.LibraryType.Contains("6620LX"))
                    {
						const double xOffset = -4.1;//Distance between rotational axis of left and right positioner (in scale) 
						const double xOffset2 = +4.1;

						var dialog = BuildMechanismDialog.Create(mechUnitInfo.LibraryType, xOffset, xOffset2, false, mechUnitInfo.MechanicalUnitName[0], _irc5Controller);
						if (dialog != null)
						{
							using (dialog)
							{
								var dlgResult = dialog.ShowDialog(UIEnvironment.MainWindow);
								if (dlgResult == DialogResult.OK)
								{
									var station = irc5Controller.ContainingProject as Station;
									await dialog.Execute(station);
									_needRestart = dialog.NeedRestart;
									mechUnitInfo.mech = dialog.GetMechanism();
									// The id becomes the new mechanism's UniqueId, which
									// MapNewMechanicalUnitToStation recognises by its leading
									// brace.
									mechUnitInfo.LibraryId = mechUnitInfo.mech.UniqueId;
									return true;
								}
							}
						}
					}

					if (type == RobBaseFrameType.eConveyor || type == RobBaseFrameType.eConveyorGroup)
					{
						mechUnitInfo.IsConveyor = true;
						ConveyorConnection conn = irc5Controller.GetConnection(mechUnitInfo.MechanicalUnitName[0]);
						if (conn != null)
						{
							// An existing conveyor connection with a Conveyor parent counts as
							// success, with no library needed.
							mechUnitInfo.cnv = conn.GetInternalParentOfType<Conveyor>();
							if (mechUnitInfo.cnv != null)
								return true;
						}
						else
						{
							// Special handling when option FCNV is not present, but we're constructing from a conveyor group defined by RWPI.
							var rcon = irc5Controller.GetControllerConnection();
							if (type == RobBaseFrameType.eConveyor && rcon != null && rcon.Controller.IsOptionPresent("RWPI").Result)
                            {
								// Encountered the FCNV mechunit, but without an associated connection. We'll handle this in PostRestartHandling instead,
								// and we don't need to do anything at this stage.
								mechUnitInfo.IsConveyor = false;
								return true;
                            }
						}
					}

					// A unit with the default base frame type, library type "default" and a name
					// starting with "SSYNC" needs no library and reports success.
					if (type == default(RobBaseFrameType) && mechUnitInfo.LibraryType == "default" && mechUnitInfo.MechanicalUnitName[0].StartsWith("SSYNC"))
					{
						return true;
					}
				}
				catch (Exception ex)
				{
					ApplicationLogger.LogException("Failed to get BaseFrame type", ex, false);
					return false;
				}
			}

			try
			{
				// forceSearch is true here, so this call may show dialogs, offer online packages
				// or open a file picker.
				LibraryInfo libInfo = await SearchForLibrary(mechUnitInfo.LibraryType, mechUnitInfo.MechanicalUnitName, Path.GetFileName(m_systemPath), trackLength, trackType, true);
				mechUnitInfo.LibraryId = libInfo?.LibraryId ?? String.Empty;
				mechUnitInfo.LibraryTemplateReplacements = libInfo?.TemplateReplacements;
			}
			catch (CommonException)
			{
				return false;
			}

			// Success requires a non-empty library id, or the unit being a conveyor.
			return (mechUnitInfo.LibraryId != null && mechUnitInfo.LibraryId.Length > 0) || mechUnitInfo.IsConveyor;
		}

		/* STATIC METHODS */
		static void InitMechunitToLibraryMapping()
		{
			// Builds the map only while it is null; type keys are compared case-insensitively.
			// Each mapping file is validated against the schema, then every Mechunit element adds
			// file entries from its library attribute (direct or wildcard) and template entries
			// from its libraryType attribute. A file that fails to load is logged, and also
			// reported on its package when it has one, and is skipped.
			if (m_mechunitToLibraryMap != null)
				return;
			m_mechunitToLibraryMap = new Dictionary<string, List<LibraryInfo>>(StringComparer.InvariantCultureIgnoreCase);

			var nameManager = new XmlNamespaceManager(new NameTable());
			nameManager.AddNamespace("ns", _ns.NamespaceName);
			var schemas = new XmlSchemaSet(nameManager.NameTable);
			schemas.Add(null, Path.Combine(RobotStudioAPI.DataDirectory, "Schemas", "MechunitLibraryMap.xsd"));

			// Caches live only for this build: template names per LibraryTemplates.xml, and loaded
			// library-type documents per path, with null stored for missing files so each path is
			// checked once.
			var _templateCache = new Dictionary<string, string[]>();
			var _templateFileCache = new Dictionary<string, XDocument>();

			var mapToLoad = new List<(string path, DistributionPackage owner)>();
			// The main map goes first; index 0 is used below to recognise it when choosing the
			// base path for relative paths.
			mapToLoad.Add((Path.Combine(AppConfiguration.DataDirectory, @"LibraryMapping\MechunitLibraryMap.xml"), null));
			foreach (var comp in ExtensionManager.Instance.GetComponentsByType(PackageComponentType.Library, true, true))
			{
				var candidatePath = Path.Combine(comp.FullPath, "MechunitLibraryMap.xml");
				if (File.Exists(candidatePath))
					mapToLoad.Add((candidatePath, comp.Package));
			}


			foreach (var mapInfo in mapToLoad)
			{
				XDocument doc = null;
				try
				{
					doc = XDocument.Load(mapInfo.path);
					// Only errors abort validation; schema warnings are ignored.
					if (doc.Root.Name.NamespaceName != _ns)
						throw new XmlSchemaValidationException("Missing or wrong namespace declaration");
					doc.Validate(schemas, (s, e) => { if(e.Severity == XmlSeverityType.Error) throw e.Exception; });
				}
				catch (Exception ex)
				{
					var msg = $"Failed to load library mapping from {mapInfo.path}.";
					if (mapInfo.owner != null)
					{
						mapInfo.owner.AddError(msg);
						msg = $"Error in package {mapInfo.owner}:" + Environment.NewLine + msg;
					}
					// Only the first line of the exception text is appended to the message.
					msg = msg + Environment.NewLine + ex.ToString().Split('\r', '\n')[0];
					ApplicationLogger.LogException(msg, ex);
					continue;
				}
				
				try
				{
					// Relative paths in the main map resolve against the library directory, and
					// those in a package map against that package's own folder.
					var basePath = mapInfo.Item1 == mapToLoad[0].Item1 && mapInfo.Item2 == mapToLoad[0].Item2 ? ApiConfiguration.ABBLibraryDirectory : Path.GetDirectoryName(mapInfo.Item1);
					foreach (var mechUnit in doc.Root.Elements(_ns + "Mechunit"))
					{
						var mechType = mechUnit.Attribute("type").Value;
						// Every Mechunit element creates its key even if no candidates follow;
						// SearchForLibrary treats an empty list the same as a missing key.
						if (!m_mechunitToLibraryMap.TryGetValue(mechType, out var candidates))
						{
							candidates = new List<LibraryInfo>();
							m_mechunitToLibraryMap.Add(mechType, candidates);
						}

						var libAttribute = mechUnit.Attribute("library")?.Value;
						if (!String.IsNullOrEmpty(libAttribute))
						{
							var libPaths = new List<string>();
							// A wildcard like "Tracks\Track_*.rslib" splits into folder
							// basePath\Tracks and pattern "Track_*.rslib"; matching files on disk
							// and matching names from that folder's LibraryTemplates.xml both
							// become candidates.
							if (libAttribute.Contains('*'))
							{
								var dir = basePath;
								var sepIndex = libAttribute.LastIndexOf(Path.DirectorySeparatorChar);
								if (sepIndex != -1)
								{
									dir = Path.Combine(dir, libAttribute.Substring(0, sepIndex));
									libAttribute = libAttribute.Substring(sepIndex + 1);
								}
								if (Directory.Exists(dir))
									libPaths.AddRange(Directory.GetFiles(dir, libAttribute));

								var templateFile = Path.Combine(dir, @"LibraryTemplates.xml");
								if (File.Exists(templateFile))
								{
									if (!_templateCache.TryGetValue(templateFile, out string[] templates))
									{
										var names = new List<string>();
										GetLibraryNames(templateFile, null, ref names);
										_templateCache[templateFile] = templates = names.ToArray();
									}
									// The pattern is escaped and each * widened to .*, so
									// "Track_*.rslib" becomes the unanchored regex Track_.*\.rslib
									// matched against the template file names.
									var regex = new Regex(Regex.Escape(libAttribute).Replace(@"\*", @".*"), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
									libPaths.AddRange(templates.Where(l => regex.IsMatch(l)).Select(l => Path.Combine(dir, l)));
								}
							}
							else
							{
								// A non-wildcard path is taken as given, made absolute against
								// basePath when relative, without checking that the file exists.
								if (!Path.IsPathRooted(libAttribute))
									libAttribute = Path.Combine(basePath, libAttribute);
								libPaths.Add(libAttribute);
							}

							var lengthAttribute = mechUnit.Attribute("length")?.Value;
							// XmlConvert parses the length culture-independently; with no
							// attribute the length is 0.
							var length = lengthAttribute != null ? XmlConvert.ToDouble(lengthAttribute) : default;
							var irbcarried = mechUnit.Attribute("carriedirbtype")?.Value.Split(';') ?? Array.Empty<string>();
							
							foreach (var path in libPaths)
							{
								// A path already listed for this type is not added again, so the
								// first Mechunit element naming it decides its length, hidden flag
								// and carried types.
								if (!candidates.Any(l => l.LibraryId == path))
								{
									var li = new LibraryInfo(path);
									li.TrackLength = length;
									li.Hidden = mechUnit.Attribute("hidden")?.Value == "true";
									li.IrbCarried = irbcarried;
									candidates.Add(li);
								}
							}
						}
						// The value is "file;xpath" with an optional third ";condition" part: the
						// file is resolved against basePath and localised, the XPath selects the
						// LibraryType element, and the condition is kept for IsCorrectModel.
						var libraryType = mechUnit.Attribute("libraryType")?.Value;
						if (!String.IsNullOrEmpty(libraryType))
						{
							var s = libraryType.Split(';');
							var path = AppConfiguration.FindLocalizedFile(Path.Combine(basePath, s[0]));

							if (!_templateFileCache.TryGetValue(path, out var xdoc))
							{
								if (File.Exists(path))
								{
									xdoc = LibraryTypesXml.TryLoad(path, true);
									_templateFileCache.Add(path, xdoc);
								}
								else
								{
									_templateFileCache.Add(path, null);
								}
							}

							if (xdoc != null)
							{
								// The XPath is rewritten to use the ns prefix defined in
								// LibraryTypesXml.NamespaceManager; the element gets a path
								// attribute holding its file's folder.
								var libTypeElem = xdoc.XPathSelectElement(s[1].Replace("LibraryType", "ns:LibraryType"), LibraryTypesXml.NamespaceManager);
								libTypeElem.SetAttributeValue("path", Path.GetDirectoryName(path));
								var li = new LibraryInfo(libTypeElem, libTypeElem.Attribute("caption")?.Value);
								if (s.Length > 2)
									li.LibraryTypeCondition = s[2];
								li.Hidden = mechUnit.Attribute("hidden")?.Value == "true";
								li.IrbCarried = mechUnit.Attribute("carriedirbtype")?.Value.Split(';') ?? Array.Empty<string>();
								candidates.Add(li);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// An exception in the element loop ends processing of this file's remaining
					// elements; entries already added stay in the map.
					ApplicationLogger.LogException(mapInfo.path, ex);
				}
			}
		}

        /// <summary>
        /// Loaded once from the data directory. A missing file or a repeated descr value throws,
        /// and since this runs from the static constructor, the exception surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        private static void InitOptionTemplateMap()
		{
			if (_optionTemplateMap != null)
				return;

			var configFile = Path.Combine(AppConfiguration.DataDirectory, @"ProcessTemplates\OptionTemplateMap.xml");
			var doc = XDocument.Load(configFile);
			// Initializing mapping between options and template files
			_optionTemplateMap = doc.Root.Elements("Option").ToDictionary(
					e => e.Attribute("descr").Value,
					e => e.Attribute("template").Value);
		}

		/// <summary>
		/// Strips the mechanical-unit prefix from the type and joins the unit names for messages.
		/// Conveyors never get a library: null is returned, with a warning only when none of the
		/// units has a conveyor connection.
		/// </summary>
		private async Task<LibraryInfo> SearchForLibrary(string type, string[] mechanicalUnitNames, string systemname, double length, string irbmodel, bool forceSearch)
		{
			// Get mechanism unit type from type string
			type = RobUtils.StripMechUnitPrefix(type);

			string mechanicalUnits = string.Join(", ", mechanicalUnitNames);

			// Special handling for Conveyors
			if (type == "Conveyor")
			{
				var anyConn = mechanicalUnitNames.Select(n => _irc5Controller.GetConnection(n)).Where(conn => conn != null).Any();
                if (!anyConn)
                {
					Logger.AddMessage(new LogMessage(string.Format(ControllerResource.ConveyorsWillNotBeMapped, mechanicalUnits), LogMessageSeverity.Warning));
				}
				return null;
			}
			
			return await SearchForLibrary(type, mechanicalUnits, systemname, length, irbmodel, forceSearch, false);
		}

        /// <summary>
        /// A type with no usable candidates, or a call with forceDownload, first offers uninstalled
        /// online packages that list this type, but only when forceSearch is set. The map is then
        /// read again, hidden entries are dropped, and track filters are applied. With no match the
        /// search retries once with forceDownload before offering a file picker. One concrete
        /// library is taken without asking; one template or several candidates need forceSearch for
        /// a dialog, otherwise null is returned.
        /// </summary>
        internal static async Task<LibraryInfo> SearchForLibrary(string type, string mechunits, string systemname, double length, string irbmodel, bool forceSearch, bool forceDownload = false)
        {
            if ((!m_mechunitToLibraryMap.TryGetValue(type, out var list) || list.Count == 0) || forceDownload)
			{
				if (!forceSearch)
					return null;
				var candidates = (await OnlinePackageCache.GetModelPackagesAsync(refreshIfOutdated: true)).Where(
                            p => (p.MechUnitTypes != null && p.MechUnitTypes.Any(t => string.Equals(t, type, StringComparison.OrdinalIgnoreCase))) && !ExtensionManager.Instance.IsInstalled(p.PackageId));

				if (candidates.Any())
					PackageUI.ModalSelectAndInstallPackage(candidates, string.Format(ControllerResource.SelectPackageForX, type));
			}

			//Use local copy of map
			if (!m_mechunitToLibraryMap.TryGetValue(type, out list) || list.Count == 0)
			{
				if (forceSearch)
				{
					if (type == "default")
						type = ControllerResource.UNDEFINED_TYPE;
					var answer = ShellTaskDialog.ShowMessage(
                        String.Format(mechunits.Contains(",") ? ControllerResource.LIB_NOT_DEFINED_MULTI : ControllerResource.LIB_NOT_DEFINED_SINGLE,
						type, mechunits, systemname), MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
					if (answer == DialogResult.OK)
					{
						return UserSearchForLibrary(type + " (" + mechunits + ")");
					}
				}
				return null;
			}
			list = list.FindAll(li => !li.Hidden);

			//Filter list based on parameters
			List<LibraryInfo> filteredList = new List<LibraryInfo>();
			foreach (LibraryInfo l in list)
			{
				// The track filter applies only when both a positive length and a carried-robot
				// string are given; for length 4.0, an entry of 4.05 passes and one of 4.2 does
				// not, while template entries skip the length test.
				if (length > 0 && irbmodel != null)   // Track
				{
					if (l.IrbCarried.Any(m => irbmodel.Contains(m)))
					{
						if (string.IsNullOrEmpty(l.LibraryId) || (Math.Abs(l.TrackLength - length) < 0.1))                        
						{
							filteredList.Add(l);
						}
					}
				}
				else
				{
					filteredList.Add(l);
				}
			}

			LibraryInfo selectedLibrary = null;
			// An empty result first retries with forceDownload true; on that second pass,
			// forceSearch leads to the file picker, otherwise null is returned.
			if(filteredList.Count == 0)
			{
				if (!forceDownload)
					return await SearchForLibrary(type, mechunits, systemname, length, irbmodel, forceSearch, true);
				else if (forceSearch)
				{
					ShellTaskDialog.ShowInfoMessage(String.Format(ControllerResource.LIB_NOT_FOUND, "", type));
					return UserSearchForLibrary(type);                
				}
			}
			else if (filteredList.Count == 1 && !String.IsNullOrEmpty(filteredList[0].LibraryId))
				selectedLibrary = filteredList[0];
			else if (filteredList.Count == 1 && filteredList[0].LibraryType != null && forceSearch)
			{
				//Show user dialog
				selectedLibrary = ShowLibraryConfigDlg(filteredList[0].LibraryType, UIEnvironment.MainWindow);
			}
			else if (forceSearch)
			{
				// Several candidates, or a template without forceSearch already handled above,
				// lead to a choice dialog; without forceSearch none is shown and null is returned.
				var ctrl = new LibraryLoadCtrl(filteredList, type + " (" + mechunits + ")", String.Empty, true);
				if (DialogBox.Show(ctrl) == DialogResult.OK)
				{
					selectedLibrary = ctrl.GetSelectedLibrary();
					if (selectedLibrary != null && !list.Contains(selectedLibrary))
					{
						// A library picked from outside the candidate list gets the requested
						// carried robot and track length attached before it is added to the list.
						selectedLibrary.IrbCarried = irbmodel != null ? new[] { irbmodel } : Array.Empty<string>();
						selectedLibrary.TrackLength = 0;
						if (length > 0)
							selectedLibrary.TrackLength = length;
						list.Add(selectedLibrary);
					}
				}
			}
			return selectedLibrary;
        }

        /// <summary>
        /// Returns an entry for the first file path chosen in the configuration dialog together
        /// with its template replacements, or null when the dialog is not confirmed.
        /// </summary>
        internal static LibraryInfo ShowLibraryConfigDlg(XElement libraryTypeElem, IWin32Window owner)
        {
            using (var dialog = new LibraryConfig(libraryTypeElem))
            {
                var result = dialog.ShowDialog(owner);
                if (result != DialogResult.OK)
                    return null;
                return new LibraryInfo(dialog.FilePaths.FirstOrDefault()) { TemplateReplacements = dialog.Replacements };
            }
        }

        /// <summary>
        /// Lets the user pick a library file for the given caption; multi-select is enabled but
        /// only FileName is used, and null means the picker was cancelled.
        /// </summary>
        private static LibraryInfo UserSearchForLibrary(string type)
		{
			var openFileDlg = new ShellOpenProjectDialog((ProjectFileTypes.RobotStudioStationPackedFiles));
			openFileDlg.MultiSelect = true;
			openFileDlg.Title = String.Format(ControllerResource.SelectLibraryFor, type);
			var userResult = openFileDlg.ShowDialog(UIEnvironment.MainWindow);
			if (userResult == DialogResult.OK)
			{
				return new LibraryInfo(openFileDlg.FileName);
			}
			return null;
		}

		/// <summary>
		/// True when the mechanism fits any candidate for the stripped type, hidden ones included:
		/// the same library file, the same model name ignoring revision suffixes, the same
		/// UniqueId, or a template variant whose file name matches the model name. A variant match
		/// must also satisfy its condition when one is given.
		/// </summary>
		public bool IsCorrectModel(string libraryType, Mechanism mech)
		{
			if (!m_mechunitToLibraryMap.TryGetValue(RobUtils.StripMechUnitPrefix(libraryType), out var candidates))
				return false;
			foreach (var li in candidates)
			{
				if (!String.IsNullOrEmpty(li.LibraryId))
				{
					//Is the library the same?
					if (mech.Library != null && String.Equals(mech.Library.FileInfo.FullName, li.LibraryId, StringComparison.OrdinalIgnoreCase))
						return true;

					//Is the library filename the same?
					if (String.Equals(StripRev(mech.ModelName), StripRev(Path.GetFileNameWithoutExtension(li.LibraryId)), StringComparison.OrdinalIgnoreCase))
						return true;

					//Is this a specific component already in the station?
					if (mech.UniqueId == li.LibraryId)
						return true;
				}

				//Handle templates
				if (li.LibraryType != null)
				{
					foreach (XElement item in li.LibraryType.Elements(LibraryTypesXml.Namespace + "Variant"))
					{
						//Check if filename matches
						if (RegexHelper.Match(StripRev(Path.GetFileNameWithoutExtension(item.Value)), mech.ModelName, out var groups))
						{
							//Evaluate condition if specified
							if (String.IsNullOrEmpty(li.LibraryTypeCondition))
								return true;
							var condition = li.LibraryTypeCondition;
							foreach (KeyValuePair<string, string> pair in groups)
								condition = condition.Replace("{" + pair.Key + "}", pair.Value);
							if (new LogicExpression(condition, true).Evaluate())
								return true;

						}
					}


				}

			}

			return false;
		}

		/// <summary>
		/// Registers a component already in the station as a candidate for the type, with no track
		/// length and no carried robots; repeated calls add repeated entries.
		/// </summary>
		public void AddMechunitToLibraryMap(string libtype, Mechanism mech)
		{
			libtype = RobUtils.StripMechUnitPrefix(libtype);
			var li = new LibraryInfo(mech);
			li.TrackLength = 0;
			li.IrbCarried = Array.Empty<string>();
			if (!m_mechunitToLibraryMap.TryGetValue(libtype, out var list))
			{
				list = new List<LibraryInfo>();
				m_mechunitToLibraryMap.Add(libtype, list);
			}
			list.Add(li);
			m_mechunitToLibraryMap[libtype] = list;
		}

		/// <summary>
		/// Returns the live list, not a copy, so callers see later changes.
		/// </summary>
		public IEnumerable<MechUnitInfo> GetMechUnits()
		{
			return _mechunitsToLibraryList;
		}

		public void IgnoreJointLimitsDifference(Mechanism mech)
		{
			_ignoreJointLimitsDiff.Add(mech);
		}

		/// <summary>
		/// "Track_01" loses two characters to "Track_" and the trailing underscore is trimmed,
		/// giving "Track"; names without a matching suffix come back unchanged.
		/// </summary>
		private string StripRev(string name)
        {
			if (_revisionRegex.IsMatch(name))
			{
				return name.Substring(0, name.Length - 2).TrimEnd('_');
			}
			return name;

		}

        /// <summary>
        /// Binds a caller-supplied mechanism to the first fitting configured unit, logging an error
        /// and returning false when none fits. While the mapping is created, the mechanism's task
        /// content is parked in a new task and moved back afterwards. The result is true only when
        /// the mechanism has a task.
        /// </summary>
        private bool ConnectMechanismToSystem(Mechanism mechanismToMap, RsIrc5Controller irc5Controller, bool ignoreLibaryCheck = false)
        {
            // Find matching mechanical unit
            MechUnitInfo mechUnitInfo = GetMechanicalUnitInfo(mechanismToMap, irc5Controller, ignoreLibaryCheck);
            if (mechUnitInfo == null)
            {
                Logger.AddMessage(new LogMessage(ControllerResource.WARNING_ROBOT_MODEL_MISMATCH, LogMessageSeverity.Error));
                return false;
            }

            //Ensure mechanism has an associated task and use that to restore the correct mechanical unit.
            RsTask dummyTask = ControllerHelper.CreateTask(irc5Controller);
            if (mechanismToMap.Task != null)
                ElementServices.MoveTaskContent(mechanismToMap.Task, dummyTask);

            // Set mechanical unit mapping, this will validate the parameters and create the mechanical unit
            VcManager.AddMechInstanceMechUnitMapping(irc5Controller, mechanismToMap, mechUnitInfo.MechanicalUnitName, false);

            mechUnitInfo.mech = mechanismToMap;

            // Fix up mapped mechanism to use reference only
            if (mechanismToMap.Task != null)
            {
                ElementServices.MoveTaskContent(dummyTask, mechanismToMap.Task);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first configured unit whose library type fits the mechanism, or any unit
        /// when the check is ignored, provided its primary name is not already bound to a different
        /// mechanism on the controller; names absent from the controller count as free.
        /// </summary>
        private MechUnitInfo GetMechanicalUnitInfo(Mechanism mechanismToMap, RsIrc5Controller irc5Controller, bool ignoreLibrayCheck = false)
        {
            MechUnitInfo pvMechUnitInfo = null;

            foreach (MechUnitInfo mechUnitInfo in _mechunitsToLibraryList)
            {
                if (ignoreLibrayCheck || IsCorrectModel(mechUnitInfo.LibraryType, mechanismToMap))
                {
                    bool bMatchFound = true;

                    foreach (RsMechanicalUnit mechUnit in irc5Controller.MechanicalUnits)
                        if (mechUnit.Name == mechUnitInfo.MechanicalUnitName[0] && mechUnit.Mechanism != mechanismToMap)
                        {
                            bMatchFound = false;
                            break;
                        }
                    if (bMatchFound)
                    {
                        pvMechUnitInfo = mechUnitInfo;
                        break;
                    }
                }
            }

            return pvMechUnitInfo;
        }

        /// <summary>
        /// Reuses an existing controller unit with the configured primary name: it records the
        /// mechanism or conveyor, syncs limits, rebuilds the mapping and optionally reconciles the
        /// base frame. It then drops the matching entries from the old-unit list so they are not
        /// treated as obsolete. Returns false when no such unit exists, or when the only ones found
        /// have no mechanism and the unit is not a conveyor.
        /// </summary>
        private bool RemapVCMechanicalUnitToStation(MechUnitInfo vcMechUnitInfo, RsIrc5Controller irc5Controller, RobBaseFrameType vcBaseFrameType, bool bCheckBaseFrame, List<RsMechanicalUnit> oldMechUnitList)
        {
            RsMechanicalUnit refMechUnitForBF = null;

            // The base frame reference is the first of the unit's names found on the controller; a
            // unit tagged SkipBaseFrameCheck leaves the reference null, so the next name is tried.
            for (int mechUnitIdx = 0; mechUnitIdx < vcMechUnitInfo.MechanicalUnitName.Length && refMechUnitForBF == null; mechUnitIdx++)
            {
                foreach (RsMechanicalUnit mu in irc5Controller.MechanicalUnits)
                {
                    if (mu.Name == vcMechUnitInfo.MechanicalUnitName[mechUnitIdx])
                    {
                        // Don't pick up this mechunit as reference in this logic, for instance to avoid infinite recursion when there's a 
                        // 'MovedBy' property targeting an ordinary track.
                        // For instance, with ABB.Robotics.RobotStudio.Stations.Forms.ReferenceForm.DeleteMechanism.
                        refMechUnitForBF = mu.Attributes.ContainsAttributeKey("SkipBaseFrameCheck") ? null : mu;
                        break;
                    }
                }
            }

            var currMechUnitName = vcMechUnitInfo.MechanicalUnitName[0];
            foreach (RsMechanicalUnit mechUnit in irc5Controller.MechanicalUnits)
            {
                if (mechUnit.Name == currMechUnitName)
                {
                    var mechanism = mechUnit.Mechanism;
                    vcMechUnitInfo.mech = mechanism;
                    if (mechanism == null)
                    {
                        if (!vcMechUnitInfo.IsConveyor)
                            continue;
                        ConveyorConnection conn = irc5Controller.GetConnection(currMechUnitName);
                        vcMechUnitInfo.cnv = conn?.GetInternalParentOfType<Conveyor>();
                    }
                    // Limits are checked before the mapping below is rebuilt.
                    HandleMechanismModelLimitsDifference(vcBaseFrameType, vcMechUnitInfo);

                    if (vcMechUnitInfo.mech == null && vcMechUnitInfo.IsConveyor)
                    {
                        // Handle conveyors with missing mechanism. This can occur when a conveyor component is modelled with two 
                        // attached mechanisms. For now, we just allow the scenario to proceed and leave the conveyor-specific handling
                        // to Conveyor.PreLoadSystemPost.
                        VcManager.AddNullMechMechUnitMapping(irc5Controller, vcMechUnitInfo.MechanicalUnitName);
                        HandleConveyorDifferences(irc5Controller.GetConnection(currMechUnitName));
                    }
                    else
                    {
                        VcManager.AddMechInstanceMechUnitMapping(irc5Controller, mechanism, vcMechUnitInfo.MechanicalUnitName, false);
                        if (bCheckBaseFrame && refMechUnitForBF != null)
                        {
                            // The carrying mechanism is moved to its home position while the base
                            // frame is compared and positioned, and its joint values are restored
                            // afterwards.
                            var tempMechUnit = mechUnit.GetBaseFrameMovedBy();
                            var jointVals = new double[] { 0.0 };
                            if (tempMechUnit?.Mechanism != null && tempMechUnit.MechanicalUnitType == MechanicalUnitType.Mechanical)
                            {
                                jointVals = tempMechUnit.Mechanism.GetJointValues();
                                var homePosition = tempMechUnit.Mechanism.GetHomePosition();
                                tempMechUnit.Mechanism.SetJointValues(homePosition, false);
                            }
                            // The mechanism is moved to task frame times calculated position only
                            // when the user accepts the update; a calculation error is logged and
                            // the move is skipped.
                            if (HandleBaseFrameDifference(refMechUnitForBF, irc5Controller))
                            {
                                try
                                {
                                    var pos = VcManager.CalculateMechanismPosition(irc5Controller, vcMechUnitInfo.MechanicalUnitName);
                                    var basef = vcMechUnitInfo.mech.Task.Frame;
                                    vcMechUnitInfo.mech.Transform.Matrix = basef * pos;
                                }
                                catch (Exception e)
                                {
                                    ApplicationLogger.LogException(e, false);
                                }
                            }
                            if (tempMechUnit?.Mechanism != null && tempMechUnit.MechanicalUnitType == MechanicalUnitType.Mechanical)
                            {
                                tempMechUnit.Mechanism.SetJointValues(jointVals, false);
                            }
                        }
                    }

                    // A copy is iterated because entries are removed from oldMechUnitList;
                    // conveyors without a mechanism match by exact name, and all others by sharing
                    // this unit's mechanism.
                    foreach (var oldMechUnit in new List<RsMechanicalUnit>(oldMechUnitList))
                    {
                        if (vcMechUnitInfo.mech == null && vcMechUnitInfo.IsConveyor)
                        {
                            // Conveyor may appear as a null mechanism and the fact that library types may rename the actual library file means
                            // we need to fictionally mazch conveyors with the same mechunit name in the solution.
                            if (string.Equals(oldMechUnit.Name, mechUnit.Name, StringComparison.Ordinal))
                            {
                                oldMechUnitList.Remove(oldMechUnit);
                            }
                        }
                        else if (oldMechUnit.Mechanism == mechUnit.Mechanism)
                            oldMechUnitList.Remove(oldMechUnit);
                    }
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Conveyor units without a mechanism return false at once. Otherwise, when the station
        /// base frame differs from the controller's, the user is asked whether to update it;
        /// ticking the "don't ask" box tags the unit with SkipBaseFrameCheck, which
        /// RemapVCMechanicalUnitToStation and HandleBaseFrameMovedBy honour. Returns true only for
        /// a Yes.
        /// </summary>
        private bool HandleBaseFrameDifference(RsMechanicalUnit mechUnit, RsIrc5Controller irc5Controller)
        {
            Mechanism mechanism = mechUnit.Mechanism;
            if (mechanism == null && mechUnit.GetConveyorConnection() != null)
                return false;

            bool bBaseFrameUpdated = false;
            if (!VcManager.IsBaseFrameUpdated(irc5Controller, mechanism))
            {
                string question = string.Format(ControllerResource.UPDATE_MECHANISM_BASEFRAME, mechanism.Name);
                bool bIgnoreMessage = false;
                MessageBoxExButtons result = MessageBoxEx.Show(UIEnvironment.MainWindow, question, AppConfiguration.ApplicationName,
                       MessageBoxExButtons.YesNo, SystemIcons.Warning, ControllerResource.DONT_ASK_FOR_MECHANISM, ref bIgnoreMessage);
                if (bIgnoreMessage)
                    mechUnit.Attributes.Add("SkipBaseFrameCheck", string.Empty);
                bBaseFrameUpdated = (result == MessageBoxExButtons.Yes);
                if (bBaseFrameUpdated)
                    Logger.AddMessage(new LogMessage(string.Format(ControllerResource.BASEFRAME_IN_STATION_UPDATED, mechanism.Name), LogMessageSeverity.Information));
                else
                    Logger.AddMessage(new LogMessage(string.Format(ControllerResource.BASEFRAME_IN_STATION_NOT_UPDATED, mechanism.Name), LogMessageSeverity.Warning));
            }

			return bBaseFrameUpdated;
		}
		/// <summary>
		/// Returns a completed task when the connection is null or when no base frame update is
		/// accepted; otherwise returns the base frame update started from the connection.
		/// </summary>
		private Task HandleConveyorDifferences(ConveyorConnection conveyorConnection)
		{
			if (conveyorConnection == null)
				return Task.Delay(0);

			HandleNewCnvConnection(conveyorConnection);

			Task t = Task.Delay(0);
			if (!ConveyorConfiguration.IsBaseFrameUpdated(conveyorConnection))
			{
				string question = string.Format(ControllerResource.CNV_CONN_BASEFRAME_DIFF_FORMAT, conveyorConnection.DisplayName) + Environment.NewLine;
				question += Environment.NewLine + ControllerResource.QuestionApplyConfiguration;

				if (MessageBoxEx.Show(UIEnvironment.MainWindow, question, AppConfiguration.ApplicationName,
					MessageBoxExButtons.YesNo, SystemIcons.Warning) == MessageBoxExButtons.Yes)
				{
					t = ConveyorConfiguration.UpdateBaseFrameFromConnection(conveyorConnection);
				}
			}
			// The conveyor setup is refreshed from the controller whenever it is out of date,
			// without asking.
			if (!ConveyorConfiguration.IsSetupUpdated(conveyorConnection))
			{
				ConveyorConfiguration.UpdateConnectionFromController(conveyorConnection);
			}
			return t;
		}

		/// <summary>
		/// Processes a connection only once: the NewConveyorConnection attribute marks it, and it
		/// is removed after the setup and base frame are taken from the controller.
		/// </summary>
		private void HandleNewCnvConnection(ConveyorConnection conveyorConnection)
		{
            var attrKey = "NewConveyorConnection";

            if (!conveyorConnection.Attributes.TryGetValue(attrKey, out _))
                return;
        

            ConveyorConfiguration.UpdateConnectionFromController(conveyorConnection);

			// Either a failed update or a still-different base frame results in a warning that the
			// frames are not aligned.
			if (!ConveyorConfiguration.TryUpdateBaseFrameFromController(conveyorConnection) || !ConveyorConfiguration.IsBaseFrameUpdated(conveyorConnection))
			{
				Logger.AddMessage(new LogMessage(string.Format(ControllerResource.CnvBaseFramesNotAlignedWarningFormat, conveyorConnection.DisplayName), LogMessageSeverity.Warning));
			}

			conveyorConnection.Attributes.Remove(attrKey);
		}

		/// <summary>
		/// Binds a unit that has no controller unit yet. A library is found through UpdateLibrary
		/// when the id is empty, then resolved as a station object id, a multi-robot library file,
		/// a plain library file, or a template in the library folder's LibraryTemplates.xml. A
		/// mechanism is then mapped and its limits synced, while a conveyor or nothing gets a
		/// null-mechanism mapping. Any exception reports the library as not loaded and returns
		/// false.
		/// </summary>
		private async Task<bool> MapNewMechanicalUnitToStation(MechUnitInfo mechUnitInfo, RsIrc5Controller irc5Controller, RobBaseFrameType vcBaseFrameType, Station station)
		{
			try
			{
				// Import new mechanism
				Mechanism mechanism = mechUnitInfo.mech;
				Conveyor conveyor = mechUnitInfo.cnv;

				if (mechanism == null && conveyor == null)
				{
                    string libraryId = mechUnitInfo.LibraryId;
					if (String.IsNullOrEmpty(libraryId))
					{
						if (await UpdateLibrary(irc5Controller, mechUnitInfo))
						{
							libraryId = mechUnitInfo.LibraryId;
						}
					}
					//When loading the station libraries these values may have been updated.
					mechanism = mechUnitInfo.mech;
					conveyor = mechUnitInfo.cnv;
					if (mechanism == null && conveyor == null)
					{
						// Ids starting with a brace are UniqueIds of station objects, as set by
						// AddMechunitToLibraryMap or the positioner dialog path.
						if (libraryId.StartsWith("{"))
						{
							var obj = station.GetObjectFromUniqueId(libraryId);
							mechanism = obj as Mechanism;
							conveyor = obj as Conveyor;
						}
						else if (mechUnitInfo.LibraryType.Contains("14000") && File.Exists(libraryId))    // Foundry Library
						{
							// When importing multiple instances of mechanisms, with RPC locks...
							// System.TimeoutException in RobotStudioAppFramework.dll occurred: 'Station programmatic callback timeout' Inner Exceptions.
							// Observation was routing is wrong and migh be connected to other controllers

							var attr = "ConnectedCtrl";
							// Robots already imported for this controller are tagged with
							// ConnectedCtrl and reused, so one import can serve several units from
							// the same library file.
							var allgoodRobots = new List<Mechanism>(station.GraphicComponents.OfType<Mechanism>().Where(
								m => m.MechanismType == MechanismType.Robot && m.Attributes.Get(attr) == irc5Controller));

							if (!allgoodRobots.Any())
							{
								allgoodRobots = new List<Mechanism>((await ComponentServices.ImportComponents(new[] { libraryId }, true)).OfType<Mechanism>().Where(
									m => m.MechanismType == MechanismType.Robot));
								foreach (var aa in allgoodRobots)
									aa.Attributes.Add(attr, irc5Controller);
							}
							// The robot is picked by the unit name's last character: unit "ROB_2"
							// selects a model name ending in "_2" or "_2_A", and its tag is
							// removed so the next unit cannot take it.
							var endsWith = mechUnitInfo.MechanicalUnitName[0].Last().ToString();
							endsWith = "_"+endsWith; 
							mechanism = allgoodRobots.FirstOrDefault(m => m.ModelName.EndsWith(endsWith) || m.ModelName.EndsWith(endsWith+"_A"));
							mechanism?.Attributes.Remove(attr);
						}
						else if(File.Exists(libraryId))
						{
							var graphComp = await ComponentServices.ImportComponent(libraryId, true);

							mechanism = graphComp as Mechanism;
							// For a smart component the mechanism is its RoleObject, while the
							// conveyor check still uses the imported component itself.
							var smart = graphComp as SmartComponent;
							if(smart != null)
							{
								mechanism = smart.RoleObject as Mechanism;
							}
							conveyor = graphComp as Conveyor;
						}
						else if (!mechUnitInfo.IsConveyor && !string.IsNullOrEmpty(libraryId))
						{
							// Check for LibraryTemplate
							string templateFile = Path.Combine(Path.GetDirectoryName(libraryId), "LibraryTemplates.xml");
							if (File.Exists(templateFile))
							{
								List<string> names = new List<string>();
								// Template names starting with the library file's base name are
								// collected; sorting then puts, for example, "Track_02.rslib"
								// after "Track_01.rslib", so the later one is imported.
								GetLibraryNames(templateFile, Path.GetFileNameWithoutExtension(libraryId), ref names);
								names.Sort();

								// Take the newest of the ones that match
								if (names.Count > 0)
									libraryId = names[names.Count - 1];

								// Look for variant file to import
								GraphicComponent root = await GraphicComponent.ImportXmlAsync(templateFile, Path.GetFileName(libraryId), mechUnitInfo.LibraryTemplateReplacements);
								if(root == null)
									throw new FileNotFoundException(libraryId);

								mechanism = root as Mechanism;
								conveyor = root as Conveyor;
								// A root that is neither a mechanism nor a conveyor throws here
								// and is handled by the outer catch.
								var name = (mechanism != null) ? mechanism.Name : conveyor.Name;
								if (string.IsNullOrEmpty(name))
									name = Path.GetFileNameWithoutExtension(libraryId);
								// The root gets a name unique in the station, based on its own
								// name or else the library file name.
								root.Name = NamingManager.GetUniqueNameFromBaseName(name, mechanism != null ? mechanism.GetType() : conveyor.GetType(), station, true);
								station.GraphicComponents.Add(root);
							}
							else
							{
								throw new FileNotFoundException(libraryId);
							}
						}
					}
				}
				if (mechanism != null)
                {
                    try
                    {
						// A mapping failure is logged but the mechanism is still recorded and
						// reported as success.
						VcManager.AddMechInstanceMechUnitMapping(irc5Controller, mechanism, mechUnitInfo.MechanicalUnitName, true);
					}
					catch (Exception e)
                    {
                        ApplicationLogger.LogException(e, false);
                    }
                    
					mechUnitInfo.mech = mechanism;
                    HandleMechanismModelLimitsDifference(vcBaseFrameType, mechUnitInfo);

                    if (irc5Controller.FindMechanicalUnitsByMechanism(mechanism).Length > 0)
                    {
                        bool bMechTypeMismatched = false;
                        var stationMechanismType = mechanism.MechanismType;
                        // A mechanism mapped to a unit whose base frame type is conveyor or
                        // conveyor group only produces a type-mismatch warning.
                        if (vcBaseFrameType == RobBaseFrameType.eConveyor)
                            bMechTypeMismatched = true;
                        if (vcBaseFrameType == RobBaseFrameType.eConveyorGroup)
                            bMechTypeMismatched = true;

                        if (bMechTypeMismatched)
                        {
                            Logger.AddMessage(new LogMessage(string.Format(ControllerResource.TYPE_MISMATCH, mechanism.Name, vcBaseFrameType.ToString(), stationMechanismType.ToString()), LogMessageSeverity.Warning));
                        }
                    }

					return true;
				}
				else
				{
					// Without a mechanism, the unit is mapped with a null mechanism and, for
					// conveyors, the found conveyor is kept; mapping errors are ignored and the
					// method still returns true.
					if (mechUnitInfo.IsConveyor)
						mechUnitInfo.cnv = conveyor;
					try
					{
						VcManager.AddNullMechMechUnitMapping(irc5Controller, mechUnitInfo.MechanicalUnitName);
					}
					catch
					{
                    }
				}
			}
			catch (Exception)
			{
                // Any failure while finding or importing the library logs an error and tells the
                // user before returning false.
                Logger.AddMessage(new LogMessage(ControllerResource.LIB_IMPORT_FAILED, LogMessageSeverity.Error));
                ShellTaskDialog.ShowErrorMessage(String.Format(ControllerResource.VC_SHUT_DOWN_NO_LIB, mechUnitInfo.LibraryType));
                return false;
            }
            return true;
        }

		/// <summary>
		/// Copies joint limits and model offsets from the configuration onto the mechanism, but
		/// only when it sits in a task under a controller. Joints are paired through each unit's
		/// active joints, skipping logical axis -1 and joints the configuration cannot supply.
		/// Limits are left untouched while a restart is pending or the mechanism is in the ignore
		/// set, while a non-zero offset is applied in every case.
		/// </summary>
		private void HandleJointLimitsDifferences(MechUnitInfo mechUnitInfo)
		{
			if (mechUnitInfo.mech == null)
				return;

			var task = mechUnitInfo.mech.Task;
			if (task == null)
				return;

			var irc5 = task.Parent as RsIrc5Controller;
			if (irc5 == null)
				return;

			double[] lowers, uppers;
			mechUnitInfo.mech.GetStaticJointLimits(out lowers, out uppers);
			// Joint positions in this list are the indexes passed to SetJointLimits and
			// SetJointModelOffset, and used to read the static limit arrays.
			var staticIndexes = new List<int>(mechUnitInfo.mech.GetActiveJoints());

			foreach (string name in mechUnitInfo.MechanicalUnitName)
			{
				var mu = irc5.MechanicalUnits[name];
				if (mu == null)
					continue;
				int[] activeJoints = mu.GetActiveJoints();
				int[] logicalAxes = mu.GetLogicalAxis();
				for (int j = 0; j < activeJoints.Length; j++)
				{ 
					if (staticIndexes.Contains(activeJoints[j]) && logicalAxes[j] != -1)
					{
						double lower, upper, offset;
						try
						{
							_configData.GetJointLimits(name, j, out lower, out upper, out offset);
						}
						catch (Exception)
						{
							continue;
						}
						var index = staticIndexes.IndexOf(activeJoints[j]);
						if (index >= 0)
						{
							// Differences up to 0.01 are ignored; a failure to set limits is
							// swallowed, and a successful change is logged with the 1-based joint
							// number.
							if (!_needRestart && !_ignoreJointLimitsDiff.Contains(mechUnitInfo.mech) && (Math.Abs(lower - uppers[index]) > 0.01 || Math.Abs(upper - lowers[index]) > 0.01))
							{
								try
								{
									if (mechUnitInfo.mech.SetJointLimits(index, upper, lower))
									{
										Logger.AddMessage(new LogMessage(string.Format(ControllerResource.UPDATED_JOINT_DIFFERENCE, mechUnitInfo.mech.Name, index + 1), LogMessageSeverity.Information));
									}
								}
								catch (Exception)
								{
								}
							}
							if (offset != 0)
								mechUnitInfo.mech.SetJointModelOffset(index, offset);
						}
					}
				}
			}
		}

		/// <summary>
		/// Every leftover unit has its attached children detached and is removed from the
		/// controller. Unless a robot replacement is in progress, each distinct mechanism triggers
		/// one question, and answering No deletes it from the station.
		/// </summary>
		private void HandleObsoleteMechanicalUnits(List<RsMechanicalUnit> oldMechUnitList,
			Station station)
		{
			var cleared = new List<Mechanism>();

			foreach (var mu in oldMechUnitList)
			{
				var attached = AttachmentHelper.GetAttachedChildren(mu.Mechanism, false);
				DetachHandler.DoDetach(attached);

				VcManager.RemoveMechUnit(mu);

				if(!RobotReplacer.IsReplacing)
                {
					var obsolete = mu.Mechanism;
					if (obsolete != null && !cleared.Contains(obsolete))
					{
						cleared.Add(obsolete);
						if (MessageBox.Show(string.Format(ControllerResource.UNREFERENCED_MECHANISM, obsolete.Name), AppConfiguration.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
							station.GraphicComponents.Remove(obsolete, true);
					}
				}				
			}

			
		}

		/// <summary>
		/// Reconciles attachments with the configured carrying unit. A unit with no carrier that is
		/// attached, and not of type Meca, is either detached after the user agrees, which is asked
		/// only when one of its units lacks SkipBaseFrameCheck, or kept with its non-coordinated
		/// motion set up again. A unit with a carrier is attached to the mechanism whose unit name
		/// resolves to it, unless it already hangs on one of that mechanism's flanges or cannot be
		/// attached there.
		/// </summary>
		private void HandleBaseFrameMovedBy(MechUnitInfo[] vcMechUnitsLoaded, RsIrc5Controller irc5ctrl)
		{
			foreach (var mechUnitInfo in vcMechUnitsLoaded)
			{
				var objs = new object[] { mechUnitInfo.mech };
				var attached = AttachHandler.IsAttached(objs[0]);
				string smu = mechUnitInfo.BaseFrameMovedByMechUnit;
				if (string.IsNullOrEmpty(smu))
				{
					if (attached && mechUnitInfo.mech.MechanismType != MechanismType.Meca)
					{
						bool bCheckBaseFrame = false;
						for (int arrIdx = 0; arrIdx < mechUnitInfo.MechanicalUnitName.Length && bCheckBaseFrame == false; arrIdx++)
						{
							foreach (RsMechanicalUnit mu in irc5ctrl.MechanicalUnits)
							{
								if (mu.Name == mechUnitInfo.MechanicalUnitName[arrIdx] && mu.Attributes.ContainsAttributeKey("SkipBaseFrameCheck") == false)
								{
									bCheckBaseFrame = true;
									break;
								}
							}
						}

						bool bDetachMechanism = false;
						if (bCheckBaseFrame)
							bDetachMechanism = ShellTaskDialog.ShowQuestionYesNo(String.Format(ControllerResource.DETACH_MECHANISM_FROM_HOLDER, mechUnitInfo.mech.Name)) == System.Windows.Forms.DialogResult.Yes;

						if (bDetachMechanism)
							DetachHandler.DoDetach(objs[0], false);
						else
						{
							Mechanism mechanism = objs[0] as Mechanism;
							Station station = Station.ActiveStation;
							// Without an active station the whole method returns, so later units
							// in the array are not processed.
							if (station == null)
								return;
							foreach (var att in station.Attachments)
							{
								if (att.AttachmentChild != null && att.AttachmentChild.Equals(mechanism))
								{
									Mechanism parent = att.AttachmentParent as Mechanism;
									// When the attachment parent is not itself a mechanism, its
									// parent is tried instead.
									if (parent == null)
										parent = att.AttachmentParent.Parent as Mechanism;

									AttachHandler.ResetupNonCoordinatedMotion(mechanism, parent);
									break;
								}
							}
						}
					}
					continue;
				}

				object currentHolder = null;
				if (attached)
					currentHolder = AttachmentHelper.GetAttachmentParent(objs[0]);

				bool bContinue = false;
				foreach (var item in vcMechUnitsLoaded)
				{
					if (item.mech == null)
						continue;

					foreach (var mechanicalUnitName in item.MechanicalUnitName)
					{
						if (_configData.GetRobotOrSingleName(mechanicalUnitName) == smu)
						{
							if (attached)
							{
								// Already attached to one of the carrier's flanges: nothing
								// changes; attached elsewhere: it is detached and then re-attached
								// below.
								if (item.mech.GetFlanges().Any(f => currentHolder == f.Link))
								{
									bContinue = true;
									break;
								}

								Logger.AddMessage(new LogMessage(String.Format(ControllerResource.UPDATED_MECHANISM_ATTACHMENT, mechUnitInfo.mech.Name), LogMessageSeverity.Information));
								DetachHandler.DoDetach(objs[0], true);
							}

							if (!AttachHandler.CanAttach(objs, item.mech))
							{
								bContinue = true;
								break;
							}

							AttachHandler.DoAttach(objs, item.mech, true);

							try
							{
								// After attaching, the mechanism is placed at the carrier's task
								// frame times the calculated position; a failure is logged and the
								// position is left as is.
								var pos = VcManager.CalculateMechanismPosition(irc5ctrl, mechUnitInfo.MechanicalUnitName);
								var basef = item.mech.Task.Frame;
								(objs[0] as Mechanism).Transform.Matrix  = basef*pos; // workaround until MoveGraphicsMech is ported
							}
							catch (Exception e)
							{
								ApplicationLogger.LogException(e, false);
							}

							bContinue = true;
							break;
						}
					}

					if (bContinue)
						break;
				}

			}
		}

		/// <summary>
		/// Logs when the configuration has more axes than the mechanism's active joints, then
		/// copies joint limits; unlike the step in PostRestartHandling, this also runs for robots.
		/// </summary>
		private void HandleMechanismModelLimitsDifference(RobBaseFrameType vcBaseFrameType, MechUnitInfo mechUnitInfo)
		{
			if (mechUnitInfo.mech == null)
				return;

			// Handle case where robot model has more axes than configured on VC side!
			if (mechUnitInfo.noOfAxis > mechUnitInfo.mech.GetActiveJoints().Length)
				Logger.AddMessage(new LogMessage(string.Format(ControllerResource.JOINT_NUMBER_DIFFERS, mechUnitInfo.mech.Name), LogMessageSeverity.Information));

			HandleJointLimitsDifferences(mechUnitInfo);
		}

		/// <summary>
		/// Collects library file names from a template file, following Include elements first, with
		/// relative sources resolved against the including file's folder. It then adds the fileName
		/// of each Library and of each Variant under a Library. With a non-empty libraryName only
		/// names starting with it, ignoring case, are kept; a missing file adds nothing.
		/// </summary>
		private static void GetLibraryNames(string templateFile, string libraryName, ref List<string> names)
		{
			if (File.Exists(templateFile))
			{
				XDocument doc = XDocument.Load(templateFile);
				XNamespace ns = "urn:abb-robotics-robotstudio-librarycompiler";
				foreach (XElement include in doc.Root.Elements(ns + "Include"))
				{
					string source = include.Attribute("source")?.Value;
					if (!String.IsNullOrEmpty(source))
					{
						if (!Path.IsPathRooted(source))
							source = Path.Combine(Path.GetDirectoryName(templateFile), source);
						GetLibraryNames(source, libraryName, ref names);
					}
				}
				foreach (XElement library in doc.Root.Elements(ns + "Library"))
				{
					string fileName = library.Attribute("fileName")?.Value;
					if (!String.IsNullOrEmpty(fileName))
					{
						if (String.IsNullOrEmpty(libraryName) || fileName.StartsWith(libraryName, StringComparison.OrdinalIgnoreCase))
							names.Add(fileName);
					}
				}
				foreach (XElement variant in doc.Root.Elements(ns + "Library").Elements(ns + "Variant"))
				{
					string fileName2 = variant.Attribute("fileName")?.Value;
					if (!String.IsNullOrEmpty(fileName2))
					{
						if (String.IsNullOrEmpty(libraryName) || fileName2.StartsWith(libraryName, StringComparison.OrdinalIgnoreCase))
							names.Add(fileName2);
					}
				}
			}
		}
	}
}
