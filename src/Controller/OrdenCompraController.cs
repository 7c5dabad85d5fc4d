/*
 * Coordinates purchase-order work over injected repositories: importing product lines from a
 * spreadsheet file, looking up products, tax schemes and prices, splitting an order by IVA, and
 * writing PDF or spreadsheet reports. Save is the main write path. It advances the order folio,
 * numbers and stores each product line with its observation, then stores the order's observation
 * and the order. Only when those saves succeed does it persist the folio, a free-field record and
 * a history entry. Tax schemes are read once in the constructor and served from Esquemas
 * afterwards, while configuration is read again on every print or warehouse query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;
using Report;
namespace Controller
{
    public class OrdenCompraController
    {
        private IProductoOrdenCompraRepository productoOrdenCompraRepository;
        private IOrdenCompraRepository ordenCompraRepository;
        private IFolioOrdenCompraRepository folioRepository;
        private IObservacionRepository observacionRepository;
        private IEsquemaRepository esquemaRepository;
        private ICampoLibreRepository campoLibreRepository;
        private IRegistroHistorialRepository historialRepository;
        /// <summary>
        /// Built by the constructor rather than injected; Import sets its PathFile before each
        /// read, so the last imported path stays set on this shared instance.
        /// </summary>
        private Model.Concrete.ExcelProductoOrdenCompraRepository excelRepository;

        /// <summary>
        /// Filled once at construction; getEsquema searches only this list and never queries the
        /// repository again.
        /// </summary>
        public List<Esquema> Esquemas { get; set; }

        public OrdenCompraController(IFolioOrdenCompraRepository folioRepository, IOrdenCompraRepository ordenCompraRepository, IProductoOrdenCompraRepository productoOrdenCompraRepository, IObservacionRepository observacionRepository, IEsquemaRepository esquemaRepository, ICampoLibreRepository campoLibreRepository, IRegistroHistorialRepository historialRepository)
        {
            this.folioRepository = folioRepository;
            this.ordenCompraRepository = ordenCompraRepository;
            this.productoOrdenCompraRepository = productoOrdenCompraRepository;
            this.observacionRepository = observacionRepository;
            this.esquemaRepository = esquemaRepository;
            this.campoLibreRepository = campoLibreRepository;
            this.historialRepository = historialRepository;
            excelRepository = new Model.Concrete.ExcelProductoOrdenCompraRepository();
            // On a new instance the auto-property is still null here, so the schemes are loaded
            // from the repository at construction.
            if (Esquemas == null) Esquemas = esquemaRepository.getEsquemas().ToList();
        }

        public FolioOrdenCompra folioActual()
        {
            return folioRepository.getUltimoFolio();
        }

        public FolioObservacion folioObservaciones()
        {
            return observacionRepository.getFolioActual();
        }

        /// <summary>
        /// Reads every product row of the given spreadsheet through the shared Excel repository and
        /// materializes them into a list.
        /// </summary>
        public List<ProductoOrdenCompra> Import(string fileName)
        {
            excelRepository.PathFile = fileName;
            var productsFromExcel = excelRepository.getProductos();
            
            return productsFromExcel.ToList();
        }

        /// <summary>
        /// Mutates both folio objects and the order in place. The returned flag is true only if
        /// every product line and the order itself were saved; the follow-up saves do not affect
        /// it.
        /// </summary>
        public bool Save(Usuario usuario, OrdenCompra orden, FolioOrdenCompra folio, FolioObservacion folioObservacion)
        {
            var result = true;
            int noPartida = 1;
            
            // The next folio is taken in memory here and written back through updateFolio only
            // after a fully successful save.
            folio.NextFolio();
            orden.Folio = folio.NumeroFolio;
            
            // Once a line fails, the remaining lines are skipped: they get no folio, no partida
            // number and no observation save. With three lines where the second fails, lines one
            // and two are numbered 1 and 2 and the third is left untouched.
            foreach (var item in orden.Productos)
                if (result)
                {
                    item.Folio = orden.Folio;
                    item.NumeroPartida = noPartida++;

                    // Each observation's Clave is read from folioObservacion.NumeroFolio right
                    // after the save. A failed observation save sets Clave to 0 but does not stop
                    // the line from being saved.
                    var isSaved = observacionRepository.save(item.Observacion, folioObservacion);
                    if (isSaved)
                        item.Observacion.Clave = folioObservacion.NumeroFolio;
                    else item.Observacion.Clave = 0;

                    result = result && productoOrdenCompraRepository.save(item);
                }

            // The order's own observation is saved even when a product line has already failed.
            bool isSavedOrdenObs = observacionRepository.save(orden.Observacion, folioObservacion);
            if (isSavedOrdenObs)
                orden.Observacion.Clave = folioObservacion.NumeroFolio;
            else orden.Observacion.Clave = 0;

            // Because of the short-circuit, the order is not saved at all if any product line
            // failed.
            result = result && ordenCompraRepository.save(orden);

            // Folio update, free-field record and history entry run only after success. Their
            // return values are ignored, so a failure in them still returns true.
            if (result)
            {
                folioRepository.updateFolio(orden.Folio);
                campoLibreRepository.save(CampoLibre.CreateFrom(orden));
                RegistroHistorial historial = RegistroHistorial.From(usuario, orden);
                historialRepository.save(historial);
            }
            return result;
        }

        /// <summary>
        /// Keys are compared as strings. An unknown key yields a new zero-tax scheme that is not
        /// added to Esquemas; for example, 5 with no match gives Iva 0, Ieps 0, Clave "5" and an
        /// empty description.
        /// </summary>
        public Esquema getEsquema(int claveEsquema)
        {
            var esquema = Esquemas.Where(e => e.Clave == claveEsquema.ToString()).FirstOrDefault();

            if (esquema == null)
                esquema = new Esquema() { Ieps = 0f, Iva = 0f, Clave = claveEsquema.ToString(), Descripcion = "" };
                     
            return esquema;
        }

        /// <summary>
        /// A price repository is created on every call, with a null connection argument, and the
        /// product's public price is returned.
        /// </summary>
        public float getPrecio(string clave)
        {        
            float result = 0f;
            var precioRepository = new Model.Concrete.SqlPrecioRepository((ISqlConnectionDB)null);
            var precio = precioRepository.getBy(clave);
            result = precio.PrecioPublico;
            return result;
        }


        /// <summary>
        /// For each input product, the stored product with the same Clave is fetched. Quantity, the
        /// four discounts, unit cost and observation are overwritten with the input values. Keys
        /// with no stored match are appended to the caller's noExistentes list. The result keeps
        /// input order.
        /// </summary>
        public List<ProductoOrdenCompra> searchInRepository(List<ProductoOrdenCompra> productos, List<string> noExistentes)
        {
            List<ProductoOrdenCompra> result = new List<ProductoOrdenCompra>();
            foreach (var p in productos)
            {     
                var found = productoOrdenCompraRepository.getProductoBy(p.Clave);

                if (found != null)
                {
                    found.Cantidad = p.Cantidad;
                    found.Descuento1 = p.Descuento1;
                    found.Descuento2 = p.Descuento2;
                    found.Descuento3 = p.Descuento3;
                    found.Descuento4 = p.Descuento4;
                    found.CostoPorUnidad = p.CostoPorUnidad;
                    found.Observacion = p.Observacion;
                    result.Add(found);
                }
                else
                    noExistentes.Add(p.Clave);

            }
            return result;
        }

        public IEnumerable<ProductoOrdenCompra> getProductsBy(string textToSearch)
        {
            return productoOrdenCompraRepository.getProductosBy(textToSearch);
        }

        public ProductoOrdenCompra getProductoBy(string textToSearch)
        {
            return productoOrdenCompraRepository.getProductoBy(textToSearch);
        }

        /// <summary>
        /// Lines whose IVA is exactly 0 go to the without-IVA order and all others to the with-IVA
        /// order. Each ref output is assigned only when its group is non-empty, so an empty group
        /// leaves the caller's variable unchanged. Both outputs share the original line objects.
        /// </summary>
        public void splitOrden(OrdenCompra orden, ref OrdenCompra ordenConIva, ref OrdenCompra ordenSinIva)
        {
            List<ProductoOrdenCompra> productosConIva = new List<ProductoOrdenCompra>();
            List<ProductoOrdenCompra> productosSinIva = new List<ProductoOrdenCompra>();
            foreach (var p in orden.Productos)
            {
                if (p.IVA == 0)
                    productosSinIva.Add(p);
                else
                    productosConIva.Add(p);
            }

            if (productosConIva.Count > 0)
            {
                ordenConIva = OrdenCompra.copy(orden);
                ordenConIva.Productos = productosConIva;
            }
            if (productosSinIva.Count > 0)
            {
                ordenSinIva = OrdenCompra.copy(orden);
                ordenSinIva.Productos = productosSinIva;
            }
        }

        /// <summary>
        /// The substitute takes over the replaced line's partida number and quantity. Nothing
        /// happens if either argument is null.
        /// </summary>
        public void replace(ProductoOrdenCompra sustituto, ProductoOrdenCompra producto)
        {
            if (sustituto != null && producto != null)
            {
                sustituto.NumeroPartida = producto.NumeroPartida;
                sustituto.Cantidad = producto.Cantidad;              
            }
        }

        /// <summary>
        /// Configuration is read before the try block, so an exception from that read reaches the
        /// caller. Build exceptions are caught, and their full text is returned in error with
        /// false.
        /// </summary>
        public bool printPdf(OrdenCompra orden, string path, out string error)
        {
            var configuracion = getConfig();
            var ok = false;
            error = "";
            try
            {
                var pdfBuilder = new PdfOrdenCompra();
                ok = pdfBuilder.build(orden, configuracion, path);
            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }

            return ok;
        }

        /// <summary>
        /// Unlike printPdf, the configuration read is inside the try, so its failures are also
        /// reported through error.
        /// </summary>
        public bool printXls(OrdenCompra orden, string path, out string error)
        {
            var ok = false;
            error = "";
            try
            {
                var xlsBuilder = new XlsOrdenCompra();
                var configuracion = getConfig();
                ok = xlsBuilder.build(orden, configuracion, path);
            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }
            return ok;
        }

        /// <summary>
        /// Returns warehouse 1 unless multi-warehouse mode is enabled, in which case the configured
        /// default warehouse is returned.
        /// </summary>
        public int getNumeroAlmacen()
        {
            var result = 1;
            var configuracion = getConfig();
            if (configuracion.ConfiguracionMultialmacen.IsMultialmacenActivado)
                result = configuracion.ConfiguracionMultialmacen.AlmacenDefault;
            return result;
        }

        /// <summary>
        /// A new repository is created and configuration is read again on every call.
        /// </summary>
        private Configuracion getConfig()
        {
            var repo = new Model.Concrete.SqlConfiguracionRepository();
            return repo.getConfiguracion();
        }

       
    }
}
