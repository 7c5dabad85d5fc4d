/*
 * Supports the multiwarehouse inventory report. It loads the report rows, narrows them with a
 * selected tree of items and writes them to an Excel file headed with the company name. The
 * getters read the configuration again on every call.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Report;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class ReporteMultialmacenController
    {
        private IReporteMultialmacenRepository repository;
        private IConfiguracionRepository configRepository;

        private ReporteMultialmacenController(IReporteMultialmacenRepository repository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.configRepository = configRepository;
        }

        public IEnumerable<RegistroReporteMultialmacen> getAll()
        {
            return repository.getAll();
        }

        /// <summary>
        /// getSucursal runs before the try, so a configuration error there propagates to the
        /// caller. Errors while building the workbook are printed and give false.
        /// </summary>
        public bool buildXls(IEnumerable<RegistroReporteMultialmacen> registros, DateTime date, string path)
        {
            bool success = true;
            string sucursal = this.getSucursal();
            try
            {
                var reportService = new XlsReporteMultialmacen();
                success = reportService.build(registros.ToList(), date, path, sucursal);
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }

            return success;
        }

        /// <summary>
        /// Reads the configuration without null checks, so a missing configuration or DatosEmpresa
        /// throws here.
        /// </summary>
        public string getSucursal()
        {
            string sucursal = "";
            Configuracion configuracion = configRepository.getConfiguracion();
            sucursal = configuracion.DatosEmpresa.Nombre;

            return sucursal;
        }

        public string getNumeroSucursal()
        {
            string sucursal = "";
            Configuracion configuracion = configRepository.getConfiguracion();
            sucursal = configuracion.Sucursales.SucursalActual;

            return sucursal;
        }

        /// <summary>
        /// Returns the configured default warehouse whether or not multiwarehouse is enabled, so
        /// the initial 1 is always replaced.
        /// </summary>
        public int getNumeroAlmacen()
        {
            int almacen = 1;
            Configuracion configuracion = configRepository.getConfiguracion();
            almacen = configuracion.ConfiguracionMultialmacen.AlmacenDefault;

            return almacen;
        }

        /// <summary>
        /// The selection tree root is applied to registros by AplicarFiltroInve, and the narrowed
        /// list is returned.
        /// </summary>
        public List<RegistroReporteMultialmacen> applyFilters(List<RegistroReporteMultialmacen> registros, FiltroInve filter, List<RootItemSelectable> root)
        {
            AplicarFiltroInve filtroInve = new AplicarFiltroInve();
            return filtroInve.apply(registros, root);
        }

        public static ReporteMultialmacenController getInstance()
        {
            return new ReporteMultialmacenController(new SqlReporteMultialmacenRepository(), new SqlConfiguracionRepository());
        }
    }
}
