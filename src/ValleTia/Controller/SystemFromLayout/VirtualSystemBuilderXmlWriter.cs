/*
 * Builds an XML instruction document for creating a virtual system. The constructor writes the
 * RobotWare path, system path and paint flag under a System root and opens an Edits element. Each
 * public method then appends one or more edit entries to it, in call order. Edits address option
 * items by XPath-style paths, and GetValue entries name variables that later paths quote between
 * ## marks. AddTrack briefly redirects appends into Try and Catch children of Edits, and several
 * methods pick entries by the RobotWare version of the install media. Nothing is written to disk
 * until Save.
 */
using RobotStudio.Services.RobApi;
using System;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Stations;
using System.Globalization;

namespace ValleTia.Controller.SystemFromLayout
{
    internal class VirtualSystemBuilderXmlWriter
    {
        /// <summary>
        /// Returns the live document, so edits appended after reading it still show up in it.
        /// </summary>
        public XDocument Document { get { return _document; } }
        private readonly XDocument _document = new XDocument();
        /// <summary>
        /// Not readonly: AddTrack points it at a Try or Catch child for a while and then back at
        /// the Edits element, and every append goes to whatever it points at then.
        /// </summary>
        private XElement _editsElement = new XElement("Edits");
        private readonly RobMediaVersion _robotWareVersion;

        public VirtualSystemBuilderXmlWriter(RobInstallMedia robInstallMedia, string systemPath, bool isPaintSystem)
        {
            _robotWareVersion = robInstallMedia.Version;
            // The root is created with RobotWarePath as its first child, so the later Root calls
            // have a root to add to; Edits ends up as the last child.
            _document.Add(new XElement("System", new XElement("RobotWarePath", robInstallMedia.Path)));
            _document.Root.Add(new XElement("SystemPath", systemPath));
            _document.Root.Add(new XElement("IsPaintSystem", isPaintSystem));
            _document.Root.Add(_editsElement);
        }

        public void Save(string path)
        {
            _document.Save(path);
        }

        public void AddReadSystemOptions()
        {
            AddElementToEdits("ReadSystemOptions");
        }

        public void AddWriteSystemOptions()
        {
            AddElementToEdits("WriteSystemOptions");
        }

        private void AddElementToEdits(string elementName)
        {
            _editsElement.Add(new XElement(elementName));
        }

        public void ChangeValue(string elementName, string value)
        {
            // Entries are never merged: calling ChangeValue twice for the same path appends two
            // entries, kept in call order.
            _editsElement.Add(new XElement("ChangeValue", new XAttribute("elementName", elementName), new XAttribute("value", value)));
        }

        public void ResetValues(string elementName)
        {
            _editsElement.Add(new XElement("ResetValues", new XAttribute("elementName", elementName)));
        }

        public void GetValue(string expr, string varName)
        {
            // Pairs an expression with a variable name; paths in later entries refer to that name
            // as ##varName##, as AddTrack does with refSubGUID1 to refSubGUID3.
            _editsElement.Add(new XElement("GetValue", new XAttribute("expr", expr), new XAttribute("varName", varName)));
        }

        public void AddDriveModule(string key, int moduleNo)
        {
            _editsElement.Add(new XElement("AddDriveModule", new XAttribute("key", key), new XAttribute("moduleNo", moduleNo)));
        }

        public void AddAdditionalOption(string key, string progPath)
        {
            var xElement = new XElement("AddAdditionalOption", new XAttribute("key", key), new XAttribute("progPath", progPath));
            // Duplicates are found by searching the serialized text of the whole Edits element for
            // this entry's exact text, nested Try and Catch entries included, so a second call
            // with the same key and progPath adds nothing.
            if (!_editsElement.ToString().Contains(xElement.ToString()))
            {
                _editsElement.Add(xElement);
            }
        }

