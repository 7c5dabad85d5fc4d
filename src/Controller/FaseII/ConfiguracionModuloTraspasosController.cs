/*
 * Reads and stores the single configuration record of the transfers module through one repository.
 * The controller is created only through getInstance, with the SQL implementation.
 */
using Model.Abstract;
using Model.Entities;
using Model.Concrete;

namespace Controller.FaseII
{
    public class ConfiguracionModuloTraspasosController
    {
        private IConfiguracionModuloTraspasosRepository repository;

        private ConfiguracionModuloTraspasosController(IConfiguracionModuloTraspasosRepository repository)
        {
            this.repository = repository;
        }

        public ConfiguracionModuloTraspasos getFirst()
        {
            ConfiguracionModuloTraspasos config = repository.getFirst();
            // When no record exists, a default-constructed object is returned, so callers never
            // receive null.
            if (config == null) config = new ConfiguracionModuloTraspasos();
            return config;
        }

        public bool saveOrUpdate(ConfiguracionModuloTraspasos config)
        {
            // Updates when any record already exists and inserts otherwise. The check takes no
            // key, so the decision does not depend on the contents of the passed config.
            bool exist = repository.exist();
            bool isSaved = false;
            if (exist)
            {
                isSaved = repository.update(config);
            }
            else
            {
                isSaved = repository.save(config);
            }
            return isSaved;
        }

        public static ConfiguracionModuloTraspasosController getInstance()
        {
            ConfiguracionModuloTraspasosController controller = new ConfiguracionModuloTraspasosController(
                                                                        new SqlConfiguracionModuloTraspasosRepository());
            return controller;
        }

    }
}
