/*
 * Saves a batch of purchase orders and prints single orders as PDFs. Each order is split into a
 * part with VAT and a part without, and each part that exists is saved through the shared
 * OrdenCompraServices instance. One success flag covers the whole batch and is handed to the
 * service's finalize at the end. Printing fills line packing units and descriptions from inventory
 * before building the report.
 */
using Model.Entities;
using Model.Concrete;
using Model.Services;
using System.Collections.Generic;
using System;
using Report.Compras;
using System.Linq;

namespace Controller.FaseII
{
    public class MultiOrdenComprasController
    {
        private OrdenCompraServices servicio;

        public MultiOrdenComprasController()
        {
            this.servicio = OrdenCompraServices.getInstance();
        }

        /// <summary>
        /// currentResult is shared across all orders, so after the first failed save every later
        /// save is skipped by short-circuiting, and finalize receives false. Each order still adds
        /// an entry to the result, with OrdenConIva or OrdenSinIva set only for the parts that were
        /// saved while the flag was still true.
        /// </summary>
        public List<ResultSaveOrdenCompra> saveAll(IEnumerable<AltaOrdenCompraSae> ordenesSae, Usuario usuario)
        {
            var result = new List<ResultSaveOrdenCompra>();
            var currentResult = true;

            foreach (var ordenSae in ordenesSae)
            {
                var separador = new DivisorOrdenCompra();
                // Each order's results are added to the list returned to callers.
                var prueba = new ResultSaveOrdenCompra() { };
                AltaOrdenCompraSae ordenConIva = null;
                AltaOrdenCompraSae ordenSinIva = null;

                // Either output can be null. A null part is not saved, and its property in the
                // order's result is left unset.
                separador.split(ordenSae, out ordenConIva, out ordenSinIva);

                if (ordenConIva != null)
                {
                    currentResult = currentResult && this.servicio.save(ordenConIva, usuario, false);
                    if (currentResult)
                    {
                        prueba.Fail = false;
                        prueba.OrdenConIva = ordenConIva;
                    }
                }

                if (ordenSinIva != null)
                {
                    currentResult = currentResult && this.servicio.save(ordenSinIva, usuario, false);
                    if (currentResult)
                    {
                        prueba.Fail = false;
                        prueba.OrdenSinIva = ordenSinIva;
                    }
                }
                result.Add(prueba);
            }

            // Runs once for the whole batch, after every order, with the combined flag.
            this.servicio.finalize(currentResult);

            return result;
        }

        /// <summary>
        /// Exceptions from casting the lines, the inventory lookups or the builder are written to
        /// the console and yield false. Lines are completed in place, so the builder reads the
        /// updated values through orden.
        /// </summary>
        public bool print(AltaOrdenCompraSae orden, string path)
        {
            var result = false;
            try
            {
                var pdfBuilder = new PdfReporteOrdenCompra();
                var configCurrent = getConfig();
                var partidas = orden.Partidas.Cast<AltaOrdenCompraSae_Partida>().ToList();
                this.setDatosComplementarios(partidas);

                result = pdfBuilder.build(orden, configCurrent, path, true);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error al generar orden de compra: { e }");
            }

            return result;
        }

        public Configuracion getConfig()
        {
            var configRepo = new SqlConfiguracionRepository();
            return configRepo.getConfiguracion();
        }

        /// <summary>
        /// One inventory query per line; a product not found gets packing unit 1 and description
        /// "-".
        /// </summary>
        private void setDatosComplementarios(List<AltaOrdenCompraSae_Partida> partidas)
        {
            var sqlInveRepo = new SqlInveRepository();
            foreach (var partida in partidas)
            {
                Inve itemInve = sqlInveRepo.getBy(partida.Producto);
                partida.UnidadEmpaque = itemInve?.UNI_EMP ?? 1f;
                partida.Descripcion = itemInve?.DESCR ?? "-";
            }
        }

        public static MultiOrdenComprasController getInstance()
        {
            return new MultiOrdenComprasController();
        }
    }
} 
