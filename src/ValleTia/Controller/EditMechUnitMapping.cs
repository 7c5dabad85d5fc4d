/*
 * Shows a dialog that maps each joint of a mechanism's mechanical units to one of the mechanism's
 * active joints. For each unit, InitJoints builds a bold name label and then one row with a
 * drop-down for each joint whose 1-based number is active. It records in _jointCombos which unit
 * and joint each drop-down belongs to. After the dialog closes, GetMapping reads those drop-downs,
 * compares them with the stored joint indices, and builds a new MechanismInfo only when something
 * changed. The constructor runs InitializeComponent first because InitJoints adds its rows to
 * panelJoints, which InitializeComponent creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.Controller
{
    /// <summary>
    /// Lets the user choose which joint of the mechanism each joint of the mechanical units drives.
    /// The joints are listed as EditMechanismModel shows them: per unit, the joints whose number is
    /// an active joint of the mechanism, each with the mechanism's active joints to choose from.
    /// </summary>
    internal class EditMechUnitMapping : Form
    {
        private readonly MechanismInfo _manipulator;
        /// <summary>
        /// Maps each drop-down to a pair of the unit's position in mechUnits and the joint's
        /// position in that unit's jointNames; GetMapping uses the pair to find where a selection
        /// is written.
        /// </summary>
        private readonly Dictionary<ComboBox, KeyValuePair<int, int>> _jointCombos = new Dictionary<ComboBox, KeyValuePair<int, int>>();
        private Panel panelJoints;
        private Button buttonOK;
        private Button buttonCancel;

        public EditMechUnitMapping(MechanismInfo manipulator)
        {
            _manipulator = manipulator;
            InitializeComponent();
            InitJoints();
        }

        private void InitializeComponent()
        {
            this.panelJoints = new Panel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // panelJoints
            // 
            this.panelJoints.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelJoints.AutoScroll = true;
            this.panelJoints.BackColor = SystemColors.Window;
            this.panelJoints.Location = new Point(8, 8);
            this.panelJoints.Size = new Size(304, 280);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(156, 296);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Text = ControllerResource.Ok;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(237, 296);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = ControllerResource.CANCEL;
            // 
            // EditMechUnitMapping
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(320, 328);
            this.Controls.Add(this.panelJoints);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "EditMechUnitMapping";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = ControllerResource.EDIT_MECHUNIT_MAPPING;
            this.ResumeLayout(false);
        }

        void InitJoints()
        {
            // Without a mechanism no rows are made, the panel stays empty, and GetMapping then
            // returns null.
            if (_manipulator.mech == null)
            {
                return;
            }

            int[] activeJoints = _manipulator.mech.GetActiveJoints();
            List<int> usedJoints = new List<int>(activeJoints);
            int yPos = 8;
            for (int i = 0; i < _manipulator.mechUnits.Count; i++)
            {
                MechUnitInfo inf = _manipulator.mechUnits[i];

                Label label = new Label();
                label.AutoSize = true;
                label.Location = new Point(8, yPos);
                label.Font = new Font(label.Font, label.Font.Style | FontStyle.Bold);
                label.Text = inf.MechanicalUnitName;
                panelJoints.Controls.Add(label);
                yPos += label.PreferredHeight + 6;

                for (int j = 0; j < inf.jointNames.Length; j++)
                {
                    // A joint is listed only if its 1-based number is an active joint: with active
                    // joints 1 to 6, a unit's seventh name (number 7) gets no row and keeps its
                    // stored index.
                    if (!usedJoints.Contains(j + 1))
                    {
                        continue;
                    }

                    Label jointname = new Label();
                    jointname.AutoSize = true;
                    jointname.Location = new Point(16, yPos + 3);
                    jointname.Text = "- " + inf.jointNames[j];
                    panelJoints.Controls.Add(jointname);

                    // The combo lists the mechanism's active joints; the stored index is 0-based,
                    // so index 2 selects joint 3.
                    ComboBox combo = new ComboBox();
                    combo.DropDownStyle = ComboBoxStyle.DropDownList;
                    combo.Location = new Point(140, yPos);
                    combo.Width = 120;
                    foreach (int joint in activeJoints)
                    {
                        combo.Items.Add(ControllerResource.DISPLAY_JOINT + joint);
                    }
                    if (inf.jointIndex != null && inf.jointIndex.Length > j)
                    {
                        // Searches for the stored index plus one among the active joint numbers:
                        // with active joints {1, 2, 4} and a stored index of 3, joint 4 is found
                        // at position 2. An index whose joint is not active gives -1, which leaves
                        // the drop-down empty.
                        combo.SelectedIndex = Array.IndexOf(activeJoints, inf.jointIndex[j] + 1);
                    }
                    panelJoints.Controls.Add(combo);
                    _jointCombos.Add(combo, new KeyValuePair<int, int>(i, j));
                    // Rows advance by the drop-down height plus 4 pixels and units by a further 8,
                    // all inside the scrolling panel.
                    yPos += combo.Height + 4;
                }

                yPos += 8;
            }
        }

        /// <summary>
        /// Returns a copy of the mechanism info with the chosen joint indices, or null when no index
        /// was changed. The units of the copy are new objects, so the info passed in stays as it
        /// was.
        /// </summary>
        public MechanismInfo GetMapping()
        {
            // Uses the same active-joint list as InitJoints, so a drop-down position maps back to
            // the same joint number.
            int[] activeJoints = _manipulator.mech != null ? _manipulator.mech.GetActiveJoints() : new int[0];
            List<MechUnitInfo> units = new List<MechUnitInfo>();
            bool changed = false;
            for (int i = 0; i < _manipulator.mechUnits.Count; i++)
            {
                MechUnitInfo inf = _manipulator.mechUnits[i];
                MechUnitInfo copy = new MechUnitInfo();
                copy.MechanicalUnitName = inf.MechanicalUnitName;
                copy.baseFrame = inf.baseFrame;
                copy.noOfMechUnitAxis = inf.noOfMechUnitAxis;
                copy.type = inf.type;
                copy.baseFrameMovedBy = inf.baseFrameMovedBy;
                // jointNames is the same array as in the original unit; only jointIndex is cloned,
                // so writing indices here never touches the input.
                copy.jointNames = inf.jointNames;
                copy.IsConveyor = inf.IsConveyor;
                // A unit without indices starts from zeros, one per joint name.
                copy.jointIndex = inf.jointIndex != null ? (int[])inf.jointIndex.Clone() : new int[inf.jointNames.Length];
                units.Add(copy);
            }

            foreach (KeyValuePair<ComboBox, KeyValuePair<int, int>> entry in _jointCombos)
            {
                // Drop-downs left empty keep the copied index.
                if (entry.Key.SelectedIndex < 0)
                {
                    continue;
                }
                MechUnitInfo unit = units[entry.Value.Key];
                int joint = entry.Value.Value;
                int[] oldIndex = _manipulator.mechUnits[entry.Value.Key].jointIndex;
                // Turns the chosen position back into a 0-based index: position 2 in {1, 2, 4}
                // gives 3.
                int newIndex = activeJoints[entry.Key.SelectedIndex] - 1;
                // Compares against the original unit, so choosing the joint already stored does
                // not count as a change.
                if (oldIndex == null || oldIndex.Length <= joint || oldIndex[joint] != newIndex)
                {
                    // An index array too short for this joint is grown to reach it; existing
                    // values are kept and the gap is filled with zeros.
                    if (unit.jointIndex.Length <= joint)
                    {
                        int[] grown = new int[joint + 1];
                        unit.jointIndex.CopyTo(grown, 0);
                        unit.jointIndex = grown;
                    }
                    unit.jointIndex[joint] = newIndex;
                    changed = true;
                }
            }

            if (!changed)
            {
                // Null tells the caller there is nothing to apply.
                return null;
            }

            MechanismInfo mapping = new MechanismInfo();
            mapping.mechUnits = units;
            mapping.LibraryType = _manipulator.LibraryType;
            mapping.LibraryId = _manipulator.LibraryId;
            mapping.noOfManipAxis = _manipulator.noOfManipAxis;
            mapping.Task = _manipulator.Task;
            // The mechanism object is shared with the original, not copied.
            mapping.mech = _manipulator.mech;
            mapping.BaseFrameMovedBymechUnit = _manipulator.BaseFrameMovedBymechUnit;
            mapping.IsConveyor = _manipulator.IsConveyor;
            return mapping;
        }
    }
}
