/*
 * Handles goods-distribution documents. It lists them and their products through the repository,
 * builds the next folio, looks up suppliers and prints a PDF using the stored configuration. Save
 * and cancel go to ReparticionMercanciaService, whose error log getLog returns.
 */
using Model.Abstract;
using Model.Concrete;
using Model.ConcreteSae7;
using Model.Entities;
using Model.Services;
using Report.Reparticion;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class ReparticionMercanciaController
    {
        private IAltaReparticionMercanciaRepository repository;
        private IConfiguracionRepository configRepository;
        private IProveedorRepository proveedorRepository;
        /// <summary>
        /// Public and created once per controller; getLog reads LOG_ERRORES from this same object.
        /// </summary>
        public ReparticionMercanciaService service;

        private ReparticionMercanciaController(IAltaReparticionMercanciaRepository repository, IProveedorRepository proveedorRepository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.proveedorRepository = proveedorRepository;
            this.configRepository = configRepository;
            service = ReparticionMercanciaService.getInstance();
        }

        public IEnumerable<AltaReparticionMercancia> getAll()
        {
            return repository.getAll();
        }

        public bool existClaveProducto(string producto)
        {
            SqlProductoRepository repository = new SqlProductoRepository();
            return repository.Exist(producto);
        }

        /// <summary>
        /// Builds the folio from the highest stored id plus one: a last id of 41 gives "RM-42".
        /// Nothing is written here, so two calls made before a save return the same folio.
        /// </summary>
        public string nextFolio()
        {
            int ultimoId = repository.getLastId();
            int nuevoFolio = ultimoId + 1;
            return string.Format("RM-{0}", nuevoFolio);
        }

        public bool save(AltaReparticionMercancia reparticionMercancia)
        {
            return service.save(reparticionMercancia);
        }

        public bool cancel(AltaReparticionMercancia reparticionMercancia)
        {
            return service.Cancel(reparticionMercancia);
        }

        public IEnumerable<AltaReparticionMercancia_Producto> getPartidasBy(string folio)
        {
            return repository.getProductosBy(folio);
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }

        /// <summary>
        /// Exceptions from reading the configuration or building the PDF are not caught and reach
        /// the caller. A false result comes only from the builder's own return value.
        /// </summary>
        public bool printPdf(AltaReparticionMercancia reparticionMercancia, string path)
        {
            bool success = false;

            PdfReporteReparticion reportService = new PdfReporteReparticion();
            Configuracion config = configRepository.getConfiguracion();
            success = reportService.build(reparticionMercancia, config, path);
            return success;
        }

        public string getLog()
        {
            return service.LOG_ERRORES;
        }

        public static ReparticionMercanciaController getInstance()
        {
            return new ReparticionMercanciaController
            (
                new SqlAltaReparticionMercanciaRepository(),
                new SqlProveedorRepository(),
                new SqlConfiguracionRepository()
            );
        }
    }
}