        public void AddTrack(int addedTracks, Mechanism mech, string modelName)
        {
            // Only the first track sets the key type item. addedTracks is the 1-based count of
            // tracks so far and also picks the 'Drive Module N' item, so the second track selects
            // 'Drive Module 2'.
            if (addedTracks == 1)
            {
                ChangeValue(@"descendant::EXT[ProgramNr='TRACK']/MainGroups/Group[Title='Key type']/GroupItem", @"1");
            }
            ChangeValue(@"descendant::EXT[ProgramNr='TRACK']/MainGroups/Group[Title='Drive module for Track Motion']/GroupItem[LineSelectionDescription='Drive Module " + addedTracks + @"']", @"1");
            // Each level is selected by item name, then its RefSubGUID is recorded so the next
            // level's subgroup can be found; each subgroup is reset before one of its items is
            // set.
            GetValue(@"descendant::EXT[ProgramNr='TRACK']/MainGroups/Group[Title='Drive module for Track Motion']/GroupItem[LineSelectionDescription='Drive Module " + addedTracks + @"']/RefSubGUID", @"refSubGUID1");
            string dynamicTrackName = this.GetDynamicTrackName(modelName);
            ResetValues(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID1##']");
            ChangeValue(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID1##']/GroupItem[LineSelectionDescription='" + dynamicTrackName + @"']", @"1");
            GetValue(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID1##']/GroupItem[LineSelectionDescription='" + dynamicTrackName + @"']/RefSubGUID", @"refSubGUID2");
            ResetValues(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID2##']");
            // The two candidate item names for the carriage level go into Try and Catch children
            // of Edits. Try uses the carriage name from the TrackType attribute or the model name,
            // Catch the plain direction name. Both record refSubGUID3, so the length step after
            // them can use it from either branch.
            var current = _editsElement;
            this._editsElement = new XElement("Try");
            current.Add(_editsElement);
            var dynamicTrackType2 = this.GetDynamicTrackType2(mech, modelName);
            ChangeValue(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID2##']/GroupItem[LineSelectionDescription='" + dynamicTrackType2 + @"']", @"1");
            GetValue(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID2##']/GroupItem[LineSelectionDescription='" + dynamicTrackType2 + @"']/RefSubGUID", @"refSubGUID3");
            this._editsElement = new XElement("Catch");
            current.Add(_editsElement);
            var dynamicTrackType = this.GetDynamicTrackType(mech, modelName);
            ChangeValue(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID2##']/GroupItem[LineSelectionDescription='" + dynamicTrackType + @"']", @"1");
            GetValue(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID2##']/GroupItem[LineSelectionDescription='" + dynamicTrackType + @"']/RefSubGUID", @"refSubGUID3");
            // Restores appends to the Edits element itself, so the entries below come after the
            // Try and Catch children.
            this._editsElement = current;
            string dynamicTrackLength = this.GetDynamicTrackLength(dynamicTrackName, mech, modelName);
            ResetValues(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID3##']");
            ChangeValue(@"descendant::EXT[ProgramNr='TRACK']/SubGroups/Group[SubGUID='##refSubGUID3##']/GroupItem[LineSelectionDescription='" + dynamicTrackLength + @"']", @"1");
        }

        private string GetDynamicTrackLength(string trackName, Mechanism mech, string modelName)
        {
            var attributes = mech.Attributes;
            string value;
            // A TrackLength attribute on the mechanism wins and is used as it stands, with ' m'
            // appended and nothing subtracted.
            if (attributes.TryGetValue<string>("TrackLength", out value))
            {
                return value + " m";
            }
            // Otherwise the length is the fourth underscore-separated field of the model name, up
            // to the next underscore or the end of the name. It is parsed invariantly and reduced
            // by 0.3, or by 0.1 for IRBT 4004 (compared case-insensitively): for 'T_A_0_12' the
            // field '12' gives '11.7 m', or '11.9 m' for IRBT 4004.
            int firstUnderscore = modelName.IndexOf("_", 0);
            int thirdFieldStart = modelName.IndexOf("_", firstUnderscore + 1) + 1;
            int start = modelName.IndexOf("_", thirdFieldStart + 1) + 1;
            int end = modelName.IndexOf("_", start);
            if (end < 0)
            {
                end = modelName.Length;
            }

            double valueToSubtract = 0.3;
            if (string.Compare(trackName, "IRBT 4004", true) == 0)
            {
                valueToSubtract = 0.1;
            }
            value = Convert.ToString(Convert.ToDouble(modelName.Substring(start, end - start), CultureInfo.InvariantCulture) - valueToSubtract, CultureInfo.InvariantCulture);
            return value + " m";
        }

        private string GetDynamicTrackType(Mechanism mech, string modelName)
        {
            // Reads the third underscore-separated field; an underscore must follow it, otherwise
            // end is -1 and Substring throws. '0' or 'D' (any case) means in line, '90' a
            // 90-degree rotation, and anything else gives an empty item name.
            int firstUnderscore = modelName.IndexOf("_", 0);
            int start = modelName.IndexOf("_", firstUnderscore + 1) + 1;
            int end = modelName.IndexOf("_", start);
            string text = modelName.Substring(start, end - start);
            if (text == "0" || string.Compare(text, "D", true) == 0)
            {
                return "In line";
            }
            if (text == "90")
            {
                return "Rotation 90 degrees";
            }
            return string.Empty;
        }

        private string GetDynamicTrackType2(Mechanism mech, string modelName)
        {
            var attributes = mech.Attributes;
            string value;
            // A TrackType attribute is returned unchanged; otherwise the same third-field rule as
            // GetDynamicTrackType applies, with the 'Standard carriage' prefix added.
            if (attributes.TryGetValue<string>("TrackType", out value))
            {
                return value;
            }
            int firstUnderscore = modelName.IndexOf("_", 0);
            int start = modelName.IndexOf("_", firstUnderscore + 1) + 1;
            int end = modelName.IndexOf("_", start);
            value = modelName.Substring(start, end - start);
            if (value == "0" || string.Compare(value, "D", true) == 0)
            {
                return "Standard carriage In line";
            }
            if (value == "90")
            {
                return "Standard carriage Rotation 90 degrees";
            }
            return string.Empty;
        }

        private string GetDynamicTrackName(string modelName)
        {
            // The model code is everything before the first underscore, compared
            // case-insensitively with three known codes. A name without an underscore makes
            // Substring throw, and an unknown code gives an empty name.
            string text = modelName.Substring(0, modelName.IndexOf("_", 0));
            if (string.Compare(text, "IRBT4004", true) == 0)
            {
                return "IRBT 4004";
            }
            if (string.Compare(text, "IRBT6004", true) == 0)
            {
                return "IRBT 6004";
            }
            if (string.Compare(text, "IRBT7004", true) == 0)
            {
                return "IRBT 7004";
            }
            return string.Empty;
        }

        public void AddExternalAxisOptions()
        {
            ChangeValue(@"descendant::RW/MainGroups/Group[Title='Hardware']/GroupItem[LineSelectionDescription='709-x DeviceNet']", @"1");
            ResetValues(@"descendant::RW/SubGroups/Group[Title='Master/Slave']");

            // From RobotWare 5.60 on, the DeviceNet master/slave item is chosen; before that, the
            // single master/slave item.
            if (IsRobotWareVersionNewerOrEqualTo(_robotWareVersion, 5, 60))
            {
                ChangeValue(@"descendant::RW/SubGroups/Group[Title='Master/Slave']/GroupItem[LineSelectionDescription='709-1 DeviceNet m/s']", @"1");
            }
            else
            {
                ChangeValue(@"descendant::RW/SubGroups/Group[Title='Master/Slave']/GroupItem[LineSelectionDescription='709-1 Master/Slave Single']", @"1");
            }
            
            // The logical cross connections item is only set below RobotWare 5.11.
            if(IsRobotWareVersionNewerOrEqualTo(_robotWareVersion, 5, 11))
                return;

            ChangeValue(@"descendant::RW/MainGroups/Group[Title='I/O control']/GroupItem[LineSelectionDescription='621-1 Logical Cross Connections']", @"1");
        }

        private static bool IsRobotWareVersionNewerOrEqualTo(RobMediaVersion actualVersion, uint major, uint minor)
        {
            // Relies on the >= operator of RobMediaVersion against a version built from major and
            // minor only.
            RobMediaVersion expectedVersion = new RobMediaVersion(major, minor);
            return actualVersion >= expectedVersion;
        }

        public void AddMultiMoveCoordinatedOptions()
        {
            // The subgroup is reset and the independent item cleared before coordinated is set, so
            // only one of the two MultiMove modes stays selected. AddMultiMoveIndependentOptions
            // is the mirror image.
            ResetValues(@"descendant::RW/SubGroups/Group[Title='Motion coordination part 1']");
            ChangeValue(@"descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-2 MultiMove Independent']", @"0");
            ChangeValue(@"descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-1 MultiMove Coordinated']", @"1");
        }

        public void AddMultiMoveIndependentOptions()
        {
            ResetValues(@"descendant::RW/SubGroups/Group[Title='Motion coordination part 1']");
            ChangeValue(@"descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-1 MultiMove Coordinated']", @"0");
            ChangeValue(@"descendant::RW/MainGroups/Group[Title='Motion coordination part 1']/GroupItem[LineSelectionDescription='604-2 MultiMove Independent']", @"1");
        }

        public void AddArcOption()
        {
            ChangeValue(@"descendant::RW/MainGroups/Group[Title='Application arc']/GroupItem[LineSelectionDescription='633-1 Arc']", @"1");
        }

        public void AddMultiAxisOption()
        {
            // Only RobotWare versions below 5.11 get the multiple axis positioner item; from 5.11
            // on nothing is written.
            if(IsRobotWareVersionNewerOrEqualTo(_robotWareVersion, 5, 11))
                return;
            
            ChangeValue(@"descendant::RW/MainGroups/Group[Title='Motion coordination part 2']/GroupItem[LineSelectionDescription='605-1 Multiple Axis Positioner']", @"1");
        }
    }
}
