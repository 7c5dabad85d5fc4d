/*
 * A task is a plain list of the mechanisms assigned to it.
 */
using System.Collections.Generic;

namespace ValleTia.Controller.SystemFromLayout.Model
{
    public class SystemFromLayoutTask : List<MechanismFacade>
    {
        public SystemFromLayoutTask() : base()
        {

        }
    }
}
