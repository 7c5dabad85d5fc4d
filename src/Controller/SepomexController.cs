/*
 * Serves cascading postal-address lookups from the repository: states, then a state's
 * municipalities, a municipality's cities, a city's colonies, and postal codes. Each method passes
 * its filters through unchanged, so a caller narrows a selection by feeding earlier choices into
 * the next call.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System.Collections.Generic;

namespace Controller {
    public class SepomexController {

        private ISepomexRepository sepomexRepository;
        public SepomexController(ISepomexRepository sepomexRepository) {
            this.sepomexRepository = sepomexRepository;
        }

        public IEnumerable<Sepomex> getEstados() {
            return sepomexRepository.getEstados();
        }

        public IEnumerable<Sepomex> getMunicipios(string estado) {
            return sepomexRepository.getMunicipios(estado);
        }

        public IEnumerable<Sepomex> getCiudades(string estado,string municipio) {
            return sepomexRepository.getCiudades(estado,municipio);
        }

        public IEnumerable<Sepomex> getColonias(string estado,string municipio,string ciudad) {
            return sepomexRepository.getColonias(estado,municipio,ciudad);
        }

        /// <summary>
        /// Postal codes are filtered by colony, not by city.
        /// </summary>
        public IEnumerable<Sepomex> getCodigosPostales(string estado, string municipio,string colonia) {
            return sepomexRepository.getCodigosPostales(estado,municipio,colonia);
        }

    }
}
