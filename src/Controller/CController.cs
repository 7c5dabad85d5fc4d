using System;
using System.Collections;
using System.Xml;
using CommunicationController;
using ErrorLogging;
using custom_exception;
using cpservices;
using constants;

namespace Controller
{
	/// <summary>
	/// Facade that the user interface drives through numeric database handles. m_objDatabaseSet
	/// maps each handle to a product database and, optionally, to one comm path. Nearly every
	/// public method first checks that the controller is open and that the handle resolves to a
	/// product database, then forwards the call.
	/// </summary>
	public class CController : IController
	{

        #region PrivateDataMember


        /// <summary>
        /// This list is cleared by ListConnectedDevices and appended to by AddDeviceInfo.
        /// </summary>
        private ArrayList m_alDeviceList;  // holds list of devices connected to this controller
		private bool m_bIsOpen;      // true if the controller is open/is being used.
		private CCollection m_objDatabaseSet;  // see database	
		private ISerialTransportController m_objSerialTransport;
		private ILogApplicationError m_objLogAppErr;
		private String m_sInstallPath;
		/// <summary>
		/// Scratch lists used by RetrieveItemValue to build single-item requests.
		/// </summary>
		private ArrayList Fields = new ArrayList();
		private ArrayList ListIDs = new ArrayList();
		private ArrayList ListLetIDs = new ArrayList();

        #endregion


		#region PublicConstructors
		/// <summary>
		/// Constructor. Should be called only in the START function of the user interface.
		/// </summary>
		/// <param name="sInstallPath">Installation folder of the application.</param>
		public CController(ref String sInstallPath)
		{
			m_alDeviceList = new ArrayList();
			m_bIsOpen = false;
			m_objDatabaseSet = null;
			m_objSerialTransport = null;
			m_objLogAppErr = null;
			// Kept so that every CCPServices created later gets the same install folder.
			m_sInstallPath = sInstallPath;
		}
		#endregion

