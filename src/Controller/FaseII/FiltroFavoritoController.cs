/*
 * Builds and stores saved filter favorites. save flattens a list of selectable root groups into
 * one FiltroFavorito record: it turns each recognised group's items into a comma-separated string
 * of descriptions and records the order in which those groups appeared. getAll and remove pass
 * straight through to the repository. Instances come only from getInstance, because the
 * constructor is private.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System;
using System.Collections.Generic;

namespace Controller.FaseII
{
    public class FiltroFavoritoController
    {
        private IFiltroFavoritoRepository repository;

        private FiltroFavoritoController(IFiltroFavoritoRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<FiltroFavorito> getAll()
        {
            return repository.getAll();
        }

        /// <summary>
        /// Only roots whose Description is exactly "Lineas", "Proveedores" or "Categorias" are
        /// stored. Other roots are skipped and do not advance count. Example: roots Proveedores,
        /// Otro, Lineas give ProveedoresIndex 0 and LineasIndex 1, and CategoriasIndex is not set.
        /// A duplicate description overwrites the earlier string but takes a new index.
        /// </summary>
        public bool save(List<RootItemSelectable> rootList, string tag )
        {
            FiltroFavorito filtro = new FiltroFavorito();
            filtro.Tag = tag;
            int count = 0;
            foreach (var root in rootList)
            {

                switch (root.Description)
                {
                    case "Lineas":
                        filtro.Lineas = getString(root.Items);
                        filtro.LineasIndex = count++;
                        break;
                    case "Proveedores":
                        filtro.Proveedores = getString(root.Items);
                        filtro.ProveedoresIndex = count++;
                        break;
                    case "Categorias":
                        filtro.Categorias = getString(root.Items);
                        filtro.CategoriasIndex = count++;
                        break;
                }
            }
            return repository.save(filtro);

        }

        public bool remove(FiltroFavorito filtro)
        {
            return repository.remove(filtro);

        }

        public static FiltroFavoritoController getInstance()
        {
            IFiltroFavoritoRepository repository = new SqlFiltroFavoritoRepository(null);
            return new FiltroFavoritoController(repository);
        }

        /// <summary>
        /// Joins item descriptions with commas and then drops the trailing comma, so items A and B
        /// give "A,B". A null or empty collection gives "".
        /// </summary>
        private string getString(System.Collections.ObjectModel.ObservableCollection<ItemSelectable> items)
        {
            String nombres = "";
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    nombres += String.Format("{0},", item.Description);

                }
            }

            if (nombres.EndsWith(","))
            {
                nombres = nombres.Remove(nombres.Length - 1, 1);
            }
            return nombres;

        }
    }
}
