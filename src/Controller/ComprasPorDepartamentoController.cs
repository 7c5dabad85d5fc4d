/*
 * Fetches purchases grouped by department for a date range and writes them to a PDF or Excel
 * report headed with the company name. getSucursal supplies that name from configuration, falling
 * back to an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Entities;
using Model.Abstract;
using Report;

namespace Controller
{
    public class ComprasPorDepartamentoController
    {
        private IConfiguracionRepository configRepository;
        private IComprasPorDepartamentoRepository comprasRepository;

        public ComprasPorDepartamentoController(IConfiguracionRepository configRepository, IComprasPorDepartamentoRepository comprasRepository)
        {
            this.configRepository = configRepository;
            this.comprasRepository = comprasRepository;
        }

        public IEnumerable<ComprasPorDepartamento> getByDeptos(DateTime from, DateTime to)
        {
            List<ComprasPorDepartamento> compras = new List<ComprasPorDepartamento>();
            compras = this.comprasRepository.getCompras(from, to).ToList<ComprasPorDepartamento>();
            return compras;
        }

        public bool buildPdf(List<ComprasPorDepartamento> codigos, string path, DateTime from, DateTime to)
        {
            bool success = true;
            try
            {
                PdfReporteComprasPorDepartamento report = new PdfReporteComprasPorDepartamento();
                // The PDF build's outcome is not inspected here, so success becomes false only
                // when it throws.
                report.build(path, codigos, getSucursal(), "Departamento", from, to);
            }
            catch (Exception e)
            {
                success = false;
                System.Console.WriteLine("Error al generar reporte: {0}", e);
            }
            return success;
        }

        public bool buildXls(List<ComprasPorDepartamento> existencias, string path)
        {
            bool success = true;
            // The company name is read before the try, so an exception from the configuration
            // repository reaches the caller instead of becoming false.
            string sucursal = getSucursal();
            try
            {
                XlsReporteComprasPorDepartamento report = new XlsReporteComprasPorDepartamento();
                // Unlike buildPdf, the Excel report's own result becomes the return value.
                success = report.build(sucursal, existencias, path);
            }
            catch (Exception e)
            {
                success = false;
                System.Console.WriteLine("Error al generar reporte: {0}", e);
            }
            return success;
        }

        private string getSucursal()
        {
            string sucursal = "";
            Configuracion config = this.configRepository.getConfiguracion();
            // Missing configuration or company data yields "" rather than null.
            sucursal = config?.DatosEmpresa?.Nombre ?? "";
            return sucursal;
        }
    }
}
