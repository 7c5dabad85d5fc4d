/*
 * Serves RVU department figures and Minve movements for a date range and exports them. Both
 * queries pass the RVU section of the stored configuration to their repository. Minve lists go to
 * CSV, XLS or PDF builders as they are. Department lists are first grouped by Area into RvuArea
 * objects. Every build method returns false after logging to the console if an exception occurs
 * inside its try. Except for buildXls, the return value does not reflect the builder's own result.
 */
using System;
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;
using System.Linq;
using Report;

namespace Controller
{
    public class RvuController
    {
        IRvuDepartamentoRepository repository;
        IMinveRepository minveRepository;
        IConfiguracionRepository configRepository;

        public RvuController(IRvuDepartamentoRepository repository, IMinveRepository minveRepository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.minveRepository = minveRepository;
            this.configRepository = configRepository;
        }

        public IEnumerable<RvuDepartamento> getDepartamentos(DateTime from, DateTime to)
        {

            var configuracion = configRepository.getConfiguracion();
            // A missing configuration yields a null conf, which is passed on to the repository as
            // is.
            ConfiguracionRVU conf = configuracion?.ConfiguracionRvu;
            return repository.getDepartamentos(conf, from, to);
        }

        public IEnumerable<Minve> getByCodigo(DateTime from, DateTime to, FiltroRvu filtro)
        {
            var configuracion = configRepository.getConfiguracion();
            ConfiguracionRVU conf = configuracion?.ConfiguracionRvu;
            return minveRepository.getBy(conf, from, to, filtro);
        }

        public Boolean build(IEnumerable<Minve> minves, DateTime from, DateTime to, string path)
        {
            var readyToBuild = true;

            try
            {
                CsvReporteMinve csv = new CsvReporteMinve();
                // The CSV builder's return is not read, so the result is true unless build throws.
                csv.build(minves.ToList(), from, to, path);
            }
            catch (Exception ex)
            {
                readyToBuild = false;
                Console.WriteLine("Error al generar reporte: {0}", ex);
            }

            return readyToBuild;
        }

        public bool buildXls(IEnumerable<Minve> minves, DateTime from, DateTime to, string path)
        {
            var readyToBuild = true;
            // Read before the try block, so an exception from the configuration repository reaches
            // the caller instead of producing false.
            string sucursalName = getSucursal();
            try
            {
                XlsReporteMinve xls = new XlsReporteMinve();
                // Unlike the CSV and PDF variants, this returns the builder's own result.
                readyToBuild = xls.build(sucursalName, minves.ToList(),from, to, path);
            }
            catch (Exception ex)
            {
                readyToBuild = false;
                Console.WriteLine("Error al generar reporte: {0}", ex);
            }

            return readyToBuild;
        }

        public bool buildPdf(IEnumerable<Minve> minves, DateTime from, DateTime to, string path)
        {
            var readyToBuild = true;

            try
            {
                PdfReporteMinve pdf = new PdfReporteMinve();
                // Result of pdf.build is not read; only an exception turns the outcome false.
                pdf.build(path, minves.ToList(), getSucursal(), from, to);
            }
            catch (Exception ex)
            {
                readyToBuild = false;
                Console.WriteLine("Error al generar reporte: {0}", ex);
            }

            return readyToBuild;
        }

        /// <summary>
        /// Same fallback as in HistorialController: an empty string when any level of the
        /// configuration is null.
        /// </summary>
        private string getSucursal()
        {
            var sucursalName = "";
            var configuracion = configRepository.getConfiguracion();
            sucursalName = configuracion?.DatosEmpresa?.Nombre ?? "";

            return sucursalName;
        }

        public bool buildPdf(IEnumerable<RvuDepartamento> departamentos, DateTime from, DateTime to, string path)
        {
            var readyToBuild = true;

            try
            {
                // One RvuArea per distinct Area, with Nombre and Clave both set to that Area. For
                // departments in areas A, B and A, the result is two areas: A holding the first
                // and third department, then B. Groups follow the order in which each Area first
                // appears.
                var areas = departamentos
                    .GroupBy(d => d.Area)
                    .Select(grp => new RvuArea
                    {
                        Nombre = grp.First().Area,
                        Clave = grp.First().Area,
                        Departamentos = grp.ToList()
                    }).ToList();

                PdfReporteRvu pdf = new PdfReporteRvu();
                pdf.build(path, areas.ToList(), from, to, getSucursal());
            }
            catch (Exception ex)
            {
                readyToBuild = false;
                Console.WriteLine("Error al generar reporte: {0}", ex);
            }

            return readyToBuild;
        }

        public bool build(IEnumerable<RvuDepartamento> departamentos, DateTime from, DateTime to, string path)
        {
            var readyToBuild = true;

            try
            {
                // Same grouping as the department PDF export; only the builder differs.
                var areas = departamentos
                    .GroupBy(d => d.Area)
                    .Select(grp => new RvuArea
                    {
                        Nombre = grp.First().Area,
                        Clave = grp.First().Area,
                        Departamentos = grp.ToList()
                    }).ToList();

                CsvReporteRvu csv = new CsvReporteRvu();
                csv.build(areas, from, to, path);
            }
            catch (Exception ex)
            {
                readyToBuild = false;
                Console.WriteLine("Error al generar reporte: {0}", ex);
            }

            return readyToBuild;
        }

        public bool buildXls(IEnumerable<RvuDepartamento> departamentos, DateTime from, DateTime to, string path)
        {
            var readyToBuild = true;
            // Taken outside the try, so a configuration failure throws to the caller.
            string sucursalName = getSucursal();

            try
            {
                var areas = departamentos
                    .GroupBy(d => d.Area)
                    .Select(grp => new RvuArea
                    {
                        Nombre = grp.First().Area,
                        Clave = grp.First().Area,
                        Departamentos = grp.ToList()
                    }).ToList();

                XlsReporteRvu xls = new XlsReporteRvu();
                // The XLS builder's return value is not read here, unlike the Minve overload.
                xls.build(sucursalName, areas, from, to, path);
            }
            catch (Exception ex)
            {
                readyToBuild = false;
                Console.WriteLine("Error al generar reporte: {0}", ex);
            }

            return readyToBuild;
        }
    }
}
