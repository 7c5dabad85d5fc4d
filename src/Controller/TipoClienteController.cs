/*
 * Lists client types as a materialized list and looks up a single type by its description, both
 * straight from the repository.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Controller {
    public class TipoClienteController {

        private ITipoClienteRepository repository;

        public TipoClienteController(ITipoClienteRepository repository) {
            this.repository = repository;
        }

        public IEnumerable<TipoCliente> getTipos() {
            return repository.getTipos().ToList();
        }

        public TipoCliente getTipoCliente(string descripcion) => repository.getTipoCliente(descripcion);
        
    }
}
