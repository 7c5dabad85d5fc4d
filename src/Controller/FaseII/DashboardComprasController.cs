/*
 * Lets the purchases dashboard look up a supplier by key through the supplier repository.
 * getInstance supplies the SQL implementation.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;

namespace Controller.FaseII
{
    public class DashboardComprasController
    {
        private IProveedorRepository provRepository;

        public DashboardComprasController(IProveedorRepository provRepository)
        {
            this.provRepository = provRepository;
        }


        public Proveedor getProveedor(string id)
        {
            return provRepository.getBy(id);
        }

        public static DashboardComprasController getInstance()
        {
            return new DashboardComprasController(new SqlProveedorRepository());
        }
    }
}
