/*
 * Loads tax schemes and filters them in memory by key or description, ignoring case. filter works
 * on the list kept by the last getEsquema call, so getEsquema has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Entities;
using Model.Abstract;
using Controller;

namespace Controller
{
    public class EsquemaController
    {
        private IEsquemaRepository repository;
        private IEnumerable<Esquema> cache;

        public EsquemaController(IEsquemaRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<Esquema> getEsquema()
        {
            this.cache = this.repository.getEsquemas();
            return this.cache;
        }

        public IEnumerable<Esquema> filter(string text)
        {
            text = text.ToLower();
            var filtered = this.cache.Where(l => l.Clave.ToLower().Contains(text) ||
                                                 l.Descripcion.ToLower().Contains(text));
            return filtered;
        }
    }
}
