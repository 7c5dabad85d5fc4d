/*
 * Prepares a purchase pre-order preview. setDatosPreOrden loads consolidated data for a date range
 * into the given PreOrdenFenix and then has it pick the lowest price; getProveedor looks up a
 * supplier by key.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System;

namespace Controller.FaseII
{
    public class PreviewOrdenController
    {
        private IPreOrdenFenixRepository repository;
        private IProveedorRepository proveedorRepository;

        private PreviewOrdenController(IPreOrdenFenixRepository repository, IProveedorRepository proveedorRepository)
        {
            this.repository = repository;
            this.proveedorRepository = proveedorRepository;
        }

        /// <summary>
        /// setPrecioMenor runs after the load so that it works on the loaded data. If either step
        /// throws, the error goes only to the console, the preorden keeps whatever had already been
        /// set, and the caller gets no signal.
        /// </summary>
        public void setDatosPreOrden(PreOrdenFenix preorden, DateTime start, DateTime end)
        {
            try
            {
                repository.setDatosConsolidados(preorden, start, end);
                preorden.setPrecioMenor();
            }
            catch(Exception e)
            {
                Console.WriteLine(string.Format("Error: {0}", e));
            }
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }

        public static PreviewOrdenController getInstance()
        {
            return new PreviewOrdenController
                (
                    new SqlPreOrdenFenixRepository(),
                    new SqlProveedorRepository()
                );
        }
    }
}
