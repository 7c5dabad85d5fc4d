using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System.Collections.Generic;

namespace Controller {
    /// <summary>
    /// Cascading postal lookups: each level narrows by the values chosen above it.
    /// </summary>
    public class SepomexController {

        private ISepomexRepository sepomexRepository;
        public SepomexController(ISepomexRepository sepomexRepository) {
            this.sepomexRepository = sepomexRepository;
        }

        public IEnumerable<Sepomex> getEstados() {
            var estados = sepomexRepository.getEstados();
            return estados;
        }

        /// <summary>
        /// Needs the state chosen in getEstados.
        /// </summary>
        public IEnumerable<Sepomex> getMunicipios(string estado) {
            var municipios = sepomexRepository.getMunicipios(estado);
            return municipios;
        }

        public IEnumerable<Sepomex> getCiudades(string estado,string municipio) {
            var ciudades = sepomexRepository.getCiudades(estado,municipio);
            return ciudades;
        }

        /// <summary>
        /// Filters by state, municipality and city.
        /// </summary>
        public IEnumerable<Sepomex> getColonias(string estado,string municipio,string ciudad) {
            var colonias = sepomexRepository.getColonias(estado,municipio,ciudad);
            return colonias;
        }

        /// <summary>
        /// Looks up postal codes by colonia rather than by city.
        /// </summary>
        public IEnumerable<Sepomex> getCodigosPostales(string estado, string municipio,string colonia) {
            var cps = sepomexRepository.getCodigosPostales(estado,municipio,colonia);
            return cps;
        }

    }
}