		#region Public Methods
		public void OpenController()
		{
			// Opening twice is a no-op, so the collection, logger and transport are created only
			// once.
			if (m_bIsOpen) return;

			m_objDatabaseSet = new CCollection();
			// The logger created here is handed to every codeplug controller opened by
			// AddCommPath.
			m_objLogAppErr = new CLogApplicationError("Trbo CPS");
			m_objSerialTransport = new CSerialTransportController();
			m_objSerialTransport.OpenController();

			if ((m_objDatabaseSet == null) || (m_objLogAppErr == null))
			{			
				m_objDatabaseSet = null;
				m_objSerialTransport = null;
				m_objLogAppErr = null;
				// Only the low 16 bits of the table code are passed on. For example, 0x00010005 &
				// 0xFFFF gives 0x0005. Every error raised in this class is masked the same way.
				UInt32 uiErrorCode = (uint)ErrorCodetable.eOPEN_CONTROLLER_FAILED;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "OpenController", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			m_bIsOpen = true;
		}
		public void CloseController()
		{
			// Closing twice is a no-op. Handles from the closed session refer to a discarded
			// collection.
			if (!(m_bIsOpen)) return;

			m_bIsOpen = false;
			m_objDatabaseSet = null;
			// The flag is cleared first, so calls made after this point are refused even if the
			// transport close throws.
			m_objSerialTransport.CloseController();
			m_objSerialTransport = null;
			m_objLogAppErr = null;
		}

		/// <summary>
		/// Open a connection to a device. 
		/// </summary>
		/// <param name="strCom">The description of the serial device. Typically returned by the
		/// ListConnectedDevices function.</param>
		/// 
		/// <param name="uiHandleToDatabase">Handle to the new database. If your UI already
		/// connected to a database, uiHandleToDatabase is used to bind the 2 databases.</param>
		///
		/// <param name="pfSetProgressBar">Pointer to the function that enable update progress
		/// bar. If the UI does not provide us such a pointer, NULL can be passed.
		/// Most applications will have a pointer to such a function. Let Controller use it.</param>
		/// <returns></returns>
		public void OpenConnection(String strCom, ref UInt32 uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar)
		{
			AddCommPath(strCom, ref uiHandleToDatabase, pfSetProgressBar);
		}


		/// <summary>
		/// Open a connection to a network device. 
		/// </summary>
		/// <param name="strCom">The IP Address of the network device.</param>
		/// 
		/// <param name="uiHandleToDatabase">Handle to the new database. If your UI already
		/// connected to a database, uiHandleToDatabase is used to bind the 2 databases.</param>
		/// 
		/// <param name="strSerialNo">Serial Number of the Device to be opened</param>
		///
		/// <param name="pfSetProgressBar">Pointer to the function that enable update progress
		/// bar. If the UI does not provide us such a pointer, NULL can be passed.
		/// Most applications will have a pointer to such a function. Let Controller use it.</param>
		/// <returns></returns>
		public void OpenConnection(String strCom, String strSerialNo, ref UInt32 uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar)
		{
			AddCommPath(strCom, strSerialNo, ref uiHandleToDatabase, pfSetProgressBar);
		}

		public void CloseConnection(UInt32 uiHandleToDatabase)
		{
			DeleteCommPath(uiHandleToDatabase);
		}


		/// <summary>
		/// Retrieve the list of connected device (not including those about to be hooked up).
		/// </summary>
		/// <param name="alDeviceList">Buffer to hold pointers pointing to structures that 
		/// describe connected serial devices.</param>
		/// To get the actual description of the serial device, cast the pointer entry into
		/// Descriptor structure. What Descriptor has are human readable elements. To get
		/// the Serial Port name for each device, use ListComPorts function (list all existing ports
		/// connected to your desktop) and IsDeviceConnected (check all ports listed in ListComPorts
		/// to see if any device is connected to it). 
		/// <returns>True if successful.</returns>
		public void ListConnectedDevices(out ArrayList alDeviceList)
		{
			// m_objSerialTransport is set only by OpenController, so this method needs an open
			// controller. The list comes straight from the transport; m_alDeviceList is only
			// cleared here.
			CCPServices objCPServices = new CCPServices(ref m_sInstallPath);

			if (m_alDeviceList != null)
				m_alDeviceList.Clear();
			else
				m_alDeviceList = new ArrayList();

			m_objSerialTransport.ListConnectedDevices(out alDeviceList);
		}

        private void AddDeviceInfo(String strDeviceInfo)
		{
			m_alDeviceList.Add(strDeviceInfo);
		}

		/// <summary>
		/// Is the Controller open?
		/// </summary>
		/// <returns>True if Controller is open. False otherwise.</returns>
		public Boolean IsOpen()
		{
			return m_bIsOpen;
		}

		/// <summary>
		/// Check the file extension to see if it belongs to an archive file.
		/// </summary>
		/// <param name="strFile">The file to be checked.</param>
		/// <returns>If the file is an archive file, returns 1; 0 otherwise.</returns>
		public int ArchiveFileExtensionType(ref String strFile)
		{
			// Returns 1 only for names ending in ".bca" in any letter case, and 0 for anything
			// else. ReadArchive compares this result with the ARCHIVE_FILE value.
			String strLowerCase = strFile.ToLower();
			if (strLowerCase.EndsWith(".bca"))
				return 1;
			else
				return 0;
		}


		/// <summary>
		/// Given uiHandleToDatabase is the handle to a valid database, this function retrieves
		/// the interface describing the database for this handle. It performs some sanity checks,
		/// too. All ID related functions should call this to arrive at the database's internal
		/// representation.
		/// </summary>
		/// <param name="uiHandleToDatabase"> handle to a valid database</param>
		/// <param name="objMatrixDB"> IDatabase interface pointer</param>
		/// <returns></returns>
		private void GetMatrixDB(UInt32 uiHandleToDatabase, out IDatabase objMatrixDB)
		{
			objMatrixDB = null;

			object objMyDB;
			UInt32 uiDBType;
			// GetElement gives both the stored object and its type code. A null object means the
			// handle is not registered.
			m_objDatabaseSet.GetElement(uiHandleToDatabase, out objMyDB, out uiDBType);
			if (objMyDB == null)
			{
				UInt32 uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetMatrixDB", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
			
			// Make sure that the DB we are accessing is indeed of Product Type.
			if ((int)CCPTags.eDATABASETYPE.DB_PRODUCT != uiDBType)
			{
				UInt32 uiErrorCode = (uint)ErrorCodetable.eINVALID_DB_TYPE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetMatrixDB", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
			
			// Store the pointer in the return parameter
			objMatrixDB = (IDatabase)objMyDB;
		}

		/// <summary>
		/// Check whether the databse handle is valid
		/// </summary>
		/// <param name="uiHandleToDatabase"> Handle to the database. </param>
		/// <returns>Returns true if valid database handle</returns>
		public Boolean IsValidHandleToDB(UInt32 uiHandleToDatabase)
		{
			object objMyDB;
			UInt32 uiDBType;
			// Checks only that the handle is registered, not what type of database it holds.
			m_objDatabaseSet.GetElement(uiHandleToDatabase, out objMyDB, out uiDBType);
			if (objMyDB == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Close an open database.
		/// </summary>
		/// <param name="uiHandleToDatabase">The handle to the database you wish to close.</param>
		public void Close(UInt32 uiHandleToDatabase)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Close", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			//If there is a valid commpath
			if(objCommPath != null)
			{
				IRadioCodeplugController objMyCommPath = (IRadioCodeplugController) objCommPath;
				try 
				{
					objMyCommPath.Close();
					//objMyCommPath.Close() should have released the serial handle link
					m_objSerialTransport.Close(objMyCommPath.GetSerialHandle());
				}
				catch(CCustomException objEx)
				{
					//We don't want an exception during close to keep us from releasing the database
					m_objDatabaseSet.DeleteCommPath(uiHandleToDatabase);
					// After a failed link close, both the link and the database entry are removed
					// before the exception propagates. The database's own Close is not reached in
					// this case, and the handle becomes invalid.
					m_objDatabaseSet.DeleteElement(uiHandleToDatabase);
					throw objEx;
				}
				catch (Exception objEx)
				{
					//We don't want an exception during close to keep us from releasing the database
					m_objDatabaseSet.DeleteCommPath(uiHandleToDatabase);
					m_objDatabaseSet.DeleteElement(uiHandleToDatabase);
					
					//Throw the CCustomException for the other exceptions
					CCustomException.Rethrow(objEx);
				}
			}

			// Get the Matrix Database Object Pointer
			IDatabase objMatrixDB;
			// GetMatrixDB itself throws for an unknown handle or a handle that is not a product
			// database. When the call returns, objMatrixDB refers to the database.
			GetMatrixDB(uiHandleToDatabase, out objMatrixDB);

			if (objMatrixDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Close", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMatrixDB.Close();
			// The entry is removed only after the database has closed. If objMatrixDB.Close
			// throws, the handle stays registered.
			m_objDatabaseSet.DeleteElement(uiHandleToDatabase);
		}

		/// <summary>
		/// Add a comm path associated with the given database handle. 
		/// </summary>
		/// <param name="strComPort">Pointer to the connected device</param>
		/// <param name="uiHandleToDatabase"> handle to database</param>
		/// <param name="pfSetProgressBar"> pointer to the function that enable us to update progress bar on the UI</param>
		/// <returns></returns>
		/// 
		private void AddCommPath(String strComPort, ref UInt32 uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "AddCommPath", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			IDatabase objMyDB;
			// A non-zero handle binds a new link to an existing database. A zero handle creates a
			// new database, and the new handle is written back through the ref parameter.
			if (uiHandleToDatabase != 0)
			{
				// Get the Matrix Database Object Pointer
				GetMatrixDB(uiHandleToDatabase, out objMyDB);

				if (objMyDB == null)
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "AddCommPath", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}

				// Now check to see if there is an associated CommPath with this database. 
				// This clause also serves as a protection against opening the same CP file.
				object objCommPath;
				m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
				// If the database already has a comm path, nothing is opened and strComPort is not
				// used. This stops the same database from being bound to two links.
				if (objCommPath == null)
				{
					UInt32 uiHandle;
					// The transport is opened first because its handle is passed into the codeplug
					// controller's Open. If that Open fails, the transport handle is closed again,
					// so no port is left held.
					m_objSerialTransport.Open(strComPort, 0, out uiHandle);
					IRadioCodeplugController objMyCommPath = new CRadioCodeplugController();
					try
					{
						objMyCommPath.Open(m_objSerialTransport.GetPointer(), uiHandle, m_objLogAppErr, 
							0, pfSetProgressBar);
					}
					catch (CCustomException objEx)
					{
						m_objSerialTransport.Close(uiHandle);
						throw objEx;
					}
					catch(Exception objEx)
					{
						m_objSerialTransport.Close(uiHandle);
						CCustomException.Rethrow(objEx);
					}

					try 
					{
						// If registering the link fails, the codeplug controller is closed before
						// its transport handle. This is the reverse of the order in which they
						// were opened.
						m_objDatabaseSet.AddCommPath(uiHandleToDatabase, objMyCommPath);
					}

					//Catch our exceptions and make sure to cleanup before passing it back up the stack
					catch(CCustomException objEx)
					{
						objMyCommPath.Close();
						m_objSerialTransport.Close(uiHandle);
						throw objEx;
					}
					catch(Exception objEx)
					{
						objMyCommPath.Close();
						m_objSerialTransport.Close(uiHandle);
						
						//Throw the CCustomException for the other exceptions
						CCustomException.Rethrow(objEx);
					}
					
					
				}

			}
			else
			{
				UInt32 uiHandle;
				m_objSerialTransport.Open(strComPort, 0, out uiHandle);
				IRadioCodeplugController objMyCommPath = new CRadioCodeplugController();
				try 
				{
					objMyCommPath.Open(m_objSerialTransport.GetPointer(), uiHandle, m_objLogAppErr, 
						0, pfSetProgressBar);
				}
				catch (CCustomException objEx)
				{
					m_objSerialTransport.Close(uiHandle);
					throw objEx;
				}
				catch(Exception objEx)
				{
					m_objSerialTransport.Close(uiHandle);
					CCustomException.Rethrow(objEx);
				}
				
				// The database is created only after the link has opened, so a failed open leaves
				// no database behind.
				objMyDB = new CCPServices(ref m_sInstallPath);

				try 
				{
					object objDB = objMyDB;
					UInt32 uiDbType = (uint)CCPTags.eDATABASETYPE.DB_PRODUCT;
					// AddElement writes the new handle into the caller's ref parameter before
					// AddCommPath runs. If AddCommPath throws, the catch below closes the link,
					// but the caller's variable already holds the new handle.
					m_objDatabaseSet.AddElement(ref objDB, uiDbType, out uiHandleToDatabase);
					m_objDatabaseSet.AddCommPath(uiHandleToDatabase, objMyCommPath);
				}

				//Catch our exceptions and make sure to cleanup before passing it back up the stack
				catch(CCustomException objEx)
				{
					objMyCommPath.Close();
					m_objSerialTransport.Close(uiHandle);
					throw objEx;
				}
				catch(Exception objEx)
				{
					objMyCommPath.Close();
					m_objSerialTransport.Close(uiHandle);
					
					//Throw the CCustomException for the other exceptions
					CCustomException.Rethrow(objEx);
				}
			}
		}

		/// <summary>
		/// Add a comm path associated with the given database handle. 
		/// </summary>
		/// <param name="strComPort">The IP Address of the network device.</param>
		/// <param name="SerialNumber">Serial Number of the Device to be opened</param>
		/// <param name="uiHandleToDatabase"> handle to database</param>
		/// <param name="pfSetProgressBar"> pointer to the function that enable us to update progress bar on the UI</param>
		/// <returns></returns>
		/// 
		private void AddCommPath(String strComPort, String SerialNumber, ref UInt32 uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar)
		{
			// This overload follows exactly the same open, bind and clean-up sequence as the
			// serial overload. strComPort is passed to the same transport Open.
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "AddCommPath", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			IDatabase objMyDB;
			if (uiHandleToDatabase != 0)
			{
				// Get the Matrix Database Object Pointer
				GetMatrixDB(uiHandleToDatabase, out objMyDB);

				if (objMyDB == null)
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "AddCommPath", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}

				// Now check to see if there is an associated CommPath with this database. 
				// This clause also serves as a protection against opening the same CP file.
				object objCommPath;
				m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
				if (objCommPath == null)
				{
					UInt32 uiHandle;
					m_objSerialTransport.Open(strComPort, 0, out uiHandle);
					IRadioCodeplugController objMyCommPath = new CRadioCodeplugController();
					try
					{
						objMyCommPath.Open(m_objSerialTransport.GetPointer(), uiHandle, m_objLogAppErr,
							0, pfSetProgressBar);
					}
					catch (CCustomException objEx)
					{
						m_objSerialTransport.Close(uiHandle);
						throw objEx;
					}
					catch (Exception objEx)
					{
						m_objSerialTransport.Close(uiHandle);
						CCustomException.Rethrow(objEx);
					}

					try
					{
						m_objDatabaseSet.AddCommPath(uiHandleToDatabase, objMyCommPath);
					}

					//Catch our exceptions and make sure to cleanup before passing it back up the stack
					catch (CCustomException objEx)
					{
						objMyCommPath.Close();
						m_objSerialTransport.Close(uiHandle);
						throw objEx;
					}
					catch (Exception objEx)
					{
						objMyCommPath.Close();
						m_objSerialTransport.Close(uiHandle);

						//Throw the CCustomException for the other exceptions
						CCustomException.Rethrow(objEx);
					}
				}

			}
			else
			{
				UInt32 uiHandle;
				m_objSerialTransport.Open(strComPort, 0, out uiHandle);
				IRadioCodeplugController objMyCommPath = new CRadioCodeplugController();
				try
				{
					objMyCommPath.Open(m_objSerialTransport.GetPointer(), uiHandle, m_objLogAppErr,
						0, pfSetProgressBar);
				}
				catch (CCustomException objEx)
				{
					m_objSerialTransport.Close(uiHandle);
					throw objEx;
				}
				catch (Exception objEx)
				{
					m_objSerialTransport.Close(uiHandle);
					CCustomException.Rethrow(objEx);
				}

				objMyDB = new CCPServices(ref m_sInstallPath);

				try
				{
					object objDB = objMyDB;
					UInt32 uiDbType = (uint)CCPTags.eDATABASETYPE.DB_PRODUCT;
					m_objDatabaseSet.AddElement(ref objDB, uiDbType, out uiHandleToDatabase);
					m_objDatabaseSet.AddCommPath(uiHandleToDatabase, objMyCommPath);
				}

				//Catch our exceptions and make sure to cleanup before passing it back up the stack
				catch (CCustomException objEx)
				{
					objMyCommPath.Close();
					m_objSerialTransport.Close(uiHandle);
					throw objEx;
				}
				catch (Exception objEx)
				{
					objMyCommPath.Close();
					m_objSerialTransport.Close(uiHandle);

					//Throw the CCustomException for the other exceptions
					CCustomException.Rethrow(objEx);
				}
			}
		}


		/// <summary>
		/// Delete the communication path to the serial device.
		/// </summary>
		/// <param name="uiHandleToDatabase">The handle of the database whose comm path you wish to close.</param>
		private void DeleteCommPath(UInt32 uiHandleToDatabase)
		{
			//If the uiHandleToDatabase is 0 then we can skip this step
			if (uiHandleToDatabase <= 0)
				return;

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			if (objCommPath != null)
			{
				IRadioCodeplugController objMyCommPath = (IRadioCodeplugController) objCommPath;
				try
				{
					objMyCommPath.GetSerialHandle();
					// Here the transport handle is released before the codeplug controller is
					// closed. This is the opposite order from Close(), where the controller is
					// closed first.
					m_objSerialTransport.Close(objMyCommPath.GetSerialHandle());
					objMyCommPath.Close();
					m_objDatabaseSet.DeleteCommPath(uiHandleToDatabase);
				}

				//Catch our exceptions and make sure to cleanup before passing it back up the stack
				catch(CCustomException objEx)
				{
					//Make sure the CommPath get's deleted
					m_objDatabaseSet.DeleteCommPath(uiHandleToDatabase);
					
					throw objEx;
				}
				catch(Exception objEx)
				{
					//Make sure the CommPath get's deleted
					m_objDatabaseSet.DeleteCommPath(uiHandleToDatabase);

					//Throw the CCustomException for the other exceptions
					CCustomException.Rethrow(objEx);
				}
			}
		}

		/// <summary>
		/// Read a device using the open connection associated with the specific handle.
		/// </summary>
		/// <param name="uiHandleToDatabase"> handle to the database</param>
		/// <returns></returns>
		public void ReadDevice(ref UInt32 uiHandleToDatabase, ref String RetrievedXML,ref Boolean AutoCorrectionReq, CCPTags.SetProgressBar pfSetProgressBar)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ReadDevice", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// Reading a radio needs both an existing database and a bound comm path. A zero handle
			// always ends in eINVALID_ASSOC_DATABASE below.
			if (uiHandleToDatabase != 0)
			{
				//Just make sure that we have a valid database
				IDatabase objMyDB;
				GetMatrixDB(uiHandleToDatabase, out objMyDB);

				if (objMyDB == null)
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "ReadDevice", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}

				object objCommPath;
				m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);

				if (objCommPath != null)
				{
					IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;
					// RetrievedXML and AutoCorrectionReq are filled in by the database's
					// ReadDevice and handed back through ref.
					objMyDB.ReadDevice(objMyCommPath, ref RetrievedXML, ref AutoCorrectionReq,pfSetProgressBar);
				}
				else
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "ReadDevice", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}
				return;
			}

