/*
 * Builds robot families, each a caption with one or more robot library variants, from the document
 * providers whose gallery menu is "Robots". For flat-gallery providers it walks folders
 * breadth-first until it finds a LibraryTypes.xml file, which it parses. In that file, each
 * LibraryType element with resolvable single-file variants becomes a family, Library elements add
 * standalone .rslib files not already covered, and Include elements are followed recursively. A
 * variant is built only for a library that has cached LibInfo and at least one robot model name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Documents;
using RobotStudio.API.Internal;
using System.IO;
using ValleTia.GUISupport;

namespace ValleTia.Controller
{
    /// <summary>
    /// Class for finding robot model names and robot library paths.
    /// </summary>
    internal static class RobotModelHelper
    {
        /// <summary>
        /// Gets all RobotFamilies available in the RobotStudio libraries.
        /// </summary>
        public static IEnumerable<RobotFamily> GetRobotFamilies()
        {
            // Flattens the families of every provider; providers outside the "Robots" gallery menu
            // contribute nothing.
            return DocumentManager.Providers
                .SelectMany(provider => GetRobotFamilies(provider));
        }

        /// <summary>
        /// Returns the robot models in the given robot library.
        /// </summary>
        /// <param name="libraryFile">The library file to get the robot models from.</param>
        /// <returns>All robot models in the given robot library.</returns>
        public static IEnumerable<string> GetRobotModelNames(string libraryFile)
        {
            // Returns null, not an empty sequence, when RobotInfo.FromLibrary gives null, so
            // callers check for both.
            var info = RobotInfo.FromLibrary(libraryFile);
            return info?.Select(robotInfo => robotInfo.ModelName);
        }

        /// <summary>
        /// Parses one LibraryTypes file into families. It returns an empty list when the localized
        /// file does not exist or has no LibraryTypes root. Families from each Group come first, in
        /// document order, followed by those from Include elements.
        /// </summary>
        public static IEnumerable<RobotFamily> GetRobotsFromLibraryTypesFile(string libraryTypesFile)
        {
            var robotFamilies = new List<RobotFamily>();
            // The localized variant of the file is chosen before the existence check, and its
            // directory becomes the base for every relative path below.
            libraryTypesFile = AppConfiguration.FindLocalizedFile(libraryTypesFile);
            if (!File.Exists(libraryTypesFile))
                return robotFamilies;
            var doc = LibraryTypesXml.TryLoad(libraryTypesFile, true);
            var typesNode = doc?.Element(LibraryTypesXml.Namespace + "LibraryTypes");
            if (typesNode == null)
                return robotFamilies;


            var libraryComponentsDir = Path.GetDirectoryName(libraryTypesFile);
            // Collects library paths already handled, so the Library wildcard scans do not add a
            // second family for the same file.
            var loadedLibraries = new List<string>();
            var libraryGroupNodes = typesNode.Elements().Where(e => e.Name == LibraryTypesXml.Namespace + "Group");

            foreach (var groupNode in libraryGroupNodes)
            {
                var libraryTypeNodes = groupNode.Elements().Where(e => e.Name == LibraryTypesXml.Namespace + "LibraryType");

                foreach (var libraryTypeNode in libraryTypeNodes)
                {
                    // The LibraryType's caption becomes the family name; a type whose variants all
                    // fail to resolve adds no family.
                    var caption = libraryTypeNode.Attribute("caption").Value;
                    var robotVariants = GetRobotVariants(libraryTypeNode, libraryComponentsDir).ToList();
                    if (robotVariants.Any())
                    {
                        var robotFamily = new RobotFamily(caption, robotVariants);
                        robotFamilies.Add(robotFamily);
                        // Only the paths of variants that were actually built are marked as
                        // loaded.
                        loadedLibraries.AddRange(robotVariants.Select(v => v.LibraryPath));
                    }
                }

                var libraryIncludeNodes = groupNode.Elements(LibraryTypesXml.Namespace + "Library");
                foreach (var libraryIncludeNode in libraryIncludeNodes)
                {
                    var include = libraryIncludeNode.Attribute("include").Value;
                    // replace"$(WORKPATH)\media\standard\components" with libraryComponentsDir
                    var lastSlash = include.LastIndexOf('\\');
                    // The include is split at its last backslash. The folder part is resolved
                    // against the directory of this XML file, and the file part is used as the
                    // search pattern. With no backslash, the pattern is searched in that directory
                    // itself. A folder missing on this installation gives no files.
                    var includeDir = lastSlash == -1 ? libraryComponentsDir : Path.GetFullPath(Path.Combine(libraryComponentsDir, include.Substring(0, lastSlash)));
                    var files = Directory.Exists(includeDir) ? Directory.GetFiles(includeDir, include.Substring(lastSlash + 1)) : new string[0];
                    // The exclude attribute is a semicolon-separated list of wildcard patterns:
                    // '*' becomes \w* and '.' is escaped, and matching ignores case. The regex is
                    // unanchored, so "*Test.rslib" becomes "\w*Test\.rslib" and also excludes
                    // "MyTest.rslib".
                    var excludeRegexes = (libraryIncludeNode.Attribute("exclude")?.Value ?? String.Empty)
                        .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => new Regex(s.Replace("*", "\\w*").Replace(".", "\\."),
                            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                    foreach (var file in files)
                    {
                        // Only the file name is tested against the exclude patterns, never the
                        // directory.
                        if (excludeRegexes.Any(r => r.IsMatch(Path.GetFileName(file))))
                            continue;
                        // The check is an exact string comparison against the full paths recorded
                        // so far.
                        if (!loadedLibraries.Contains(file))
                        {
                            // a robot not exposed via LibraryTypes.xml, e.g. $(WORKPATH)\media\standard\components\3HAC14550-1 IRB 460110-2.60.rslib
                            if (file.EndsWith(".rslib", System.StringComparison.OrdinalIgnoreCase))
                            {
                                // A standalone library becomes a one-variant family only if its
                                // cached LibInfo has a non-empty caption and a variant can be
                                // built from it.
                                LibInfo libInfo = LibInfoCache.GetLibInfo(file);
                                if (libInfo != null && !string.IsNullOrEmpty(libInfo.Caption))
                                {
                                    var robotVariant = GetRobotVariant(file);
                                    if (robotVariant != null)
                                    {
                                        var robotFamily = new RobotFamily(libInfo.Caption, new List<RobotVariant>{robotVariant});
                                        robotFamilies.Add(robotFamily);
                                    }
                                }
                            }
                        }
                    }
                    // Every file this Library element matched, including excluded and non-robot
                    // ones, is marked loaded, so later Library elements in any group skip it.
                    loadedLibraries.AddRange(files);
                }
            }

            // Include elements name further LibraryTypes files via "source", relative to this
            // file's directory; each one is parsed with this same method and its families are
            // appended.
            var utilityLibraryNodes = typesNode.Elements(LibraryTypesXml.Namespace + "Include");
            foreach (var utilityLibraryNode in utilityLibraryNodes)
            {
                var includedFile = Path.Combine(libraryComponentsDir, utilityLibraryNode.Attribute("source").Value);
                var moreRobotFamilies = GetRobotsFromLibraryTypesFile(includedFile);

                robotFamilies.AddRange(moreRobotFamilies);
            }

            return robotFamilies;
        }

        /// <summary>
        /// A Variant element holds semicolon-separated file names, but only elements with exactly
        /// one name are used. That name is looked up with FindFile under the components directory;
        /// unresolved files and files that give no variant are skipped.
        /// </summary>
        private static IEnumerable<RobotVariant> GetRobotVariants(XElement typeNode, string libraryComponentsDir)
        {
            var robotVariants = new List<RobotVariant>();
            var variantNodes = typeNode.Elements(LibraryTypesXml.Namespace + "Variant");

            foreach (var variantNode in variantNodes)
            {
                var fileNames = variantNode.Value.Split(";".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                if (fileNames.Length == 1)
                {
                    var fileName = fileNames[0];
                    var file = FileServices.FindFile(libraryComponentsDir, fileName);
                    if (file != null)
                    {
                        var robotVariant = GetRobotVariant(file);
                        if (robotVariant != null)
                        {
                            robotVariants.Add(robotVariant);
                        }
                    }
                }
            }

            return robotVariants;
        }

        /// <summary>
        /// Returns null when the library has no cached LibInfo or no robot model names. The image
        /// is converted to a bitmap source only when present, otherwise the variant has a null
        /// image.
        /// </summary>
        private static RobotVariant GetRobotVariant(string libraryFile)
        {
            var libInfo = LibInfoCache.GetLibInfo(libraryFile);
            if (libInfo == null)
                return null;

            var models = GetRobotModelNames(libraryFile);

            if (models == null || !models.Any())
                return null;

            var image = libInfo.Image?.ToBitmapSource();
            return new RobotVariant(libInfo.Caption, image, libraryFile, models);
        }

        /// <summary>
        /// Returns an empty list unless the provider's gallery menu is "Robots", and only
        /// flat-style providers that are available are walked.
        /// </summary>
        private static IEnumerable<RobotFamily> GetRobotFamilies(DocumentProvider provider)
        {
            var robotFamilies = new List<RobotFamily>();
            if (provider.GalleryMenu != "Robots")
                return robotFamilies;

            var rootFolder = new FolderInfo(provider, string.Empty, provider.DisplayName);
            if (provider.GalleryStyle == GalleryStyle.Flat && provider.Available)
            {
                // Collect a queue of directories with sub-directories or library type file but no library files
                var pendingFolders = new Queue<FolderInfo>();
                pendingFolders.Enqueue(rootFolder);
                while (pendingFolders.Count > 0)
                {
                    var folderInfo = pendingFolders.Dequeue();
                    // Null entries in the queue are skipped.
                    if (folderInfo == null)
                        continue;
                    // DocumentServiceGateway.Current.Browse calls CheckPreconditions, which will always
                    // return false in a library directory. Therefore we cannot use it to browse a
                    // library directory. Instead we look for LibraryTypes.xml directly.
                    var provider2 = folderInfo.Provider as FileSystemDocumentProvider;
                    // A provider that is not file-system based has no directory, so
                    // libraryTypesFile is null, File.Exists returns false and the folder is
                    // browsed instead.
                    var directory = provider2 == null ? null : Path.Combine(provider2.Url, folderInfo.Url);
                    var libraryTypesFile = directory == null ? null : Path.Combine(directory, "LibraryTypes.xml");
                    if (File.Exists(libraryTypesFile))
                    {
                        robotFamilies.AddRange(GetRobotsFromLibraryTypesFile(libraryTypesFile));
                        // A folder that has a LibraryTypes file is parsed but not descended into.
                        continue;
                    }
                    // Browse current directory and add its sub-folders to pendingFolders
                    var browseSpec = new BrowseSpec(folderInfo.Provider, folderInfo.Url, null);
                    // BrowseSync reports each sub-folder to the first callback, which queues only
                    // flat-style ones, and each document to DocumentResult.
                    DocumentManager.BrowseSync(browseSpec,
                        delegate (FolderInfo f)
                        {
                            if (f.Provider.GalleryStyle == GalleryStyle.Flat)
                                pendingFolders.Enqueue(f);
                        }, 
                        DocumentResult);
                }
            }
            // Calls CanImport on each document found while browsing and discards the result, so
            // documents add no families here.
            void DocumentResult(DocumentInfo info)
            {
                ValleTia.StationLogic.ComponentServices.CanImport(info, true);
            }
            return robotFamilies;
        }
    }
}
