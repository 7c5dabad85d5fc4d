/*
 * Imports a wholesaler's products from a spreadsheet into the SQL product store and reads or
 * updates wholesaler data. The spreadsheet repository is told which file to read, its products are
 * loaded for the wholesaler, and each product is updated when it already exists or inserted
 * otherwise.
 */
using Model.Entities;
using Model.Abstract;
using Model.Concrete;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class MayoristasController
    {
        private IMayoristaRepository mayoristaRepository;
        private IMayoristaProductoRepository productosRepository;
        /// <summary>
        /// Must be an ExcelMayoristaProductoRepository, because importar casts it to that type to
        /// set the file path.
        /// </summary>
        private IMayoristaProductoRepository excelProductosRepository;

        public MayoristasController(IMayoristaRepository mayoristaRepository,
            IMayoristaProductoRepository productosRepository, IMayoristaProductoRepository excelProductosRepository)
        {
            this.mayoristaRepository = mayoristaRepository;
            this.productosRepository = productosRepository;
            this.excelProductosRepository = excelProductosRepository;
        }

        public bool importar( int mayoristaId, string pathFile)
        {
            // Setting PathFile on the shared spreadsheet repository must happen before
            // getProductosBy, which reads that file. The cast throws InvalidCastException if
            // another repository type was injected. An empty file leaves the result true.
            var result = true;
            ((ExcelMayoristaProductoRepository)this.excelProductosRepository).PathFile = pathFile;
            List<MayoristaProducto> productosNuevos = this.excelProductosRepository.getProductosBy(mayoristaId).ToList();
            if (productosNuevos.Count > 0)
            {
                foreach (var producto in productosNuevos)
                {
                    // Existence is checked per product in the SQL repository, so duplicate rows in
                    // the file update the row inserted earlier in the same import.
                    bool exist = productosRepository.exist(producto);
                    if (exist)
                    {
                        this.productosRepository.update(producto);
                    }
                    else
                    {
                        // Every insert runs; any failed insert makes the import return false.
                        result = this.productosRepository.save(producto) && result;
                    }
                }
            }
            return result;
        }

        public IEnumerable<MayoristaProducto> getProductosBy(int mayoristaId)
        {
            return this.productosRepository.getProductosBy(mayoristaId);
        }

        public Mayorista getMayoristaBy(int id)
        {
            return mayoristaRepository.getById(id);
        }

        public bool update(Mayorista mayorista)
        {
            return mayoristaRepository.update(mayorista);
        }

        /// <summary>
        /// Pairs the SQL wholesaler and product repositories with the spreadsheet repository that
        /// importar expects.
        /// </summary>
        public static MayoristasController getInstance()
        {
            return new MayoristasController(
                new SqlMayoristaRepository(), new SqlMayoristaProductoRepository(), new ExcelMayoristaProductoRepository());
        }
    }
} 
