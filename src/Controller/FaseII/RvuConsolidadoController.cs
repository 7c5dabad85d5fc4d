/*
 * Builds a consolidated RVU report across three warehouses. getByCodigo runs the same date range
 * and filter for warehouses 16, 23 and 26. consolidarRvu turns each set into per-product branch
 * rows and merges them into one record per product code, with one slot per warehouse. build writes
 * the result as CSV and buildXls as an Excel workbook headed with the company name; the
 * configuration is read from the repository each time it is needed.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Report;
using Report.RvuConsolidado;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class RvuConsolidadoController
    {
        private IRvuRepository repository;
        private IConfiguracionRepository configRepository;

        public RvuConsolidadoController(IRvuRepository repository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.configRepository = configRepository;
        }

        /// <summary>
        /// The three queries run in order on the same filtro object, which is changed in place, so
        /// the caller's filtro ends with NumeroAlmacen set to 26.
        /// </summary>
        public IEnumerable<RegistroRVUConsolidado> getByCodigo(DateTime from, DateTime to, FiltroRvu filtro)
        {
            ConfiguracionRVU config = getConfigRvu();

            // Warehouse 16 feeds the SucCM slot, 23 feeds SucCB and 26 feeds SucFM in
            // consolidarRvu.
            filtro.NumeroAlmacen = 16;
            IEnumerable<RegistroRVU> registrosCM = repository.getBy(config, from, to, filtro);

            filtro.NumeroAlmacen = 23;
            IEnumerable<RegistroRVU> registrosCB = repository.getBy(config, from, to, filtro);

            filtro.NumeroAlmacen = 26;
            IEnumerable<RegistroRVU> registrosFM = repository.getBy(config, from, to, filtro);

            return consolidarRvu(registrosCM, registrosCB, registrosFM);
        }

        /// <summary>
        /// Each warehouse-16 row starts a new record without any search. Rows from 23 and 26 are
        /// matched by Codigo with a linear search and create a record only when no match exists.
        /// For example, code A present in 16 and 26 but not in 23 gives one record with SucCM and
        /// SucFM filled and SucCB untouched. The slots are written into, not assigned, so a new
        /// RegistroRVUConsolidado must already hold its three slot objects.
        /// </summary>
        private IEnumerable<RegistroRVUConsolidado> consolidarRvu(IEnumerable<RegistroRVU> registrosCM, IEnumerable<RegistroRVU> registrosCB, IEnumerable<RegistroRVU> registrosFM)
        {
            ConfiguracionRVU config = getConfigRvu();
            List<RegistroRVUConsolidado> registrosConsolidados = new List<RegistroRVUConsolidado>();

            // One processor serves all three warehouses; Registros is replaced before each
            // procesar call.
            ProcesarRvuSucursal procesador = new ProcesarRvuSucursal(config);
            procesador.Registros = registrosCM.ToList();
            List<RegistroRVUConsolidado_Sucursal> listSucCM = procesador.procesar();
            foreach(RegistroRVUConsolidado_Sucursal sucCM in listSucCM)
            {
                RegistroRVUConsolidado registroConsolidado = new RegistroRVUConsolidado();
                this.copiarBase(registroConsolidado, sucCM);
                
                this.copiarDatosSucursal(registroConsolidado.SucCM, sucCM);

                registrosConsolidados.Add(registroConsolidado);
            }

            procesador.Registros = registrosCB.ToList();
            List<RegistroRVUConsolidado_Sucursal> listSucCB = procesador.procesar();
            foreach(RegistroRVUConsolidado_Sucursal rSuc in listSucCB)
            {
                // The first match wins, so if the warehouse-16 rows hold a code twice, the second
                // record never receives data from 23 or 26.
                RegistroRVUConsolidado registroConsolidado = registrosConsolidados.Where(r => r.Codigo == rSuc.Codigo).FirstOrDefault();
                if (registroConsolidado == null)
                {
                    registroConsolidado = new RegistroRVUConsolidado();
                    copiarBase(registroConsolidado, rSuc);

                    registrosConsolidados.Add(registroConsolidado);
                }

                // Writes into SucCB, the slot for warehouse 23.
                this.copiarDatosSucursal(registroConsolidado.SucCB, rSuc);
            }

            procesador.Registros = registrosFM.ToList();
            List<RegistroRVUConsolidado_Sucursal> listSucFM = procesador.procesar();
            foreach (RegistroRVUConsolidado_Sucursal rSuc in listSucFM)
            {
                RegistroRVUConsolidado registroConsolidado = registrosConsolidados.Where(r => r.Codigo == rSuc.Codigo).FirstOrDefault();
                if (registroConsolidado == null)
                {
                    registroConsolidado = new RegistroRVUConsolidado();
                    copiarBase(registroConsolidado, rSuc);

                    registrosConsolidados.Add(registroConsolidado);
                }

                // Writes into SucFM, the slot for warehouse 26.
                this.copiarDatosSucursal(registroConsolidado.SucFM, rSuc);
            }

            return registrosConsolidados;
        }

        /// <summary>
        /// Copies the six branch figures into the target slot; the descriptive fields are handled
        /// by copiarBase.
        /// </summary>
        private void copiarDatosSucursal(RegistroRVUConsolidado_Sucursal sucCM, RegistroRVUConsolidado_Sucursal rSuc)
        {
            sucCM.SUC_Cant = rSuc.SUC_Cant;
            sucCM.SUC_Cto_Vta = rSuc.SUC_Cto_Vta;
            sucCM.SUC_Vta_Neta = rSuc.SUC_Vta_Neta;
            sucCM.SUC_Cto_Md = rSuc.SUC_Cto_Md;
            sucCM.SUC_Cto_Ci = rSuc.SUC_Cto_Ci;
            sucCM.SUC_Cto_Falt = rSuc.SUC_Cto_Falt;
        }

        /// <summary>
        /// Returns null when there is no configuration, and ProcesarRvuSucursal and the repository
        /// then receive null.
        /// </summary>
        private ConfiguracionRVU getConfigRvu()
        {
            Configuracion configuracion = configRepository.getConfiguracion();
            return configuracion != null? configuracion.ConfiguracionRvu : null;
        }

        /// <summary>
        /// Takes the product fields from whichever warehouse first produced the code, and writes
        /// each pair of values to the console.
        /// </summary>
        private void copiarBase(RegistroRVUConsolidado registroConsolidado, RegistroRVUConsolidado_Sucursal registro)
        {
            registroConsolidado.Codigo = registro.Codigo;
            registroConsolidado.Descripcion = registro.Descripcion;
            registroConsolidado.Linea = registro.Linea;
            registroConsolidado.Familia = registro.Familia;
            registroConsolidado.Proveedor = registro.Proveedor;
            registroConsolidado.CostoUltimo = registro.CostoUltimo;

            Console.WriteLine(registroConsolidado.Codigo+"-"+registro.Codigo);
            Console.WriteLine(registroConsolidado.Descripcion+"-"+registro.Descripcion);
            Console.WriteLine(registroConsolidado.Linea+"-"+registro.Linea);
            Console.WriteLine(registroConsolidado.Familia+"-"+registro.Familia);
            Console.WriteLine(registroConsolidado.Proveedor+"-"+registro.Proveedor);
            Console.WriteLine(registroConsolidado.CostoUltimo+"-"+registro.CostoUltimo);
        }

        /// <summary>
        /// success turns false only when the CSV builder throws.
        /// </summary>
        public bool build(List<RegistroRVUConsolidado> codigos, DateTime from, DateTime to, string path)
        {
            bool success = true;
            try
            {
                var reportService = new CsvReporteRegistroRVUConsolidado();
                reportService.build(codigos, from, to, path);
            }
            catch(Exception e)
            {
                success = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }

            return success;
        }

        /// <summary>
        /// Unlike build, this method uses the Excel builder's own result and also gives false when
        /// it throws. The company name is read before the try; this class's getSucursal falls back
        /// to an empty string instead of throwing on missing configuration.
        /// </summary>
        public bool buildXls(List<RegistroRVUConsolidado> registros, DateTime from, DateTime to, string path)
        {
            bool success = true;
            string sucursal = this.getSucursal();
            try
            {
                var reportService = new XlsReporteRegistroRVUConsolidado();
                success = reportService.build(sucursal, registros, from, to, path);
            }
            catch (Exception e)
            {
                success = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }

            return success;
        }

        private string getSucursal()
        {
            string sucursal = "";
            Configuracion configuracion = configRepository.getConfiguracion();
            sucursal = configuracion?.DatosEmpresa?.Nombre ?? "";

            return sucursal;
        }

        public static RvuConsolidadoController getInstance()
        {
            return new RvuConsolidadoController(new SqlRvuRepository(), new SqlConfiguracionRepository());
        }
    }
}
