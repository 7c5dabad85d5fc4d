/*
 * Lets the billing dashboard resolve a seller and a customer by key. Each lookup passes straight
 * through to its repository. getInstance pairs the ConcreteSae7 seller repository with the
 * Concrete customer repository.
 */
using Model.Abstract;
using Model.Entities;
using Model.ConcreteSae7;
using Model.Concrete;

namespace Controller.FaseII
{
    public class DashboardFacturacionController
    {
        private IVENDRepository vendRepository;
        private IClienteSaeRepository clienteRepository;

        public DashboardFacturacionController(IVENDRepository vendRepository, IClienteSaeRepository clienteRepository)
        {
            this.vendRepository = vendRepository;
            this.clienteRepository = clienteRepository;
        }


        public VEND getVendedor(string id)
        {
            return vendRepository.getByClave(id);
        }

        public ClienteSae getCliente(string id)
        {
            return clienteRepository.getClienteByClave(id);
        }

        public static DashboardFacturacionController getInstance()
        {
            DashboardFacturacionController controller = new DashboardFacturacionController(new SqlVENDRepository(),
                                                                                           new SqlClienteSaeRepository());
            return controller;
        }
    }
}
