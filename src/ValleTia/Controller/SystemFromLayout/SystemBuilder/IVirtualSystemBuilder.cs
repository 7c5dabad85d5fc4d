/*
 * Declares async preparing, creating and configuring of a virtual system from a layout model, plus
 * deleting it. It also shows an options dialog for a window handle and renders the system options
 * as HTML.
 */
using ValleTia.Controller.SystemFromLayout.Model;
using System;
using System.Threading.Tasks;

namespace ValleTia.Controller.SystemFromLayout.SystemBuilder
{
    public interface IVirtualSystemBuilder
    {
        Task PrepareSystemAsync(ISystemFromLayoutModel model);
        void DeleteSystem(ISystemFromLayoutModel model);
        Task CreateSystemAsync(ISystemFromLayoutModel model);
        Task ConfigureSystemAsync(ISystemFromLayoutModel model);
        void ShowOptionsDialog(IntPtr handle);
        string GetSystemOptionsAsHtml(ISystemFromLayoutModel model);
    }
}
