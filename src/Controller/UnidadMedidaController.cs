/*
 * Loads measurement units into a cache field and filters them in memory. getUnidades must be
 * called before filter, which otherwise throws on the null cache.
 */
using System;
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using System.Linq;

namespace Controller
{
    public class UnidadMedidaController
    {
        IUnidadMedidaRepository repository;
        IEnumerable<UnidadMedida> cache;

        public UnidadMedidaController(IUnidadMedidaRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<UnidadMedida> getUnidades()
        {
            cache = repository.getUnidades();
            return cache;
        }

        /// <summary>
        /// Case-insensitive substring match against Clave, Nombre or Simbolo of the cached units,
        /// evaluated lazily when enumerated.
        /// </summary>
        public IEnumerable<UnidadMedida> filter(String text)
        {
            text = text.ToLower();
            return this.cache
                .Where(
                    l => l.Clave.ToLower().Contains(text) || l.Nombre.ToLower().Contains(text) || l.Simbolo.ToLower().Contains(text)
                );
        }

    }
}
