/*
 * Loads stock-and-cost rows by department from the repository, lists departments, and writes a
 * given list of rows to a PDF, Excel or CSV report. The branch name printed in the PDF and Excel
 * reports comes from the configuration repository through getSucursal. Every report method catches
 * any exception, writes it to the console and returns false instead of throwing, so callers must
 * check the returned flag.
 */
using Model.Abstract;
using Model.Entities;
using Report;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller {
    public class ExitenciasYCostosController {
        private IExistenciasYCostosRepository repository;
        private IDepartamentoRepository deptosRepository;
        private IConfiguracionRepository configRepository;

        public ExitenciasYCostosController(IExistenciasYCostosRepository repository,IDepartamentoRepository deptosRepository,IConfiguracionRepository configRepository) {
            this.repository = repository;
            this.deptosRepository = deptosRepository;
            this.configRepository = configRepository;
        }

        /// <summary>
        /// Returns the department's rows with one extra row appended last.
        /// ExistenciasYCostosTotalCodigo.getBy builds that row from the same rows and the
        /// department, so anything rendering the list finds the total at the end.
        /// </summary>
        public List<ExistenciasYCostos> getByDepto(Departamento depto ) {
            // ToList materializes the query into a mutable list so the total row can be added to
            // it.
            var existencias = repository.getByDepto(depto.NumeroDepartamento).ToList();

            //Calcula la suma de codigos
            var totalCodigo = ExistenciasYCostosTotalCodigo.getBy(existencias,depto);
            existencias.Add(totalCodigo);

            return existencias;
        }

        public List<ExistenciasYCostos> getDeptos() {
            return repository.getDeptos().ToList();
        }

        public List<Departamento> getClavesDepto() {
            var  deptos = deptosRepository.getDepartamentos();
            return deptos.ToList();
        }

        public bool buildPdfDeptos(List<ExistenciasYCostos> codigos,string path) {
            bool isFinish = true;
            try {
                var report = new Report.PdfReporteExistenciaYCosto();
                // The fourth argument names the report kind. This method passes "Departamento" and
                // buildPdfCodigos passes "Codigo"; the two methods are otherwise identical.
                report.build(path, codigos,getSucursal(),"Departamento");
            } catch (Exception e) {
                isFinish = false;
                Console.WriteLine("Error al generar reporte: {0}",e);
            }
            return isFinish;
        }

        public bool buildPdfCodigos(List<ExistenciasYCostos> codigos, string path) {
            bool isFinish = true;
            try {
                var report = new Report.PdfReporteExistenciaYCosto();
                report.build(path, codigos, getSucursal(),"Codigo");
            } catch (Exception e) {
                isFinish = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }
            return isFinish;
        }

        public bool buildXls(IEnumerable<ExistenciasYCostos> existencias, string path,string tipoReporte) {
            bool result = true;
            // This call runs before the try block, so an exception from the configuration
            // repository reaches the caller instead of becoming false.
            string sucursal = getSucursal();
            try {
                var r = new Report.XlsReporteExistenciaYCosto {
                    Title = tipoReporte
                };
                // Unlike the PDF and CSV methods, the result is the report's own return value, so
                // it can be false without any exception.
                result = r.build(sucursal, existencias.ToList(), path);
            } catch (Exception e) {
                result = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }
            return result;
        }

        public bool build(List<ExistenciasYCostos> codigos,string path) {
            bool isFinish = true;
            try {
                var report = new CsvReporteExistenciaYCosto();
                report.build(codigos, path);
            }catch(Exception e) {
                isFinish = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }

            return isFinish;
        }

        private string getSucursal() {
            string nombreSucursal = "";
            var configuracion = configRepository.getConfiguracion();
            // A null configuration, DatosEmpresa or Nombre yields an empty name rather than an
            // exception.
            nombreSucursal = configuracion?.DatosEmpresa?.Nombre ?? "";
            return nombreSucursal;
        }

    }
}
