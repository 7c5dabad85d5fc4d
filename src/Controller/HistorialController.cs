/*
 * Reads the activity history and turns its records into detail views and PDF or XLS reports.
 * Lookups filter history records by type and pass them through. Detail methods follow a record's
 * ClaveForanea or Folio into the product, price, supplier-key, order or price-change repositories.
 * The four report methods share one pattern: load the records for a date, sort them by Folio
 * descending, and hand them to a builder along with the branch name taken from configuration. They
 * return false and write the exception to the console when anything inside throws.
 */
using System;
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using System.Linq;
using Report;

namespace Controller
{
    public class HistorialController
    {
        IRegistroHistorialRepository historialRepository;
        IProductoRepository productoRepository;
        IOrdenCompraRepository ordenRepository;
        IPrecioRepository preciosRepository;
        IClaveProveedorProductoRepository claveProvProdRepositoty;
        IProveedorRepository proveedorRepository;
        IProductoCambioPrecioRepository productoCambioPrecioRepository;
        IConfiguracionRepository configRepository;

        public HistorialController(IRegistroHistorialRepository historialRepository, IProductoRepository productoRepository,  IOrdenCompraRepository ordenRepository, IPrecioRepository preciosRepository, IClaveProveedorProductoRepository claveProvProdRepositoty, IProveedorRepository proveedorRepository, IProductoCambioPrecioRepository productoCambioPrecioRepository, IConfiguracionRepository configRepository)
        {
            this.historialRepository = historialRepository;
            this.productoRepository = productoRepository;
            this.ordenRepository = ordenRepository;
            this.preciosRepository = preciosRepository;
            this.claveProvProdRepositoty = claveProvProdRepositoty;
            this.proveedorRepository = proveedorRepository;
            this.productoCambioPrecioRepository = productoCambioPrecioRepository;
            this.configRepository = configRepository;

        }

        public IEnumerable<RegistroHistorial> getHistorial()
        {
            return historialRepository.getHistorial();
        }

        public IEnumerable<RegistroHistorial> getHistorial(RegistroHistorialTipo tipo)
        {
            return historialRepository.getHistorial(tipo);
        }

        /// <summary>
        /// Rebuilds the products registered under one folio. Each matching ALTA_PRODUCTO record
        /// costs three lookups by its ClaveForanea (product, prices, supplier key). Results keep
        /// the order of the filtered records.
        /// </summary>
        public IEnumerable<Producto> getProductos(String folio)
        {
            var result = new List<Producto>();
            var registros = historialRepository.getHistorial(RegistroHistorialTipo.ALTA_PRODUCTO);
            // An exact, case-sensitive match on Folio. A record whose Folio is null throws here as
            // soon as the sequence is enumerated in the loop.
            registros = registros.Where(r => r.Folio.Equals(folio));

            foreach (var registro in registros)
            {
                Producto p = productoRepository.getBy(registro.ClaveForanea);
                Precios precio = preciosRepository.getBy(registro.ClaveForanea);
                ClaveProveedorProducto claveProv = claveProvProdRepositoty.getBy(registro.ClaveForanea);
                // Prices are attached first; afterwards Proveedor1 on the product's
                // PreciosYControl takes the supplier key found for the same ClaveForanea.
                p.setPrecios(precio);
                result.Add(p);
                p.PreciosYControl.Proveedor1 = claveProv.ClaveProveedor;

            }

            return result;
        }

        public OrdenCompra getDetail(RegistroHistorial registro)
        {
            // The order is loaded first because its ClaveProveedor is needed to fetch the
            // supplier, which is then attached to the order.
            var orden = ordenRepository.getBy(registro.ClaveForanea);
            orden.Proveedor = proveedorRepository.getBy(orden.ClaveProveedor);

            return orden;
        }

        public List<ProductoCambioPrecio> getDetailCambioPrecio(RegistroHistorial registro)
        {
            int folio = 0;
            // A non-numeric folio leaves folio at 0, so getBy is queried with 0; for example "A12"
            // becomes 0.
            Int32.TryParse(registro.Folio, out folio);
            var productos = productoCambioPrecioRepository.getBy(folio);

            // Materialised so the caller gets a List it can index and modify.
            return productos.ToList();
        }

        public bool generarReporteAltaProducto(DateTime date, String path)
        {
            var Success = false;
            try
            {
                ReporteAltaProductosPdf pdf = new ReporteAltaProductosPdf();
                var registros = historialRepository.getReporteAltaProductoBy(date).ToList();
                // Highest Folio first. The records are materialised before and after sorting, so
                // the builder receives a plain list.
                registros = registros.OrderByDescending(l => l.Folio).ToList();
                Success = pdf.build(path, registros, getSucursal());
            }
            catch (Exception ex)
            {
                // Any exception from the repository, the configuration or the builder lands here.
                // Success then stays false.
                Console.WriteLine(String.Format("Error al generar reporte: {0}", ex));
            }

            return Success;
        }

        public bool generarReporteCambioPrecio(DateTime date, String path)
        {
            var Success = false;
            try
            {
                ReporteCambioPrecioPdf pdf = new ReporteCambioPrecioPdf();
                var registros = historialRepository.getReporteCambioPrecioBy(date).ToList();
                registros = registros.OrderByDescending(l => l.Folio).ToList();
                Success = pdf.build(path, registros, getSucursal());
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("Error al generar reporte: {0}", ex));
            }

            return Success;
        }

        public bool generarReporteCambioPrecioXls(DateTime date, String path)
        {
            var Success = false;
            try
            {
                XlsReporteCambioPrecio xls = new XlsReporteCambioPrecio();
                var registros = historialRepository.getReporteCambioPrecioBy(date).ToList();
                registros = registros.OrderByDescending(l => l.Folio).ToList();
                // The XLS builders take the records before the path, the reverse of the PDF
                // builders' argument order.
                Success = xls.build(registros, path, getSucursal());
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("Error al generar reporte: {0}", ex));
            }

            return Success;
        }

        //XlsReporteAltaProductos
        public bool generarReporteAltaProductoXls(DateTime date, String path)
        {
            // Same steps as generarReporteCambioPrecioXls, but over the product-registration
            // records.
            var Success = false;
            try
            {
                XlsReporteAltaProductos xls = new XlsReporteAltaProductos();
                var registros = historialRepository.getReporteAltaProductoBy(date).ToList();
                registros = registros.OrderByDescending(l => l.Folio).ToList();
                Success = xls.build(registros, path, getSucursal());
            }
            catch (Exception ex)
            {
                Console.WriteLine(String.Format("Error al generar reporte: {0}", ex));
            }

            return Success;
        }

        /// <summary>
        /// Yields an empty string when there is no configuration, no DatosEmpresa, or no Nombre, so
        /// the reports never receive null.
        /// </summary>
        private string getSucursal()
        {
            var sucursalName = "";
            var configuracion = configRepository.getConfiguracion();
            sucursalName = configuracion?.DatosEmpresa?.Nombre ?? "";

            return sucursalName;
        }
    }
}
