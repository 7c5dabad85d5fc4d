/*
 * Lists the warehouses for a selection screen directly from the injected repository, with no
 * caching or filtering.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class SelectedMultialmacenController
    {
        private IALMACENESRepository repository;

        public SelectedMultialmacenController(IALMACENESRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<ALMACENES> getAlmacenes()
        {
            return repository.getAlmacenes();
        }
    }
}
