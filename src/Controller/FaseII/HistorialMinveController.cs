/*
 * Replicates inventory movements for the default warehouse. It asks the linked-movement repository
 * for the last movement number already replicated, then asks it to replicate from that number. The
 * warehouse comes from the configuration's AlmacenDefault.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Shared;
using System;

namespace Controller.FaseII
{
    public class HistorialMinveController
    {
        private ILinkedMinveRepository repository;
        private IConfiguracionRepository configRepository;

        private HistorialMinveController( ILinkedMinveRepository repository, IConfiguracionRepository configRepository)
        {
            this.repository = repository;
            this.configRepository = configRepository;
        }

        /// <summary>
        /// The chain only reaches replicar when a last movement number exists; a null number
        /// returns false and writes a console message without replicating anything.
        /// </summary>
        public bool Procesar()
        {
            var clveAlmacen = this.getAlmacen(); 
            var result = true;
            var lastMovement = this.repository.lastNumMovReplicado(clveAlmacen);
            if(lastMovement != null)
            {
                result = result && this.repository.replicar(clveAlmacen, lastMovement.Value);
            }
            else
            {
                result = false;
                Console.WriteLine("No se pudo recuperar el ultimo movimiento");
            }

            return result;
        }

        private int getAlmacen()
        {
            var config = this.configRepository.getConfiguracion().ConfiguracionMultialmacen;
            return config.AlmacenDefault;
        }

        /// <summary>
        /// The repositories are SQL-backed, and the TransactionSqlConnectionDB created here is not
        /// passed to the constructor.
        /// </summary>
        public static HistorialMinveController getInstance()
        {
            var conLocal = new TransactionSqlConnectionDB();

            return new HistorialMinveController(
                new SqlLinkedMinveRepository(),
                new SqlConfiguracionRepository());
        }
    }
} 
