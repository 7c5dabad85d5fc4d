/*
 * Keeps an in-memory working set for picking products by supplier. Adding a supplier loads its
 * products from the repository and registers their categories and product lines. Removing one
 * drops its products and rebuilds both lists from what remains. Categories and lines carry an
 * IsSelected flag, and ProductosFiltrados combines them. All lists are created by limpiar, which
 * the constructor calls, so they are non-null from construction on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;

namespace Controller
{
    public class ProductoOrdenCompraController
    {
        private IProductoOrdenCompraRepository repository;
        private IProveedorRepository proveedorRepository;
        private IProveedorFamiliaRepository proveedorFamiliaRepository;
        public List<Proveedor> Proveedores { get; set; }
        public List<ProductoOrdenCompra> Productos { get; set; }
        /// <summary>
        /// Recomputed into a new list on every get. Products in selected categories come first,
        /// then products of selected lines whose Clave is not already present. A product whose
        /// category is selected and whose line is also selected appears only once, and one reached
        /// only through a selected line is still included.
        /// </summary>
        public List<ProductoOrdenCompra> ProductosFiltrados
        {
            get
            {
                List<ProductoOrdenCompra> productosFiltrados = new List<ProductoOrdenCompra>();
                foreach (var cat in Categorias)
                {
                    if (cat.IsSelected)
                    {
                        var pf = Productos.Where(p => p.ClaveCategoriaProveedor == cat.Clave);
                        productosFiltrados.AddRange(pf);
                    }
                }

                foreach (var linea in LineasProducto)
                {
                    if (linea.IsSelected)
                    {
                        var productos = Productos.Where(p => p.Linea == linea.Linea).ToList();
                        foreach (var sp in productos)
                        {
                            // Checks against everything collected so far, including products just
                            // added for earlier lines, so a Clave is added at most once in this
                            // pass.
                            var coincidencias = productosFiltrados.Where(p => p.Clave == sp.Clave).Count();
                            if (coincidencias == 0)
                                productosFiltrados.Add(sp);
                        }
                    }
                }
                return productosFiltrados;
            }
        }
        public List<CategoriaProveedor> Categorias { get; set; }
        public List<LineaProducto> LineasProducto { get; set; }


        public ProductoOrdenCompraController(IProductoOrdenCompraRepository repository, IProveedorRepository proveedorRepository, IProveedorFamiliaRepository proveedorFamiliaRepository)
        {
            this.repository = repository;
            this.proveedorRepository = proveedorRepository;
            this.proveedorFamiliaRepository = proveedorFamiliaRepository;
            limpiar();
        }

        public Proveedor getProveedor(string claveProveedor)
        {
            return proveedorRepository.getBy(claveProveedor);
        }

        public string getClaveProveedorByClaveArt(string claveArticulo)
        {
            var pf = proveedorFamiliaRepository.getBy(claveArticulo);
            // Returns an empty string when the article has no supplier-family record.
            return pf?.ClaveProv ?? "";
        }

        public bool exist(Proveedor proveedor)
        {
            return Proveedores.Where(p => p.Clave == proveedor.Clave).Count() > 0;
        }


        
        /// <summary>
        /// No duplicate check is made, so adding the same supplier twice appends its products
        /// again. Categories and lines already present are not duplicated.
        /// </summary>
        public void addProveedor(Proveedor proveedor)
        {
           Proveedores.Add(proveedor);
           addProductos(proveedor);
        }

        /// <summary>
        /// Products are matched by ClaveProveedor, and the supplier is removed with List.Remove.
        /// Categories and lines are then rebuilt with IsSelected true, so earlier deselections are
        /// lost.
        /// </summary>
        public void removeProveedor(Proveedor proveedorSeleccionado)
        {
            var productosARemover = Productos.Where(p => p.ClaveProveedor == proveedorSeleccionado.Clave).ToList();
            Proveedores.Remove(proveedorSeleccionado);
            productosARemover.ForEach(productoToRemove => Productos.Remove(productoToRemove));
            updateCategorias();
            updateLineas();
        }

        /// <summary>
        /// Categories and lines are not updated here. The product shows in ProductosFiltrados only
        /// if its category or line is already listed and selected.
        /// </summary>
        public void addProducto(ProductoOrdenCompra producto)
        {
            Productos.Add(producto);
        }

        private void addProductos(Proveedor proveedor)
        {
            var productosProveedor = repository.getProductos(proveedor.Clave).ToList();
            Productos.AddRange(productosProveedor);
            addCategorias(productosProveedor);
            addLineasProducto(productosProveedor);
        }

        /// <summary>
        /// Rebuilds categories from all current products, one per distinct ClaveCategoriaProveedor,
        /// each selected.
        /// </summary>
        private void updateCategorias()
        {
            List<CategoriaProveedor> cats = Productos.GroupBy(p => p.ClaveCategoriaProveedor)
                  .Select(g => new CategoriaProveedor
                  {
                      Clave = g.First().ClaveCategoriaProveedor,
                      IsSelected = true
                  }).ToList();

            Categorias.Clear();
            foreach(var c in cats)
                if(!exist(c))
                   Categorias.Add(c);
        }

        /// <summary>
        /// Same rebuild as updateCategorias, keyed on Linea.
        /// </summary>
        private void updateLineas()
        {
            List<LineaProducto> lineas = Productos.GroupBy(p => p.Linea)
                    .Select(g => new LineaProducto
                    {
                        Linea = g.First().Linea,
                        IsSelected = true
                    }).ToList();
            LineasProducto.Clear();
            foreach (var l in lineas)
                if (!exist(l))
                   LineasProducto.Add(l);
        }

        /// <summary>
        /// Only category keys not yet listed are added, so existing entries keep their current
        /// IsSelected value.
        /// </summary>
        private void addCategorias(List<ProductoOrdenCompra> productosEncontrados)
        {
            List<CategoriaProveedor> cats = productosEncontrados.GroupBy(p => p.ClaveCategoriaProveedor)
                   .Select(g => new CategoriaProveedor
                   {
                       Clave = g.First().ClaveCategoriaProveedor,
                       IsSelected = true
                   }).ToList();
            foreach (var c in cats)
                if (!exist(c))
                    Categorias.Add(c);
        }

        /// <summary>
        /// Same as addCategorias, for product lines.
        /// </summary>
        private void addLineasProducto(List<ProductoOrdenCompra> productosEncontrados)
        {
            List<LineaProducto> lineas = productosEncontrados.GroupBy(p => p.Linea)
                    .Select(g => new LineaProducto
                    {
                        Linea = g.First().Linea,
                        IsSelected = true
                    }).ToList();
            foreach (var l in lineas)
                if (!exist(l))
                    LineasProducto.Add(l);
        }

        public bool exist(ProductoOrdenCompra producto)
        {
            return Productos.Where(p => p.Clave == producto.Clave).Count() > 0;
        }

        private bool exist(CategoriaProveedor cat)
        {
            int count = Categorias.Where(c => c.Clave == cat.Clave).Count();
            return count >= 1;
        }

        private bool exist(LineaProducto linea)
        {
            int count = LineasProducto.Where(l => l.Linea == linea.Linea).Count();
            return count >= 1;
        }

        public ProductoOrdenCompra getProducto(string claveArt)
        {
            return repository.getProductoBy(claveArt);
        }

        /// <summary>
        /// Replaces each list with a new instance; code still holding the old list objects will not
        /// see the reset.
        /// </summary>
        public void limpiar()
        {
            Categorias = new List<CategoriaProveedor>();
            Productos = new List<ProductoOrdenCompra>();
            Proveedores = new List<Proveedor>();
            LineasProducto = new List<LineaProducto>();
        }
    }
}
