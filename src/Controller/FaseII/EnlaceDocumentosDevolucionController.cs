/*
 * Lists the purchase receipts recorded for a supplier. Existence is checked in the supplier
 * repository first, and only then does the query go to the receipt repository.
 */
using Model.Abstract;
using Model.Entities;
using System.Linq;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class EnlaceDocumentosDevolucionController
    {
        private IProveedorRepository proveedorRepository;
        private IAltaCompraSaeRepository altaCompraRepository;

        public EnlaceDocumentosDevolucionController(IProveedorRepository proveedorRepository, IAltaCompraSaeRepository altaCompraRepository)
        {
            this.proveedorRepository = proveedorRepository;
            this.altaCompraRepository = altaCompraRepository;
        }
        public bool existProveedor(string claveProveedor)
        {
            return this.proveedorRepository.exist(claveProveedor);
        }

        /// <summary>
        /// Returns null for an unknown supplier key instead of an empty list. A known supplier's
        /// receipts are read once and materialized, so callers can enumerate them repeatedly
        /// without another query.
        /// </summary>
        public List<AltaCompraSae> getDocumentosPorProveedor(string claveProveedor)
        {
            List<AltaCompraSae> resultado = null;
            
            if (existProveedor(claveProveedor))
            {
                resultado = this.altaCompraRepository.getByClaveProveedor(claveProveedor).ToList();
            }
            return resultado;
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }

    }
}
