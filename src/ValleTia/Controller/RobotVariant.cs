/*
 * Immutable description of one robot library, holding its display name, image, library path and
 * robot model names, with ToString returning the display name.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ValleTia.Controller
{
    public class RobotVariant
    {
        public RobotVariant(string displayName, ImageSource imageSource, string libraryPath, IEnumerable<string> modelNames)
        {
            DisplayName = displayName;
            ImageSource = imageSource;
            LibraryPath = libraryPath;
            ModelNames = modelNames;
        }

        public string DisplayName { get; }
        public string LibraryPath { get; }
        public IEnumerable<string> ModelNames { get; }
        public ImageSource ImageSource { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
