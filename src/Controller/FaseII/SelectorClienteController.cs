/*
 * Backs an ERP client picker. getClientes loads the clients and keeps them as the cache that
 * filter searches; getTipoCliente asks the repository for a client's type.
 */
using Model.Abstract;
using Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class SelectorClienteController
    {
        private IClienteErpRepository clienteRepository;
        private IEnumerable<ClienteErp> cache;

        public SelectorClienteController(IClienteErpRepository clienteRepository)
        {
            this.clienteRepository = clienteRepository;
        }

        public IEnumerable<ClienteErp> getClientes()
        {
            IEnumerable<ClienteErp> clientes = clienteRepository.getClientes();
            cache = clientes;
            return clientes;
        }

        /// <summary>
        /// getClientes must run first, or cache is null and Where throws. Matching is a lowercase
        /// substring test on name, key, street or phone, so "sa" matches any of those containing
        /// "SA".
        /// </summary>
        public IEnumerable<ClienteErp> filter(string text)
        {
            text = text.ToLower();
            return cache.Where
                (
                        l => l.NOMBRE.ToLower().Contains(text) ||
                        l.CLAVE.ToLower().Contains(text) ||
                        l.CALLE.ToLower().Contains(text) ||
                        l.TELEFONO.ToLower().Contains(text)
                );
        }

        public string getTipoCliente(string clave)
        {
            return clienteRepository.getTipoCliente(clave);
        }
    }
}
