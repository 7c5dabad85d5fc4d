/*
 * Saves products and manages the product backup inventory. Batch and single saves go through the
 * ProductoServices instance from getInstance, each product getting the folio returned by the folio
 * repository. After a batch, the service is finalised once with the overall result. saveFromArsis
 * writes prices, the supplier key and the product directly through repositories. It then commits
 * or rolls back on the shared connection. The backup methods fill each backup record with
 * supplier-family data before storing it, and can list, test or empty that inventory.
 */
using System;
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using Model.Services;

namespace Controller
{
    public class ProductoController
    {
        IProductoRepository productoRepository;
        IPrecioRepository precioRepository;
        IRegistroHistorialRepository historialRepository;
        IFolioProductoRepository folioProductoRepository;
        IClaveProveedorProductoRepository claveProvProdRepository;
        IRespaldoProductoRepository respaldoRepository;
        IProveedorFamiliaRepository proveedorFamiliaRepository;
        ILineaProductoRepository lineaRepository;
        ICodigoProdServRepository codigosSatRepository;
        IInveAltaRepository inveAltaRepository;
        ISqlConnectionDB connectionDB;
        IConfiguracionRepository configRepository;
        IMULTRepository multRepository;
        IMultiInveRepository multiInveRepository;
        ProductoServices service;

        public ProductoController(ISqlConnectionDB connectionDB, IProductoRepository productoRepository, IPrecioRepository precioRepository, IRegistroHistorialRepository historialRepository, IFolioProductoRepository folioProductoRepository, IClaveProveedorProductoRepository claveProvProdRepository, IRespaldoProductoRepository respaldoRepository, IProveedorFamiliaRepository proveedorFamiliaRepository, ILineaProductoRepository lineaRepository, ICodigoProdServRepository codigosSatRepository, IInveAltaRepository inveAltaRepository, IConfiguracionRepository configRepository, IMULTRepository multRepository, IMultiInveRepository multiInveRepository)
        {
            this.productoRepository = productoRepository;
            this.precioRepository = precioRepository;
            this.historialRepository = historialRepository;
            this.folioProductoRepository = folioProductoRepository;
            this.claveProvProdRepository = claveProvProdRepository;
            this.respaldoRepository = respaldoRepository;
            this.proveedorFamiliaRepository = proveedorFamiliaRepository;
            this.lineaRepository = lineaRepository;
            this.codigosSatRepository = codigosSatRepository;
            this.inveAltaRepository = inveAltaRepository;
            this.connectionDB = connectionDB;
            this.configRepository = configRepository;
            this.multRepository = multRepository;
            this.multiInveRepository = multiInveRepository;
            this.service = ProductoServices.getInstance();
        }

        //QUERIES

        public int importarInventario(RespaldoProducto producto)
        {

            // Supplier key and supplier category come from the family found for the item's CveArt
            // and are copied onto the backup record before it is stored. A missing family makes
            // familiaProv null and the next line throws.
            ProveedorFamilia familiaProv = proveedorFamiliaRepository.getBy(producto.CveArt);
            producto.CVE_PROV = familiaProv.ClaveProv;
            producto.CVE_PROVCAT = familiaProv.CatProv;
            // Returns the repository's integer result unchanged.
            return respaldoRepository.respaldar(producto);
        }

        public IEnumerable<RespaldoProducto> getProductos()
        {
            return respaldoRepository.getProductos();
        }

        public Boolean inventarioVacio()
        {
            return respaldoRepository.isEmpty();
        }

        public void vaciarInventario() {

            respaldoRepository.vaciarInventarioRespaldo();

        }

        //SERVICIOS
        public Boolean Save(
                Usuario usuario, 
                List<Producto> productos, 
                List<ALMACENES> almacenes
            )
        {
            // Cleared first so getLogErrores reports only this batch's messages.
            service.LOG_ERRORES = "";
            var Success = true;
            foreach (var producto in productos)
            {
                // Each product is saved with finalize false, and the service is finalised once
                // after the loop. Because && short-circuits, once one save fails the rest are
                // skipped: with three products and the second failing, the third is never saved.
                Success = Success && this.Save(usuario, producto, almacenes, false);
            }

            //Antes de terminar hacemos limpia de sesion
            this.service.finalize(true, Success);
            return Success;
        }

        /// <summary>
        /// Fetches a folio per call, so in a batch each product takes the folio current when its
        /// turn comes. finalize defaults to true, so a direct single call finalises the service by
        /// itself.
        /// </summary>
        public Boolean Save(
                Usuario usuario, 
                Producto producto, 
                List<ALMACENES> almacenes,
                Boolean finalize = true
            )
        {
            var folioProducto = getNextFolio();
            return this.service.save(usuario, producto, folioProducto, almacenes, finalize);
        }

        public string getLogErrores()
        {
            return this.service.LOG_ERRORES;
        }

        public Boolean replicacionAutomaticaEnMultialmacen()
        {
            Boolean isReplicacionAutomatica = false;

            // Needs a configuration with a ConfiguracionMultialmacen; null at either level throws
            // NullReferenceException.
            var configuracion = configRepository.getConfiguracion();
            ConfiguracionMultialmacen configAlmacen = configuracion.ConfiguracionMultialmacen;
            isReplicacionAutomatica = configAlmacen.IsReplicacionAutomatica;

            return isReplicacionAutomatica;
        }

        /// <summary>
        /// Writes prices, then the supplier key, then the product. &amp;&amp; stops the chain at
        /// the first false, and the finally block then rolls everything back.
        /// </summary>
        public Boolean saveFromArsis(Producto producto)
        {
            Boolean isSuccess = true;

            try
            {
                Precios precios = Precios.From(producto);
                ClaveProveedorProducto claveProv = ClaveProveedorProducto.From(producto);

                isSuccess = isSuccess && precioRepository.save(precios);
                isSuccess = isSuccess && claveProvProdRepository.save(claveProv);
                isSuccess = isSuccess && productoRepository.Save(producto);
            }

            catch (Exception ex)
            {
                isSuccess = false;
                // isSuccess is set to false before rethrowing so the finally block rolls back. The
                // new exception carries the original as InnerException.
                throw new Exception("Error al intentar guardar producto.: " + ex.Source, ex);
            }
            finally {

                // Runs for success, a false result or an exception alike. After commit or rollback
                // the connection is closed and reopened, so it is open again for the next
                // operation.
                if (isSuccess)
                {
                    connectionDB.commit();
                }
                else {
                    connectionDB.rollback();
                }

                connectionDB.close();
                connectionDB.open();
            }

            return isSuccess;
        }

        public FolioProducto getNextFolio()
        {
            return folioProductoRepository.getUltimoFolio();
        }

        /// <summary>
        /// Checks whether a product key is already taken.
        /// </summary>
        public Boolean Exist(string clave)
        {
            return productoRepository.Exist(clave);
        }

        public Boolean existLinea(string linea)
        {
            return lineaRepository.exist(linea);
        }

        /// <summary>
        /// Checks a SAT product/service code against the codes repository.
        /// </summary>
        public Boolean existCodigoSat(string codigo)
        {
            return codigosSatRepository.exist(codigo);
        }
    }
}
