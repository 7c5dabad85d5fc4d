/*
 * Declares the public contract for driving devices through the controller. DAddDeviceInfo is a
 * callback that receives one device description as a string marshalled as a COM BSTR. DeviceInfo
 * carries one device's COM port, serial number and open flag. IController opens the controller,
 * opens connections that hand back a uint handle, and then takes that handle as the first argument
 * of most read, write, edit, archive, language pack and transaction calls. The calls that take no
 * handle first are the controller open, close and open-state calls, the connection openers, device
 * listing, update checks and recovery.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Collections;
using System.Runtime.InteropServices;
using errorlogging;
using constants;
using custom_exception;

namespace Controller
{
    /// <summary>
    /// Controller Callback Delegates
    /// </summary>
    internal delegate void DAddDeviceInfo([MarshalAs(UnmanagedType.BStr)] String strDeviceInfo);

    /// <summary>
    /// Container for each device (COM port, serial number and open/closed status)
    /// </summary>
    public struct DeviceInfo
    {
        /// <summary>
        /// These three fields match the COM port, serial number and open flag that
        /// CCollection.CElement keeps for each element.
        /// </summary>
        public String strCom;
        public String strSerialNo;
        public bool bIsOpen;
    }

    /// <summary>
    /// Controller Interface
    /// </summary>
    public interface IController
    {
        void OpenController();	// Open controller, allocating memory
        void CloseController();	// Close controller, freeing memory
        /// <summary>
        /// The handle is passed by ref so the callee can write the new connection's handle back
        /// into the caller's variable; the second overload also takes a serial number.
        /// </summary>
        void OpenConnection(String strCom, ref uint uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar);
        void OpenConnection(String strCom, String strSerialNo, ref uint uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar);
        void CloseConnection(uint uiHandleToDatabase);
        /// <summary>
        /// ArrayList is untyped, so callers must cast each item they read from alDeviceList.
        /// </summary>
        void ListConnectedDevices(out ArrayList alDeviceList);
        bool IsOpen();
        void Close(uint uiHandleToDatabase);
        /// <summary>
        /// Returns a bool, so a caller can test a handle before passing it to the handle-based
        /// calls below.
        /// </summary>
        bool IsValidHandleToDB(uint uiHandleToDatabase);
        /// <summary>
        /// The handle, XML string and auto-correction flag are all ref, so the callee may replace
        /// any of them.
        /// </summary>
        void ReadDevice(ref uint uiHandleToDatabase, ref String RetrievedXML, ref bool AutoCorrectionReq, CCPTags.SetProgressBar pfSetProgressBar);
        void WriteDevice(uint uiHandleToDatabase, CCPTags.SetProgressBar pfSetProgressBar, bool clone);
        void CloneDevice(uint uiHandleToDatabase, bool bCloneRadioIdentity, CCPTags.SetProgressBar pfSetProgressBar);
        void ReadArchive(ref uint uiHandleToDatabase, String strFile);
        void WriteArchive(uint uiHandleToDatabase, String strFile);
 
        /// <summary>
        /// alAddID is ref, so the callee may return a different list object than the one passed in.
        /// </summary>
        void Add(uint uiHandleToDatabase, String strTagName, ArrayList alListID, ref ArrayList alAddID);
        /// <summary>
        /// Takes the current list and list-let IDs together with a second, new pair of ID lists.
        /// </summary>
        void Delete(uint uiHandleToDatabase, String strTagName, ArrayList alListID, ArrayList alListLetID, ArrayList new_alListID, ArrayList new_alListLetID);
        void EndUpdates(uint uiHandleToDatabase);
        void GetAvail(uint uiHandleToDatabase, String strTagName, String strType, out bool blAvail);
        void RetrieveItem(uint uiHandleToDatabase, ArrayList alTagName, ArrayList alListID, ArrayList alListLetID, ref String strXMLBuffer);
        void ModifyItem(uint uiHandleToDatabase, ref String strXMLBuffer);
        /// <summary>
        /// This overload takes two ref XML buffers, one named for updates and one for checks,
        /// instead of a single buffer.
        /// </summary>
        void ModifyItem(uint uiHandleToDatabase, ref String strUpdXMLBuffer, ref String strChkXMLBuffer);
        void GetDocument(uint uiHandleToDatabase, ref String strXMLBuffer);
        void Undo(uint uiHandleToDatabase);
        void Redo(uint uiHandleToDatabase);
        /// <summary>
        /// The target device is a UInt16 code, and both the handle and the result flag are passed
        /// by ref.
        /// </summary>
        void IsPasswordRequired(ref uint uiHandleToDatabase, UInt16 usTargetDevice, ref bool bPasswordRequired);
        void ValidatePassword(uint uiHandleToDatabase, String Password, UInt16 usTargetDevice, ref bool bValidPassword);
        void RetrieveRange(uint uiHandleToDatabase, ArrayList alTagName, ArrayList alListID, ArrayList alListLetID, bool blCurrentChoiceOnly, ref String strXMLBuffer);
        void Move(uint uiHandleToDatabase, String alTagName, UInt16 usSourcealListID, UInt16 usDestinationalListID, UInt16 usSourcealListLetID, UInt16 usDestinationalListLetID);
        void PasteItem(uint uiHandleToDatabase, ref int iAddedID, ref String sXMLBuffer, String sItemType, bool bPasteOnSameArchive, bool bCut);
        void GetUndoRedoLevel(uint uiHandleToDatabase, ref UInt16 usUndo, ref UInt16 usRedo);
        void GetUpdateInfo(uint uiHandleToDatabase, ref UInt16 usUpdateType);
        void GetProductInfo(uint uiHandleToDatabase, ref String strProductName, ref String strModelNumber);
        void GetImageInfo(uint uiHandleToDatabase, String strTagName, ref String strImageInResource, ref String strImageInFile);
 
        void GetAvailLangPackInfo(uint uiHandleToDatabase, ref String sXmlBuffer);
        void ReadLangPackInfo(uint uiHandleToDatabase, ref String sXmlBuffer);
        void ChkLangPackAdding(uint uiHandleToDatabase, ref String sXmlBuffer, out bool bCanAdd);
        void AddLangPackRequest(uint uiHandleToDatabase, ref String sXmlBuffer, CCPTags.SetProgressBar pfSetProgressBar);
        void DelLangPackRequest(uint uiHandleToDatabase, ArrayList PackIDs,  CCPTags.SetProgressBar pfSetProgressBar);

		// Recover Codeplug
		void RecoverCP(uint uiHandleToDatabase, String sCPDoc);

        /// <summary>
        /// Takes the same clone flag as WriteDevice and returns a bool.
        /// </summary>
        bool CanWriteDevice(uint handleToDatabase, bool clone);
   
        String RetrieveItemValue(uint HandleToDB, string field, string ListID, string ListLetID);

        // CPG
        void GetTreeNodeAvail(uint uiHandleToDatabase, String strTagName, out bool blAvail);
        void GetMDFFdEnabled(uint uiHandleToDatabase, String strTagName, String strValueRange, out bool blEnabled);
        #region transaction block
        /// <summary>
        /// BeginTransaction and CommitTransaction are the only transaction calls this interface
        /// declares; it has no rollback member.
        /// </summary>
        void BeginTransaction(uint uiHandleToDatabase);
        void CommitTransaction(uint uiHandleToDatabase);
        #endregion

        // CPS
        void CheckUpdateInfo(String CurCPVer, String CurFWVer, String SelPack, ref bool CPUpdateReq, ref bool FWUpdateReq, ref bool AutoCorrectionReq);
        /// <summary>
        /// Takes no handle; the device is named by IP address and serial number strings, and the
        /// two update flags are passed in by value.
        /// </summary>
        void RecoverDevice(String IPAddress, String CurrentCodeplugVersion, String SelPackage,
                           String SerialNum, bool FWUpdateReq, bool CPUpdateReq, CCPTags.SetProgressBar pfSetProgressBar);

        void SendEnterFZMode(uint uiHandle);
    }
}
