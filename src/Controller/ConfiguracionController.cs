/*
 * Reads and saves company configuration together with the ERP database settings. Those settings
 * live in a separate repository and are joined onto the Configuracion object through its ERP
 * property.
 */
using Model.Entities;
using Model.Abstract;
using Controller;

namespace Controller
{
    public class ConfiguracionController
    {
        private IConfiguracionRepository repository;
        private IDatabaseConfigRepository configRepository;

        public ConfiguracionController(IConfiguracionRepository repository, IDatabaseConfigRepository configRepository)
        {
            this.repository = repository;
            this.configRepository = configRepository;
        }

        public Configuracion getDatosEmpresa()
        {
            Configuracion config = this.repository.getConfiguracion();
            config.ERP = this.configRepository.getConfig();
            return config;
        }

        public bool update(Configuracion config)
        {
            bool result = this.repository.update(config);
            // The ERP settings are saved after the main update whatever its result, and only the
            // main update's result is returned.
            this.configRepository.save(config.ERP);
            return result;
        }
    }
}
