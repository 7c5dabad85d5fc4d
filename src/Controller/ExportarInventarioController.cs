/*
 * Reads all inventory records through the repository and writes a chosen list to CSV or Excel,
 * passing a start date on to the report builder. Both export methods catch any exception, print it
 * to the console and return false. A true result means only that the builder returned without
 * throwing.
 */
using Model.Abstract;
using Model.Entities;
using Report;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller {
    public class ExportarInventarioController {

        private IInveRepository repository;

        public ExportarInventarioController(IInveRepository repository) {
            this.repository = repository;
        }

        public IEnumerable<Inve> getInves() {
            return repository.getAll();
        }

        public bool imprimirCsv(List<Inve> inves, DateTime from, string path ) {
            bool imprimir = true;
            try {
                var csv = new CsvReporteInve();
                // The from date is passed through unchanged; CsvReporteInve decides how it shapes
                // the output.
                csv.build(inves,from,path);
            }catch(Exception e) {
                imprimir = false;
                Console.WriteLine("Error al generar reporte: {0}",e);
            }
            return imprimir;
        }

        public bool imprimirXls(List<Inve> inves, DateTime from, string path) {
            bool imprimir = true;
            try {
                var xls = new XlsReporteInve();
                xls.build(inves, from, path);
            } catch (Exception e) {
                imprimir = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }
            return imprimir;
        }
    }
}
