using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using Interop.LgVCHelper;
using Interop.LgRobServices;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.API.Internal;

namespace ValleTia.Controller
{
	/// <summary>
	/// Used to search through the Mechunitlibrarymap.xml file for information
	/// about which robot model is being used
	/// </summary>
	public class LibraryLoadLogic
	{
		/// <summary>
		/// One entry per Mechunit element of the mapping file; several entries may share a
		/// mechanical unit type.
		/// </summary>
		private struct LibInfo
		{
			/// <summary>
			/// robot model name eg:IRB2400_16_165
			/// </summary>
			public string		library;
			/// <summary>
			/// Used if a mechunit is a track
			/// </summary>
			public double		tracklength;
			/// <summary>
			/// The short name of the robot which the track has attached, eg:IRB6400R
			/// </summary>
			public string		irbcarried;
			/// <summary>
			/// Used if a robot model should not be shown to the user
			/// </summary>
			public bool		hidden;
		};

		/// <summary>
		/// Eventhandler that will indicate whether the library search succeeded or not
		/// </summary>
		public event LibrarySearchReadyEventHandler LibrariesFoundEventHandler;
		/// <summary>
		/// List of the kinematics of the mechanical units in the system type
		/// </summary>
		private List<StationVCManager.MechUnitInfo> m_mechunitsToLibraryList = new List<StationVCManager.MechUnitInfo>();
		/// <summary>
		/// Map that has mechanical unit type as key and as values a list of the robot models that can
		/// be mounted of the mechanical unit
		/// </summary>
		private Dictionary<string,List<LibInfo>> m_mechunitToLibraryMap = 
					new Dictionary<string, List<LibInfo>>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// system path used in the controller
		/// </summary>
		private string						m_systemPath;
		/// <summary>
		/// Pointer to the VC
		/// </summary>
		private ILgVCHelper					m_vcHelper;
		/// <summary>
		/// Pointer to the VC eventhandlers
		/// </summary>
		private _ILgVCHelperEvents_Event	m_vcHelperEvents;
		/// <summary>
		/// The current state of the VC
		/// </summary>
		private LgVCHelperState				m_currentState;

		/// <summary>
		/// Default constructor
		/// </summary>
		public LibraryLoadLogic()
		{
		}

		/// <summary>
		/// Runs the full Init, so the controller must already be known to StationVCManager under
		/// this system path.
		/// </summary>
		public LibraryLoadLogic(string systemPath)
		{
			Init(systemPath);
		}

		/// <summary>
		/// Initialize the searching of the library file
		/// </summary>
		/// <param name="systemPath">system path from the controller object</param>
		public void Init(string systemPath)
		{
			m_systemPath = systemPath;

			// The VC helper comes from the controller that matches the system path, so every later
			// query goes to that one virtual controller.
			ABB.Robotics.RobotStudio.Stations.RsIrc5Controller controller = 
				StationVCManager.GetControllerFromSystemPath(m_systemPath);
			
			//Get the VC from the created Controller
			m_vcHelper = StationVCManager.GetVCHelper(controller);

			// The helper object is also cast to its events interface, so both fields refer to the
			// same object.
			m_vcHelperEvents = (_ILgVCHelperEvents_Event)m_vcHelper;

			//Get the current state of the VC
			m_currentState = m_vcHelper.ControllerState;

			//Get the mapping of mechunit types to the model types
			InitMechunitToLibraryMapping();
		}

		/// <summary>
		/// Returns the mechunits found in the controller and the libraries associated with them
		/// </summary>
		public StationVCManager.MechUnitInfo[] GetLibrariesToLoad()
		{
			// Holds only the units that SetupMechunitsAndLibrariesMapping kept; empty until that
			// method has run.
			return (m_mechunitsToLibraryList.ToArray());
		}

