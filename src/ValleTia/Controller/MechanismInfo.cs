/*
 * Plain data holders with public fields and no behaviour. A MechanismInfo describes one mechanism
 * and its task, with a list of MechUnitInfo entries. Each MechUnitInfo carries one unit's base
 * frame, axis count, unit type, joint names and joint indices.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValleTia.Controller
{
    class MechanismInfo
    {
        public List<MechUnitInfo> mechUnits;

        public string LibraryType;
        string _libraryId;
        /// <summary>
        /// The property only reads and writes the backing field, with no checks.
        /// </summary>
        public string LibraryId { get => _libraryId;
            set => _libraryId = value;
        }
        public int noOfManipAxis;
        public string Task;
        public Mechanism mech;

        public string BaseFrameMovedBymechUnit;

        public bool IsConveyor;

    }

    class MechUnitInfo
    {
        public string MechanicalUnitName;
        public Matrix4 baseFrame;
        public int noOfMechUnitAxis;
        public MechanicalUnitType type;
        public string baseFrameMovedBy;

        public string[] jointNames;

        public int[] jointIndex;

        public bool IsConveyor;
    }
}
