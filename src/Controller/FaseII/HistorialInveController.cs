/*
 * Applies pending local inventory-history records to the inventory of the default warehouse.
 * RegistrosPendientesPorProcesar returns the unprocessed records. Procesar inserts or updates the
 * inventory row for one record, then marks the records it is given as processed.
 * finalizarTransaccionesConExito commits a shared connection when one was supplied.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class HistorialInveController
    {
        private IRegistroHistorialInveRepository localRepository;
        private IUpdaterInventario updaterInventario;
        /// <summary>
        /// getInstance passes null, so with that factory there is never anything to commit.
        /// </summary>
        private ISqlConnectionDB sharedTransaction;

        private HistorialInveController(IRegistroHistorialInveRepository localRepository, 
            IUpdaterInventario updaterInventario, 
            ISqlConnectionDB sharedTransaction)
        {
            this.localRepository = localRepository;
            this.updaterInventario = updaterInventario;
            this.sharedTransaction = sharedTransaction;
        }

        public IEnumerable<RegistroHistorialInve> RegistrosPendientesPorProcesar()
        {
            return this.localRepository.getRegistrosNoProcesados().ToList();
        }

        /// <summary>
        /// The insert or update always runs, and it decides which one by whether the item already
        /// exists in the warehouse. After that, any false result short-circuits the &amp;&amp;
        /// chain, so the remaining records are not marked processed once one step fails. Only the
        /// records in registrosAnteriores are marked; registro is marked only if the caller
        /// includes it there.
        /// </summary>
        public bool Procesar(RegistroHistorialInve registro, List<RegistroHistorialInve> registrosAnteriores)
        {
            var result = true;
            var clveAlmacen = this.getClaveAlmacen();
            if (!this.updaterInventario.exist(registro, clveAlmacen))
            {
                result =  result && this.updaterInventario.register(registro, clveAlmacen);
            }
            else
            {
                result = result && this.updaterInventario.update(registro, clveAlmacen);
            }

            foreach (var updt in registrosAnteriores)
            {
                result = result && this.localRepository.updateAsProcesado(updt);
            }
            
            return result;
        }

        /// <summary>
        /// Uses AlmacenDefault without checking whether multi-warehouse is enabled, and reads
        /// configuration through a new SQL repository on every call.
        /// </summary>
        private int getClaveAlmacen()
        {
            var repo = new SqlConfiguracionRepository();
            return repo.getConfiguracion().ConfiguracionMultialmacen.AlmacenDefault;
        }

        /// <summary>
        /// With a null connection it does nothing and returns true. A commit that throws is written
        /// to the console and reported as false.
        /// </summary>
        public bool finalizarTransaccionesConExito()
        {
            var result = true;
            try
            {
                if (this.sharedTransaction != null)
                {
                    this.sharedTransaction.commit();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The constructor is private, so this is the only way to build the controller.
        /// </summary>
        public static HistorialInveController getInstance()
        {
            return new HistorialInveController(
                new SqlRegistroHistorialInveRepository(),
                new SqlUpdaterInventario(),
                null);
        }
    }
} 
