/*
 * Gives a product-entry screen what it needs to add products: ten injected repositories supply the
 * lookup lists, and a ProductoServices obtained from ProductoServices.getInstance does the saving.
 * A caller can fill its selectors with the get methods, check a key with existeClave, and call
 * save. After save, it reads getLogErrores, which returns the service's LOG_ERRORES text.
 * getInstance builds a ready controller from concrete Sql repositories, plus the Mock classes for
 * accounting classification and costing.
 */
using System;
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using Model.Concrete;
using Model.Mock;
using Model.Services;

namespace Controller.FaseII
{
    public class AltaProductoController
    {
        private IProductoRepository productoRepository;
        private ILineaProductoRepository lineaProductoRepository;
        private IClasificacionContableRepository clasificacionContableRepository;
        private IUnidadMedidaRepository unidadMedidaRepository;
        private ICodigoProdServRepository codigoProdServRepository;
        private ICosteoRepository costeoRepository;
        private IEsquemaRepository esquemaRepository;
        private IProveedorRepository proveedorRepository;
        private ICategoriaProveedorRepository categoriaRepository;
        private IFolioProductoRepository folioProductoRepository;
        /// <summary>
        /// The only member shared across calls: save writes through it and getLogErrores reads its
        /// LOG_ERRORES afterwards.
        /// </summary>
        private ProductoServices services;

        public AltaProductoController(IProductoRepository productoRepository, ILineaProductoRepository lineaProductoRepository, IClasificacionContableRepository clasificacionContableRepository, IUnidadMedidaRepository unidadMedidaRepository, ICodigoProdServRepository codigoProdServRepository, ICosteoRepository costeoRepository, IEsquemaRepository esquemaRepository, IProveedorRepository proveedorRepository, ICategoriaProveedorRepository categoriaRepository, IFolioProductoRepository folioProductoRepository)
        {
            this.productoRepository = productoRepository;
            this.lineaProductoRepository = lineaProductoRepository;
            this.clasificacionContableRepository = clasificacionContableRepository;
            this.unidadMedidaRepository = unidadMedidaRepository;
            this.codigoProdServRepository = codigoProdServRepository;
            this.costeoRepository = costeoRepository;
            this.esquemaRepository = esquemaRepository;
            this.categoriaRepository = categoriaRepository;
            this.proveedorRepository = proveedorRepository;
            this.folioProductoRepository = folioProductoRepository;
            // The service is not a constructor parameter, so even a controller built with
            // substitute repositories saves through the object ProductoServices.getInstance
            // returns.
            this.services = ProductoServices.getInstance();
        }

        /// <summary>
        /// Passes straight to the service, which takes the user first. The Boolean is the service's
        /// own result; explanations of a false result are read through getLogErrores.
        /// </summary>
        public Boolean save(List<Producto> productos, Usuario user, List<ALMACENES> almacenes)
        {

            return this.services.save(user, productos,almacenes);
        }

        /// <summary>
        /// Returns whatever getUltimoFolio yields, with no increment or change made here.
        /// </summary>
        public FolioProducto getNextFolio()
        {
            return folioProductoRepository.getUltimoFolio();
        }

        /// <summary>
        /// Only meaningful after save, since it reads the text the service left in LOG_ERRORES.
        /// </summary>
        public String getLogErrores() {
            return this.services.LOG_ERRORES;
        }

        /// <summary>
        /// Lets the caller reject a duplicate key before it reaches save.
        /// </summary>
        public Boolean existeClave(String clave)
        {
            return this.productoRepository.Exist(clave);
        }

        public IEnumerable<LineaProducto> getLineas()
        {
            return this.lineaProductoRepository.search();
        }

        public IEnumerable<ClasificacionContable> getClasificaciones()
        {
            return this.clasificacionContableRepository.getAll();
        }

        public IEnumerable<UnidadMedida> getUnidades()
        {
            return this.unidadMedidaRepository.getUnidades();
        }

        public IEnumerable<CodigoProdServ> getCodigosSat()
        {
            return this.codigoProdServRepository.getCodigos();
        }

        public IEnumerable<Costeo> getCosteos()
        {
            return this.costeoRepository.getAll();
        }

        public IEnumerable<Esquema> getEsquemas()
        {
            return this.esquemaRepository.getEsquemas();
        }

        public IEnumerable<CategoriaProveedor> getCategorias()
        {
            return this.categoriaRepository.getCategorias();
        }

        public IEnumerable<Proveedor> getProveedores()
        {
            return this.proveedorRepository.getProveedores();
        }

        /// <summary>
        /// Factory that wires every dependency. SqlProductoRepository receives null as its
        /// constructor argument. The classification and costing lists come from the Mock repository
        /// classes rather than Sql ones.
        /// </summary>
        public static AltaProductoController getInstance() {
            AltaProductoController controller = new AltaProductoController(
                new SqlProductoRepository(null),
                new SqlLineaProductoRepository(),
                new MockClasificacionContableRepository(),
                new SqlUnidadMedidaRepository(),
                new SqlCodigoProdServRepository(),
                new MockCosteoRepository(),
                new SqlEsquemaRepository(),
                new SqlProveedorRepository(),
                new SqlCategoriaProveedorRepository(),
                new SqlFolioProductoRepository()
            );
            return controller;
        }


    }
}
