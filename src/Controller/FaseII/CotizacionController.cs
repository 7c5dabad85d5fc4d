/*
 * Handles quotations. It lists headers with their status and proposes the next folio from the
 * quotation folio series. It sends saves to CotizacionServices together with the current user,
 * checks product keys, and prints PDFs using configuration read directly from SQL.
 */
using Model.Abstract;
using Model.Entities;
using Model.Services;
using System;
using System.Collections.Generic;
using Report.Facturas;
using Model.Concrete;


namespace Controller.FaseII
{
    public class CotizacionController
    {
        private CotizacionServices servicio;
        private IFACTCRepository repository;
        private IFOLIOSFRepository folioRepository;


        public CotizacionController(IFACTCRepository repository, IFOLIOSFRepository folioRepository)
        {
            this.repository = repository;
            this.folioRepository = folioRepository;
            servicio = CotizacionServices.getInstance();
        }

        public IEnumerable<FACTC> getAll()
        {
            return repository.getAllEstatus();
        }

        public bool save(AltaCotizacionSae facturaSae, Usuario currentUser)
        {
            return servicio.save(facturaSae, currentUser);
        }

        public String getFolioConsecutivo()
        {
            FOLIOSF folioF = folioRepository.getUltimoFolio();
            // The pre-increment changes ULT_DOC on the fetched object and returns the new value;
            // for example, ULT_DOC 57 gives "58". The new value is not saved back here.
            int ultimoDoc = ++folioF.ULT_DOC;
            return ultimoDoc + "";
        }

        public static CotizacionController getInstance()
        {
            // The folio repository is bound to the quotation folio type, so getFolioConsecutivo
            // reads that series rather than the invoice series.
            CotizacionController controller = new CotizacionController(new Model.ConcreteSae7.SqlFACTCRepository(),
                                                                         new Model.ConcreteSae7.SqlFOLIOSFRepository(TipoDocumentoFolioFactura.Cotizacion));
            return controller;
        }

        public bool existClaveProducto(String claveProducto)
        {
            SqlProductoRepository productoRepository = new SqlProductoRepository();
            return productoRepository.Exist(claveProducto);
        }

        /// <summary>
        /// Unlike BupController.printPdf, exceptions from reading the configuration or building the
        /// PDF are not caught here and reach the caller.
        /// </summary>
        public bool printPdf(AltaCotizacionSae cotizacion, string path)
        {
            bool isPrinted = false;
            PdfReporteCotizacion pdfCotizacion = new PdfReporteCotizacion();
            Configuracion config = getConfig();
            isPrinted = pdfCotizacion.build(cotizacion, config, path);
            return isPrinted;
        }

        public  Configuracion getConfig()
        {
            // A new SQL configuration repository is created on every call.
            SqlConfiguracionRepository configuracionRepository = new SqlConfiguracionRepository();
            return configuracionRepository.getConfiguracion();
        }

        public String getLog()
        {
            return servicio.LOG_ERRORES;
        }


    }
}
