/*
 * Moves bulletin records between the screen and RecepcionBupServices: it fetches them from the
 * remote source and saves them one at a time.
 */
using Model.Entities;
using Model.Services;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class RecepcionBupController
    {
        private RecepcionBupServices services;

        private RecepcionBupController()
        {
            services = RecepcionBupServices.getInstance();
        }

        public IEnumerable<BoletinUnico> getFromRemote()
        {
            return services.getFromRemote();
        }

        /// <summary>
        /// error is overwritten only on failure, with the service's error log followed by a
        /// newline. On success the caller's string is left as it was.
        /// </summary>
        public bool save(BoletinUnico registro, ref string error)
        {
            
            bool success = false;

            success = services.save(registro);
            if(!success)
            {
                error = string.Format("{0}{1}", services.getLogErrores(), "\n");
            }
            
            return success;
        }

        public static RecepcionBupController getInstance()
        {
            return new RecepcionBupController();
        }
    }
}
