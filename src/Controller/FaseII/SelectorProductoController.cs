/*
 * Looks up products for purchase orders and completes each one with its tax scheme. After the
 * product repository returns them, setEsquema copies IVA and IEPS from the product's Esquema when
 * one exists. setPrecios only returns the price record for an article key.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class SelectorProductoController
    {
        private IProductoOrdenCompraRepository repository;
        private IPrecioRepository precioRepository;

        private SelectorProductoController(IProductoOrdenCompraRepository repository, IPrecioRepository precioRepository)
        {
            this.repository = repository;
            this.precioRepository = precioRepository;
        }

        /// <summary>
        /// The empty list created first is replaced by the repository result, and then each product
        /// gets its own scheme query.
        /// </summary>
        public List<ProductoOrdenCompra> getProductos(string claveProducto)
        {
            List<ProductoOrdenCompra> productos = new List<ProductoOrdenCompra>();

            productos = repository.getProductosBy(claveProducto).ToList();
            setEsquema(productos);

            return productos;
        }

        public ProductoOrdenCompra getProducto(string claveProducto)
        {
            ProductoOrdenCompra producto = repository.getProductoBy(claveProducto);
            setEsquema(producto);

            return producto;
        }

        public Precios setPrecios(string cveArt)
        {
            return precioRepository.getBy(cveArt);
        }

        private void setEsquema(List<ProductoOrdenCompra> productos)
        {
            if(productos != null && productos.Count > 0)
            {
                foreach(ProductoOrdenCompra producto in productos)
                {
                    setEsquema(producto);
                }
            }
        }

        /// <summary>
        /// Opens a new SqlEsquemaRepository for each product, so 50 products mean 50 scheme
        /// queries. A product without a scheme keeps the IVA and IEPS it came with, and a null
        /// product is skipped.
        /// </summary>
        private void setEsquema(ProductoOrdenCompra producto)
        {
            if (producto != null)
            {
                SqlEsquemaRepository esquemaRepository = new SqlEsquemaRepository();
                Esquema esquema = esquemaRepository.getByProducto(producto.Clave);

                if (esquema != null)
                {
                    producto.IVA = esquema.Iva;
                    producto.IEPS = esquema.Ieps;
                }
            }
        }

        public static SelectorProductoController getInstance()
        {
            return new SelectorProductoController
                (
                    new SqlProductoOrdenCompraRepository(), new SqlPrecioRepository()
                );
        }
    }
}
