/*
 * Passes the operation type to the repository and returns its third-party operations as given,
 * without buffering or filtering.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;

namespace Controller {
    public class OperacionesTerceroController {

        private IOPER_TERCERORepository repository;

        public OperacionesTerceroController(IOPER_TERCERORepository repository) {
            this.repository = repository;
        }

        public IEnumerable<OPER_TERCERO> getOperaciones(int tipo) {
            return repository.getOperaciones(tipo);
        }
    }
}
