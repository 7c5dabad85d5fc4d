using System;
using errorlogging;
namespace Controller
{
	// summary:
    // Collection class
	// Controller maintains a collection of database object pointers, acting as the actual database.
	// Each time a device is opened, the database is instantiated and a pointer to the database object is 
	// and passed back to the caller.  The handle to the database is "handle" ID which is unsigned long  type.
	// When subsequent calls are made to the controller to communicate with the device, a valid "handle" must be specified
	// as the first parameter of each function called.  The database pointer is retrieved by querry to
	// the collection at the entry point of each function.  
	// The general functional basic for the Collection is a linked list.  
	// Each object in the collection is a CElement.  The CElement referenced by head is dummy.

    internal class CCollection
    {
        #region Class: CElement
        /// <summary>
        /// Node of the singly linked list. The head node is a dummy whose handle stays 0, so handle
        /// 0 never names a real connection and every search may start at the head.
        /// </summary>
        private class CElement
        {
            #region Constructor
            public CElement()
            {
            }
            internal uint m_uiHandle;
            internal uint m_uiDBType;
            internal object m_objDB;
            internal object m_objCommPath;
            /// <summary>
            /// Next node, or null at the tail. Nodes are kept in ascending handle order because
            /// AddElement only ever inserts the handle one above its predecessor.
            /// </summary>
            internal CCollection.CElement m_nodeNext;
            /// <summary>
            /// COM port and serial number are set only by the five-argument AddElement overload or
            /// by AddOpenConnectionInfo; nodes added by the three-argument overload leave them
            /// null.
            /// </summary>
            internal String m_strCom;
            internal String m_strSerialNo;
            /// <summary>
            /// Written only by AddOpenConnectionInfo; nothing shown here reads it back.
            /// </summary>
            internal bool m_bIsOpen;
            #endregion

            // uiHandle
            public uint Handle
            {
                get
                {
                    return (m_uiHandle);
                }
            }

