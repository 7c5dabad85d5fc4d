/*
 * Handles user administration. Users are read, updated and given new passwords directly through
 * the user repository, while new users are saved through UserServices, whose error text
 * getLogErrores exposes. Job positions and module lists come from their own repositories, and each
 * module list is turned into selectable items for display. getInstance builds the controller over
 * SqlUsuarioRepository, MockPuestoRepository and MockModuloRepository.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Mock;
using Model.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Controller.FaseII
{
    public class UsersController
    {
        private IUsuarioRepository userRepository;
        private IPuestoRepository puestoRepository;
        private IModuloRepository moduloRepository;

        private UserServices service;

        public UsersController(IUsuarioRepository userRepository, IPuestoRepository puestoRepository, IModuloRepository moduloRepository)
        {
            this.userRepository = userRepository;
            this.puestoRepository = puestoRepository;
            this.moduloRepository = moduloRepository;
            service = UserServices.getInstance();
        }


        public Usuario getUser(int id)
        {
            return userRepository.getUser(id);
        }

        public IEnumerable<Usuario> getAll()
        {
            return userRepository.getAll();
        }

        public IEnumerable<Puesto> getPuestos()
        {
            return puestoRepository.getAll();
        }


        /// <summary>
        /// Creating a user goes through the service rather than the repository, so any failure
        /// detail is read afterwards from getLogErrores.
        /// </summary>
        public bool save(Usuario user)
        {

            return service.save(user);
        }

        public bool update(Usuario user)
        {
            return userRepository.update(user);
        }

        public bool updatePassword(Usuario user)
        {
            return userRepository.updatePassword(user);

        }

        public string getLogErrores()
        {
            return service.LOG_ERRORES;
        }

        /// <summary>
        /// Each CEDIS module becomes one ItemSelectable that carries its Nombre and Tag and has an
        /// empty child list. The items keep the order in which the repository returns the modules.
        /// </summary>
        public ObservableCollection<ItemSelectable> getModulosCedis()
        {
            ObservableCollection<ItemSelectable> collection = new ObservableCollection<ItemSelectable>();
            List<Modulo> list = moduloRepository.getModulosCedis().ToList();
            list.ForEach(m => collection.Add(new ItemSelectable(m.Nombre, true, new List<ItemSelectable>(), m.Tag)));
            return collection;

        }

        /// <summary>
        /// Applies the same conversion as getModulosCedis, to the branch module list.
        /// </summary>
        public ObservableCollection<ItemSelectable> getModulosSucursal()
        {
            ObservableCollection<ItemSelectable> collection = new ObservableCollection<ItemSelectable>();
            List<Modulo> list = moduloRepository.getModulosSucursal().ToList();
            list.ForEach(m => collection.Add(new ItemSelectable(m.Nombre, true, new List<ItemSelectable>(), m.Tag)));
            return collection;

        }

        /// <summary>
        /// Applies the same conversion as getModulosCedis, to the consolidated module list.
        /// </summary>
        public ObservableCollection<ItemSelectable> getModulosConsolidado()
        {
            ObservableCollection<ItemSelectable> collection = new ObservableCollection<ItemSelectable>();
            List<Modulo> list = moduloRepository.getModulosConsolidado().ToList();
            list.ForEach(m => collection.Add(new ItemSelectable(m.Nombre, true, new List<ItemSelectable>(), m.Tag)));
            return collection;

        }
        public static UsersController getInstance()
        {
            IUsuarioRepository userRepository = new SqlUsuarioRepository(null);
            IPuestoRepository puestoRepository = new MockPuestoRepository();
            IModuloRepository moduloRepository = new MockModuloRepository();
            return new UsersController(userRepository, puestoRepository, moduloRepository);
        }

    }
}
