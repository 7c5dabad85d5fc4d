/*
 * Chooses, from one RobotWare description, which system builder and model validator to use. Both
 * methods test IsRpkBased the same way, so for a given RobotWareInfo they either both return
 * Gandalf implementations or both throw NotSupportedException.
 */
using System;

using ValleTia.Controller.SystemFromLayout.Model.Validation;

using RobotStudio.Services.Systems;

namespace ValleTia.Controller.SystemFromLayout.SystemBuilder
{
    /// <summary>
    /// Class VirtualSystemBuilderFactory.
    /// </summary>
    public static class VirtualSystemBuilderFactory
    {
        /// <summary>
        /// Method GetVirtualSystemBuilder.
        /// </summary>
        /// <param name="robotWareInfo">RobotWare information.</param>
        /// <returns>Virtual System Builder.</returns>
        /// <exception cref="T:System.NotSupportedException">Throws exception if robotWareInfo is 5.x based.</exception>
        public static IVirtualSystemBuilder GetVirtualSystemBuilder(RobotWareInfo robotWareInfo)
        {
            // This is the only supported case. A null robotWareInfo fails here with a
            // NullReferenceException before any check is made.
            if (robotWareInfo.IsRpkBased)
            {
                // A new builder is made on every call, and nothing is cached or shared between
                // callers.
                return new VirtualSystemBuilderGandalf();
            }

            // Any info that is not RPK based ends here, with no fallback builder.
            throw new NotSupportedException("RobotWare 5.x not supported");
        }

        /// <summary>
        /// Method GetModelValidator.
        /// </summary>
        /// <param name="robotWareInfo">RobotWare information.</param>
        /// <param name="errorInfo">Model data error info.</param>
        /// <returns>Model Validator.</returns>
        /// <exception cref="T:System.NotSupportedException">Throws exception if robotWareInfo is 5.x based.</exception>
        public static IModelValidator GetModelValidator(RobotWareInfo robotWareInfo, IModelDataErrorInfo errorInfo)
        {
            // Uses the same condition as GetVirtualSystemBuilder, so the validator choice stays in
            // step with the builder choice.
            if (robotWareInfo.IsRpkBased)
            {
                // errorInfo is passed through without a null check.
                return new GandalfValidator(errorInfo);
            }

            throw new NotSupportedException("RobotWare 5.x not supported");
        }
    }
}
