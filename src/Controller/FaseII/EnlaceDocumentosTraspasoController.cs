/*
 * Loads the merchandise distributions for a folio as documents that a transfer can be linked to,
 * keeping only those that pass the purchase check. It also returns a folio's products as an
 * ObservableCollection so a bound view is notified of later additions and removals. The controller
 * is created only through getInstance with the SQL repository.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Model.Concrete;
using Model.Abstract;
using Model.Entities;

namespace Controller.FaseII
{
    public class EnlaceDocumentosTraspasoController
    {
        private IAltaReparticionMercanciaRepository reparticionesRepository;

        private EnlaceDocumentosTraspasoController(IAltaReparticionMercanciaRepository reparticionesRepository)
        {
            this.reparticionesRepository = reparticionesRepository;
        }

        public List<AltaReparticionMercancia> getDocumentosBy(string folio)
        {
            List<AltaReparticionMercancia> reparticiones = reparticionesRepository.getBy(folio).ToList();
            // A distribution with a null or empty OrdenSae is kept without any query. One with an
            // order is kept only if ordenConCompra reports true for it. This means one repository
            // call per distribution that has an order.
            reparticiones = reparticiones.Where(r => string.IsNullOrEmpty(r.OrdenSae) || reparticionesRepository.ordenConCompra(r.OrdenSae)).ToList();
            return reparticiones;
        }

        public ObservableCollection<AltaReparticionMercancia_Producto> getProductosBy(string folio)
        {
            List<AltaReparticionMercancia_Producto> productos = reparticionesRepository.getProductosBy(folio).ToList();
            ObservableCollection<AltaReparticionMercancia_Producto> productosOC = new ObservableCollection<AltaReparticionMercancia_Producto>();
            // The products are copied into a new ObservableCollection, so changes the view makes
            // to it do not alter the list returned by the repository.
            productos.ForEach(p => productosOC.Add(p));
            return productosOC;
        }

        public static EnlaceDocumentosTraspasoController getInstance()
        {
            return new EnlaceDocumentosTraspasoController(new SqlAltaReparticionMercanciaRepository());
        }
    }
}
