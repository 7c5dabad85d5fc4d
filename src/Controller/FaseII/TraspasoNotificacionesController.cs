/*
 * Gives read-only access to transfer notifications held by an IAltaTraspasoSaeRepository.
 * Instances are built only through getInstance, over SqlAltaTraspasoNotificacionesSaeRepository.
 * getAll returns the transfer headers, getPartidasRemotas returns one transfer's lines, and
 * existenNotificaciones reports whether the repository's count is above zero.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Controller.FaseII
{
    public class TraspasoNotificacionesController
    {
        private IAltaTraspasoSaeRepository repository;
        private TraspasoNotificacionesController(IAltaTraspasoSaeRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<AltaTraspasoSae> getAll()
        {
            return repository.getAll();
        }

        /// <summary>
        /// Copies the repository's lines one by one into a new ObservableCollection that a bound
        /// view can observe. If the repository returns no lines, the collection is empty.
        /// </summary>
        public ObservableCollection<AltaTraspasoSae_Partida> getPartidasRemotas(int idTraspaso)
        {
            ObservableCollection<AltaTraspasoSae_Partida> partidasOC = new ObservableCollection<AltaTraspasoSae_Partida>();
            List<AltaTraspasoSae_Partida> partidas = repository.getPartidas(idTraspaso).ToList();
            partidas.ForEach(p => partidasOC.Add(p));
            return partidasOC;
        }

        public bool existenNotificaciones()
        {
            return repository.count() > 0;
        }
        public static TraspasoNotificacionesController getInstance()
        {
            IAltaTraspasoSaeRepository repository = new SqlAltaTraspasoNotificacionesSaeRepository(null);
            return new TraspasoNotificacionesController(repository);
        }

    }
}
