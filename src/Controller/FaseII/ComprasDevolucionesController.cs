/*
 * Handles purchase returns: it reads stored return documents, their lines and suppliers through
 * injected repositories, and hands save and cancel to CompraDevolucionService. After a successful
 * local operation it repeats it on the remote service. The service keeps state from its last call
 * (PagaMInserted, IsCancelDirecta, LOG_ERRORES), and this class reads that state right after save
 * or cancel, so those reads must follow the call they depend on. Before printing a PDF, each line
 * gets its packing unit and description from inventory.
 */
using Model.Entities;
using Model.Abstract;
using Model.Mock;
using Model.Concrete;
using Model.ConcreteSae7;
using Model.Services;
using System.Collections.Generic;
using System.Linq;
using Report.Compras;

namespace Controller.FaseII
{
    public class ComprasDevolucionesController
    {
        private ICOMPDRepository repository;
        private IPAR_COMPDRepository partidasRepository;
        private IFOLIOSCRepository folioRepository;
        private IMULTRepository multRepository;
        private IConfiguracionRepository configRepository;
        private IProveedorRepository proveedorRepository;
        private CompraDevolucionService service;
        /// <summary>
        /// Not injected: the constructor takes it from CompraDevolucionRemoteServices.getInstance,
        /// so tests that inject the other dependencies still reach this instance.
        /// </summary>
        private CompraDevolucionRemoteServices servicioRemoto;

        public ComprasDevolucionesController(ICOMPDRepository repository, IPAR_COMPDRepository partidasRepository,
            IFOLIOSCRepository folioRepository, IMULTRepository multRepository, IConfiguracionRepository configRepository,
            IProveedorRepository proveedorRepository, CompraDevolucionService service)
        {
            this.repository = repository;
            this.partidasRepository = partidasRepository;
            this.folioRepository = folioRepository;
            this.configRepository = configRepository;
            this.multRepository = multRepository;
            this.proveedorRepository = proveedorRepository;
            this.service = service;
            this.servicioRemoto = CompraDevolucionRemoteServices.getInstance();
        }

        public IEnumerable<COMPD> getAll()
        {
            return repository.getAll();
        }

        public bool existProveedor(string claveProveedor)
        {
            return this.proveedorRepository.exist(claveProveedor);
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }

        public bool existArticuloEnAlmacen(string claveArticulo, int almancen)
        {
            return this.multRepository.existArticuloEnAlmacen(claveArticulo, almancen);
        }

        /// <summary>
        /// The lines are completed in place before build. Cast keeps the same line objects, so the
        /// values set by setDatosComplementarios are the ones the builder reads through devolucion.
        /// Cast throws InvalidCastException if any line is not an AltaCompraDevolucionSae_Partida,
        /// and the configuration is read again from SQL on every call.
        /// </summary>
        public bool printPdf(AltaCompraDevolucionSae devolucion, string path)
        {
            var result = false;
            var pdfBuilder = new PdfReporteCompraDevolucion();
            var configCurrent = getConfig();
            var partidas = devolucion.Partidas.Cast<AltaCompraDevolucionSae_Partida>().ToList();
            this.setDatosComplementarios(partidas);

            result = pdfBuilder.build(devolucion, configCurrent, path);
            return result;
        }

        /// <summary>
        /// Runs one inventory query per line, keyed by product. A product that is not found prints
        /// with packing unit 1 and description "-".
        /// </summary>
        private void setDatosComplementarios(List<AltaCompraDevolucionSae_Partida> partidas)
        {
            var sqlInveRepo = new SqlInveRepository();
            foreach (var partida in partidas)
            {
                Inve itemInve = sqlInveRepo.getBy(partida.Producto); 
                partida.UnidadEmpaque = itemInve?.UNI_EMP ?? 1f; 
                partida.Descripcion = itemInve?.DESCR ?? "-";
            }
        }

        /// <summary>
        /// The remote save runs only after the local save succeeds, and it receives PagaMInserted,
        /// which that local save has just set on the service. A failed local save returns false and
        /// makes no remote call. The remote call's outcome never changes the returned value.
        /// </summary>
        public bool save(AltaCompraDevolucionSae devolucionSae)
        {
            var result = this.service.save(devolucionSae);
            if(result)
            {
                this.servicioRemoto.save(this.service.PagaMInserted);
            }
            return result;
        }

        /// <summary>
        /// The local cancel always runs first. The remote cancel follows only when the local one
        /// succeeded and the service then reports IsCancelDirecta as true, and its outcome is not
        /// part of the returned value.
        /// </summary>
        public bool cancel(AltaCompraDevolucionSae devolucionSae, Usuario currentUser)
        {
            var result = this.service.cancel(devolucionSae);

            if(result && this.service.IsCancelDirecta)
            {
                this.servicioRemoto.cancel(devolucionSae);
            }

            return result;
        }

        /// <summary>
        /// Takes the last stored folio, advances it with NextFolio and returns the resulting
        /// NumeroFolio as text.
        /// </summary>
        public string getFolioConsecutivo()
        {
            var folio = this.folioRepository.getUltimoFolio();
            folio.NextFolio();
            return folio.NumeroFolio.ToString();
        }

        public IEnumerable<PAR_COMPD> getPartidasBy(string claveDocumento)
        {
            return this.partidasRepository.getBy(claveDocumento);
        }

        public bool existClaveProducto(string claveProducto)
        {
            var productoRepo = new SqlProductoRepository();
            return productoRepo.Exist(claveProducto);
        }

        /// <summary>
        /// Returns warehouse 1 unless multi-warehouse is enabled, in which case the configured
        /// default applies. For example, with default 3 the result is 1 when the flag is off and 3
        /// when it is on.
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

        public Configuracion getConfig()
        {
            var configRepo = new SqlConfiguracionRepository();
            return configRepo.getConfiguracion();
        }

        /// <summary>
        /// The text comes from the shared service, so it reflects whatever that service last
        /// recorded.
        /// </summary>
        public string getLog()
        {
            return service.LOG_ERRORES;
        }

        /// <summary>
        /// Wires the SQL repositories, with the folio repository bound to TipoDocumentoFolio.D,
        /// together with the service's shared instance.
        /// </summary>
        public static ComprasDevolucionesController getInstance()
        {
            return new ComprasDevolucionesController(new SqlCOMPDRepository(),
                new SqlPAR_COMPDRepository(), new SqlFOLIOSCRepository(TipoDocumentoFolio.D), new SqlMULTRepository(), 
                new SqlConfiguracionRepository(), new SqlProveedorRepository(), CompraDevolucionService.getInstance());
        }
    }
} 
