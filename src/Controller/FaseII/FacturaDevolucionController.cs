/*
 * Handles invoice returns: it lists documents with their status, reads lines, proposes the next
 * folio and resolves the working warehouse from configuration. Save and cancel go to the shared
 * FacturaDevolucionServices instance together with the current user, and getLog exposes the error
 * text that service keeps. Printing first fills each line's description from inventory and then
 * builds the PDF from the same document object.
 */
using Model.Abstract;
using Model.Concrete;
using Model.ConcreteSae7;
using Model.Entities;
using Model.Mock;
using Model.Services;
using Report.Facturas;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class FacturaDevolucionController
    {
        private IFACTDRepository repository;
        private IPAR_FACTDRepository partidasRepository;
        private IFOLIOSFRepository foliosFRepository;
        private IConfiguracionRepository configRepository;

        /// <summary>
        /// Taken from FacturaDevolucionServices.getInstance in the constructor, not injected like
        /// the repositories.
        /// </summary>
        private FacturaDevolucionServices servicio;

        public FacturaDevolucionController(IFACTDRepository repository, IPAR_FACTDRepository partidasRepository,
            IFOLIOSFRepository foliosFRepository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.partidasRepository = partidasRepository;
            this.foliosFRepository = foliosFRepository;
            this.configRepository = configRepository;

            this.servicio = FacturaDevolucionServices.getInstance();
        }

        /// <summary>
        /// Calls getAllEstatus rather than a plain getAll, so each listed document comes through
        /// the status-aware repository query.
        /// </summary>
        public IEnumerable<FACTD> getAll()
        {
            return repository.getAllEstatus();
        }

        public IEnumerable<PAR_FACTD> getPartidasBy(string claveDocumento)
        {
            return this.partidasRepository.getBy(claveDocumento);
        }

        /// <summary>
        /// Reads the last folio for this document type, advances it with nextFolio and returns
        /// ULT_DOC as text, which is the value after that advance.
        /// </summary>
        public string getFolioConsecutivo()
        {
            var folio = this.foliosFRepository.getUltimoFolio();
            folio.nextFolio();
            return folio.ULT_DOC.ToString();
        }

        /// <summary>
        /// Returns 1 unless multi-warehouse is on, in which case it returns AlmacenDefault. For
        /// example, with the flag on and default 2 the result is 2.
        /// </summary>
        public int getNumeroAlmacen()
        {
            var num = 1;
            var config = this.configRepository.getConfiguracion();
            if (config.ConfiguracionMultialmacen.IsMultialmacenActivado)
            {
                num = config.ConfiguracionMultialmacen.AlmacenDefault;
            }

            return num;
        }

        /// <summary>
        /// The result and any errors come entirely from the service; read getLog afterwards for the
        /// error text.
        /// </summary>
        public bool save(AltaFacturaDevolucionSae devolucionSae, Usuario currentUser)
        {
            return this.servicio.save(devolucionSae, currentUser);
        }

        public bool cancel(AltaFacturaDevolucionSae devolucionSae, Usuario currentUser)
        {
            return this.servicio.cancel(devolucionSae, currentUser);
        }

        public bool existClaveProducto(string claveProducto)
        {
            var productoRepo = new SqlProductoRepository();
            return productoRepo.Exist(claveProducto);
        }

        /// <summary>
        /// Descriptions are set on the same line objects the document holds, because Cast does not
        /// copy them, so the builder prints the completed lines. A line of another type makes Cast
        /// throw InvalidCastException.
        /// </summary>
        public bool printPdf(AltaFacturaDevolucionSae devolucion, string path)
        {
            var result = false;
            var pdfBuilder = new PdfReporteDevolucion();
            var configCurrent = getConfig();
            var partidas = devolucion.Partidas.Cast<AltaFacturaDevolucionSae_Partida>().ToList();
            this.setDatosComplementarios(partidas);

            result = pdfBuilder.build(devolucion, configCurrent, path);
            return result;
        }

        /// <summary>
        /// One inventory query per line. A product that is not found gets the description "-" so
        /// the report never shows an empty description.
        /// </summary>
        private void setDatosComplementarios(List<AltaFacturaDevolucionSae_Partida> partidas)
        {
            var sqlInveRepo = new SqlInveRepository();
            foreach (var partida in partidas)
            {
                Inve itemInve = sqlInveRepo.getBy(partida.Producto);
                partida.Descripcion = itemInve?.DESCR ?? "-";
            }
        }

        public Configuracion getConfig()
        {
            var configRepo = new SqlConfiguracionRepository();
            return configRepo.getConfiguracion();
        }

        public string getLog()
        {
            return servicio.LOG_ERRORES;
        }

        /// <summary>
        /// Binds the folio repository to TipoDocumentoFolioFactura.DV and every other repository to
        /// its SQL implementation.
        /// </summary>
        public static FacturaDevolucionController getInstance()
        {
            return new FacturaDevolucionController(new SqlFACTDRepository(), 
                new SqlPAR_FACTDRepository(), new SqlFOLIOSFRepository(TipoDocumentoFolioFactura.DV), 
                new SqlConfiguracionRepository());
        }
    }
} 
