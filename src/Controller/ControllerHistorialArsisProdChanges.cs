/*
 * Replays product changes read from TEMP_PROD_CHANGES into the ERP, keeping a replica record per
 * change that notes whether it was applied. For each change, procesar finds the pending replica
 * record by ID or creates a new one. It then applies a price change through the price-change
 * repository, or a new product through a freshly built ProductoController. Finally it stores the
 * replica record marked PROCESADO or NO_PROCESADO. Only a record whose Procesado is NO_PROCESADO
 * is acted on.
 */
using System;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Concrete;
using Model.Shared;

namespace Controller
{
    public class ControllerHistorialArsisProdChanges
    {

        private ITEMP_PROD_CHANGESRepository arsisRepository;
        private IRegistroReplicaArsisProdChangesRepository erpRepository;
        private IProductoCambioPrecioRepository productoCPRepository;

        public ControllerHistorialArsisProdChanges(
            ITEMP_PROD_CHANGESRepository arsisRepository,
            IRegistroReplicaArsisProdChangesRepository erpRepository,
            IProductoCambioPrecioRepository productoCPRepository)
        {
            this.arsisRepository = arsisRepository;
            this.erpRepository = erpRepository;
            this.productoCPRepository = productoCPRepository;
        }

        public int procesar(IEnumerable<TEMP_PROD_CHANGES> registros)
        {
            int i = 1;
            int totalProcesados = 0;
            foreach (TEMP_PROD_CHANGES registro in registros)
            {
                bool success = procesar(registro);
                // Prints one progress line per change, such as "3/10: True".
                Console.WriteLine(string.Format("{0}/{1}: {2}", i, registros.Count(), success));
                if(success)
                {
                    totalProcesados++;
                }
                i++;
            }
            return totalProcesados;
        }

        public IEnumerable<TEMP_PROD_CHANGES> getRegistrosDesdeArsis(DateTime from)
        {
            return this.arsisRepository.getTempProdByDate(from);
        }

        public RegistroReplicaArsisProdChanges getRegistroHistorial(TEMP_PROD_CHANGES prodChanges)
        {
            RegistroReplicaArsisProdChanges registro = this.erpRepository.searchRegistroPorProcesar(prodChanges.ID);

            // With no stored pending record, a new one is built from the change; it is returned
            // without being saved.
            if(registro == null)
            {
                registro = RegistroReplicaArsisProdChanges.CreateFrom(prodChanges);
            }
            
            return registro;
        }

        public bool procesado(TEMP_PROD_CHANGES prodChanges)
        {
            bool procesada = false;
            RegistroReplicaArsisProdChanges registro = this.erpRepository.searchRegistroPorProcesar(prodChanges.ID);

            if (registro != null)
            {
                // True only when a stored record exists and is marked PROCESADO; a change with no
                // record counts as not processed.
                procesada = registro.Procesado == RegistroReplicaArsisProdChanges.PROCESADO;
            }

            return procesada;
        }

        public bool procesar(TEMP_PROD_CHANGES prodChanges)
        {
            bool result = false;

            RegistroReplicaArsisProdChanges registro = this.erpRepository.searchRegistroPorProcesar(prodChanges.ID);
            if (registro == null)
            {
                registro = RegistroReplicaArsisProdChanges.CreateFrom(prodChanges);
            }

            // A record in any other state, or of a type that is neither price change nor new
            // product, is not saved and leaves result false.
            if(registro.Procesado == RegistroReplicaArsisProdChanges.NO_PROCESADO)
            {
                if(registro.Tipo == TEMP_PROD_CHANGES.ID_TYPE_CAMBIO_PRECIO)
                {
                    ProductoCambioPrecio productoCP = prodChanges.createProductoCambioPrecio();
                    result = this.productoCPRepository.updateFromArsis(productoCP);

                    // The replica record is written whether or not the update worked, carrying
                    // NO_PROCESADO on failure.
                    registro.Procesado = result ? RegistroReplicaArsisProdChanges.PROCESADO : RegistroReplicaArsisProdChanges.NO_PROCESADO;
                    this.saveOrUpdate(registro);
                }

                if (registro.Tipo == TEMP_PROD_CHANGES.ID_TYPE_ALTA_PRODUCTO)
                {
                    // Each new-product change gets its own transaction object and controller,
                    // shared by the product, price and supplier-key repositories built here.
                    TransactionSqlConnectionDB transaction = new TransactionSqlConnectionDB();
                    ProductoController controller = new ProductoController
                    (transaction, productoRepository: new SqlProductoRepository(transaction),
                             precioRepository: new SqlPrecioRepository(transaction),
                             productoClaveProveedorRepository: new SqlClaveProveedorProductoRepository(transaction),
                             configuracionRepository: new SqlConfiguracionRepository(),
                             multRepository: new Model.ConcreteSae7.SqlMULTRepository(),
                             multiInveRepository: new SqlMultiInveRepository());
                    Producto producto = prodChanges.createProducto_AltaProducto();
                    result = controller.saveFromArsis(producto);
                    
                    registro.Procesado = result ? RegistroReplicaArsisProdChanges.PROCESADO : RegistroReplicaArsisProdChanges.NO_PROCESADO;
                    this.saveOrUpdate(registro);
                }
            }

            return result;
        }

        private void saveOrUpdate(RegistroReplicaArsisProdChanges registro)
        {
            // Saves when no pending record with this Id is stored yet; otherwise updates the
            // stored one.
            if (this.erpRepository.searchRegistroPorProcesar(registro.Id) == null)
            {
                this.erpRepository.save(registro);
            }
            else
            {
                this.erpRepository.update(registro);
            }
        }
    }
}
