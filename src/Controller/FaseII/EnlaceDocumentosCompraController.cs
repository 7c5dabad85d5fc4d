/*
 * Finds a supplier's purchase orders and the products of one order. The supplier key is checked
 * through the supplier repository before the order repository is queried.
 */
using Model.Abstract;
using Model.Entities;
using System.Linq;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class EnlaceDocumentosCompraController
    {
        private IProveedorRepository proveedorRepository;
        private IOrdenCompraRepository ordenCompraRepository;

        public EnlaceDocumentosCompraController(IProveedorRepository proveedorRepository, IOrdenCompraRepository ordenCompraRepository)
        {
            this.proveedorRepository = proveedorRepository;
            this.ordenCompraRepository = ordenCompraRepository;
        }

        public bool existProveedor(string claveProveedor)
        {
            return this.proveedorRepository.exist(claveProveedor);
        }

        /// <summary>
        /// Returns null when the supplier key does not exist, so callers can tell an unknown
        /// supplier apart from a known one. For a known supplier, the orders from the repository
        /// are materialized into a list.
        /// </summary>
        public List<OrdenCompra> getDocumentosPorProveedor(string claveProveedor)
        {
            List<OrdenCompra> resultado = null;
            
            if (existProveedor(claveProveedor))
            {
                resultado = this.ordenCompraRepository.getOrdenesBy(claveProveedor).ToList();
            }
            return resultado;
        }

        /// <summary>
        /// Passes the document key straight to the order repository without checking the supplier.
        /// </summary>
        public List<ProductoOrdenCompra> getProductosBy(string cveDoc)
        {
            return this.ordenCompraRepository.getProductosBy(cveDoc);
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }
    }
}
