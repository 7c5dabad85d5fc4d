/*
 * View models for listing and editing a mechanism's joint poses. VmPoseList is built from a
 * Mechanism: first the home and sync positions, both read-only, then each user-defined joint
 * position. Choosing SelectedPose recomputes OtherPoses and picks its first entry as
 * SelectedOtherPose. TransitionTime reads and writes the selected pose's TransitionTimes
 * dictionary under the other pose's name. Each VmPose loads its transition times and a display
 * string of its joint values once, when it is built.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ABB.Robotics.Math;

namespace ValleTia.Controller
{
    #region VmPoseList and VmPose

    class VmPoseList : ViewModelBase
    {
        public VmPoseList(Mechanism mech)
        {
            Poses.Add(new VmPose(mech, "HomePosition", mech.GetHomePosition()) { IsReadOnly = true});
            Poses.Add(new VmPose(mech, "SyncPosition", mech.GetSyncPosition()) { IsReadOnly = true});
            foreach (var p in mech.GetUserDefinedJointPositions())
                Poses.Add(new VmPose(mech, p.Key, p.Value));
        }

        public ObservableCollection<VmPose> Poses { get; } = new ObservableCollection<VmPose>();

        private VmPose _selectedPose;

        public VmPose SelectedPose
        {
            get => _selectedPose;
            set
            {
                _selectedPose = value;
                Notify(nameof(SelectedPose));
                Notify(nameof(IsPoseSelected));
                Notify(nameof(CanEditPose));
                Notify(nameof(OtherPoses));
                // Going through the SelectedOtherPose setter also raises the TransitionTime
                // notification, so a new pose choice refreshes the shown time. With only one pose
                // in the list, this sets null.
                SelectedOtherPose = OtherPoses.FirstOrDefault();
            }
        }

        public bool IsPoseSelected => SelectedPose != null;

        /// <summary>
        /// A null selection gives null, which is not equal to false, so nothing is editable without
        /// a selection.
        /// </summary>
        public bool CanEditPose => SelectedPose?.IsReadOnly == false;

        public IEnumerable<VmPose> OtherPoses => Poses.Where(v => v != SelectedPose);

        private VmPose _otherPose;

        public VmPose SelectedOtherPose
        {
            get => _otherPose;
            set
            {
                _otherPose = value;
                Notify(nameof(SelectedOtherPose));
                Notify(nameof(TransitionTime));
            }
        }

        public double TransitionTime
        {
            get
            {
                if (SelectedPose == null || SelectedOtherPose == null)
                    return 0;
                // A pair with no stored entry leaves time at its default of 0, so unset
                // transitions read as 0.
                SelectedPose.TransitionTimes.TryGetValue(SelectedOtherPose.Name, out var time);
                return time;
            }
            set
            {
                if (SelectedPose == null || SelectedOtherPose == null)
                    return;
                // The indexer adds the key if it is absent and overwrites it otherwise.
                SelectedPose.TransitionTimes[SelectedOtherPose.Name] = value;
            }
        }
    }

    class VmPose : ViewModelBase
    {
        internal VmPose(Mechanism mech, string name, double[] jointValues)
        {
            _name = name;
            JointValues = jointValues;
            foreach (var tt in mech.GetTransitionTimes())
                if (tt.Key[1] == _name)
                    TransitionTimes[tt.Key[0]] = tt.Value;
            var types = mech.GetJointTypes();
            var unitForType = new Dictionary<JointType, MeasuringUnit>
            {
                {JointType.Angular, Quantity.Angle.ActiveMeasuringUnit},
                {JointType.Linear, Quantity.Length.ActiveMeasuringUnit},
                {JointType.External, Quantity.None.ActiveMeasuringUnit}
            };
            // Each joint index needs an entry in types, and its type must be one of the three
            // mapped above, or the lookup throws. For example, two angular joints give two display
            // strings joined by one space.
            JointValuesString = string.Join(" ",
                Enumerable.Range(0, jointValues.Length)
                    .Select(i => unitForType[types[i]].ConvertFromSIToDisplayString(jointValues[i])));
        }

        public bool IsReadOnly { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                Notify(nameof(Name));
            }
        }

        internal double[] JointValues { get; }

        internal Dictionary<string, double> TransitionTimes { get; } = new Dictionary<string, double>();

        /// <summary>
        /// Set only in the constructor, so it keeps the units that were active when the pose was
        /// built.
        /// </summary>
        public string JointValuesString { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    #endregion
}
