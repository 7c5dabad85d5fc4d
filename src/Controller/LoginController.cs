/*
 * Answers login queries by passing through to the user repository. Exist checks a user's
 * credentials using the injected encryption method; getId and getById look a user up by name or by
 * id.
 */
using Model.Entities;
using Model.Abstract;

namespace Controller
{
    public class LoginController
    {
        IUsuarioRepository repository;
        IEncryptMethod method;
        ISessionRepository sessionRepository;

        public LoginController(IUsuarioRepository repository, IEncryptMethod method, ISessionRepository sessionRepository)
        {
            this.repository = repository;
            this.method = method;
            this.sessionRepository = sessionRepository;
        }

        public bool Exist(Usuario usuario)
        {
            // The encryption method is handed to the repository along with the user, so the check
            // uses the same encryption as stored users.
            return this.repository.exist(usuario,method);
        }

        public int getId(string name)
        {
            return repository.getId(name);
        }

        public Usuario getById(int id)
        {
            return repository.getUser(id);
        }
    }
}
