/*
 * Searches ERP clients by name or by key through the repository. Each result comes back as a
 * materialized list, so the query runs before the caller receives it.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Controller {
    public class SeleccionClienteController {

        private IClienteErpRepository repository;

        public SeleccionClienteController(IClienteErpRepository repository) {
            this.repository = repository;
        }

        public List<ClienteErp> searchClientesNombre(string nombre) {
            return repository.searchClientesNombre(nombre).ToList();
        }

        public List<ClienteErp> searchClientesClave(string clave) {
            return repository.searchClientesClave(clave).ToList();
        }
    }
}
