/*
 * Validates a Usuario by delegating to the IUsuarioRepository given to the constructor.
 * getInstance builds one backed by SqlUsuarioRepository, which it constructs with a null argument.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;

namespace Controller
{
    public class UsuarioController
    {
        private IUsuarioRepository repository;

        public UsuarioController(IUsuarioRepository repository)
        {
            this.repository = repository;
        }

        public bool isValid(Usuario usuario)
        {
            return repository.isValid(usuario);
        }

        public static UsuarioController getInstance()
        {
            return new UsuarioController(
                new SqlUsuarioRepository(null)
            );
        }
    }
}
