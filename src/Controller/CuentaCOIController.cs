/*
 * Returns the COI accounts matching a filter text, materialized into a list so the repository
 * query is enumerated once before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Entities;
using Model.Abstract;
using Controller;

namespace Controller
{
    public class CuentaCOIController
    {
        private ICuentaCOIRepository repository;

        public CuentaCOIController(ICuentaCOIRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<CuentaCOI> getCuentas(string filter)
        {
            return this.repository.getCuentasByFilter(filter).ToList();
        }
    }
}
