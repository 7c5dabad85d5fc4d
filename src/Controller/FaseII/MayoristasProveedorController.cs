/*
 * Imports a wholesaler's supplier products from a spreadsheet into the SQL store and reads them
 * back by wholesaler. Each imported product is tagged with the wholesaler id before it is saved;
 * there is no check for existing rows.
 */
using Model.Entities;
using Model.Abstract;
using Model.Concrete;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class MayoristasProveedorController
    {
        private IMayoristaProveedorProductoRepository productosRepository;
        private IMayoristaProveedorProductoRepository excelProductosRepository;

        public MayoristasProveedorController(IMayoristaProveedorProductoRepository productosRepository, 
            IMayoristaProveedorProductoRepository excelProductosRepository)
        {
            this.productosRepository = productosRepository;
            this.excelProductosRepository = excelProductosRepository;
        }

        public bool importar(int mayoristaId, string pathFile)
        {
            // The spreadsheet repository must be an ExcelMayoristaProveedorProductoRepository so
            // its PathFile can be set before reading, or the cast throws. An empty file returns
            // true.
            var result = true;
            ((ExcelMayoristaProveedorProductoRepository)this.excelProductosRepository).PathFile = pathFile;
            var productosNuevos = this.excelProductosRepository.getProductosBy(mayoristaId).ToList();
            if (productosNuevos.Count > 0)
            {
                foreach (var producto in productosNuevos)
                {
                    // The id is set here regardless of what the spreadsheet row contained.
                    producto.MayoristaId = mayoristaId;
                    // && short-circuits, so after the first failed save the remaining products are
                    // tagged but not saved, and the result stays false.
                    result = result && productosRepository.save(producto);
                }
            }
            return result;
        }

        public IEnumerable<MayoristaProveedorProducto> getProductosBy(int mayoristaId)
        {
            return this.productosRepository.getProductosBy(mayoristaId);
        }

        public static MayoristasProveedorController getInstance()
        {
            return new MayoristasProveedorController(
                new SqlMayoristaProveedorProductoRepository(), new ExcelMayoristaProveedorProductoRepository());
        }
    }
} 
