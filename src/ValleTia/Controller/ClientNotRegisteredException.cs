/*
 * Defines an ApplicationException subtype with an optional message and no extra state.
 */
using System;

namespace ValleTia.Controller
{
    public class ClientNotRegisteredException : ApplicationException
    {
        public ClientNotRegisteredException() { }
        public ClientNotRegisteredException(string message) : base(message) { }
    }
}