		/// <summary>
		/// Returns the state of the VC when this object was initialized, or the latest state the VC
		/// reported after StartController
		/// </summary>
		public LgVCHelperState GetVCState()
		{
			return m_currentState;
		}

		/// <summary>
		/// Follows the state changes of the VC and starts it when forceStart is set. Once the start
		/// is complete, a subscriber of LibrariesFoundEventHandler gets the libraries searched for
		/// and is told when that succeeded.
		/// </summary>
		public void StartController(ControllerRestartMode restartMode, bool forceStart)
		{
			m_vcHelperEvents.HelperStateChanged -= m_vcHelperEvents_HelperStateChanged;
			m_vcHelperEvents.HelperStateChanged += m_vcHelperEvents_HelperStateChanged;
			if (forceStart)
			{
				StationVCManager.StartController(m_systemPath, restartMode);
			}
		}

		private void m_vcHelperEvents_HelperStateChanged(LgVCHelperState controllerState)
		{
			m_currentState = controllerState;
			if (controllerState == LgVCHelperState.STATE_STARTUP_COMPLETE_NO_PATCHES && LibrariesFoundEventHandler != null
				&& SetupMechunitsAndLibrariesMapping())
			{
				LibrariesFoundEventHandler(m_vcHelper.SystemID);
			}
		}

		/// <summary>
		/// Search for the appropriate library for each mechunit defined in the systems controller
		/// </summary>
		/// <returns>false if no library was chosen and the VC was shut down, otherwise true</returns>
		public bool SetupMechunitsAndLibrariesMapping()
		{
			ILgVCHelper vcHelper = m_vcHelper;

			ILgVCExternalAxis vcExtAxis = vcHelper.ExternalAxis;
			ILgVCConfiguration vcConfig = vcHelper.Config;
		
			// Each index below is passed back to GetManipulator, so the loop covers exactly the
			// manipulators the controller reports.
			int noOfManagedMechUnits = vcExtAxis.GetNumOfManipulators();

			//Find the manipulators for LOAD
			for (int j = 0; j < noOfManagedMechUnits; j++)
			{
				StationVCManager.MechUnitInfo mUnit = new StationVCManager.MechUnitInfo();
				Matrix4d mMatrix = new Matrix4d();
				vcExtAxis.GetManipulator(j,ref mUnit.MechanicalUnitName, ref mUnit.LibraryType,
					ref mMatrix, ref mUnit.noOfAxis, ref mUnit.BaseFrameMovedByMechUnit);
				// The matrix is copied element by element into MechPosition, all sixteen values in
				// the same row and column order.
				mUnit.MechPosition.x.x = mMatrix.x.x;
				mUnit.MechPosition.x.y = mMatrix.x.y;
				mUnit.MechPosition.x.z = mMatrix.x.z;
				mUnit.MechPosition.x.w = mMatrix.x.w;
				mUnit.MechPosition.y.x = mMatrix.y.x;
				mUnit.MechPosition.y.y = mMatrix.y.y;
				mUnit.MechPosition.y.z = mMatrix.y.z;
				mUnit.MechPosition.y.w = mMatrix.y.w;
				mUnit.MechPosition.z.x = mMatrix.z.x;
				mUnit.MechPosition.z.y = mMatrix.z.y;
				mUnit.MechPosition.z.z = mMatrix.z.z;
				mUnit.MechPosition.z.w = mMatrix.z.w;
				mUnit.MechPosition.t.x = mMatrix.t.x;
				mUnit.MechPosition.t.y = mMatrix.t.y;
				mUnit.MechPosition.t.z = mMatrix.t.z;
				mUnit.MechPosition.t.w = mMatrix.t.w;
				
				//Determine if mechunit is a rail, then get tracklength
				double tracklength = 0.0;
				string irbcarriedname = String.Empty;
				// Track and conveyor checks are done only for a manipulator made of a single
				// mechanical unit; units with several names keep length 0 and no carried robot.
				if (mUnit.MechanicalUnitName.Length == 1)
				{
					try
					{
						BaseFrameType bft = vcConfig.GetMechUnitBaseFrameType(mUnit.MechanicalUnitName[0]);
						if (bft == BaseFrameType.BaseFrameType_Track)
						{
							vcExtAxis.GetTrackType(mUnit.MechanicalUnitName[0], ref tracklength,
											ref irbcarriedname);
						}
						if (bft == BaseFrameType.BaseFrameType_Conveyor)
						{
							mUnit.LibraryType = "Conveyor";
						}
					}
					catch (Exception E)
					{
						ApplicationLogger.LogException("Failed to get BaseFrame type", E, false);
						// A unit whose base frame type cannot be read is skipped and never added
						// to the list.
						continue;
					}
				}

                // With forceSearch false, no unknown or missing library is asked for; it comes
                // back as an empty LibraryName.
                try
                {
                    //Get the correct library for each mechunit
                    mUnit.LibraryName = SearchForLibrary(mUnit.LibraryType, mUnit.MechanicalUnitName,
                        Path.GetFileName(m_systemPath), tracklength, irbcarriedname, false);
                }
                catch (ValleTia.GUISupport.CommonException)
                {
                    // The user has probably cancelled, so close down
                    m_vcHelper.StopVC();
                    // Units added before this one stay in the list even though the method returns
                    // false.
                    GUISupport.Messages.MessageBoxError(
                         String.Format(ControllerResource.VC_SHUT_DOWN_NO_LIB, mUnit.LibraryType));
                    return false;
                }
				// The unit is added even when no library was found, leaving LibraryName empty.
				m_mechunitsToLibraryList.Add(mUnit);
			}
			return true;
		}

