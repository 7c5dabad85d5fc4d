/*
 * Backs a SAE client picker. getClientes loads the clients into the cache that filter searches,
 * and getCliente fetches one client by key.
 */
using Model.Abstract;
using Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class SelectorClienteSaeController
    {
        private IClienteSaeRepository clienteRepository;
        private IEnumerable<ClienteSae> cache;

        public SelectorClienteSaeController(IClienteSaeRepository clienteRepository)
        {
            this.clienteRepository = clienteRepository;
        }

        public IEnumerable<ClienteSae> getClientes()
        {
            IEnumerable<ClienteSae> clientes = clienteRepository.getClientes();
            cache = clientes;
            return clientes;
        }

        /// <summary>
        /// A null or empty key returns null without querying the repository.
        /// </summary>
        public ClienteSae getCliente(string clave)
        {
            ClienteSae cliente = null;
            if(!string.IsNullOrEmpty(clave))
            {
                cliente = clienteRepository.getClienteByClave(clave);
            }

            return cliente;
        }

        /// <summary>
        /// getClientes must run first; while cache is still null, Where throws
        /// ArgumentNullException. Where is deferred, so the lowered text is matched only when the
        /// caller enumerates the result.
        /// </summary>
        public IEnumerable<ClienteSae> filter(string text)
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
    }
}
