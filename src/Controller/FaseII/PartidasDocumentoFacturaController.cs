/*
 * Serves the invoice line editor for one document, which is fixed when getInstance creates the
 * controller. It checks product keys against a new SqlProductoRepository and prices a partida
 * through the discount-policy repository, using that document's seller and client.
 */
using Model.Concrete;
using Model.Entities;

namespace Controller.FaseII
{
    public class PartidasDocumentoFacturaController
    {
        private IDocumentoBaseFactura documentoSae;

        private PartidasDocumentoFacturaController(IDocumentoBaseFactura documentoSae)
        {
            this.documentoSae = documentoSae;
        }

        public bool existClaveProducto(string claveProducto)
        {
            SqlProductoRepository productoRepository = new SqlProductoRepository();
            return productoRepository.Exist(claveProducto);
        }

        public bool existArticuloEnAlmacen(string producto, int cVE_ALM)
        {
            return true;
        }

        /// <summary>
        /// Passes the partida's sale type, unit price and line, together with the document's seller
        /// key and client key, to getPrecioConMargen and returns the result. documentoSae.Vend and
        /// documentoSae.ClienteSae must be set, or the call throws.
        /// </summary>
        public float calcularPrecio(IDocumentoBaseFactura_Partida partida)
        {
            float precio = 0;
            
            SqlPoliticaDeDescuentoRepository polRep = new SqlPoliticaDeDescuentoRepository();
            precio = polRep.getPrecioConMargen(partida.TipoVenta, partida.PrecioUnitario, documentoSae.Vend.CVE_VEND, partida.Linea, documentoSae.ClienteSae.CLAVE);

            return precio;
        }

        public static PartidasDocumentoFacturaController getInstance(IDocumentoBaseFactura documentoSae)
        {
            return new PartidasDocumentoFacturaController(documentoSae);
        }
    }
}
