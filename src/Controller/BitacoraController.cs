/*
 * Read-only access to log records, either all of them or those of one ERP activity key, each
 * method passing straight through to IBitacoraRepository.
 */
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using Report;

namespace Controller
{
    public class BitacoraController
    {
        IBitacoraRepository repository;

        public BitacoraController(IBitacoraRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<RegistroBitacora> getRegistros()
        {
            return repository.getAll();
        }

        /// <summary>
        /// The three filtered queries differ only in the ActividadesERP key they pass: purchase
        /// orders, price changes or products.
        /// </summary>
        public IEnumerable<RegistroBitacora> getRegistrosOrdenesCompra()
        {
            return repository.getByClaveActividad(ActividadesERP.OrdenCompra);
        }

        public IEnumerable<RegistroBitacora> getRegistrosCambioPrecio()
        {
            return repository.getByClaveActividad(ActividadesERP.CambioPrecio);
        }

        public IEnumerable<RegistroBitacora> getRegistrosProductos()
        {
            return repository.getByClaveActividad(ActividadesERP.Producto);
        }
    }
}