		/// <summary>
		/// Updates the mech unit info with the selected library. I.e it is either set to the default library or changed via a 
		/// LibraryLoadDialog.
		/// </summary>
		/// <param name="mechUnitInfo">Mechanical unit to set up a model for</param>
		public bool UpdateLibrary(ref StationVCManager.MechUnitInfo mechUnitInfo)
		{
			double tracklength = 0.0;
			string irbcarriedname = String.Empty;

			ILgVCHelper vcHelper = m_vcHelper;
			ILgVCExternalAxis vcExtAxis = vcHelper.ExternalAxis;
			ILgVCConfiguration vcConfig = vcHelper.Config;

			// We have to check if the controller has a track since for some
			// reason IRC5 Quick MT gives some controllers a track even if
			// they don't seem to have one
			BaseFrameType bft = vcConfig.GetMechUnitBaseFrameType(mechUnitInfo.MechanicalUnitName[0]);

			// Track and 6620LX handling apply only to single-unit manipulators; bft above is read
			// from the first name in either case.
			if (mechUnitInfo.MechanicalUnitName.Length == 1)
			{
				try
				{
					if (bft == BaseFrameType.BaseFrameType_Track)
					{
						vcExtAxis.GetTrackType(mechUnitInfo.MechanicalUnitName[0], ref tracklength, ref irbcarriedname);
					}
					// A 6620LX type is built through a dialog instead of the mapping file; on
					// cancel it falls through to the normal search below.
					if (mechUnitInfo.LibraryType.Contains("6620LX"))
					{
						// Travel limits of plus or minus 4.1 are passed to the dialog as its
						// allowed range.
						const double minLength = -4.1;
                        const double maxLength = 4.1;
                        BuildMechanismDialog dlg = BuildMechanismDialog.Create(mechUnitInfo.LibraryType, minLength, maxLength, false,
                            mechUnitInfo.MechanicalUnitName[0], StationVCManager.GetControllerFromSystemPath(m_systemPath));

                         if (dlg != null && DialogResult.OK == dlg.ShowDialog())
                         {
                             mechUnitInfo.mech = dlg.GetMechanism();
                             mechUnitInfo.LibraryName = mechUnitInfo.mech.ModelName;
                             return true;
                         }
					}
				}
				catch (Exception E)
				{
					ApplicationLogger.LogException("Failed to get BaseFrame type", E, false);
					return false;
				}
            }
            else if(mechUnitInfo.LibraryType.Contains("7AXIS_NON_SP_WRIST"))
            {
                // produce 7axis_non_sp_wrist_right or 7axis_non_sp_wrist_left
                string[] groups = vcExtAxis.GetMechUnitGroups();
                // The first group with exactly two units decides the side: if this unit is the
                // first in that group it gets _RIGHT, otherwise _LEFT.
                if (groups.Length > 0)
                {
                    foreach (string group in groups)
                    {
                        string[] units = vcExtAxis.GetMechUnitsInGroup(group);
                        
                        // this checks for 2-arm system
                        if (units.Length == 2)
                        {
                            mechUnitInfo.LibraryType += (mechUnitInfo.MechanicalUnitName[0] == units[0]) ? "_RIGHT" : "_LEFT";
                            break;
                        }
                    }
                }
            }

			//Get the correct library for each mechunit
			try
			{
				// forceSearch is true here, so the user may be asked to pick a file, and a cancel
				// arrives as CommonException.
				mechUnitInfo.LibraryName = 
					SearchForLibrary(mechUnitInfo.LibraryType, mechUnitInfo.MechanicalUnitName,
									Path.GetFileName(m_systemPath), tracklength, irbcarriedname, true);
			}
			catch (GUISupport.CommonException)
			{
				return false;
			}
			// Success means a non-empty library path; null or empty both count as failure.
			if (mechUnitInfo.LibraryName != null)
				return (mechUnitInfo.LibraryName.Length > 0);
			else
				return false;
		}

