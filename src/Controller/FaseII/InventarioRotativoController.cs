/*
 * Exports the rotating-inventory records to a spreadsheet file. The company name from
 * configuration is used as the branch label.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Report.InventarioRotativo;
using System;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class InventarioRotativoController
    {
        private IConfiguracionRepository configRepository;


        private InventarioRotativoController( IConfiguracionRepository configRepository)
        {
            this.configRepository = configRepository;
        }

        /// <summary>
        /// Any exception from building the report is written to the console, and the method returns
        /// false instead of rethrowing.
        /// </summary>
        public bool generarReporteXls(List<InventarioRotativo> registros, DateTime date, string path)
        {
            bool result = false;
            try
            {
                var reporte = new XlsReporteInventarioRotativo();
                result = reporte.build(registros, path, this.getSucursal());
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error al generar reporte: { e }");
            }
            return result;
        }

        /// <summary>
        /// Falls back to an empty string when the configuration or its company data is null, so the
        /// report always receives a non-null branch name.
        /// </summary>
        private string getSucursal()
        {
            string resultado = "";
            Configuracion config = this.configRepository.getConfiguracion();
            resultado = config?.DatosEmpresa?.Nombre ?? "";
            return resultado;
        }
        public static InventarioRotativoController getInstance()
        {
            return new InventarioRotativoController( new SqlConfiguracionRepository());
        }
    }
} 
