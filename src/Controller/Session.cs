/*
 * Static properties hold the selected Empresa and Usuario for the whole process.
 */
using Model.Entities;

namespace Controller
{
    public class Session
    {
        public static Empresa EmpresaSeleccionada { get; set; }

        public static Usuario Usuario { get; set; }

    }
}
