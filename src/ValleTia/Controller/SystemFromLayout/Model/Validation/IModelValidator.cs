/*
 * A check that validates a layout model and reports into assignable error info.
 */
namespace ValleTia.Controller.SystemFromLayout.Model.Validation
{
    public interface IModelValidator
    {
        IModelDataErrorInfo ErrorInfo { get; set; }
        bool Validate(ISystemFromLayoutModel model);
    }
}
