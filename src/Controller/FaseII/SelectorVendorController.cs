/*
 * Backs a seller picker. getVendedores loads all sellers and caches them for filter, and
 * getVendedor fetches one seller by key.
 */
using Model.Abstract;
using Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class SelectorVendorController
    {
        private IVENDRepository vendRepository;

        private IEnumerable<VEND> cache;

        public SelectorVendorController(IVENDRepository vendRepository)
        {
            this.vendRepository = vendRepository;
        }

        /// <summary>
        /// A null or empty key returns null without a repository call.
        /// </summary>
        public VEND getVendedor(string clave)
        {
            VEND vendedor = null;
            if(!string.IsNullOrEmpty(clave))
            {
                vendedor = vendRepository.getByClave(clave);
            }

            return vendedor;
        }

        public IEnumerable<VEND> getVendedores()
        {
            IEnumerable<VEND> vendedores = vendRepository.getAll();
            cache = vendedores;
            return vendedores;
        }

        /// <summary>
        /// getVendedores must run first so that cache is set. Matches name, seller key or email as
        /// lowercase substrings, and the match runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<VEND> filter(string text)
        {
            text = text.ToLower();
            return cache.Where
                (
                        l => l.NOMBRE.ToLower().Contains(text) ||
                        l.CVE_VEND.ToLower().Contains(text) ||
                        l.CORREOE.ToLower().Contains(text)
                );
        }
    }
}
