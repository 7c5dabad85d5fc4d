/*
 * Manages invoices. It lists headers with their status, returns the lines of a document, checks
 * product keys and warehouse stock, and proposes the next folio from the invoice folio series. It
 * sends save and cancel to FacturaServices together with the current user. Printing reads the
 * configuration through a fresh SQL repository rather than the injected one. getInstance builds
 * the ConcreteSae7 repositories for documents, lines, folios and stock, and the Concrete one for
 * configuration.
 */
using Model.Abstract;
using Model.Entities;
using Model.Services;
using System;
using System.Collections.Generic;
using Report.Facturas;
using Model.Concrete;
using Model.ConcreteSae7;

namespace Controller.FaseII
{
    public class FacturaController
    {
        private IFACTFRepository repository;
        private IPAR_FACTFRepository partidasRepository;
        private IFOLIOSFRepository foliosFRepository;
        private IMULTRepository multRepository;
        private IConfiguracionRepository configRepository;
        private FacturaServices servicio;


        public FacturaController(IFACTFRepository repository, IPAR_FACTFRepository partidasRepository,
            IFOLIOSFRepository foliosFRepository, IMULTRepository multRepository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.partidasRepository = partidasRepository;
            this.foliosFRepository = foliosFRepository;
            this.multRepository = multRepository;
            this.configRepository = configRepository;
            // The service object is not injected but fetched from FacturaServices.getInstance. Its
            // LOG_ERRORES is what getLog returns.
            this.servicio = FacturaServices.getInstance();
        }

        public IEnumerable<FACTF> getAll()
        {
            return repository.getAllEstatus();
        }


        /// <summary>
        /// Unlike ComprasController.getPartidasBy, the lines are returned in repository order with
        /// no sort by NUM_PAR.
        /// </summary>
        public IEnumerable<PAR_FACTF> getPartidasBy(String claveDocumento)
        {
            return partidasRepository.getBy(claveDocumento);
        }


        public bool existArticuloEnAlmacen(string claveArticulo, int almancen)
        {
            return multRepository.existArticuloEnAlmacen(claveArticulo, almancen);
        }

        public bool save(AltaFacturaSae facturaSae, Usuario currentUser)
        {
            return servicio.save(facturaSae, currentUser);
        }

        /// <summary>
        /// The result comes straight from the service. Unlike ComprasController.cancel, no remote
        /// cancel follows.
        /// </summary>
        public bool cancel(AltaFacturaSae facturaSae, Usuario currentUser)
        {
            return servicio.Cancel(facturaSae, currentUser);
        }

        public String getFolioConsecutivo()
        {
            FOLIOSF folioF = foliosFRepository.getUltimoFolio();
            // nextFolio advances the fetched folio object, and the ULT_DOC after that call is
            // returned as text. Nothing here writes the new value back.
            folioF.nextFolio();
            return folioF.ULT_DOC + "";
        }

        /// <summary>
        /// Returns warehouse 1 unless multi-warehouse is enabled in the injected configuration
        /// repository; in that case the configured default warehouse is returned, for example 2
        /// when AlmacenDefault is 2.
        /// </summary>
        public int getNumeroAlmacen()
        {
            int numeroAlmacen = 1;
            Configuracion config = configRepository.getConfiguracion();
            if (config.ConfiguracionMultialmacen.IsMultialmacenActivado)
            {
                numeroAlmacen = config.ConfiguracionMultialmacen.AlmacenDefault;
            }
            return numeroAlmacen;
        }

        public bool existClaveProducto(String claveProducto)
        {
            SqlProductoRepository productoRepository = new SqlProductoRepository();
            return productoRepository.Exist(claveProducto);
        }

        /// <summary>
        /// Exceptions from reading the configuration or building the PDF are not caught and reach
        /// the caller. Only a completed build reports its boolean.
        /// </summary>
        public bool printPdf(AltaFacturaSae factura, string path)
        {
            bool isPrinted = false;
            PdfReporteFactura pdfFactura = new PdfReporteFactura();
            Configuracion config = getConfig();
            isPrinted = pdfFactura.build(factura, config, path);
            return isPrinted;
        }

        public  Configuracion getConfig()
        {
            // A new SQL configuration repository is created on every call, so printPdf ignores the
            // injected configRepository.
            SqlConfiguracionRepository configuracionRepository = new SqlConfiguracionRepository();
            return configuracionRepository.getConfiguracion();
        }

        public String getLog()
        {
            return servicio.LOG_ERRORES;
        }

        public static FacturaController getInstance()
        {
            FacturaController controller = new FacturaController(new Model.ConcreteSae7.SqlFACTFRepository(),
                                                                 new Model.ConcreteSae7.SqlPAR_FACTFRepository(),
                                                                 new Model.ConcreteSae7.SqlFOLIOSFRepository(TipoDocumentoFolioFactura.Factura),
                                                                 new Model.ConcreteSae7.SqlMULTRepository(),
                                                                 new Model.Concrete.SqlConfiguracionRepository());

            return controller;
        }


    }
}
