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

        /// <summary>
        /// Unfiltered activity log.
        /// </summary>
        public IEnumerable<RegistroBitacora> getRegistros()
        {
            IEnumerable<RegistroBitacora> registros = repository.getAll();
            return registros;
        }

        /// <summary>
        /// Only entries of the purchase-order activity.
        /// </summary>
        public IEnumerable<RegistroBitacora> getRegistrosOrdenesCompra()
        {
            IEnumerable<RegistroBitacora> registros = repository.getByClaveActividad(ActividadesERP.OrdenCompra);
            return registros;
        }

        public IEnumerable<RegistroBitacora> getRegistrosCambioPrecio()
        {
            IEnumerable<RegistroBitacora> registros = repository.getByClaveActividad(ActividadesERP.CambioPrecio);
            return registros;
        }

        public IEnumerable<RegistroBitacora> getRegistrosProductos()
        {
            IEnumerable<RegistroBitacora> registros = repository.getByClaveActividad(ActividadesERP.Producto);
            return registros;
        }
    }
}
