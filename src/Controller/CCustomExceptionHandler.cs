using System;
using custom_exception;

namespace Controller
{
    /// <summary>
    /// Error handling 
    /// </summary>
    public class CCustomExceptionHandler:CCustomException
    {
        public CCustomExceptionHandler()
        { 
        }

        /// <summary>
        /// Sets the parameters to the Exception Class and returns the exception object.
        /// </summary>
        /// <param name="ErrorID">Error code for exception.</param>
        /// <param name="ClassName">String of problem class.</param>
        /// <param name="FunctionName">String of problem function.</param>
        /// <param name="Trace">String of trace to reconstructed problem.</param>
        /// <returns>Exception thrown on error.</returns>
        public static CCustomException CreateException(uint ErrorID, string ClassName, string FunctionName, string Trace)
        {
            // Every exception built here has the source fixed to "CoreController" and the location
            // formatted as "Class, Function". The ErrorID is passed through unchanged; callers in
            // this code mask it to its low 16 bits.
            return new CCustomException(ErrorID, "CoreController", ClassName + ", " + FunctionName, Trace);
        }
    }
}