            // uiDBType
            public uint DBType
            {
                get
                {
                    return (m_uiDBType);
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The dummy head is created once here with handle 0 and is never removed, so the list
        /// always has at least one node.
        /// </summary>
        internal CCollection()
        {
            m_nodeHead = new CCollection.CElement();
            m_uiCount = 0;
        }
        #endregion

        #region Public Methods

        // Creates a new element and places in collection
        /// <summary>
        /// Adds a CElement to the internal collection of objects
        /// </summary>
        /// <param name="objDB">The device instance class (e.g. CDevice_Pro).</param>
        /// <param name="uiDBType">The device type enumeration.</param>
        /// <param name="uiHandle">The returned handle to created there device instanc class.</param>
        internal void AddElement(ref object objDB, uint uiDBType, out uint uiHandle)
        {
            // Always overwritten below, because the loop ends only after a node has been inserted.
            // No free handle is ever reported by leaving this at 0.
            uiHandle = 0; // Set to zero, only set when non zero to indicate  error.
            CElement node = m_nodeHead;            // head of the collection
            bool blComplete = false;

            // Walks from the dummy head and reuses the lowest free handle. Example: with handles
            // 1, 2 and 4 in use, the walk stops at node 2, finds 4 is not 3, and inserts handle 3
            // between them. With handles 1, 2 and 3 it reaches the tail and appends handle 4.
            while (!blComplete)
            {
                if (node.m_nodeNext == null)	// reached the tail so add
                {
                    node.m_nodeNext = new CElement();
                    // The new handle is always one above the last handle on the list, which stays
                    // contiguous from 1 up to this point. The dummy head's 0 makes the first
                    // handle 1.
                    node.m_nodeNext.m_uiHandle = node.m_uiHandle + 1;	// Set Unique ID
                    uiHandle = node.m_nodeNext.m_uiHandle;	// return ID
                    node.m_nodeNext.m_uiDBType = uiDBType;
                    node.m_nodeNext.m_objDB = objDB;
                    node.m_nodeNext.m_nodeNext = null;	// tail of collection
                    m_uiCount += 1;
                    blComplete = true;
                }
                else
                {
                    // A gap exists exactly when the next handle is not one above the current one.
                    // The new node fills the first such gap, which keeps the list sorted.
                    if (node.m_nodeNext.m_uiHandle != (node.m_uiHandle+1))  // if need ID is not contiguous
                    {
                        // add object between current node and node->Next
                        CCollection.CElement nodeTemp = new CElement();
                        nodeTemp.m_uiHandle = node.m_uiHandle+1;	// Set Unique ID
                        uiHandle = nodeTemp.m_uiHandle;	// return ID
                        nodeTemp.m_uiDBType = uiDBType;
                        nodeTemp.m_objDB = objDB;
                        // Link the new node to the rest of the list before making the predecessor
                        // point at it, so the chain is never cut during insertion.
                        nodeTemp.m_nodeNext = node.m_nodeNext;
                        node.m_nodeNext = nodeTemp;
                        m_uiCount += 1;
                        blComplete = true;
                    }
                    else
                    {
                        node = node.m_nodeNext;
                    }
                }
            }
        }

        // Overload for used by CPS
        /// <summary>
        /// Adds a CElement to the internal collection of objects
        /// </summary>
        /// <param name="objDB">The device instance class (e.g. CDevice_Pro).</param>
        /// <param name="uiDBType">The device type enumeration.</param>
        /// <param name="uiHandle">The returned handle to created there device instanc class.</param>
        /// <param name="strCom">Com Port assigned to the item being added.</param>
        /// <param name="strSerialNo">Radio SerialNo assigned to the item being added.</param>
        internal void AddElement(ref object objDB, uint uiDBType, out uint uiHandle, String strCom, String strSerialNo)
        {
            // Same lowest-free-handle insertion as the overload above, but it also records the COM
            // port and serial number. GetSerialNobyComPort and AddOpenConnectionInfo can only find
            // nodes added through this overload.
            uiHandle = 0; // Set to zero, only set when non zero to indicate  error.
            CElement node = m_nodeHead;            // head of the collection
            bool blComplete = false;

            while (!blComplete)
            {
                if (node.m_nodeNext == null)	// reached the tail so add
                {
                    node.m_nodeNext = new CElement();
                    node.m_nodeNext.m_uiHandle = node.m_uiHandle + 1;	// Set Unique ID
                    uiHandle = node.m_nodeNext.m_uiHandle;	// return ID
                    node.m_nodeNext.m_uiDBType = uiDBType;
                    node.m_nodeNext.m_objDB = objDB;
                    node.m_nodeNext.m_strCom = strCom;
                    node.m_nodeNext.m_strSerialNo = strSerialNo;
                    node.m_nodeNext.m_nodeNext = null;	// tail of collection
                    m_uiCount += 1;
                    blComplete = true;
                }
                else
                {
                    if (node.m_nodeNext.m_uiHandle != (node.m_uiHandle + 1))  // if need ID is not contiguous
                    {
                        // add object between current node and node->Next
                        CCollection.CElement nodeTemp = new CElement();
                        nodeTemp.m_uiHandle = node.m_uiHandle + 1;	// Set Unique ID
                        uiHandle = nodeTemp.m_uiHandle;	// return ID
                        nodeTemp.m_uiDBType = uiDBType;
                        nodeTemp.m_objDB = objDB;
                        nodeTemp.m_strCom = strCom;
                        nodeTemp.m_strSerialNo = strSerialNo;
                        nodeTemp.m_nodeNext = node.m_nodeNext;
                        node.m_nodeNext = nodeTemp;
                        m_uiCount += 1;
                        blComplete = true;
                    }
                    else
                    {
                        node = node.m_nodeNext;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a CElement from the internal collection of objects (when closing connection).
        /// </summary>
        /// <param name="uiHandle">The handle to created there device instanc class.</param>
        internal void DeleteElement(uint uiHandle)
        {
            // Handle 0 belongs to the dummy head. Deleting it would unlink real nodes, so it is
            // rejected before the search.
            if (uiHandle == 0)
            {
                uint ErrorID = 1364;
                throw CCustomExceptionHandler.CreateException(ErrorID & 0xFFFF, this.GetType().ToString(), "DeleteElement", Environment.StackTrace.ToString());
            }
            CElement nodePrev = m_nodeHead;
            // The search starts past the dummy head, so the head itself can never be removed.
            CElement nodeThis = m_nodeHead.m_nodeNext;
            bool blComplete = false;
            while (!blComplete)
            {
                if (nodeThis != null)
                {
                    if (nodeThis.m_uiHandle == uiHandle)	// if ID is correct
                    {
                        // Unlinking leaves a gap in the handle sequence, which the next AddElement
                        // call fills first. A handle can therefore be issued again once its
                        // element is deleted.
                        nodePrev.m_nodeNext = nodeThis.m_nodeNext;
                        m_uiCount -= 1;
                        blComplete = true;
                    }
                    else
                    {
                        // Both pointers move together, so nodePrev is always the node just before
                        // nodeThis.
                        nodePrev = nodePrev.m_nodeNext;
                        nodeThis = nodeThis.m_nodeNext;
                    }
                }
                else
                {
                    // Reached the tail without a match. An unknown handle throws the same error as
                    // handle 0 instead of being ignored.
                    uint ErrorID = 1364;
                    throw CCustomExceptionHandler.CreateException(ErrorID & 0xFFFF, this.GetType().ToString(), "DeleteElement", Environment.StackTrace.ToString());
                }
            }
        }

        // GetElement returns the database object for the Collection
        /// <summary>
        /// Returns the device instance class (e.g. CDevice_Pro) and the device type enumeration based on the handle.
        /// </summary>
        /// <param name="uiHandle">The handle to created there device instanc class.</param>
        /// <param name="objDB">The device instance class (e.g. CDevice_Pro).</param>
        /// <param name="uiDBType">The device type enumeration.</param>
        internal void GetElement(uint uiHandle, out object objDB, out uint uiDBType) // Return database from handle
        {
            objDB = null;
            uiDBType = 0;
            CElement node = m_nodeHead;
            // Handle 0 is rejected here because the search below starts at the dummy head, whose
            // handle is 0 and would otherwise match.
            if (uiHandle == 0)
            {
                uint ErrorID = 1151;
                throw CCustomExceptionHandler.CreateException(ErrorID & 0xFFFF, this.GetType().ToString(), "GetElement", Environment.StackTrace.ToString());
            }

            bool blComplete = false;

            while (!blComplete)
            {
                if (node.m_uiHandle == uiHandle)	// if ID matches, found object
                {
                    objDB = node.m_objDB;
                    uiDBType = node.m_uiDBType;
                    blComplete = true;
                }
                else
                {
                    if (node.m_nodeNext != null)
                    {
                        node = node.m_nodeNext;
                    }
                    else
                    {
                        // An unknown non-zero handle does not throw. It leaves objDB null and
                        // uiDBType 0, so callers must check for null.
                        blComplete = true;	// will return null if not found
                    }
                }
            }
        }

        /// <summary>
        /// Returns the serial number of a device (that has been opened) using the COM port.
        /// </summary>
        /// <param name="strCom">Com Port assigned to the item being opened.</param>
        /// <param name="strSerialNo">The serial number assigned to the item being opened.</param>
        internal void GetSerialNobyComPort(String strCom, out String strSerialNo, out bool bIsFound)
        {
            // The search starts at the dummy head, whose COM port is null. A null strCom therefore
            // matches the head at once and returns its null serial number with bIsFound true.
            bIsFound = false;
            strSerialNo = String.Empty;
            CElement node = m_nodeHead;
            bool blComplete = false;

            while (!blComplete)
            {
                // String equality is ordinal and case-sensitive, so a port name that differs only
                // in case is reported as not found. The first node in handle order wins if several
                // share a port.
                if (node.m_strCom == strCom)
                {
                    strSerialNo = node.m_strSerialNo;
                    bIsFound = true;
                    blComplete = true;
                }
                else
                {
                    if (node.m_nodeNext != null)
                    {
                        node = node.m_nodeNext;
                    }
                    else
                    {
                        blComplete = true; // will return empty string if not found
                    }
                }
            }
        }

        // Comm path is null if connection is closed
        /// <summary>
        /// Adds a reference to a CCommunicationPath object to the internal collection of objects.
        /// </summary>
        /// <param name="uiHandle">The handle to created there device instanc class.</param>
        /// <param name="objCommPath">The communication path object.</param>
        internal void AddCommPath(uint uiHandle, object objCommPath)	// add CommPath to collection, but only when open
        {
            // There is no handle 0 guard here. Passing 0 matches the dummy head and stores the
            // path on it, where GetCommPath and DeleteCommPath both reject 0, so that path can
            // never be read or cleared.
            CElement node = m_nodeHead;
            bool blComplete = false;

            while (!blComplete)
            {
                if (node.m_uiHandle == uiHandle)	// if ID matches, found object
                {
                    node.m_objCommPath = objCommPath;
                    blComplete = true;
                }
                else
                {
                    if (node.m_nodeNext != null)
                    {
                        node = node.m_nodeNext;
                    }
                    else
                    {
                        // An unknown handle is ignored and nothing is stored.
                        blComplete = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the open connection info.
        /// </summary>
        /// <param name="strCom">String of COM port to add.</param>
        /// <param name="strSerialNumber">String of serial number to add.</param>
        /// <param name="bIsOpen">Boolean to determine if port is open.</param>
        internal void AddOpenConnectionInfo(String strCom, String strSerialNumber, bool bIsOpen)	// add connection info to collection
        {
            CElement node = m_nodeHead;
            bool blComplete = false;
            while (!blComplete)
            {
                // Only the first node with this COM port is updated. If no node has the port, the
                // call does nothing and no element is created.
                if (node.m_strCom == strCom)	// if COM port matches, found object
                {
                    node.m_strSerialNo = strSerialNumber;
                    node.m_bIsOpen = bIsOpen;
                    blComplete = true;
                }
                else
                {
                    if (node.m_nodeNext != null)
                    {
                        node = node.m_nodeNext;
                    }
                    else
                    {
                        blComplete = true;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a CCommunicationPath object from the internal collection of objects.
        /// </summary>
        /// <param name="uiHandle">The handle to created there device instanc class.</param>
        internal void DeleteCommPath(uint uiHandle)	// Delete CommPath without removing object from collection
        {
            // This uses error ID 1, unlike the 1364 used by DeleteElement and the 1151 used by
            // GetElement.
            if (uiHandle == 0)
            {
                uint ErrorID = 1;
                throw CCustomExceptionHandler.CreateException(ErrorID & 0xFFFF, this.GetType().ToString(), "DeleteCommPath", Environment.StackTrace.ToString());
            }
            CElement node = m_nodeHead;
            bool blComplete = false;
            while (!blComplete)
            {

                if (node.m_uiHandle == uiHandle)	// if ID is correct
                {
                    // Only the path reference is cleared. The element and its handle stay valid
                    // until DeleteElement is called.
                    node.m_objCommPath = null;
                    blComplete = true;
                }
                else
                {
                    if (node.m_nodeNext != null)
                    {
                        node = node.m_nodeNext;
                    }
                    else
                    {
                        blComplete = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a CCommunicationPath object from the internal collection of objects.
        /// </summary>
        /// <param name="uiHandle">The handle to created there device instanc class.</param>
        /// <param name="objCommPath">The communication path object.</param>
        internal void GetCommPath(uint uiHandle, out object objCommPath) // Get comm path for Peripheral
        {
            if (uiHandle == 0)
            {
                uint ErrorID = 1;
                throw CCustomExceptionHandler.CreateException(ErrorID & 0xFFFF, this.GetType().ToString(), "GetCommPath", Environment.StackTrace.ToString());
            }
            // Assigned after the guard because the throw path does not need the out value set.
            objCommPath = null;
            CElement node = m_nodeHead;
            bool blComplete = false;
            while (!blComplete)
            {
                if (node.m_uiHandle == uiHandle)	// if ID matches, found object
                {
                    objCommPath = node.m_objCommPath;
                    blComplete = true;
                }
                else
                {
                    if (node.m_nodeNext != null)
                    {
                        node = node.m_nodeNext;
                    }
                    else
                    {
                        // objCommPath stays null both for an unknown handle and for a known one
                        // whose path was never added or was deleted. Callers cannot tell these two
                        // cases apart.
                        blComplete = true;	// will return null if not found
                    }
                }
            }
        }
		#endregion

        #region Private Member Data

        /// <summary>
        /// Goes up on each insert and down on each delete, so it counts the real elements and
        /// excludes the dummy head.
        /// </summary>
        private uint m_uiCount;
        private CElement m_nodeHead;

        #endregion

	}
}
