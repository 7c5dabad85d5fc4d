/*
 * Handles the lookups and writes behind a product price change. setPreciosYEsquema fills a
 * product's prices and tax scheme from their repositories. CambiarPrecio stamps a change with a
 * folio and then writes a change record, a history entry and an InveCP record. The exist and get
 * pairs check and resolve codes for line, unit, scheme, supplier, supplier category and
 * product/service code. The folio is read from the folio repository once and then held in
 * CacheFolio, which every later CambiarPrecio call on the same instance reuses.
 */
using System;
using Model.Entities;
using Model.Abstract;
using Controller;
using Model.Concrete;

namespace Controller
{
    public class CambioPrecioController
    {
        private IProductoOrdenCompraRepository repository;
        private IRegistroHistorialRepository historialRepository;
        private IPrecioRepository preciosRepository;
        private IProductoCambioPrecioRepository cambioPrecioRepository;
        private IFolioCambioPrecioRepository folioRepository;
        private IEsquemaRepository esquemaRepository;
        private IProductoOrdenCompraRepository productoOrdenCompraRepository;
        private IInveCPRepository inveCPRepository;
        private ILineaProductoRepository lineaRepository;
        private IUnidadMedidaRepository unidadMedidaRepository;
        private IProveedorRepository proveedorRepository;
        private ICategoriaProveedorRepository categoriaRepository;
        private ICodigoProdServRepository codigoProdServRepository;

        /// <summary>
        /// Filled by the first getNextFolio call and never cleared in this class, so all price
        /// changes made through one controller instance carry the same folio.
        /// </summary>
        private FolioCambioPrecio CacheFolio { get; set; }

        public CambioPrecioController(IProductoOrdenCompraRepository repository, IRegistroHistorialRepository historialRepository,
            IPrecioRepository preciosRepository, IProductoCambioPrecioRepository cambioPrecioRepository, IFolioCambioPrecioRepository folioRepository,
            IEsquemaRepository esquemaRepository, IProductoOrdenCompraRepository productoOrdenCompraRepository, IInveCPRepository inveCPRepository,
            ILineaProductoRepository lineaRepository, IUnidadMedidaRepository unidadMedidaRepository, IProveedorRepository proveedorRepository,
            ICategoriaProveedorRepository categoriaRepository, ICodigoProdServRepository codigoProdServRepository)
        {
            this.repository = repository;
            this.historialRepository = historialRepository;
            this.preciosRepository = preciosRepository;
            this.cambioPrecioRepository = cambioPrecioRepository;
            this.folioRepository = folioRepository;
            this.esquemaRepository = esquemaRepository;
            this.productoOrdenCompraRepository = productoOrdenCompraRepository;
            this.inveCPRepository = inveCPRepository;
            this.lineaRepository = lineaRepository;
            this.unidadMedidaRepository = unidadMedidaRepository;
            this.proveedorRepository = proveedorRepository;
            this.categoriaRepository = categoriaRepository;
            this.codigoProdServRepository = codigoProdServRepository;
        }

        public void setPreciosYEsquema(ProductoOrdenCompra producto)
        {
            Precios precios = this.preciosRepository.getBy(producto.Clave);
            Esquema esquema = this.esquemaRepository.getByProducto(producto.Clave);

            // When no scheme is found for the product, IVA and IEPS fall back to 0 and
            // ClaveEsquema becomes null; the prices are assigned exactly as the repository
            // returned them, null included.
            producto.IVA = esquema?.Iva ?? 0;
            producto.IEPS = esquema?.Ieps ?? 0;
            producto.ClaveEsquema = esquema?.Clave;
            producto.Precios = precios;
        }

        /// <summary>
        /// Returns true only if every write reports success; any exception is written to the
        /// console and turns the result into false, and the method itself issues no commit or
        /// rollback.
        /// </summary>
        public bool CambiarPrecio(Usuario usuario, ProductoCambioPrecio producto)
        {
            bool success = true;
            try
            {
                // A cached folio wins over a new read, so only the first call on this instance
                // queries the folio repository.
                FolioCambioPrecio folioCambioPrecio = CacheFolio ?? getNextFolio();

                // The folio is put on the product before the change record is saved, so the saved
                // row carries it.
                producto.Folio = folioCambioPrecio.Folio;

                RegistroHistorial registro = RegistroHistorial.From(usuario, producto, folioCambioPrecio);
                InveCP inveCP = FactoryInveCP.createInstance(folioCambioPrecio.Folio, usuario.Name, producto);

                // The && chain skips the history save once the change save fails, and the InveCP
                // save below runs only when both earlier saves succeeded.
                success = success && this.cambioPrecioRepository.save(producto);
                success = success && this.historialRepository.save(registro);

                if (success)
                {
                    success = success && this.inveCPRepository.save(inveCP);
                }
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine("Error: {0}", e);
            }

            return success;
        }

        private FolioCambioPrecio getNextFolio()
        {
            FolioCambioPrecio folio = this.folioRepository.getUltimoFolio();
            this.CacheFolio = folio;
            return folio;
        }

        public ProductoOrdenCompra getProductoBy(string textToSearch)
        {
            return this.productoOrdenCompraRepository.getProductoBy(textToSearch);
        }

        public bool existLinea(string nuevaLinea)
        {
            return this.lineaRepository.exist(nuevaLinea);
        }

        /// <summary>
        /// Each get method from here on returns one field of the record its lookup finds: Linea
        /// here, Clave for unit, scheme, supplier and category, and Codigo for the product/service
        /// code. In each case the field is read straight off the lookup result, with no null check.
        /// </summary>
        public string getLinea(string nuevaLinea)
        {
            LineaProducto lineaProducto = this.lineaRepository.getLineaBy(nuevaLinea);
            return lineaProducto.Linea;
        }

        public bool existUnidadMedida(string unidad)
        {
            return this.unidadMedidaRepository.exist(unidad);
        }

        public string getUnidadMedida(string unidad)
        {
            UnidadMedida unidadMedida = this.unidadMedidaRepository.getUnidadBy(unidad);
            return unidadMedida.Clave;
        }

        public bool existEsquema(string esquema)
        {
            return this.esquemaRepository.exist(esquema);
        }

        public string getEsquema(string esquema)
        {
            Esquema esquemaObj = this.esquemaRepository.getByEsquema(esquema);
            return esquemaObj.Clave;
        }

        public bool existClaveProveedor(string clave)
        {
            return this.proveedorRepository.exist(clave);
        }

        public string getClaveProveedor(string clave)
        {
            Proveedor proveedor = this.proveedorRepository.getBy(clave);
            return proveedor.Clave;
        }

        public bool existCategoriaProveedor(string clave)
        {
            return this.categoriaRepository.exist(clave);
        }

        public string getCategoriaProveedor(string clave)
        {
            CategoriaProveedor categoriaProveedor = this.categoriaRepository.getBy(clave);
            return categoriaProveedor.Clave;
        }

        public bool existCodigoProdServ(string clave)
        {
            return this.codigoProdServRepository.exist(clave);
        }

        public string getCodigoProdServ(string clave)
        {
            CodigoProdServ codigoProdServ = this.codigoProdServRepository.getBy(clave);
            return codigoProdServ.Codigo;
        }
    }
}
