/*
 * Lists suppliers from the repository and filters them by text. getProveedores replaces the cache
 * that filter searches. Matching is case-insensitive on name, key, street and phone, so
 * getProveedores must run before filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;

namespace Controller
{
    public class ProveedorController
    {

        private IProveedorRepository repository;

        private IEnumerable<Proveedor> cache = null;

        public ProveedorController(IProveedorRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<Proveedor> getProveedores()
        {
            cache = repository.getProveedores();
            return cache;
        }

        /// <summary>
        /// Returns a deferred query over the cache. Matching happens when the caller enumerates it,
        /// against whatever cache holds at that time.
        /// </summary>
        public IEnumerable<Proveedor> filter(string text)
        {
            text = text.ToLower();
            var result = cache.Where(l => l.Nombre.ToLower().Contains(text) ||
                                                  l.Clave.ToLower().Contains(text) ||
                                                  l.Calle.ToLower().Contains(text) ||
                                                  l.Telefono.ToLower().Contains(text)
                                           );
            return result;
        }

    }
}
