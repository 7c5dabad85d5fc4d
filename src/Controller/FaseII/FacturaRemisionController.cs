/*
 * Handles remission invoices: it lists documents with status, reads their lines, proposes the next
 * folio and resolves the warehouse from configuration. Save and cancel are delegated to the shared
 * FacturaRemisionServices instance along with the current user, and its error text is exposed
 * through getLog. PDF printing first copies each line's description from inventory onto the
 * document's own line objects, then passes the document and freshly read configuration to the
 * report builder.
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
    public class FacturaRemisionController
    {
        private IFACTRRepository repository;
        private IPAR_FACTRRepository partidasRepository;
        private IFOLIOSFRepository foliosFRepository;
        private IConfiguracionRepository configRepository;

        /// <summary>
        /// Comes from FacturaRemisionServices.getInstance inside the constructor, so it is not
        /// replaceable through constructor arguments.
        /// </summary>
        private FacturaRemisionServices servicio;

        public FacturaRemisionController(IFACTRRepository repository, IPAR_FACTRRepository partidasRepository,
            IFOLIOSFRepository foliosFRepository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.partidasRepository = partidasRepository;
            this.foliosFRepository = foliosFRepository;
            this.configRepository = configRepository;

            this.servicio = FacturaRemisionServices.getInstance();
        }

        public IEnumerable<FACTR> getAll()
        {
            return repository.getAllEstatus();
        }

        public IEnumerable<PAR_FACTR> getPartidasBy(string claveDocumento)
        {
            return this.partidasRepository.getBy(claveDocumento);
        }

        /// <summary>
        /// Returns 1 unless multi-warehouse is enabled, in which case it returns the configured
        /// default. For example, with the flag off and default 4 the result is 1.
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
        /// Success or failure is decided by the service; after a false result, getLog returns the
        /// service's error text.
        /// </summary>
        public bool save(AltaFacturaRemisionSae remisionSae, Usuario currentUser)
        {
            return this.servicio.save(remisionSae, currentUser);
        }

        public bool cancel(AltaFacturaRemisionSae remisionSae, Usuario currentUser)
        {
            return this.servicio.cancel(remisionSae, currentUser);
        }

        /// <summary>
        /// Gets the last folio for the remission type, applies nextFolio and returns the updated
        /// ULT_DOC as text.
        /// </summary>
        public string getFolioConsecutivo()
        {
            var folio = this.foliosFRepository.getUltimoFolio();
            folio.nextFolio();
            return folio.ULT_DOC.ToString();
        }

        public bool existClaveProducto(string claveProducto)
        {
            var productoRepo = new SqlProductoRepository();
            return productoRepo.Exist(claveProducto);
        }

        /// <summary>
        /// The lines are updated in place so the builder, reading through remision, sees the new
        /// descriptions. Any line that is not an AltaFacturaRemisionSae_Partida makes Cast throw
        /// InvalidCastException.
        /// </summary>
        public bool printPdf(AltaFacturaRemisionSae remision, string path)
        {
            var result = false;
            var pdfBuilder = new PdfReporteRemision();
            var configCurrent = getConfig();
            var partidas = remision.Partidas.Cast<AltaFacturaRemisionSae_Partida>().ToList();
            this.setDatosComplementarios(partidas);

            result = pdfBuilder.build(remision, configCurrent, path);
            return result;
        }

        /// <summary>
        /// Makes one inventory query per line. Products not found get the description "-".
        /// </summary>
        private void setDatosComplementarios(List<AltaFacturaRemisionSae_Partida> partidas)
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
        /// Uses TipoDocumentoFolioFactura.R for the folio repository and SQL implementations for
        /// the rest.
        /// </summary>
        public static FacturaRemisionController getInstance()
        {
            return new FacturaRemisionController(new SqlFACTRRepository(), 
                new SqlPAR_FACTRRepository(), new SqlFOLIOSFRepository(TipoDocumentoFolioFactura.R),
                new SqlConfiguracionRepository());
        }
    }
} 
