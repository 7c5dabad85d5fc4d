/*
 * Gives the user interface one entry point for single bulletins. It builds folios from the local
 * repository's last id, lists created bulletins and saves through BupServices, and exposes that
 * service's error log. It also renders a PDF using the configuration read from the configuration
 * repository. Instances come only from getInstance, which passes SQL-backed repositories to the
 * private constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Entities;
using Model.Abstract;
using Model.Concrete;
using Model.Services;
using Report.Bup;

namespace Controller.FaseII
{
    public class BupController
    {
        private BupServices services;
        private IBoletinUnicoRepository localRepository;
        private IConfiguracionRepository configRepository;

        /// <summary>
        /// The constructor is private, so callers must go through getInstance. The service object
        /// is not injected but taken from BupServices.getInstance.
        /// </summary>
        private BupController(IBoletinUnicoRepository localRepository, IConfiguracionRepository configRepository)
        {
            this.localRepository = localRepository;
            this.configRepository = configRepository;
            services = BupServices.getInstance();
        }

        public String getLastFolio()
        {
            // The folio is the literal prefix "BUP" followed by the last id as returned, with no
            // increment here; for example, a last id of 41 gives "BUP41".
            return String.Format("BUP{0}", localRepository.getLastId());
        }

        public IEnumerable<BoletinUnico> getBoletinesCreados()
        {
            IEnumerable<BoletinUnico> boletines = services.getBoletinesCreados();
            // ToList runs the sequence once so that setNumeroDeSucursales(null) is applied to each
            // bulletin before the sequence is handed back.
            boletines.ToList().ForEach(b => b.setNumeroDeSucursales(null));
            return boletines;
        }


        public bool existClaveProducto(String claveProducto)
        {
            SqlProductoRepository productoRepository = new SqlProductoRepository(null);
            return productoRepository.Exist(claveProducto);
        }

        public bool save(BoletinUnico bup)
        {
            return services.save(bup);
        }

        public String getLog()
        {
            return services.LOG_ERRORES;
        }

        /// <summary>
        /// Any exception while reading the configuration or building the PDF is written to the
        /// console, and the method returns false, so callers only ever see the boolean.
        /// </summary>
        public bool printPdf(BoletinUnico bup, string path)
        {
            bool isPrinted = false;
            try
            {
                Configuracion config = getConfig();
                PdfReporteBup pdfBup = new PdfReporteBup();
                isPrinted = pdfBup.build(bup, config, path);
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("{0}", ex));
            }
            return isPrinted;
        }

        public Configuracion getConfig()
        {
            return configRepository.getConfiguracion();
        }

        public static BupController getInstance()
        {
            return new BupController(new SqlBoletinUnicoRepository(), new SqlConfiguracionRepository());
        }

    }
}
