/*
 * Returns third-party types from the repository as given, with no buffering or filtering.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;

namespace Controller {
    public class TipoTerceroController {

        private ITIPO_TERCERORepository repository;

        public TipoTerceroController(ITIPO_TERCERORepository repository) {
            this.repository = repository;
        }

        public IEnumerable<TIPO_TERCERO> getTipos() {
            return repository.getTipos();
        }
    }
}
