/*
 * Reads a robot library file as a zip archive, loads its PIM.xml entry and builds one RobotInfo
 * per mechanism definition whose type is "2". Each definition's joint count comes from the
 * ForwardKinematicsDH record its ForwardKinematics ID points to. RobotFamily pairs a display name
 * with its variants and shows that name as its text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using System.Xml.Linq;

namespace ValleTia.Controller
{
    public class RobotFamily
    {
        public RobotFamily(string displayName, IEnumerable<RobotVariant> variants)
        {
            DisplayName = displayName;
            Variants = variants;
        }

        public string DisplayName { get; }
        public IEnumerable<RobotVariant> Variants { get; }
        public override string ToString()
        {
            return DisplayName;
        }
    }
    public class RobotInfo
    {
        public string ModelName { get; }
        public KinematicsFlags KinematicsFlags { get; }
        public int NumActiveJoints { get; }

        private RobotInfo(string modelName, KinematicsFlags kinematicsFlags, int numActiveJoints)
        {
            ModelName = modelName;
            KinematicsFlags = kinematicsFlags;
            NumActiveJoints = numActiveJoints;
        }

        /// <summary>
        /// Returns null for a null path or any failure while opening or loading, such as a missing
        /// PIM.xml entry or duplicate ForwardKinematicsDH IDs. The Select is deferred, so the Get
        /// helpers run only when the caller enumerates the result, after the archive is closed and
        /// outside this catch.
        /// </summary>
        public static IEnumerable<RobotInfo> FromLibrary(string libraryFile)
        {
            if (libraryFile == null)
                return null;

            try
            {
                using (ZipArchive z = ZipFile.OpenRead(libraryFile))
                using (Stream s = z.GetEntry("PIM.xml").Open())
                {
                    XDocument xdoc = XDocument.Load(s);
                    // Stripping each name to its local part lets the plain-string lookups below
                    // match with or without an XML namespace.
                    foreach (var e in xdoc.Descendants())
                        e.Name = e.Name.LocalName;

                    // Values are read from a Value attribute when present, otherwise from the
                    // element text, and the helpers do the same.
                    var mechDefs = xdoc.Descendants("MechanismDef").Where(e => (e.Element("MechanismType").Attribute("Value")?.Value ?? e.Element("MechanismType").Value) == "2");
                    var forwardKinematicDHs = xdoc.Descendants("ForwardKinematicsDH").ToDictionary(e => e.Attribute("ID").Value);

                    return mechDefs.Select(mechDef => new RobotInfo(
                        GetModelName(mechDef),
                        GetKinematicFlags(mechDef),
                        GetNumActiveJoints(mechDef, forwardKinematicDHs)));
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Yields 0 when there is no ForwardKinematics link, the ID matches no record, or the
        /// record has no NumActiveKJoints.
        /// </summary>
        private static int GetNumActiveJoints(XElement mechanismDef, Dictionary<string, XElement> forwardKinematicDHs)
        {
            XElement fk = mechanismDef.Element("ForwardKinematics");
            if (fk == null)
                return 0;

            if (forwardKinematicDHs.TryGetValue(fk.Attribute("ID").Value, out XElement forwardKinematicDH))
            {
                XElement element = forwardKinematicDH.Element("NumActiveKJoints");
                if (element == null)
                    return 0;

                return int.Parse(element.Attribute("Value")?.Value ?? element.Value);
            }

            return 0;
        }
        private static string GetModelName(XElement mechanismDef)
        {
            return mechanismDef.Element("ModelName").Attribute("Value")?.Value ?? mechanismDef.Element("ModelName").Value;
        }

        /// <summary>
        /// The parsed integer is cast straight to the enum, so bits with no named flag are kept.
        /// </summary>
        public static KinematicsFlags GetKinematicFlags(XElement mechanismDef)
        {
            XElement e = mechanismDef.Element("KinFlags");
            if (e == null)
                return KinematicsFlags.None;

            return (KinematicsFlags)int.Parse(e.Attribute("Value")?.Value ?? e.Value);
        }
    }
}
