/*
 * Exposes the list of branch names held by the repository. getInstance wires the controller to
 * SqlSucursalRepository, and the public constructor accepts any ISucursalRepository.
 */
using Model.Abstract;
using Model.Concrete;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class SucursalController
    {
        private ISucursalRepository repository;

        public SucursalController(ISucursalRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<string> getSucursales()
        {
            return repository.getSucursales();

        }

        public static SucursalController getInstance()
        {
            ISucursalRepository repository = new SqlSucursalRepository();
            return new SucursalController(repository);
        }
    }
}
