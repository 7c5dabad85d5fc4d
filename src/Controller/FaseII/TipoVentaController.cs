/*
 * Passes sale-type lookups through to an ITipoVentaRepository. getTipos materialises the full
 * sequence with ToList, so callers get a finished list, and getTipoVenta fetches one type by its
 * key.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class TipoVentaController
    {
        private ITipoVentaRepository repository;

        public TipoVentaController(ITipoVentaRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<TipoVenta> getTipos()
        {
            return repository.getTipos().ToList();
        }


        public TipoVenta getTipoVenta(int clave)
        {
            return repository.getTipoVenta(clave);

        }

    }
}
