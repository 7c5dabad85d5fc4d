/*
 * Prepares and saves transfers made by splitting goods among destinations. setDatosPartida fills a
 * line from product and price data, and getFolioConsecutivo proposes the next folio. saveTraspasos
 * saves three transfers through TraspasoServices and then closes the transaction once with the
 * combined result. The configuration and warehouse repositories supply the default warehouse, the
 * company name and the warehouses that printPdf prints.
 */
using Model.Abstract;
using Model.Concrete;
using Model.ConcreteSae7;
using Model.Entities;
using Model.Services;
using Report.Traspasos;
using System;

namespace Controller.FaseII
{
    public class TraspasosPorReparticionController
    {

        private IProductoOrdenCompraRepository productoRepository;
        private IAltaTraspasoSaeRepository traspasoRepository;
        private IPrecioRepository precioRepository;
        private IALMACENESRepository almacenesRepository;
        private IConfiguracionRepository configRepository;

        private TraspasoServices service;

        public TraspasosPorReparticionController(IAltaTraspasoSaeRepository traspasoRepository, IProductoOrdenCompraRepository productoRepository, 
                                                    IPrecioRepository precioRepository,IALMACENESRepository almacenesRepository, IConfiguracionRepository configRepository)
        {
            this.traspasoRepository = traspasoRepository;
            this.productoRepository = productoRepository;
            this.precioRepository = precioRepository;
            this.almacenesRepository = almacenesRepository;
            this.configRepository = configRepository;
            service = TraspasoServices.getInstance();
        }

        /// <summary>
        /// Looks the product up by the key currently in p.Producto, and leaves the line unchanged
        /// when nothing is found. When the product is found, the key is replaced by the stored
        /// Clave and cost, stock, units, type and department are copied. Precio is the public
        /// price, or 0 when the product has no price record.
        /// </summary>
        public void setDatosPartida(AltaTraspasoSae_PartidaReparticion p)
        {
            ProductoOrdenCompra prodBD = productoRepository.getProductoBy(p.Producto);
            if (prodBD != null)
            { 
                // Attaches the price record to the product so that the Precio assignment below can
                // read PrecioPublico from it.
                prodBD.Precios = setPrecios(p.Producto);
                
                p.Producto = prodBD.Clave;
                p.Descripcion = prodBD.Descripcion;
                p.CostoPorUnidad = prodBD.COSTO_PROM;
                p.Existencia = prodBD.EXIST;
                p.TipoProducto = prodBD.TipoProducto;
                p.UnidadMedida = prodBD.Unidad;
                p.UnidadEmpaque = prodBD.UnidadEmpaque;
                p.Departamento = prodBD.Linea;
                p.Precio = (prodBD.Precios != null) ? prodBD.Precios.PrecioPublico : 0;
            
            }
        }

        private Precios setPrecios(string producto)
        {
            return precioRepository.getBy(producto);
        }

        /// <summary>
        /// Derives the folio from the current record count. With 41 transfers stored, the result is
        /// "12-TPS42".
        /// </summary>
        public string getFolioConsecutivo()
        {
            int consecutivo = traspasoRepository.count();
            return String.Format("12-TPS{0}", consecutivo + 1);

        }

        public int getNumeroAlmacen()
        {
            Configuracion configuración = configRepository.getConfiguracion();
            return configuración?.ConfiguracionMultialmacen?.AlmacenDefault ?? 0;

        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first failure, so if traspasoCB fails, traspasoFM is
        /// never attempted. Each exit is saved with false as the second argument, and
        /// finalizeTransaction receives the overall result once, after the attempts.
        /// </summary>
        public bool saveTraspasos(AltaTraspasoSae traspasoCM, AltaTraspasoSae traspasoCB, AltaTraspasoSae traspasoFM)
        {
            bool isRegistered = true;
            isRegistered = isRegistered && service.saveSalida(traspasoCM, false);
            isRegistered = isRegistered && service.saveSalida(traspasoCB, false);
            isRegistered = isRegistered && service.saveSalida(traspasoFM, false);

            // Runs even after a failed save, and passes false in that case.
            service.finalizeTransaction(isRegistered);
            
            return isRegistered;
        }

        public string getLog()
        {
            return service.LOG_ERRORES;
        }

        /// <summary>
        /// Returns the company name from the configuration, or null when no configuration exists.
        /// </summary>
        public string getSucursal()
        {
            Configuracion configuración = configRepository.getConfiguracion();

            return configuración?.DatosEmpresa.Nombre;
        }

        /// <summary>
        /// Looks up both warehouses by the transfer's numbers and hands them with the configuration
        /// to PdfReporteTraspaso. This method does not catch exceptions.
        /// </summary>
        public bool printPdf(AltaTraspasoSae traspaso, string path)
        {
            bool isObtained = false;
            PdfReporteTraspaso pdfReporteTraspaso = new PdfReporteTraspaso();

            Configuracion configuracion = configRepository.getConfiguracion();
            ALMACENES almacenOrigen = getAlmacenBy(traspaso.NumeroAlmacen);
            ALMACENES almacenDestino = getAlmacenBy(traspaso.NumeroAlmacenDestino);

            isObtained = pdfReporteTraspaso.build(traspaso, almacenOrigen, almacenDestino, configuracion, path);

            return isObtained;

        }

        private ALMACENES getAlmacenBy(int numeroAlmacenDestino)
        {
            return almacenesRepository.getBy(numeroAlmacenDestino);
        }

        /// <summary>
        /// Builds the controller over SQL repositories for transfers, products, prices, warehouses
        /// and configuration.
        /// </summary>
        public static TraspasosPorReparticionController getInstance()
        {
            IAltaTraspasoSaeRepository traspasoRepository = new SqlAltaTraspasoSaeRepository(null);
            IProductoOrdenCompraRepository productoRepository = new SqlProductoOrdenCompraRepository(null);
            IPrecioRepository precioRepository = new SqlPrecioRepository(null);
            IALMACENESRepository almacenesRepository = new SqlALMACENESRepository();
            IConfiguracionRepository configRepository = new SqlConfiguracionRepository();

            return new TraspasosPorReparticionController(traspasoRepository, productoRepository, precioRepository, almacenesRepository, configRepository);
        }
    }
}
