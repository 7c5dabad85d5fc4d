/*
 * Keeps the most recently loaded product lines in a cache field. getLineas refreshes that cache
 * from the repository, and filter searches only that cache, so getLineas must run first or filter
 * throws on the null cache.
 */
using System;
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using System.Linq;

namespace Controller
{
    public class LineaProductoController
    {
        ILineaProductoRepository repository;
        IEnumerable<LineaProducto> cache;

        public LineaProductoController(ILineaProductoRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<LineaProducto> getLineas()
        {
            cache = repository.search();
            return cache;
        }

        /// <summary>
        /// Case-insensitive substring match on Linea, Descripcion or CuentaContable; "caj" matches
        /// any of them containing "Caj". The query is lazy, so it runs against the cache when it is
        /// enumerated.
        /// </summary>
        public IEnumerable<LineaProducto> filter(String text)
        {
            text = text.ToLower();
            return this.cache
                .Where(
                    l => l.Linea.ToLower().Contains(text) || l.Descripcion.ToLower().Contains(text) || l.CuentaContable.ToLower().Contains(text)
                );
        }

        /// <summary>
        /// Saving does not refresh the cache; call getLineas again to see the saved line in filter.
        /// </summary>
        public Boolean save(LineaProducto lineaProducto)
        {
            return this.repository.save(lineaProducto);
        }
    }
}
