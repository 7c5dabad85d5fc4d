/*
 * Backs the purchase-order screens. It looks up suppliers, products, warehouse stock, partidas and
 * the next folio through the injected repositories, and hands saving and cancelling to the
 * OrdenCompraServices object taken in the constructor. splitAndSave divides an order into an IVA
 * order and a non-IVA order and saves each part that exists; getLog then reads that same service's
 * error log. printPdf first fills the packing unit and description of each partida from inventory,
 * then passes the order and the configuration to the PDF builder.
 */
using Model.Abstract;
using Model.Concrete;
using Model.ConcreteSae7;
using Model.Entities;
using Model.Services;
using Report.Compras;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class OrdenComprasController
    {
        private ICOMPORepository repository;
        private IPAR_COMPORepository partidasRepository;
        private IFOLIOSCRepository folioRepository;
        private IConfiguracionRepository configRepository;
        private IMULTRepository multRepository;
        private IProveedorRepository proveedorRepository;

        /// <summary>
        /// save, cancel and getLog all use this one object, which is how getLog can read the log
        /// left by the service calls made through this controller.
        /// </summary>
        private OrdenCompraServices servicio;

        public OrdenComprasController(ICOMPORepository repository, IPAR_COMPORepository partidasRepository, IFOLIOSCRepository folioRepository, IConfiguracionRepository configRepository, IMULTRepository multRepository, IProveedorRepository proveedorRepository)
        {
            this.repository = repository;
            this.folioRepository = folioRepository;
            this.partidasRepository = partidasRepository;
            this.configRepository = configRepository;
            this.multRepository = multRepository;
            this.proveedorRepository = proveedorRepository;

            servicio = OrdenCompraServices.getInstance();
        }

        public IEnumerable<COMPO> getAll()
        {
            return repository.getAll();
        }

        public bool existArticuloEnAlmacen(string claveArticulo, int almacen)
        {
            return multRepository.existArticuloEnAlmacen(claveArticulo, almacen);
        }

        /// <summary>
        /// Returns false when the builder reports failure and also when any step throws, for
        /// example an inventory lookup or a partida that is not an AltaOrdenCompraSae_Partida,
        /// which makes Cast throw. The exception is only written to the console. imprimirTodas is
        /// passed unchanged to the builder.
        /// </summary>
        public bool printPdf(AltaOrdenCompraSae orden, string path, bool imprimirTodas = true)
        {
            bool success = false;

            try
            {
                PdfReporteOrdenCompra reportService = new PdfReporteOrdenCompra();
                Configuracion config = getConfig();
                // Must run before build so the report has a packing unit and a description for
                // every partida.
                setDatosComplementarios(orden.Partidas.Cast<AltaOrdenCompraSae_Partida>().ToList());

                success = reportService.build(orden, config, path, imprimirTodas);
            }
            catch(Exception e)
            {
                Console.WriteLine(string.Format("Error al generar orden de compra: {0}", e));
            }

            return success;
        }

        /// <summary>
        /// Queries inventory once for each partida through a new SqlInveRepository.
        /// </summary>
        private void setDatosComplementarios(List<AltaOrdenCompraSae_Partida> partidas)
        {
            SqlInveRepository invRepository = new SqlInveRepository();
            foreach(AltaOrdenCompraSae_Partida partida in partidas)
            {
                Inve producto = invRepository.getBy(partida.Producto);
                // When the lookup returns null, UnidadEmpaque becomes 1 and Descripcion becomes
                // "-". A product that is found but has a null DESCR also gets "-".
                partida.UnidadEmpaque = producto?.UNI_EMP ?? 1f;
                partida.Descripcion = producto?.DESCR ?? "-";
            }
        }

        public bool existProveedor(string claveProveedor)
        {
            return proveedorRepository.exist(claveProveedor);
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }

        public bool existClaveProducto(string claveProducto)
        {
            SqlProductoRepository productoRepository = new SqlProductoRepository();
            return productoRepository.Exist(claveProducto);
        }

        /// <summary>
        /// Gives warehouse 1 unless multiwarehouse is switched on, in which case it gives the
        /// configured default. For example, with AlmacenDefault 3 and the flag off, the result is
        /// still 1.
        /// </summary>
        public int getNumeroAlmacen()
        {
            int almacen = 1;
            Configuracion config = configRepository.getConfiguracion();
            if (config.ConfiguracionMultialmacen.IsMultialmacenActivado)
            {
                almacen = config.ConfiguracionMultialmacen.AlmacenDefault;
            }

            return almacen;
        }

        /// <summary>
        /// The result changes only for a part that saved successfully: Fail is set to false and
        /// that order is stored, so the caller can tell which of the two parts went through. If
        /// neither part saves, resultSave keeps the values ResultSaveOrdenCompra starts with.
        /// </summary>
        public ResultSaveOrdenCompra splitAndSave(AltaOrdenCompraSae ordenSae, Usuario usuario)
        {
            DivisorOrdenCompra ordenLogic = new DivisorOrdenCompra();
            ResultSaveOrdenCompra resultSave = new ResultSaveOrdenCompra();

            AltaOrdenCompraSae ordenIva = null;
            AltaOrdenCompraSae ordenSinIva = null;

            ordenLogic.split(ordenSae, out ordenIva, out ordenSinIva);
            // True only when the split produced no non-IVA order. The IVA order is therefore saved
            // with the flag set when it is the only part, and with it cleared when a non-IVA order
            // follows; for an order whose partidas all go to the IVA side, ordenSinIva is null and
            // ordenIva is saved with true.
            bool validateAquirePrev = ordenSinIva == null;

            // The IVA part is saved first, and a failure there does not stop the non-IVA save.
            if (ordenIva != null)
            {
                bool success = servicio.save(ordenIva, usuario, validateAquirePrev);
                if (success)
                {
                    resultSave.Fail = false;
                    resultSave.OrdenConIva = ordenIva;
                }
            }

            if (ordenSinIva != null)
            {
                bool success = servicio.save(ordenSinIva, usuario, true);
                if (success)
                {
                    resultSave.Fail = false;
                    resultSave.OrdenSinIva = ordenSinIva;
                }
            }

            return resultSave;
        }


        public bool cancel(AltaOrdenCompraSae ordenSae, Usuario currentUser)
        {
            return servicio.cancel(ordenSae);
        }

        /// <summary>
        /// Reads the last folio, advances it with NextFolio and returns its number as text. Nothing
        /// in this method writes the folio back through folioRepository.
        /// </summary>
        public string getFolioConsecutivo()
        {
            FolioC folio = folioRepository.getUltimoFolio();
            folio.NextFolio();
            return folio.NumeroFolio.ToString();
        }

        public IEnumerable<PAR_COMPO> getPartidasBy(string claveDocumento)
        {
            return partidasRepository.getBy(claveDocumento);
        }

        /// <summary>
        /// Reads through a new SqlConfiguracionRepository, not through the injected
        /// configRepository.
        /// </summary>
        public Configuracion getConfig()
        {
            SqlConfiguracionRepository configRepo = new SqlConfiguracionRepository();
            return configRepo.getConfiguracion();
        }

        public string getLog()
        {
            return servicio.LOG_ERRORES;
        }

        /// <summary>
        /// Each call builds a new controller wired to the SQL repositories, with the folio
        /// repository created for the purchase-order folio type.
        /// </summary>
        public static OrdenComprasController getInstance()
        {
            OrdenComprasController instance = new OrdenComprasController
            (
                new SqlCOMPORepository(),
                new SqlPAR_COMPORepository(),
                new SqlFOLIOSCRepository(Model.Entities.TipoDocumentoFolio.OrdenCompra),
                new SqlConfiguracionRepository(),
                new SqlMULTRepository(),
                new SqlProveedorRepository()
            );

            return instance;
        }
    }
}