		/// <summary>
		/// Read the controllerbuilder_data:LibraryMapping/MechunitLibraryMap.xml to fill
		/// the m_mechunitToLibraryMap with the corresponding values.
		/// </summary>
		private void InitMechunitToLibraryMapping()
		{
			// A missing map file is an IOException, so Init fails and no mapping is built.
			string mapfilename = Path.Combine(GUISupport.AppConfiguration.DataDirectory,
				@"LibraryMapping\MechunitLibraryMap.xml");
			if (!File.Exists(mapfilename))
			{
				throw new IOException(ControllerResource.MAPPING_FILE_NOT_FOUND + mapfilename);
			}
			
			XmlTextReader xmlReader = new XmlTextReader(mapfilename);
			// With no resolver, no external DTDs or entities named in the map file are fetched.
			xmlReader.XmlResolver = null;
			try
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						string element = xmlReader.Name;
						switch (element)
						{
							case "Mechunit":
								string type = xmlReader.GetAttribute("type");
								string library = xmlReader.GetAttribute("library");
								// A library containing '*' is a file pattern. The part before the
								// last separator is a folder under the library directory and the
								// rest is the name mask, e.g. "Sub\x_*" searches Sub for x_*.
								if (library.Contains("*"))
                                {
                                    string libdir = GUISupport.AppConfiguration.ABBLibraryDirectory;
                                    int idx = library.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                                    if (idx != -1) {

                                        libdir = Path.Combine(libdir, library.Substring(0, idx));
                                        library = library.Substring(idx+1);
                                    }

                                    // If the folder or any matching file is missing, the entry is
                                    // still stored, with an empty library.
                                    if (!Directory.Exists(libdir))
                                        library = String.Empty;
                                    else
                                    {
                                        List<string> files = new List<string>(Directory.GetFiles(libdir, library));
                                        if (files.Count > 0)
                                        {
                                            files.Sort();
                                            // After sorting, the last match is taken, and it is a
                                            // full path rather than a relative name.
                                            library = files[files.Count - 1];
                                        }
                                        else
                                            library = String.Empty;
                                    }
                                }

								double tracklength = 0.0;
								string irbcarriedname = String.Empty;
								// Length and carried robot are optional attributes; without them
								// the entry has length 0 and no carried robot.
								if (xmlReader.MoveToAttribute("length"))
								{
									tracklength = XmlConvert.ToDouble(xmlReader.GetAttribute("length"));
								}
								if (xmlReader.MoveToAttribute("carriedirbtype"))
								{
									irbcarriedname = xmlReader.GetAttribute("carriedirbtype");
								}

								List<LibInfo> mechUnitLibraries;
								if (!m_mechunitToLibraryMap.TryGetValue(type, out mechUnitLibraries))
								{
									mechUnitLibraries = new List<LibInfo>();
									m_mechunitToLibraryMap.Add(type, mechUnitLibraries);
								}

								LibInfo li = new LibInfo();
								li.library = library;
								li.tracklength = tracklength;
								// Hidden is set by the mere presence of the attribute; its value
								// is never read.
								li.hidden = xmlReader.MoveToAttribute("hidden");
								if ((irbcarriedname != null) && (irbcarriedname.Length > 0))
								{
									li.irbcarried = irbcarriedname;
								}
								mechUnitLibraries.Add(li);

								m_mechunitToLibraryMap[type] = mechUnitLibraries;
								break;
						}
					}
				}
			}
			catch (XmlException ex)
			{
				// A malformed file is reported to the user, and the entries read before the error
				// stay in the map.
				GUISupport.Messages.MessageBoxError(ex.Message);
			}
			finally
			{
				if (xmlReader != null)
					xmlReader.Close();
			}
		}

		/// <summary>
		/// This method searches for the correct robot model in the m_mechunitToLibraryMap-dictionary
		/// and checks if the robot model is available in the current system
		/// </summary>
		/// <param name="type">Mechanical unit type</param>
		/// <param name="MechanicalUnitNames">Name of the mechanical unit(s)</param>
		/// <param name="systemname"></param>
		/// <param name="length">Length of the track</param>
		/// <param name="irbmodel">RobotType e.g IRB6400R</param>
		/// <returns>If found the path to the robot model, otherwise empty</returns>
		private string SearchForLibrary(string type, string[] MechanicalUnitNames, string systemname,
										double length, string irbmodel, bool forceSearch)
		{
			// Map keys have no task prefix, so the lookup must use the stripped type; the comparer
			// ignores case.
			type = StripPrefix(type);
			
			List<LibInfo> libraries;
			if (!m_mechunitToLibraryMap.TryGetValue(type, out libraries) || (libraries.Count == 0))
			{
				if (forceSearch)
				{
					// The type "default" is shown to the user under a readable name instead.
					if (type == "default") 
					{
						type = ControllerResource.UNDEFINED_TYPE;
					}
					string mechNames = String.Empty;
					foreach (string mechName in MechanicalUnitNames)
					{
						mechNames += ((mechNames.Length == 0) ? mechName : ", " + mechName);
					}

					GUISupport.Messages.MessageBoxInformation(
						String.Format((MechanicalUnitNames.Length == 1) ? 
										ControllerResource.LIB_NOT_DEFINED_SINGLE : 
										ControllerResource.LIB_NOT_DEFINED_MULTI, 
										type, mechNames, systemname));
					// The user picks a file directly; cancelling throws CommonException out of
					// this method.
					return UserSearchForLibrary(String.Empty, type, String.Empty);
				}
				return String.Empty;
			}

			// weed out all normally hidden libraries since we don't want to show them normally
			libraries = libraries.FindAll(delegate(LibInfo li) { return (!li.hidden); });

			string defaultdir = String.Empty;
			string dir = String.Empty;
			
			string library = String.Empty;
			if (libraries.Count == 1)
			{
				//If just one library associated with this mechunit just load it..
				LibInfo li = libraries[0];
				// When a track length and carried robot are given, the single entry is used only
				// if its carried name occurs in irbmodel and its length is within 0.1, e.g. 6.0
				// against 6.05 matches and 6.0 against 6.2 does not.
				if (length > 0 && irbmodel != null)
				{
					if (li.irbcarried != null && irbmodel.IndexOf(li.irbcarried) > -1)
					{
						if (Math.Abs(li.tracklength - length) < 0.1)
						{
							library = li.library;
						}
					}
				}
				else
				{
					library = li.library;
				}
			}
			else
			{
				// We have several libraries, build a new list that we can sort out all unneeded elements
				List<string> myLibraries = new List<string>();
				if (length > 0 && irbmodel != null)
				{
					for (int idx = 0; idx < libraries.Count; idx++)
					{
						LibInfo li = libraries[idx];
						if (li.irbcarried != null && irbmodel.IndexOf(li.irbcarried) > -1)
						{
							if (Math.Abs(li.tracklength - length) < 0.1)
							{
								myLibraries.Add(li.library);
							}
						}
					}
				}
				else
				{
					for (int idx = 0; idx < libraries.Count; idx++)
					{
						myLibraries.Add(libraries[idx].library);
					}
				}

				if (myLibraries.Count == 1)
				{
					library = myLibraries[0];
				}
				else
				{
					// With several candidates left, a choice is offered only when forceSearch is
					// set; otherwise library stays empty.
					if (forceSearch && myLibraries.Count > 0)
					{ // When the GUI is availble we can actually update the list box with all libs
						LibraryLoadDialog ldd = new LibraryLoadDialog(myLibraries, type, String.Empty, false);
						DialogResult dd_res = ldd.ShowDialog(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow);
						if (dd_res == DialogResult.OK) 
						{
							library = ldd.GetSelectedLibrary();
							if (!String.IsNullOrEmpty(library) && !myLibraries.Contains(library) &&
								!myLibraries.Contains(Path.Combine(GUISupport.AppConfiguration.ABBLibraryDirectory, library)))
							{
								LibInfo li = new LibInfo();
								li.library = library;
								li.irbcarried = String.Empty;
								li.tracklength = 0.0;
								if (length > 0)
								{
									li.tracklength = length;
								}
								if (irbmodel != null)
								{
									li.irbcarried = irbmodel;
								}
								libraries.Add(li);
							}
						}
					}
				}
			}

			// A relative library name is resolved against the library directory; a full path from
			// a wildcard entry stays as it is.
			dir = GUISupport.AppConfiguration.ABBLibraryDirectory;
			defaultdir = Path.Combine(dir, library);
			if (File.Exists(defaultdir))
			{
				return defaultdir;
			}
			else
			{
				// since we allow library pack folders inside 'libraries' we check in that folder as well.
				string libdir = Path.GetDirectoryName(defaultdir);
				// A folder holding LibraryTemplates.xml is a library pack, so the path is accepted
				// even though no file exists at it.
				string ltfile = Path.Combine(libdir, "LibraryTemplates.xml");
				if (File.Exists(ltfile))
				{
					return defaultdir;
				}
				else
				{
					// Without forceSearch a missing library gives an empty result and the user is
					// never asked.
					if (!forceSearch)
					{
						return (String.Empty);
					}
					GUISupport.Messages.MessageBoxInformation(
						String.Format(ControllerResource.LIB_NOT_FOUND, library, type));
					return UserSearchForLibrary(dir, type, library);
				}
			}
		}

		/// <summary>
		/// Prompt user for library
		/// </summary>
		/// <returns>path for library, or empty string if none was found</returns>
		private static string UserSearchForLibrary(string initpath, string type, string library)
		{
			// Throws CommonException instead of returning empty when the user cancels; callers
			// rely on this to tell a cancel apart.
			GUISupport.ShellOpenProjectDialog shellOpenFileDialog =
												new GUISupport.ShellOpenProjectDialog(GUISupport.ProjectFileTypes.Library);
			shellOpenFileDialog.MultiSelect =true;
			shellOpenFileDialog.DefaultFileName = library;
			shellOpenFileDialog.Title = ControllerResource.SELECT_LIB + type;
			DialogResult dialogResult = shellOpenFileDialog.ShowDialog(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow);
			if (dialogResult == DialogResult.OK)
			{
				return (shellOpenFileDialog.FileName);
			}
			throw new GUISupport.CommonException("Shut down VC, no lib chosen");
		}

		/// <summary>
		/// Called from the backups to see if the library in the backup
		/// file corresponds to the library in the lib-mapping file.
		/// </summary>
		/// <param name="libtype">type from the backup-file</param>
		/// <param name="libraryName">Library from the backup file</param>
		/// <returns></returns>
		public bool IsCorrectModel(string libtype, string libraryName)
		{
			libtype = StripPrefix(libtype);
			// Both the name as given and the name without a revision suffix are tried, e.g. "X_02"
			// also matches a mapped "X".
			string strippedLibraryName = StripRev(libraryName);
			List<LibInfo> robotModels;
			if (!m_mechunitToLibraryMap.TryGetValue(libtype, out robotModels))
			{
				return false;
			}
			
			foreach (LibInfo li in robotModels)
			{
				// Comparison is against the file name without folder or extension and ignores
				// case.
				string library = Path.GetFileNameWithoutExtension(li.library);
				if (String.Compare(library, libraryName, true) == 0)
				{
					return true;
				}
				if (String.Compare(library, strippedLibraryName, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called from the controller to add a model to the lib-mapping-file, then the user CANNOT save that model.
		/// </summary>
		/// <param name="libtype">type from the backup-file</param>
		/// <param name="libraryName">Library from the backup file</param>
		public void AddMechunitToLibraryMap(string libtype, string libraryName)
		{
			// The entry is stored in memory only; the map file itself is not changed.
			libtype = StripPrefix(libtype);
			LibInfo li = new LibInfo();
			li.library = libraryName;
			li.tracklength = 0;
			li.irbcarried = "";
			List<LibInfo> robotModels;
			if (!m_mechunitToLibraryMap.TryGetValue(libtype, out robotModels))
			{
				robotModels = new List<LibInfo>();
				m_mechunitToLibraryMap.Add(libtype, robotModels);
			}
			robotModels.Add(li);
			m_mechunitToLibraryMap[libtype] = robotModels;
		}

		/// <summary>
		/// Used to strip the name of the rob task from the library type.
		/// </summary>
		/// <param name="type">original type</param>
		/// <returns>stripped type</returns>
        private string StripPrefix(string type)
        {
            // Only the task prefixes ROB1_ to ROB4_ are removed, always five characters, e.g.
            // "ROB2_ABC" becomes "ABC".
            if (type.StartsWith("ROB1_", StringComparison.CurrentCultureIgnoreCase) ||
                type.StartsWith("ROB2_", StringComparison.CurrentCultureIgnoreCase) ||
                type.StartsWith("ROB3_", StringComparison.CurrentCultureIgnoreCase) ||
                type.StartsWith("ROB4_", StringComparison.CurrentCultureIgnoreCase))
            {
                return type.Substring(5);
            }
            return type;
        }

		/// <summary>
		/// Used to strip the _01-ending, since we always use the "latest"-folder.
		/// </summary>
		/// <param name="name">original Library name</param>
		/// <returns>stripped Library name</returns>
		private string StripRev(string name)
		{
			// Only the suffixes _01 to _09 are removed; "_10" or "_1" stay part of the name.
			for (int i = 1; i < 10; i++)
			{
				string end = "_0" + i;
				if (name.EndsWith(end, StringComparison.CurrentCultureIgnoreCase))
				{
					return name.Substring(0, name.Length - 3);
				}
			}
			return name;
		}
	}
}
