/*
 * Gives the purchase-document line editor a product-key check, made through a new
 * SqlProductoRepository on each call, and a warehouse check that answers true for every product
 * and warehouse. getInstance returns a new controller each time.
 */
using Model.Concrete;
using Model.Entities;

namespace Controller.FaseII
{
    public class PartidasDocumentoCompraController
    {
        public bool existClaveProducto(string claveProducto)
        {
            SqlProductoRepository productoRepository = new SqlProductoRepository();
            return productoRepository.Exist(claveProducto);
        }

        public bool existArticuloEnAlmacen(string producto, int cVE_ALM)
        {
            return true;
        }

        public static PartidasDocumentoCompraController getInstance()
        {
            return new PartidasDocumentoCompraController();
        }
    }
}
