/*
 * Serves the month, year and balance-submission-type catalogs, each read whole from its
 * repository.
 */
using Model.Abstract;
using Model.Entities;
using Model.Mock;
using System.Collections.Generic;

namespace Controller
{
     public class CatalogosController
    {
        private IPeriodoMonthRepository monthRepository;
        private IPeriodoYearRepository yearRepository;
        private IItemEnvioBalanzaSatRepository envioBalanzaRepository;

        /// <summary>
        /// The constructor is private, so getInstance is the only way to get a controller.
        /// </summary>
        private CatalogosController(IPeriodoMonthRepository monthRepository, IPeriodoYearRepository yearRepository, IItemEnvioBalanzaSatRepository envioBalanzaRepository)
        {
            this.monthRepository = monthRepository;
            this.yearRepository = yearRepository;
            this.envioBalanzaRepository = envioBalanzaRepository;
        }

        public IEnumerable<PeriodoMonth> getMonths()
        {
            return monthRepository.getAll();
        }
        public IEnumerable<ItemEnvioBalanzaSat> getTiposEnvioBalanza()
        {
            return envioBalanzaRepository.getAll();
        }
        public IEnumerable<PeriodoYear> getYears()
        {
            return yearRepository.getAll();
        }
        /// <summary>
        /// Returns a new controller on each call, wired to the mock repositories for all three
        /// catalogs.
        /// </summary>
        public static CatalogosController getInstance()
        {

            return new CatalogosController(new MockPeriodoMonthRepository(), new MockPeriodoYearRepository(), new MockItemEnvioBalanzaSatRepository());
        }
    }
}
