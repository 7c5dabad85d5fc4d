/*
 * Coordinates warehouse transfers. It lists transfers, their lines and reconciliations from the
 * transfer repository, and hands saving and cancelling of exits and entries to TraspasoServices.
 * It also builds PDF and spreadsheet reports, combining transfers with warehouse records from the
 * ALMACENES repository and company data from the configuration repository. The service's error
 * text is read afterwards through getLog.
 */
using Model.Abstract;
using Model.Concrete;
using Model.ConcreteSae7;
using Model.Entities;
using Model.Services;
using Report.Traspasos;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Controller.FaseII
{
    public class TraspasosController
    {
        private IAltaTraspasoSaeRepository repository;
        private IConfiguracionRepository configRepository;
        private IALMACENESRepository almacenesRepository;
        private TraspasoServices service;
        private ReparticionMercanciaService serviceReparticion;

        public TraspasosController(IAltaTraspasoSaeRepository repository, IALMACENESRepository almacenesRepository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.almacenesRepository = almacenesRepository;
            this.configRepository = configRepository;
            service = TraspasoServices.getInstance();
            serviceReparticion = ReparticionMercanciaService.getInstance();
        }

        public IEnumerable<AltaTraspasoSae> getAll()
        {
            return repository.getAll();
        }

        public ObservableCollection<AltaTraspasoSae_Partida> getPartidas(int idTraspaso)
        {
            ObservableCollection<AltaTraspasoSae_Partida> partidasOC = new ObservableCollection<AltaTraspasoSae_Partida>();
            List<AltaTraspasoSae_Partida> partidas = repository.getPartidas(idTraspaso).ToList();
            partidas.ForEach(p => partidasOC.Add(p));
            return partidasOC;
        }


        public IEnumerable<AltaTraspasoSae> getConciliaciones()
        {
            return repository.getConciliaciones();
        }


        /// <summary>
        /// Saves the outgoing side of a transfer through the service with true as its second
        /// argument. TraspasosPorReparticionController passes false instead and then calls
        /// finalizeTransaction itself.
        /// </summary>
        public bool saveSalida(AltaTraspasoSae traspasoSae)
        {
            return service.saveSalida(traspasoSae, true);
        }

        public bool cancelSalida(AltaTraspasoSae traspasoSae)
        {
            return service.cancelSalida(traspasoSae);
        }

        public bool saveEntrada(AltaTraspasoSae traspasoSae)
        {
            return service.saveEntrada(traspasoSae);
        }
 

        public string getFolioConsecutivo()
        {
            return "1";

        }

        /// <summary>
        /// Falls back to 0 when there is no configuration or no multi-warehouse settings, so
        /// callers get warehouse 0 rather than an exception.
        /// </summary>
        public int getNumeroAlmacen()
        {
            Configuracion configuración = configRepository.getConfiguracion();
            return configuración?.ConfiguracionMultialmacen?.AlmacenDefault ?? 0;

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
        /// Checks the product key through a new SqlProductoRepository created on each call, not
        /// through an injected repository.
        /// </summary>
        public bool existClaveProducto(string claveProducto)
        {
            SqlProductoRepository repositoryProd = new SqlProductoRepository(null);
            return repositoryProd.Exist(claveProducto);
        }

        public string getLog()
        {
            return service.LOG_ERRORES;
        }

        /// <summary>
        /// Resolves the source and destination warehouses from the transfer's own warehouse numbers
        /// and passes them with the configuration to PdfReporteTraspaso, whose result is returned.
        /// Unlike the summary reports, this method does not catch exceptions.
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


        /// <summary>
        /// Summarises into a PDF the transfers to almacenDestino between the two dates, with the
        /// configured default warehouse as the source. Any exception, including one from a null
        /// almacenDestino, is written to the console, and the method then returns false.
        /// </summary>
        public bool printReport(DateTime from, DateTime to, ALMACENES almacenDestino, string path)
        {
            bool isObtained = false;
            try
            {
                ALMACENES almacenOrigen = getAlmacenOrigen();
                PdfResumenTraspasosPorFecha resumenTraspasosPorFecha = new PdfResumenTraspasosPorFecha();
                List<AltaTraspasoSae> traspasos = service.getTraspasosBy(almacenDestino.CVE_ALM, from, to).ToList();
                isObtained = resumenTraspasosPorFecha.build(almacenOrigen, almacenDestino, traspasos, getSucursal(), path);
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("Error al generar reporte: {0}", ex));
            }
            return isObtained;

        }

        /// <summary>
        /// Follows the same flow as printReport, but the summary goes to
        /// XlsResumenTraspasosPorFecha. Failures are likewise written to the console and return
        /// false.
        /// </summary>
        public bool printXlsReport(DateTime from, DateTime to, ALMACENES almacenDestino, string path)
        {
            bool isObtained = false;
            try
            {
                ALMACENES almacenOrigen = getAlmacenOrigen();
                XlsResumenTraspasosPorFecha resumenTraspasosPorFecha = new XlsResumenTraspasosPorFecha();
                List<AltaTraspasoSae> traspasos = service.getTraspasosBy(almacenDestino.CVE_ALM, from, to).ToList();
                isObtained = resumenTraspasosPorFecha.build(almacenOrigen, almacenDestino, traspasos, getSucursal(), path);
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("Error al generar reporte: {0}", ex));
            }
            return isObtained;

        }

        /// <summary>
        /// The source warehouse is the configured default, so with no configuration this looks up
        /// warehouse 0.
        /// </summary>
        private ALMACENES getAlmacenOrigen()
        {
 
          int numeroAlmacen = getNumeroAlmacen();
          return almacenesRepository.getBy(numeroAlmacen);
        }
        private ALMACENES getAlmacenBy(int numeroAlmacenDestino)
        {
            return almacenesRepository.getBy(numeroAlmacenDestino);
        }

        /// <summary>
        /// Wires the SQL transfer, warehouse and configuration repositories into a new controller.
        /// </summary>
        public static TraspasosController getInstance()
        {
            IAltaTraspasoSaeRepository repository = new SqlAltaTraspasoSaeRepository(null);
            IALMACENESRepository almacenesRepository = new SqlALMACENESRepository();
            IConfiguracionRepository configRepository = new SqlConfiguracionRepository();
            return new TraspasosController(repository, almacenesRepository, configRepository);
        }

    }


}