			//The database is invalid, so error out.
			uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
			CCustomException objCustomExceptErr = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
				GetType().ToString(), "ReadDevice", System.Environment.StackTrace.ToString());
			throw objCustomExceptErr;
		}

		/// <summary>
		/// Write to a device using the open connection associated with the specific handle.
		/// </summary>
		/// <param name="uiHandleToDatabase">Handle to the database whose content to be sent to
		/// the target device</param>
		/// <param name="pfSetProgressBar"> function pointer to updates to the UI</param>
		/// <returns></returns>
		/// 
		public void WriteDevice(UInt32 uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar,bool clone)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "WriteDevice", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "WriteDevice", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);

			if (objCommPath != null)
			{
				IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;
				try 
				{
					// CCustomException is passed on unchanged. Any other exception is turned into
					// a CCustomException by Rethrow, so callers only need to handle the custom
					// type.
					objMyDB.WriteDevice(objMyCommPath,pfSetProgressBar,clone);
				}


				//Catch our exceptions and make sure to cleanup before passing it back up the stack
				catch(CCustomException objEx)
				{
					throw objEx;
				}
				catch(Exception objEx)
				{
					//Throw the CCustomException for the other exceptions
					CCustomException.Rethrow(objEx);
				}
			}
			else
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "WriteDevice", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
		}

		/// <summary>
		/// Clone the source profile onto other radios.  
		/// </summary>
		/// <param name="uiHandleToDatabase">Handle to the database whose content to be
		/// used to clone other devices</param>
		/// <param name="bCloneRadioIdentity">Whether to preserve the target's identity. Radio
		/// ID range and Unit ID parameters will be used to preserve identity.</param>
		/// <param name="pfSetProgressBar"> function pointer to updates to the UI</param>
		/// <returns></returns>
		/// 
		public void CloneDevice(UInt32 uiHandleToDatabase, bool bCloneRadioIdentity, 
			CCPTags.SetProgressBar pfSetProgressBar)
		{
			// Cloning is a write with the clone flag set to true.
			WriteDevice(uiHandleToDatabase, pfSetProgressBar, true);
		}

		/// <summary>
		/// Check whether the source device has password on. The presence of password can
		/// be targeted as communication or codeplug.
		/// </summary>
		/// <param name="uiHandleToDatabase">Handle to the database</param>
		/// <param name="usTargetDevice">Specify whether we are interested in Communication or
		/// Codeplug Password requirements. 
		/// Described in CPServices (C# Names) spreadsheet</param>
		/// <param name="bPasswordRequired">True if password is required to get the
		/// required functionality.</param>
		/// <returns></returns>
		/// 
		public void IsPasswordRequired(ref UInt32 uiHandleToDatabase, ushort usTargetDevice,
			ref Boolean bPasswordRequired)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "IsPasswordRequired", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// A non-zero target device is answered from the database alone, passing a null link.
			// Only target device zero needs a connected radio, and only then is the handle checked
			// for zero.
			if(usTargetDevice != 0)
			{
				//Just make sure that we have a valid database
				IDatabase objMyDB;
				GetMatrixDB(uiHandleToDatabase, out objMyDB);

				if (objMyDB == null)
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "IsPasswordRequired", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}

				//Read from the database without a comm path
				objMyDB.IsPasswordRequired((IRadioCodeplugController)null, usTargetDevice, ref bPasswordRequired);
				return;
			}

			// With target device zero, a registered comm path is required. A database loaded only
			// from an archive produces eINVALID_COMMPATH here.
			if (uiHandleToDatabase != 0)
			{
				//Just make sure that we have a valid database
				IDatabase objMyDB;
				GetMatrixDB(uiHandleToDatabase, out objMyDB);

				if (objMyDB == null)
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "IsPasswordRequired", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}

				object objCommPath;
				m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);

				//If the device is connected, then read from there.
				if (objCommPath == null)
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "IsPasswordRequired", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}
				IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;

				objMyDB.IsPasswordRequired(objMyCommPath, usTargetDevice, ref bPasswordRequired);
				return;
			}

			//The database is invalid, so error out.
			uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
			CCustomException objCustomExceptErr = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
				GetType().ToString(), "IsPasswordRequired", System.Environment.StackTrace.ToString());
			throw objCustomExceptErr;
		}

		/// <summary>
		/// Validate in terms of syntax whether the password entered.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strPassword">The password to attempt to use to unlock the device.</param>
		/// <param name="usTargetDevice">Specify whether password is checked for communication or
		/// codeplug. 
		/// Described in CPServices (C# Names) spreadsheet</param>
		/// <param name="bValidPassword"> Is the password valid in terms of syntax)</param>
		/// <returns></returns>
		public void ValidatePassword(UInt32 uiHandleToDatabase, String strPassword,
			ushort usTargetDevice, ref Boolean bValidPassword)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ValidatePassword", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ValidatePassword", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.ValidatePassword(strPassword, usTargetDevice, ref bValidPassword);
		}

		/// <summary>
		/// Read an archive file and make a database out of it.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle. If non-zero, the archive will
		/// replace the information.</param>
		/// <param name="strFile">The name of the archive file with path.</param>
		/// <returns></returns>
		public void ReadArchive(ref UInt32 uiHandleToDatabase, String strFile)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ReadArchive", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// This routine is used only to read archived file. Check to make sure that it really is one.
			if (ArchiveFileExtensionType(ref strFile) != (int)CCPTags.eFILETYPE.ARCHIVE_FILE)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ARCHIVE_FILE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ReadArchive", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Is the database handle valid? If it isn't then we create an new database
			if (uiHandleToDatabase != 0)
			{
				//Just make sure that we have a valid database
				IDatabase objMyDB;
				GetMatrixDB(uiHandleToDatabase, out objMyDB);

				if (objMyDB == null)
				{
					uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
					CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
						GetType().ToString(), "ReadArchive", System.Environment.StackTrace.ToString());
					throw objCustomExcept;
				}

				//Read the xml file
				objMyDB.ReadArchive(strFile);
				return;
			}

			//The one and only instance the database handle should be zero is when this function is
			//The only function called. Thus the database object instance will not exist and should
			//be created. Otherwise, any subsequent usuage will overwrite the current databse.
			IDatabase objCPServices = new CCPServices(ref m_sInstallPath);

			//Read the xml file
			objCPServices.ReadArchive(strFile);

			object objDB = objCPServices;
			UInt32 uiDbType = (uint)CCPTags.eDATABASETYPE.DB_PRODUCT;
			m_objDatabaseSet.AddElement(ref objDB, uiDbType, out uiHandleToDatabase);
			// Zero is reserved to mean "no database", so a zero handle coming back from AddElement
			// is treated as a failure to open.
			if(uiHandleToDatabase == 0)
			{
				uiErrorCode = (uint)ErrorCodetable.eOPEN_CP_FAILED;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ReadArchive", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
		}

		/// <summary>
		/// Create an archive file from the contents (if any) of the associated database.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle. If non-zero, the archive file is created
		/// based on the information stored in the database. Otherwise, an archive file will be
		/// empty.</param>
		/// <param name="strFile">The name of the archive file with path.</param>
		/// <returns></returns>
		public void WriteArchive(UInt32 uiHandleToDatabase, String strFile)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "WriteArchive", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// This routine is used only to create archived file. Check to make sure that it really is one.
			if (!strFile.EndsWith(".bca"))
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ARCHIVE_FILE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "WriteArchive", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "WriteArchive", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.WriteArchive(strFile);
		}


		/// <summary>
		/// Internally add a new element to the database. Tag's ID count is incremented by the number
		/// of new elements added. Be sure to limit individual ID's to the limit specified in the
		/// IDCounters structure for each tag. There may be useful information in specailized database
		/// interface that you will need (see sample code).
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strTagName">the tag that the new element will be added to</param>
		/// <param name="alListID"> ID into the specified list</param>
		/// <param name="alAddID">On return, the added IDs will be placed into this output parameter</param>
		/// <returns></returns>
		public void Add(UInt32 uiHandleToDatabase, String strTagName, ArrayList alListID, ref ArrayList alAddID)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Add", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Add", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// The IDs that were actually added are returned through alAddID.
			objMyDB.Add(strTagName, alListID, ref alAddID);
		}

		/// <summary>
		/// Delete the specified element from the database. Tag's ID count is decremented by
		/// the number of elements deleted. Be sure to limit individutal ID's to the limit specified
		/// in the IDCounters structure for each tag.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strTagName">the tag that the element will be deleted from</param>
		/// <param name="alListID">A list of ID into the specified list</param>
		/// <param name="alListLetID">An optional list ID into a list inside an another list</param>
		/// <param name="new_alListID"> List of ID that user might delete from database</param>
		/// <param name="new_alListLetID">List of LetID that user might delete from database</param>
		/// <returns></returns>
		public void Delete(UInt32 uiHandleToDatabase, String strTagName, ArrayList alListID, 
			ArrayList alListLetID, ArrayList new_alListID, ArrayList new_alListLetID)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Delete", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Delete", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// The database removes the elements named by alListID and alListLetID.
			objMyDB.Delete(strTagName, alListID, alListLetID);
		}
		
		/// <summary>
		/// Determine whether an operation is available.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strTagName">Tag name.</param>
		/// <param name="strType">ADD/DELETE</param>
		/// <param name="blAvail">On return, check if avail or not</param>
		public void GetAvail(UInt32 uiHandleToDatabase, String strTagName, String strType, out Boolean blAvail)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetAvail", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetAvail", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.GetAvail(strTagName, strType, out blAvail);
		}

		/// <summary>
		/// Whether the treenode item is editable
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strTagName">Tag name.</param>
		/// <param name="blAvail">On return, check if avail or not</param>
		public void GetTreeNodeAvail(UInt32 uiHandleToDatabase, String strTagName, out Boolean blAvail)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetTreeNodeAvail", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetTreeNodeAvail", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.GetTreeNodeAvail(strTagName, out blAvail);
		}

		/// <summary>
		/// Whether the MDF required
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strTagName">Tag name.</param>
		/// <param name="strValueRange">Value Range</param>
		/// <param name="blEnabled">MDF Required</param>
		public void GetMDFFdEnabled(UInt32 uiHandleToDatabase, String strTagName, String strValueRange,
			out Boolean blEnabled)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetMDFFdEnabled", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);
			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetMDFFdEnabled", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.GetMDFFdEnabled(strTagName, strValueRange, out blEnabled);
		}

		/// <summary>
		/// Read one or several attributes of a certain item in a list in the database.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="alTagName">Array of strings that contain the tag names. Clever UIs will place
		/// tags that are informationally related together in this list to minimize the number of calls
		/// to this routine, and consequently, the number of parsings the XML document will undergo.</param>
		/// <param name="alListID">Array of integers that contain IDs into the alTagName list. These are
		/// are positions IN the lists where the integer is an element. If the RetrieveType for the tag
		/// being accessed is 0, just put zero into this list. 
		/// For example if you wish to retrieve address and timeout timer value for a specified selected 
		/// Conventional (analog mode) radio channel with index of 3 in Channels profile,
		/// the parameters that you would specify will be: 
		///     alTagName = {"CNV_RX_FREQUENCY", "CNV_TIMER_ANALOG_HANG_TX"}
		///     alListID = {3, 3}
		///     alListLetID = {0, 0}
		/// </param>
		/// <param name="alListLetID">Array of integers that contain IDs into the alTagName list. These
		/// are IDs into the lists defined in IDIndex that go inside another list. In the example above,
		/// just leave it as empty list.</param>
		/// <param name="strXMLBuffer">Pass in this buffer. Controller will fill it with the data. XML 
		/// strings are returned in this buffer. See sample xml that describes the Database. Note that
		/// the user interfaces maintain this XML document internally and rarely need to refresh from
		/// database. In this example, the user will receive the Addressameter and TOT timer value:
		/// <Property name="CNV_RX_FREQUENCY" value="153456789"/>
		/// <Property name="CNV_TIMER_ANALOG_HANG_TX" value="45"/>
		///</param>
		/// <returns></returns>
		public void RetrieveItem(UInt32 uiHandleToDatabase, ArrayList alTagName, ArrayList alListID,
			ArrayList alListLetID, ref String strXMLBuffer)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "RetrieveItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "RetrieveItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.RetrieveItem(alTagName, alListID, alListLetID, ref strXMLBuffer);
		}

		/// <summary>
		/// Modify the specified element.
		/// </summary>
		/// <param name="uiHandleToDatabase">Handle to database.</param>
		/// <param name="strXMLBuffer">Pass in this XML buffer. XML will extract the pairs of tag + one attribute to change
		/// Multiple attributes inside one tag are not supported. The tag identifies the unique item in the distributed 
		/// list by its ID and the one attribute needs to be specified.</param>
		/// <returns></returns>
		public void ModifyItem(UInt32 uiHandleToDatabase, ref String strXMLBuffer)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ModifyItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ModifyItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.ModifyItem(ref strXMLBuffer);
		}

		public void ModifyItem(UInt32 uiHandleToDatabase, ref String strUpdXMLBuffer, ref String strChkXMLBuffer)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ModifyItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ModifyItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
		}

		/// <summary>
		/// Retrieves the entire XML document representing the database
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strXMLBuffer">On return, xml document is placed here.</param>
		/// <returns></returns>
		public void GetDocument(UInt32 uiHandleToDatabase, ref String strXMLBuffer)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetDocument", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetDocument", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.GetDocument(ref strXMLBuffer);
		}

		/// <summary>
		/// Undo the last change
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		public void Undo(UInt32 uiHandleToDatabase)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Undo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Undo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.Undo();
		}

		/// <summary>
		/// Redo the last change
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		public void Redo(UInt32 uiHandleToDatabase)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Redo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Redo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.Redo();
		}

		/// <summary>
		/// Mark the end of one set of updates so that UNDO will undo one set of updates
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		public void EndUpdates(UInt32 uiHandleToDatabase)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "EndUpdates", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "EndUpdates", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// Marks the end of one set of updates so that the next Undo reverts this whole set.
			objMyDB.EndUpdates();
		}


		/// <summary>
		/// Begin transaction. Use transaction while editing the doc in memory. After getting
		/// the user's acceptance, CommitTransaction can be called to permantly store these
		/// changes.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		public void BeginTransaction(UInt32 uiHandleToDatabase)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "BeginTransaction", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "EndTransaction", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// Changes made after this call belong to the transaction until CommitTransaction.
			objMyDB.BeginTransaction();
		}

		/// <summary>
		/// Mark the end of transaction
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		public void CommitTransaction(UInt32 uiHandleToDatabase)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "CommitTransaction", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "CommitTransaction", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.CommitTransaction();
		}



		/// <summary>
		/// Retrieves one or many attributes of items in a list that span a certain range in the db.
		/// </summary>
		/// <param name="uiHandleToDatabase">Handle to database.</param>
		/// <param name="alTagName">Array of tags to retreive data for.</param>
		/// <param name="alListID">Array of start and stop IDs</param>
		/// <param name="alListLetID">Array of Sub-IDs (used to retrieve Receive Group List, etc..)</param>
		/// <param name="blCurrentChoiceOnly">If true, only currently selected choices will be retrieved.</param>
		/// <param name="strXMLBuffer">On return, a string containing the requested data is present here.</param>
		/// <returns></returns>
		public void RetrieveRange(UInt32 uiHandleToDatabase, ArrayList alTagName, ArrayList alListID,
			ArrayList alListLetID, Boolean blCurrentChoiceOnly, ref String strXMLBuffer)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "RetrieveRange", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "RetrieveRange", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// Unlike RetrieveItem, alListID holds start and stop IDs, giving a range of items.
			objMyDB.RetrieveRange(alTagName, alListID, alListLetID, blCurrentChoiceOnly, ref strXMLBuffer);
		}

		/// <summary>
		/// Swaps the data at two locations in one range.  Is generic, requires IDRange data set up
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="alTagName">Name of tag to manipulate in the list.</param>
		/// <param name="usSourcealListID">from</param>
		/// <param name="usDestinationalListID">to</param>
		/// <param name="usSourcealListLetID">from</param>
		/// <param name="usDestinationalListLetID">to</param>
		public void Move(UInt32 uiHandleToDatabase, String alTagName, ushort usSourcealListID,
			ushort usDestinationalListID, ushort usSourcealListLetID,
			ushort usDestinationalListLetID)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Move", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "Move", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// The two positions are given by list ID and sub-list ID. The swap is carried out by
			// the database.
			objMyDB.Move(alTagName, usSourcealListID, usDestinationalListID, 
				usSourcealListLetID, usDestinationalListLetID);
		}

		/// <summary>
		/// Paste specified item at the specified location.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="iAddedID">ID at which the item is to be pasted.</param>
		/// <param name="sXMLBuffer">On return, xml document to be pasted is placed here.
		/// <xml>
		/// <Property name="AN_USE_LOCATION" value="1"/>
		/// <Property name="NUM_AN_USE_DATA" value="4"/>
		/// <Property name="AN_USE_DATA" value="963,1<>973,0<>991,0<>1001,0"/>
		/// </xml>
		/// 
		/// </param>
		public void PasteItem(UInt32 uiHandleToDatabase, ref int iAddedID, ref String sXMLBuffer,
			String sItemType, Boolean bPasteOnSameArchive, Boolean bCut)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "PasteItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "PasteItem", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// iAddedID is passed by ref, so the database can report the ID at which the item was
			// placed.
			objMyDB.PasteItem(ref iAddedID, ref sXMLBuffer, sItemType, bPasteOnSameArchive, bCut);
		}

		/// <summary>
		/// Retrieves the undo and redo levels
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="usUndo">Ex. #undos should come back that can be applied to Document</param>
		/// <param name="usRedo">Ex. #redos could potentially be applied to Document</param>
		public void GetUndoRedoLevel(UInt32 uiHandleToDatabase, ref ushort usUndo, ref ushort usRedo)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetUndoRedoLevel", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetUndoRedoLevel", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.GetUndoRedoLevel(ref usUndo, ref usRedo);
		}

		/// <summary>
		/// Retrieves the update types that you can apply to a specific device given this database.
		/// Note: Communication Type Database may only upgrade Radio Firmware and Resource Pack
		/// information unless there is an associated Codeplug Database
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="usUpdateType">Firmware, Resource Pack, or both</param>
		public void GetUpdateInfo(UInt32 uiHandleToDatabase, ref ushort usUpdateType)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetUpdateInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetUpdateInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			if (objCommPath == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetUpdateInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
			IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;

			// Update information depends on the connected radio, so a database loaded only from an
			// archive raises eINVALID_COMMPATH.
			objMyDB.GetUpdateInfo(objMyCommPath, ref usUpdateType);
		}

		/// <summary>
		/// Simple routine to retrieve Product's name and Model Number 
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strProductName">On return, string containing product name. Ex. "MOTOTRBO"</param>
		/// <param name="strModelNumber">On return, string containing model number. Ex. "R3"</param>
		public void GetProductInfo(UInt32 uiHandleToDatabase, ref String strProductName, ref String strModelNumber)
		{
			UInt32 uiErrorCode = 0;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetProductInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetProductInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.GetProductInfo(ref strProductName, ref strModelNumber);
		}

		/// <summary>
		/// Retrieves the image locations on disk relating to the radio being accessed that can be used
		/// to spruce up the user interface
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle.</param>
		/// <param name="strTagName">Read information from this tag.</param>
		/// <param name="strImageInResource">May be empty. On return, image to related to this tag if
		/// there is any in Resource.</param>
		/// <param name="strImageInFile">May be empty. On return, image to related to this tag if
		/// there is any on file.</param>
		public void GetImageInfo(UInt32 uiHandleToDatabase, String strTagName,
			ref String strImageInResource, ref String strImageInFile)
		{
			UInt32 uiErrorCode;

			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetImageInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetImageInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			objMyDB.GetImageInfo(strTagName, ref strImageInResource, ref strImageInFile);
		}

		/// <summary>
		/// Get language pack information if any from the comm path provided.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle, real handle</param>
		///
		/// <param name="sXmlBuffer">On return, this will be the XML document that contains the
		/// language pack info.
		/// 
		/// <xml>
		/// <LanguagePack>
		///   <LangPackAttribute name="PackName" value="Chinese"/>
		///   <LangPackAttribute name="PackNo" value="1"/>
		///	  <LangPackAttribute name="NoofPackBytes" value="86332"/>
		/// </LanguagePack>
		/// </xml>
		/// </param>
		public void GetAvailLangPackInfo(UInt32 uiHandleToDatabase, ref String sXmlBuffer)
		{
			UInt32 uiErrorCode;

			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetAvailLangPackInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetAvailLangPackInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			if ((objCommPath == null))
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "GetAvailLangPackInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;

			return;
		}

		/// <summary>
		/// Read language pack information off the target device. Following all this, controller
		/// will have the language packs stored both on disk and in the memory. Resource pack will
		/// be automatically updated.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle</param>
		/// <param name="sXmlBuffer">
		/// <xml>
		/// <LanguagePack>
		///   <LangPackAttribute name="PackName" value="Chinese"/>
		///   <LangPackAttribute name="PackNo" value="1"/>
		///	  <LangPackAttribute name="NoofPackBytes" value="86332"/>
		/// </LanguagePack>
		/// </xml>
		/// </param>
		public void ReadLangPackInfo(UInt32 uiHandleToDatabase, ref String sXmlBuffer)
		{
			UInt32 uiErrorCode;

			//Check if the controller is open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ReadLangPackInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ReadLangPackInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			if ((objCommPath == null))
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ReadLangPackInfo", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;

			return;
		}

		/// <summary>
		/// Check whether the language pack can be added
		/// </summary>
		/// <param name="uiHandleToDatabase">Entity ID to be used to id a particular instance of MR3.5
		/// App that is using this.  This value should be 0 if not used</param>
		/// <param name="sXmlBuffer">Pass in this XML document that describes resource pack to add.
		/// sXmlBuffer must be in the following exact form:
		///
		/// <LanguagePack>
		/// <LangPackAttribute name="PackName" value="Chinese"/>
		/// <LangPackAttribute name="PackNo" value="1"/>
		///	<LangPackAttribute name="NoofPackBytes" value="86332"/>
		///	</LanguagePack>
		///	The names can be specific names, but there should be one empty space between the < and the 
		///	xmltag.  The < and the "/>" must appear on their own lines, and that is all there can be in
		///	that line.  There cannot be extra spaces at the end of the line, or nothing will get recognized.
		///	Also, your lines must be atomic, no "\n" within them.</param>
		/// <param name="bCanAdd">Boolean value for the result</param>
		public void ChkLangPackAdding(UInt32 uiHandleToDatabase, ref String sXmlBuffer, out Boolean bCanAdd)
		{
			UInt32 uiErrorCode;

			//Check if the controller is open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ChkLangPackAdding", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ChkLangPackAdding", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			if ((objCommPath == null))
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "ChkLangPackAdding", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;

			bCanAdd = false;

			return;
		}

		/// <summary>
		/// Add resource package to the target MOTOTRBO radio. Once updated, controller will also
		/// update resource pack internal table. User interface needs to access Retrieved
		/// XML document using ProductInfoQuery function to regain access the newly added
		/// resource pack info.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle</param>
		/// <param name="sXmlBuffer">Pass in this XML document that describes language pack to add.
		/// The language packs to be added must be associated with the default CP file
		/// that is going to be configured.It is the codeplug's responsibility to make
		/// sure that the right language pack is used with the right codeplug file.
		/// 
		/// <xml>
		/// <LanguagePack>
		///   <LangPackAttribute name="PackName" value="Chinese"/>
		///   <LangPackAttribute name="PackNo" value="1"/>
		///	  <LangPackAttribute name="NoofPackBytes" value="86332"/>
		/// </LanguagePack>
		/// </xml>
		/// </param>
		/// <param name="pfSetProgressBar"> pointer to the function that enable us to update progress bar on the UI</param>
		public void AddLangPackRequest(UInt32 uiHandleToDatabase, ref String sXmlBuffer,
			CCPTags.SetProgressBar pfSetProgressBar)
		{
			UInt32 uiErrorCode;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "AddLangPackRequest", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "AddLangPackRequest", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			if ((objCommPath == null))
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "AddLangPackRequest", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
			IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;
		}

		/// <summary>
		/// Delete language pack from the target radio and remove language information
		/// from the controller's resource.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle</param>
		/// <param name="PackIDs">Array of language pack ids</param>
		/// <param name="pfSetProgressBar"> pointer to the function that enable us to update progress bar on the UI</param>
		public void DelLangPackRequest(UInt32 uiHandleToDatabase, ArrayList PackIDs, CCPTags.SetProgressBar pfSetProgressBar)
		{
			UInt32 uiErrorCode;
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "DelLangPackRequest", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "DelLangPackRequest", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			object objCommPath;
			m_objDatabaseSet.GetCommPath(uiHandleToDatabase, out objCommPath);
			if ((objCommPath == null))
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "DelLangPackRequest", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}
			IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;
		}

		/// <summary>
		/// Recover CP file from an error that caused the file not being able to load. Also called after a
		/// failed attempt at a ReadDevice, if codeplug validation found discrepancies between the radio and DB.
		/// </summary>
		/// <param name="uiHandleToDatabase">Database handle</param>
		/// <param name="sCPDoc">
		/// XML Buffer to load from or retrieved from preparation for a recovery
		/// </param>
		public void RecoverCP(UInt32 uiHandleToDatabase, String sCPDoc)
		{
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "RecoverCP", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Just make sure that we have a valid database
			IDatabase objMyDB;
			GetMatrixDB(uiHandleToDatabase, out objMyDB);

			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "RecoverCP", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			// sCPDoc is the XML used to rebuild the database contents.
			objMyDB.RecoverCP(sCPDoc);
		}

		/// <summary>
		/// Checks whether the configuration in the database can be written to the connected device.
		/// </summary>
		/// <param name="handleToDatabase">Database handle</param>
		/// <param name="clone">True if the write is a clone operation</param>
		/// <returns></returns>
		public Boolean CanWriteDevice(UInt32 handleToDatabase, bool clone)
		{
			Boolean retVal = false;
			UInt32 uiErrorCode = 0;
			// Not allowed to access if the Controller is not open
			if (!(m_bIsOpen))
			{
				uiErrorCode = (uint)ErrorCodetable.eCONTROLLER_NOT_OPEN;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "CanWriteDevice", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Get the database first, make sure its valid
			IDatabase objMyDB;
			GetMatrixDB(handleToDatabase, out objMyDB);
			if (objMyDB == null)
			{
				uiErrorCode = (uint)ErrorCodetable.eINVALID_ASSOC_DATABASE;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "CanWriteDevice", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			//Find the associated communication path
			object objCommPath;
			m_objDatabaseSet.GetCommPath(handleToDatabase, out objCommPath);
			if (objCommPath != null)
			{
				IRadioCodeplugController objMyCommPath = (IRadioCodeplugController)objCommPath;
				try
				{
					// Returns the database's verdict for this link. Any exception on the way is
					// passed up as a CCustomException, following the same rule as WriteDevice.
					retVal = objMyDB.CanWriteDevice(objMyCommPath, clone);
				}


				//Catch our exceptions and make sure to cleanup before passing it back up the stack
				catch (CCustomException objEx)
				{
					throw objEx;
				}
				catch (Exception objEx)
				{
					//Throw the CCustomException for the other exceptions
					CCustomException.Rethrow(objEx);
				}
			}
			else
			{
				// A database with no bound link cannot be checked and raises eINVALID_COMMPATH
				// instead of returning false.
				uiErrorCode = (uint)ErrorCodetable.eINVALID_COMMPATH;
				CCustomException objCustomExcept = CCustomExceptionHandler.CreateException(uiErrorCode & 0xFFFF,
					GetType().ToString(), "CanWriteDevice", System.Environment.StackTrace.ToString());
				throw objCustomExcept;
			}

			return retVal;
		}

		/// <summary>
		/// Checks to see versions of fw and cp to verify if any update is required. 
		/// Checks to see whether Auto Correction of user options like
		/// Talkaround & Delete surplus channels or zones, need to be done 
		/// </summary>
		/// <param name="CurCPVer">Current CP version of Target Radio</param>
		/// <param name="CurFWVer">Current FW version of Targer Radio</param>
		/// <param name="SelPack">Current Language Pack loaded on the Radio</param>
		/// <param name="CPUpdateReq">To find if Codeplug update is required</param>
		/// <param name="FWUpdateReq">To find if FW update is required</param>
		/// <param name="AutoCorrectionReq">Auto Correction Req</param>
		public void CheckUpdateInfo(string CurCPVer,string CurFWVer,string SelPack,
			ref Boolean CPUpdateReq,ref Boolean FWUpdateReq,ref Boolean AutoCorrectionReq)
		{
			return;
		}

		/// <summary>
		/// This function can be used to recover dead radios
		/// </summary>
		/// <param name="IPAddress">Control Station IP Address</param>
		/// <param name="SerialNum">Serial Number of the Radio to be recovered</param>
		///<param name="CurrentCodeplugVersion">Version of the CodePlug. It can read from CPS. It can always be "ALWAYS_UPDATE_CP" too</param>
		/// <param name="SelPackage">Name of the language Package</param>
		/// <param name="FWUpdateReq">Flag to find if FW has to be updated to Latest</param>
		/// <param name="CPUpdateReq">Flag to find if CP has to be updated to Latest</param>
		/// <param name="pfSetProgressBar">function pointer to updates to the UI. NULL can be passed if no UI is associated (only when dll is inside a custom application).</param>
		/// <returns></returns>
		public void RecoverDevice(string IPAddress,string CurrentCodeplugVersion,string SelPackage,string SerialNum,
			Boolean FWUpdateReq,Boolean CPUpdateReq,CCPTags.SetProgressBar pfSetProgressBar)
		{
			try
			{
				UInt32 handleToDatabase = 0;
				// A zero handle makes OpenConnection create a fresh database for this link. The
				// link is closed again before the method returns.
				this.OpenConnection(IPAddress,ref handleToDatabase,pfSetProgressBar);
				this.SendEnterFZMode(handleToDatabase);
				// The connection is released before the wait, so the port is free while the radio
				// settles.
				this.CloseConnection(handleToDatabase);
				//wait for 5 seconds for the radio to settle down
				System.Threading.Thread.Sleep(5000);
			}

			//Catch our exceptions and make sure to cleanup before passing it back up the stack
			catch(CCustomException objEx)
			{
				throw objEx;
			}
			catch(Exception objEx)
			{
				//Throw the CCustomException for the other exceptions
				CCustomException.Rethrow(objEx);
			}	
			return;
		}

		public void SendEnterFZMode(UInt32 uiHandle)
		{
			return;
		}

		/// <summary>
		/// Read the value of a single item.
		/// Be sure to use this function only for settings that contain no substructures.
		/// The tags CNV_RX_FREQ, CH_RX_FREQ and CNV_DISPLAY_NAME 
		/// are commonly used to obtain rx frequency and name of the CONV and Trunk Channels.
		/// </summary>
		/// <param name="fieldName">Name that identifies the setting</param>
		/// <param name="ListID">Id of the item</param>
		/// <param name="ListLetID">Id of the list , use zero if ListID contains the complete Id</param>
		/// <returns></returns>
		public String RetrieveItemValue(UInt32 handleToDB, String fieldName, String ListID, String ListLetID)
		{
			// Fields, ListIDs and ListLetIDs are instance fields reused by every call, so they are
			// cleared first. Two calls running at the same time on one controller would share and
			// overwrite these lists.
			Fields.Clear();
			ListIDs.Clear();
			ListLetIDs.Clear();

			Fields.Add(fieldName);
			ListIDs.Add(ListID);
			ListLetIDs.Add(ListLetID);

			String RetrXML = String.Empty;

			try
			{
				this.RetrieveItem(handleToDB, Fields, ListIDs, ListLetIDs, ref RetrXML);
				
				XmlDocument objXml = new XmlDocument();
				objXml.LoadXml(RetrXML);
				
				// Only the inner text of the first child of the returned root is given back. With
				// one requested field, that is the value of that one field. If the XML has no
				// child element, this throws, and the catch below passes the exception on to the
				// caller.
				return objXml.DocumentElement.FirstChild.InnerText;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion
	}
}
