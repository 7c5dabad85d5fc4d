/*
 * Fills a new system-from-layout model with defaults: the parent folder is the application's
 * Systems document folder, the name is the first numbered name with no existing folder under it,
 * and the tasks come from the station's valid mechanisms. The parent path is set first because the
 * name search reads it back from the controller's model.
 */
using System.Linq;

namespace ValleTia.Controller.SystemFromLayout.Model
{
    internal static class SystemFromLayoutModelInitializer
    {
        internal static void InitializeModel(SystemFromLayoutController systemFromLayoutController)
        {
            systemFromLayoutController.SetSystemParentPath(GetDefaultSystemPath());
            systemFromLayoutController.SetSystemName(GetNewSystemName(systemFromLayoutController.Model.SystemParentPath));

            InitializeTasksBasedOnSelectedMechanisms(systemFromLayoutController);
        }

        private static void InitializeTasksBasedOnSelectedMechanisms(SystemFromLayoutController systemFromLayoutController)
        {
            var mechFacades = systemFromLayoutController.GetValidMechanismsFromStation().ToArray();
            systemFromLayoutController.SetMechanismsAndTasks(mechFacades);
        }

        internal static string GetDefaultSystemPath()
        {
            return GUISupport.AppConfiguration.GetDocumentFolder(GUISupport.FolderType.Systems, true);
        }

        private static string GetNewSystemName(string systemParentPath)
        {
            // Suffixes run from 1 to 32766, and the first name with no folder wins. For example,
            // if folders for suffixes 1 and 2 exist, suffix 3 is returned. A name that fails the
            // RobApi check switches to the "Controller" prefix with the same number.
            for (int i = 1; i < 32767; i++)
            {
                var systemName = ControllerResource.CFG_WIZ_SYSTEM_DEFAULT_NAME + i;
                if (!RobotStudio.Services.RobApi.RobInstall.IsValidSystemName(systemName))
                    systemName = "Controller" + i;

                if (!System.IO.Directory.Exists(System.IO.Path.Combine(systemParentPath, systemName)))
                    return systemName;
            }

            return ControllerResource.CFG_WIZ_SYSTEM_DEFAULT_NAME + "_";
        }
    }
}
