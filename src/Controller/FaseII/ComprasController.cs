/*
 * Coordinates purchase documents for the user interface. It queries headers, lines, folios,
 * suppliers, warehouse stock and observations through injected repositories. It delegates save and
 * cancel to CompraServices and, after each success, repeats the operation through
 * CompraRemoteServices. Printing first fills each line's packing unit and description from
 * inventory, then hands the purchase and the configuration to the PDF builder. getInstance uses
 * the ConcreteSae7 SQL repositories for headers, folios and warehouse stock, and the Concrete ones
 * for lines, configuration, suppliers and observations.
 */
using Model.Abstract;
using Model.Entities;
using Model.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Report.Compras;

namespace Controller.FaseII
{
    public class ComprasController
    {

        private ICOMPCRepository repository;
        private IPAR_COMPCRepository partidasRepository;
        private IFOLIOSCRepository folioRepository;
        private IConfiguracionRepository configRepository;
        private IMULTRepository multRepository;
        private IProveedorRepository proveedorRepository;
        private IObservacionRepository observacionRepository;
        private CompraServices servicio;
        private CompraRemoteServices servicioRemoto;


        /// <summary>
        /// The parameter named repostory becomes the header repository used by getAll. Both service
        /// objects come from their own getInstance methods rather than from the caller.
        /// </summary>
        public ComprasController(ICOMPCRepository repostory, IPAR_COMPCRepository partidasRepository,
            IFOLIOSCRepository folioRepository, IConfiguracionRepository configRepository,
            IMULTRepository multRepository, IProveedorRepository proveedorRepository, IObservacionRepository observacionRepository)
        {
            this.repository = repostory;
            this.folioRepository = folioRepository;
            this.partidasRepository = partidasRepository;
            this.configRepository = configRepository;
            this.multRepository = multRepository;
            this.proveedorRepository = proveedorRepository;
            this.observacionRepository = observacionRepository;
            this.servicio = CompraServices.getInstance();
            this.servicioRemoto = CompraRemoteServices.getInstance();
        }

        public IEnumerable<COMPC> getAll()
        {
            return repository.getAll();
        }

        public bool existArticuloEnAlmacen(String claveArticulo, int almancen)
        {
            return multRepository.existArticuloEnAlmacen(claveArticulo, almancen);
        }

        public bool printPdf(AltaCompraSae compra, string path)
        {
            bool isPrinted = false;
            PdfReporteCompra pdfCompra = new PdfReporteCompra();
            Configuracion config = getConfig();
            // Each line is cast to AltaCompraSae_Partida, so a line of any other type throws
            // InvalidCastException before anything is printed. The lines are enriched in place on
            // the purchase that is then printed.
            setDatosComplementarios(compra.Partidas.Cast<AltaCompraSae_Partida>().ToList());
            isPrinted = pdfCompra.build(compra, config, path);
            return isPrinted;
        }

        public void setObservaciones(AltaCompraSae compraSae)
        {
            // Line observations are only filled when the header has an Observacion. With no header
            // observation, no line is touched even if it carries its own.
            if (compraSae.Observacion != null)
            {
                // A missing key falls back to 0, which getObservacion turns into an empty string
                // without querying the repository.
                compraSae.Observacion.Content = getObservacion(compraSae?.Observacion?.Clave ?? 0);
                foreach (IDocumentoBaseCompra_Partida partida in compraSae.Partidas)
                {
                    // Lines without an Observacion are skipped.
                    if (partida?.Observacion != null)
                    {
                        partida.Observacion.Content = getObservacion(partida?.Observacion?.Clave ?? 0);
                    }
                }
            }
        }

        /// <summary>
        /// Only a positive key reaches observacionRepository. A key of 0 or below yields an empty
        /// string.
        /// </summary>
        private String getObservacion(int clave)
        {
            string observacion = "";
            if (clave > 0)
            {
                observacion = observacionRepository.getById(clave);
            }
            return observacion;
        }

        private void setDatosComplementarios(List<AltaCompraSae_Partida> partidas)
        {
            // A new inventory repository is created on each call, separate from the injected
            // repositories.
            SqlInveRepository inveRepository = new SqlInveRepository();
            foreach (AltaCompraSae_Partida partida in partidas)
            {
                Inve inve = inveRepository.getBy(partida.Producto);
                // When a product is not found in inventory, the line still gets values for the
                // PDF: a packing unit of 1 and the description "-".
                partida.UnidadEmpaque = inve?.UNI_EMP ?? 1f;
                partida.Descripcion = inve?.DESCR ?? "-";
            }
        }

        public bool existProveedor(String claveProveedor)
        {
            return proveedorRepository.exist(claveProveedor);
        }

        public Proveedor getProveedor(String claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }


        public bool existClaveProducto(String claveProducto)
        {
            SqlProductoRepository productoRepository = new SqlProductoRepository();
            return productoRepository.Exist(claveProducto);
        }

        /// <summary>
        /// Returns warehouse 1 unless the configuration has multi-warehouse enabled, in which case
        /// its default warehouse is used; for example, enabled with AlmacenDefault 3 gives 3.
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

        public bool save(AltaCompraSae compraSae)
        {
            // The remote save runs only after a successful local save and receives
            // servicio.PagaMInserted, which is read right after that save. The remote result is
            // ignored, so the return value reflects only the local save.
            bool isSaved = servicio.save(compraSae);
            if (isSaved)
            {
                servicioRemoto.save(servicio.PagaMInserted);
            }
            return isSaved;
        }

        public bool cancel(AltaCompraSae compraSae, Usuario currentUser)
        {
            // The remote cancel is attempted only when the local cancel succeeds. As with save,
            // only the local result is returned.
            bool isCanceled = servicio.cancel(compraSae);
            if (isCanceled)
            {
                servicioRemoto.cancel(compraSae);
            }
            return isCanceled;
        }

        public String getFolioConsecutivo()
        {
            // NextFolio advances the last stored folio on the fetched object, and the resulting
            // NumeroFolio is returned as text. Nothing in this method writes it back through the
            // repository.
            FolioC folioC = folioRepository.getUltimoFolio();
            folioC.NextFolio();
            return folioC.NumeroFolio + "";
        }


        public IEnumerable<PAR_COMPC> getPartidasBy(String claveDocumento)
        {
            IEnumerable<PAR_COMPC> partidas = partidasRepository.getBy(claveDocumento);
            // Lines are ordered by NUM_PAR so they come back in line-number order. OrderBy is
            // deferred, so sorting happens when the caller enumerates.
            partidas = partidas.OrderBy(p => p.NUM_PAR);
            return partidas;
        }


        public Configuracion getConfig()
        {
            // Configuration is read through a fresh SQL repository rather than the injected
            // configRepository. This means printPdf always uses the SQL source.
            SqlConfiguracionRepository configuracionRepository = new SqlConfiguracionRepository();
            return configuracionRepository.getConfiguracion();
        }

        public String getLog()
        {
            return servicio.LOG_ERRORES;
        }

        public static ComprasController getInstance()
        {
            ComprasController controller = new ComprasController(new Model.ConcreteSae7.SqlCOMPCRepository(),
                                                                 new Model.Concrete.SqlPAR_COMPCRepository(),
                                                                 new Model.ConcreteSae7.SqlFOLIOSCRepository(TipoDocumentoFolio.Compra),
                                                                 new Model.Concrete.SqlConfiguracionRepository(),
                                                                 new Model.ConcreteSae7.SqlMULTRepository(),
                                                                 new Model.Concrete.SqlProveedorRepository(),
                                                                 new Model.Concrete.SqlObservacionRepository());

            return controller;
        }

    }
}
