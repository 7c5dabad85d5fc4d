/*
 * Loads product/service codes and filters them in memory. filter searches the list stored by the
 * last getCodigos call, so getCodigos has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Entities;
using Model.Abstract;
using Controller;

namespace Controller
{
    public class CodigoProdServController
    {
        private ICodigoProdServRepository repository;
        private IEnumerable<CodigoProdServ> cache;

        public CodigoProdServController(ICodigoProdServRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<CodigoProdServ> getCodigos()
        {
            this.cache = this.repository.getCodigos();
            return this.cache;
        }

        public IEnumerable<CodigoProdServ> filter(string text)
        {
            // Lowercasing both sides makes the match case-insensitive on code, description or
            // type; the query runs only when the result is enumerated.
            text = text.ToLower();
            var filtered = this.cache.Where(l => l.Codigo.ToLower().Contains(text) ||
                                                 l.Descripcion.ToLower().Contains(text) ||
                                                 l.Tipo.ToLower().Contains(text));
            return filtered;
        }
    }
}
