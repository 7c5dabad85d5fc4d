/*
 * Manages supplier categories through the repository and filters them in memory. getCategorias
 * reloads the list and keeps it in cache, and filter searches only that kept list. getCategorias
 * must therefore be called before filter, and the effects of save, delete and update appear in
 * filter only after another getCategorias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;
using Report;

namespace Controller
{
    public class CategoriaProveedorController
    {
        ICategoriaProveedorRepository repository;
        IEnumerable<CategoriaProveedor> cache;
        public CategoriaProveedorController(ICategoriaProveedorRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<CategoriaProveedor> getCategorias()
        {
            cache = repository.getCategorias();
            return cache;
        }

        public bool save(CategoriaProveedor categoria)
        {
            return repository.Save(categoria);
        }

        public bool delete(CategoriaProveedor categoria)
        {
            return repository.Delete(categoria);
        }

        public bool update(CategoriaProveedor categoria)
        {
            return repository.Update(categoria);
        }

        public IEnumerable<CategoriaProveedor> filter(String text)
        {
            // Case-insensitive substring match on Clave or Descripcion; an empty text matches
            // every category.
            text = text.ToLower();
            return cache.Where(l => l.Clave.ToLower().Contains(text) || l.Descripcion.ToLower().Contains(text));
        }

    }
}
