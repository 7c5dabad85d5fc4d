/*
 * Edits a mechanism's named joint poses through a VmPoseList bound as the DataContext. Add creates
 * a pose from the mechanism's current joint values under the first free name from Position1 to
 * Position100. ApplyChanges writes the joint values of poses that are not read-only, plus every
 * nonzero transition time, back to the mechanism.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Controller
{
    public partial class MechanismPosesCtrl : UserControl
    {
        private readonly Mechanism _mech;
        private readonly VmPoseList _vm;
        public MechanismPosesCtrl()
        {
            InitializeComponent();
        }

        public MechanismPosesCtrl(Mechanism mech) : this()
        {
            _mech = mech;
            DataContext = _vm = new VmPoseList(mech);
            
        }
        internal void ApplyChanges()
        {
            // ToDictionary throws ArgumentException if two editable poses share a name.
            System.Collections.Generic.Dictionary<string, double[]> jointVals = _vm.Poses.Where(p => !p.IsReadOnly).ToDictionary(p => p.Name, p => p.JointValues);
            _mech.SetUserDefinedJointPositions(jointVals);


            // The keys are string arrays, which compare by reference, so every pair gets its own
            // entry.
            var transitionTimes = new System.Collections.Generic.Dictionary<string[], double>();
            //values are queried per target pose, thus loop for all untargeted poses, while the inner loop queries all targeted poses
            foreach (var p1 in _vm.Poses)
            {
                foreach (var p2 in _vm.Poses)
                {
                    if (p1 == p2)
                    {
                        continue;
                    }
                    //the name list specifies the from then the targedted pose
                    if (p1.TransitionTimes.TryGetValue(p2.Name, out double t))
                    {
                        if (t != 0)
                        {
                            // Each pose stores times keyed by the pose it comes from, so the key
                            // is from p2 to p1. For example, if A holds TransitionTimes["B"] =
                            // 1.5, the entry is {B, A} = 1.5. Zero times are left out.
                            transitionTimes[new string[] { p2.Name, p1.Name }] = t;
                        }
                    }
                }
            }
            _mech.SetTransitionTimes(transitionTimes);
        }


        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            _vm.Poses.Remove(_vm.SelectedPose);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {

            // s is null when Position1 through Position100 are all taken.
            string s = Enumerable.Range(1, 100).Select(i => "Position" + i).FirstOrDefault(n => !_vm.Poses.Any(p => p.Name == n));

            var p = new VmPose(_mech, s, _mech.GetJointValues());
            _vm.Poses.Add(p);
            _vm.SelectedPose = p;
        }

        private void MoveTo_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
