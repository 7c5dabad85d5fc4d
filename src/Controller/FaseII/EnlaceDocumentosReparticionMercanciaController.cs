/*
 * Supports linking purchase orders to merchandise distribution. It checks that a supplier key
 * exists and lists that supplier's purchase orders only when it does. It also loads the products
 * of a chosen order by its document key and returns the supplier record. getInstance wires the SQL
 * repositories.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class EnlaceDocumentosReparticionMercanciaController
    {

        private IProveedorRepository proveedorRepository;
        private IOrdenCompraRepository ordenCompraRepository;

        public EnlaceDocumentosReparticionMercanciaController(IProveedorRepository proveedorRepository,
                                                              IOrdenCompraRepository ordenCompraRepository)
        {
            this.proveedorRepository = proveedorRepository;
            this.ordenCompraRepository = ordenCompraRepository;
        }


        public bool existProveedor(string claveProveedor)
        {
            return proveedorRepository.exist(claveProveedor);
        }

        public List<OrdenCompra> getDocumentosPorProveedor(string claveProveedor)
        {
            // Null means the supplier key was not found, while an empty list means a known
            // supplier with no orders.
            List<OrdenCompra> ordenesCompra = null;
            if (existProveedor(claveProveedor))
            {
                ordenesCompra = ordenCompraRepository.getAllOrdenesBy(claveProveedor).ToList();
            }
            return ordenesCompra;
        }

        /// <summary>
        /// No supplier check is made here; whatever the repository returns for the document key is
        /// passed through.
        /// </summary>
        public List<ProductoOrdenCompra> getProductosBy(string cveDoc)
        {
            return ordenCompraRepository.getProductosBy(cveDoc);
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }

        public static EnlaceDocumentosReparticionMercanciaController getInstance()
        {
            EnlaceDocumentosReparticionMercanciaController controller = new EnlaceDocumentosReparticionMercanciaController(
                                                                                new SqlProveedorRepository(),
                                                                                new SqlOrdenCompraRepository());
            return controller;
        }
    }
}
