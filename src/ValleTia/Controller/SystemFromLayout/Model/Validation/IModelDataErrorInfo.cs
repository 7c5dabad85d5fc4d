/*
 * Adds methods to the standard INotifyDataErrorInfo for adding and removing per-property errors,
 * which can be marked as warnings.
 */
using System.ComponentModel;

namespace ValleTia.Controller.SystemFromLayout.Model.Validation
{
    public interface IModelDataErrorInfo : INotifyDataErrorInfo
    {
        void AddError(string propertyName, string error, bool isWarning = false);
        void RemoveError(string propertyName, string error);
    }
}
