/*
 * Reads purchases for a date range and exports them, with their line items, as two CSV files or
 * two Excel files. Both export methods first attach each purchase's partidas, fetched by CVE_DOC,
 * and then build a purchase report and a partidas report. On any exception they return false and
 * log it to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Entities;
using Model.Abstract;
using Report;
using System.Linq.Expressions;

namespace Controller
{
    public class CompraController
    {
        private ICompraRepository repository;
        private ICompraPartidaRepository repositoryPartidas;

        public CompraController(ICompraRepository repository, ICompraPartidaRepository repositoryPartidas)
        {
            this.repository = repository;
            this.repositoryPartidas = repositoryPartidas;
        }

        public IEnumerable<Compra> getCompras(DateTime from, DateTime to)
        {
            return this.repository.getCompras(from, to);
        }

        public bool imprimirCsv(List<Compra> compras, string path)
        {
            bool success = true;
            try
            {
                foreach (Compra compra in compras)
                {
                    // Partidas are fetched with one repository call per purchase and stored on the
                    // purchase, so both reports receive them through the same compras list.
                    var partidas = this.repositoryPartidas.getPartidas(compra.CVE_DOC).ToList();
                    compra.Partidas = partidas;
                }

                var report = new CsvReporteCompras();
                var reportPartidas = new CsvReporteComprasPartidas();
                report.build(compras, path);
                // The partidas file sits next to the main one, with a p before the extension:
                // "compras.csv" becomes "comprasp.csv".
                reportPartidas.build(compras, path.Replace(".csv","p.csv"));
            }
            catch (Exception e)
            {
                success = false;
                System.Console.WriteLine("Error al generar reporte: {0}", e);
            }
            return success;
        }

        public bool imprimirExcel(List<Compra> compras, string path)
        {
            bool success = true;
            try
            {
                foreach (Compra compra in compras)
                {
                    var partidas = this.repositoryPartidas.getPartidas(compra.CVE_DOC).ToList();
                    compra.Partidas = partidas;
                }

                var report = new XlsReporteCompras();
                var reportPartidas = new XlsReporteComprasPartidas();
                report.build(compras, path);
                // Same naming for Excel: "compras.xlsx" becomes "comprasp.xlsx".
                reportPartidas.build(compras, path.Replace(".xlsx", "p.xlsx"));
            }
            catch (Exception e)
            {
                success = false;
                System.Console.WriteLine("Error al generar reporte: {0}", e);
            }
            return success;
        }
    }
}
