/*
 * Turns one day's point-of-sale lines into a remision with its rows, kardex entries and stock
 * changes. getRegistros loads the day's lines, nets returns into sales, merges identical lines and
 * attaches the current inventory record to each. The caller can then print them with imprimir,
 * preview rows with getProductosVistaPrevia or post them with generarRemisionV2. generarRemisionV2
 * reserves counters and writes rows, kardex, stock, bitácora, header and history through the
 * injected repositories, then commits or rolls back sharedConnection. remisionGenerada reads the
 * history entry that posting writes last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Report;
using Model.Entities;
using Model.Abstract;
using Model.Services;

namespace Controller
{
    public class ArsisController
    {
        IHistorialRemisionesRepository historialRemisionRepository;
        IPosVsSaeRepository repository;
        IFolioRemisionRepository folioRepository;
        ITblControlRepository tblControlRepository;
        IClienteRepository clienteRepository;
        IInfCliRepository infCliRepository;
        IBitaRepository bitaRepository;
        IRemisionRepository remisionRepository;
        IProductoRemisionRepository productoRemisionRepository;
        IInveRepository inveRepository;
        IEsquemaRepository esquemaRepository;
        IKardexRepository kardexRepository;
        IConfiguracionRepository configRepository;
        IUpdaterExistenciasInventario updaterConsolidado;
        IRegistroHistorialInveRepository historialInveRepository;
        IRegistroHistorialMinveRepository historialMinveRepository;
        /// <summary>
        /// Committed or rolled back, then closed and reopened, at the end of each generarRemisionV2
        /// call; the repositories are only called here, never opened or closed.
        /// </summary>
        ISqlConnectionDB sharedConnection;

        public ArsisController(
            IHistorialRemisionesRepository historialRemisionRepository,
            IPosVsSaeRepository repository,
            IFolioRemisionRepository folioRepository,
            ITblControlRepository tblControlRepository,
            IClienteRepository clienteRepository,
            IInfCliRepository infCliRepository,
            IBitaRepository bitaRepository,
            IRemisionRepository remisionRepository,
            IProductoRemisionRepository productoRemisionRepository,
            IInveRepository inveRepository,
            IEsquemaRepository esquemaRepository,
            IKardexRepository kardexRepository,
            IConfiguracionRepository configRepository,
            IUpdaterExistenciasInventario updaterConsolidado,
            IRegistroHistorialInveRepository historialInveRepository,
            IRegistroHistorialMinveRepository historialMinveRepository,
            ISqlConnectionDB sharedConnection) 
        {
            this.repository = repository;
            this.historialRemisionRepository = historialRemisionRepository;
            this.folioRepository = folioRepository;
            this.tblControlRepository = tblControlRepository;
            this.clienteRepository = clienteRepository;
            this.infCliRepository = infCliRepository;
            this.bitaRepository = bitaRepository;
            this.remisionRepository = remisionRepository;
            this.productoRemisionRepository = productoRemisionRepository;
            this.inveRepository = inveRepository;
            this.esquemaRepository = esquemaRepository;
            this.kardexRepository = kardexRepository;
            this.configRepository = configRepository;
            this.updaterConsolidado = updaterConsolidado;
            this.historialInveRepository = historialInveRepository;
            this.historialMinveRepository = historialMinveRepository;
            this.sharedConnection = sharedConnection;
        }

        /// <summary>
        /// Returns the day's lines ready for posting and fills result with a text log of each
        /// netting step; result stays an empty string when no line has a negative DiscountPrice.
        /// </summary>
        public IEnumerable<PosVsSae> getRegistros(DateTime day, out String result)
        {
            List<PosVsSae> registros = repository.getBy(day).ToList();

            result = "";

            //Ajusta los Productos
            List<PosVsSae> productosNegativos = registros.Where(r => r.DiscountPrice < 0).ToList();
            foreach (PosVsSae posNegativo in productosNegativos)
            {
                IEnumerable<PosVsSae> posTicket = registros.Where(r => r.TicketID == posNegativo.TicketID);

                result += String.Format("Negativo a netear: TicketId: {0}--BarCode: {1}--DiscountPrice: {2}--Unit: {3}\n", posNegativo.TicketID, posNegativo.BarCode, posNegativo.DiscountPrice, posNegativo.Unit);


                // The matching sale must be on the same ticket and barcode, with at least as many
                // units as the return, and must not be the return line itself. A return without
                // one is left out of netting.
                PosVsSae posPositivo = posTicket.Where(g => g.BarCode == posNegativo.BarCode && g.Unit >= posNegativo.Unit && g.ID != posNegativo.ID).FirstOrDefault();
                if (posPositivo == null)
                    continue;
                result += String.Format("Positivo a recalcular: TicketId: {0}--BarCode: {1}--Precio Anterior: {2}--Unit: {3}\n", posPositivo.TicketID, posPositivo.BarCode, posPositivo.DiscountPrice, posPositivo.Unit);


                // Spreads the return's amount over the sale's units while the sale's Unit stays
                // unchanged: a sale of 3 units at 10 and a return of 1 unit at -10 give (3*10 +
                // 1*(-10)) / 3 = 6.67. One sale line can be picked by several returns, each
                // starting from the price the previous one left.
                posPositivo.DiscountPrice = (float)((posPositivo.Unit * posPositivo.DiscountPrice + posNegativo.Unit * posNegativo.DiscountPrice) / posPositivo.Unit);
                result += String.Format("Positivo recalculado: TicketId: {0}--BarCode: {1}--Precio Nuevo: {2}--Unit: {3}\n", posPositivo.TicketID, posPositivo.BarCode, posPositivo.DiscountPrice, posPositivo.Unit);
                result += "\n";
            }
            // Drops every return line, matched or not, so only non-negative prices remain.
            productosNegativos.ForEach(n => registros.Remove(n));

            //Agrupar Productos
            registros = registros.GroupBy(x => new { x.ProductID, x.Price, x.DiscountPrice, x.BarCode, x.ProductName, x.TaxID })
                    .Select(
                        y =>
                            new PosVsSae
                            {
                                ID = y.OrderByDescending(p => p.ID).FirstOrDefault().ID,
                                IDT = y.OrderByDescending(p => p.IDT).FirstOrDefault().IDT,
                                TicketID = y.OrderByDescending(p => p.TicketID).FirstOrDefault().TicketID,
                                TicketDate = y.OrderByDescending(p => p.TicketDate).FirstOrDefault().TicketDate,
                                ProductID = y.Key.ProductID,
                                ProductName = y.Key.ProductName,
                                BarCode = y.Key.BarCode,
                                Price = y.Key.Price,
                                DiscountPrice = y.Key.DiscountPrice,
                                TaxID = y.Key.TaxID,
                                Unit = y.Sum(p => p.Unit),
                                Exist = y.Sum(p => p.Exist),
                                ULT_COSTO = y.OrderByDescending(p => p.ULT_COSTO).FirstOrDefault().ULT_COSTO,
                                CreateDate = y.OrderByDescending(p => p.CreateDate).FirstOrDefault().CreateDate,
                                costo_prom = y.OrderByDescending(p => p.costo_prom).FirstOrDefault().costo_prom,
                                cveesqimp = y.OrderByDescending(p => p.cveesqimp).FirstOrDefault().cveesqimp,
                                precio1 = y.OrderByDescending(p => p.precio1).FirstOrDefault().precio1
                            }).ToList();

            foreach(PosVsSae detalle in registros)
            {
                // Exist, both cost fields and Inve are overwritten from the inventory found by
                // barcode, replacing the Exist summed during grouping.
                Inve producto = inveRepository.existenciaBy(detalle.BarCode);
                if(producto == null)
                {
                    // An unknown barcode gets an empty Inve instead of null and is only reported
                    // on the console, so validacionInve's null check will not catch it; its stock
                    // check decides instead.
                    producto = new Inve();
                    Console.WriteLine(string.Format("Producto no encontrado: {0}", detalle.BarCode));
                }
                detalle.Exist = producto.EXIST;
                detalle.costo_prom = producto.COSTO_PROM;
                detalle.ULT_COSTO = producto.ULT_COSTO;
                detalle.Inve = producto;
                
            }

            return registros;
        }

        /// <summary>
        /// Writes the lines to a CSV report at path; any exception is printed to the console and
        /// becomes false instead of propagating.
        /// </summary>
        public bool imprimir(List<PosVsSae> registros, String path)
        {
            bool resultado = true;

            try
            {
                CsvReportePosVsSae reporte = new CsvReportePosVsSae();
                reporte.build(registros, path);
            }
            catch (Exception e)
            {
                resultado = false;
                Console.WriteLine("Error al generar reporte: {0}", e);
            }

            return resultado;
        }

        /// <summary>
        /// True when a history record exists for the date, which generarRemisionV2 writes as its
        /// final step only when every earlier write succeeded.
        /// </summary>
        public bool remisionGenerada(DateTime today)
        {
            return historialRemisionRepository.isSave(today);
        }

        /// <summary>
        /// Builds the rows a remision would get without saving anything: the header is dated now,
        /// the kardex number is -1, the warehouse is 1 rather than the configured one, and rows are
        /// numbered 1, 2, 3 in order. Because validacionInve throws rather than returning false,
        /// one line without stock aborts the whole preview with an exception.
        /// </summary>
        public List<ProductoRemision> getProductosVistaPrevia(List<PosVsSae> partidas)
        {
            List<ProductoRemision> resultado = new List<ProductoRemision>();

            RemisionHeader nRemision = new RemisionHeader(DateTime.Now);
            int claveRenglon = 0;

            foreach (PosVsSae partida in partidas)
            {
                if (validacionInve(partida))
                {
                    Esquema nEsquema = esquemaRepository.getByEsquema(partida.TaxID);

                    // A tax key with no schema falls back to key 1 with IVA 16 and IEPS 0;
                    // generarRemisionV2 uses the same fallback, so both must be changed together.
                    if (nEsquema == null)
                    {
                        nEsquema = new Esquema();
                        nEsquema.Clave = "1";
                        nEsquema.Descripcion = "";
                        nEsquema.Iva = 16;
                        nEsquema.Ieps = 0;
                    }

                    ProductoRemision nPoductoRemision = ProductoRemision.getFrom(partida, nRemision, nEsquema, -1, ++claveRenglon, 1);
                    resultado.Add(nPoductoRemision);

                }
            }

            return resultado;
        }

        /// <summary>
        /// Posts the lines as one remision dated fechaDoc and returns false with the exception text
        /// in message on failure; on success message stays empty. Writes are chained with
        /// &amp;&amp;, so after the first failed save every later save is skipped and the finally
        /// block rolls back.
        /// </summary>
        public bool generarRemisionV2(List<PosVsSae> partidas, Usuario usuario, DateTime fechaDoc, out String message)
        {
            bool result = true;
            message = String.Empty;
            try
            {
                int claveRenglon = 0;

                TblControl control = tblControlRepository.getTblControl();
                FolioRemision folioRemision = folioRepository.getUltimoFolio();
                Cliente mostrador = clienteRepository.getCliente("MOSTR");


                InfCli infCli = InfCli.getFrom(mostrador);

                // Called before any counter is read below, so the header, InfCli and kardex
                // numbering use the values it leaves.
                control.updateConsecutivos();

                // Reserves one kardex number per line: with a last number of 100 and 3 lines, the
                // control is saved as 103 and the loop hands out 101, 102 and 103. Every line uses
                // one because validacionInve throws rather than skipping a line.
                int ultimoMovimientoKardex = control.UltimoMovimientoKardex;
                control.UltimoMovimientoKardex += partidas.Count;

                result = result && tblControlRepository.update(control);
                result = result && folioRepository.updateFolio(folioRemision.NextFolio());

                infCli.CVE_INFO = Convert.ToString(control.UltimoDatoMostrador);
                result = result && infCliRepository.save(infCli);

                RemisionHeader nRemision = new RemisionHeader(fechaDoc);
                nRemision.CveDoc = Convert.ToString(folioRemision.NextFolio());
                nRemision.CveBita = Convert.ToString(control.UltimoFolioCveBita);
                nRemision.DatMostr = Convert.ToString(control.UltimoDatoMostrador);

                float totalCantidad = 0;
                float totalImpuestos = 0;
                float totalRetenidos = 0;


                // Keeps one Inve per CVE_ART so several lines of the same article, left separate
                // by grouping, subtract from a running stock instead of each starting from the
                // stored value.
                List<Inve> productosEditados = new List<Inve>();


                // Read once before the loop so every row and kardex entry of this remision uses
                // the same warehouse.
                int almacen = getAlmacenActual();

                foreach (PosVsSae partida in partidas)
                {
                    if (validacionInve(partida))
                    {
                        Esquema nEsquema = esquemaRepository.getByEsquema(partida.TaxID);

                        if (nEsquema == null)
                        {
                            nEsquema = new Esquema();
                            nEsquema.Clave = "1";
                            nEsquema.Descripcion = "";
                            nEsquema.Iva = 16;
                            nEsquema.Ieps = 0;
                        }

                        ultimoMovimientoKardex++;
                        Inve productoEditado = null;
                        if (productosEditados.Where(i => i.CVE_ART == partida.Inve.CVE_ART).Count() == 0)
                        {
                            // The first line of an article relies on validacionInve's check; later
                            // lines re-check against the stock already reduced here and throw once
                            // it no longer covers Unit.
                            partida.Inve.setNuevaExistencia(partida.Unit);
                            productoEditado = partida.Inve;
                            productosEditados.Add(productoEditado);
                        }
                        else
                        {
                            Inve productoEditadoPrev = productosEditados.Where(i => i.CVE_ART == partida.Inve.CVE_ART).First();
                            if (productoEditadoPrev.existenciaValida(partida.Unit))
                            {
                                productoEditadoPrev.setNuevaExistencia(partida.Unit);
                                productoEditado = productoEditadoPrev;
                            }
                            else
                            {
                                throw new Exception(String.Format("Las existencia del producto {0} es inválida. No tiene existencias.", partida.BarCode));
                            }
                        }

                        ProductoRemision nPoductoRemision = ProductoRemision.getFrom(partida, nRemision, nEsquema, ultimoMovimientoKardex, ++claveRenglon, almacen);

                        Kardex k = Kardex.getFrom(partida, ultimoMovimientoKardex, folioRemision.NextFolio(), control.UltimoFolioKardex, almacen);
                        k.Fecha = fechaDoc;
                        // The kardex entry records the stock remaining after this line.
                        k.Existencia = productoEditado.EXIST;
                        KardexSae7 ks = FactoryFacturaRemisionService.getKardexVA(k);

                        historialMinveRepository.save(ks);

                        partida.Inve.FCH_ULTVTA = fechaDoc.ToShortDateString();
                        result = result && kardexRepository.save(k);
                        result = result && productoRemisionRepository.Save(nPoductoRemision);
                        totalCantidad += nPoductoRemision.CantTotal;
                        totalImpuestos += nPoductoRemision.TotImpu1;
                        totalRetenidos += nPoductoRemision.TotImpu4;

                        // Stops at the first failed save; the rollback in finally discards
                        // whatever was already written.
                        if (!result)
                        {
                            break;
                        }
                    }
                }

                // Stock and inventory history are written only after every row and kardex entry
                // was saved.
                if (result)
                {
                    foreach (Inve producto in productosEditados)
                    {
                        RegistroHistorialInve activo = FactoryFacturaRemisionService.getInveHistorial(producto);

                        result = result && inveRepository.updateExistencia(producto);
                        result = result && historialInveRepository.save(activo);

                        if (!result)
                        {
                            break;
                        }
                    }
                }

                nRemision.CanTotal = totalCantidad;
                nRemision.ImpTot1 = totalImpuestos;
                // Only tax slots 1 and 4 are accumulated; slots 2 and 3 are always zero.
                nRemision.ImpTot2 = 0;
                nRemision.ImpTot3 = 0;
                nRemision.ImpTot4 = totalRetenidos;

                // The bitácora amount is the rows' quantity total plus both tax totals, e.g. 100 +
                // 16 + 0 = 116.
                float cantidadTicket = totalCantidad + totalImpuestos + totalRetenidos;

                Bita nBita = new Bita(control.UltimoFolioCveBita, cantidadTicket, usuario);


                nBita.FechaHora = fechaDoc;

                result = result && bitaRepository.save(nBita);
                result = result && remisionRepository.save(nRemision);
                
                // Saved last and only when everything before it succeeded, which is what
                // remisionGenerada checks for the date.
                result = result && historialRemisionRepository.save(new RegistroHistorialRemisiones(fechaDoc));

            }
            catch (Exception e)
            {
                // Any exception, including the stock checks thrown in the loop, becomes the
                // message and a false result.
                message = String.Format("{0}", e);
                result = false;
            }
            finally
            {
                // Commits on success and rolls back otherwise, then closes and reopens the
                // connection so the next call finds it open.
                if(result)
                {
                    sharedConnection.commit();
                }
                else
                {
                    sharedConnection.rollback();
                }
                sharedConnection.close();
                sharedConnection.open();
            }

            return result;
        }

        /// <summary>
        /// Reads the configuration on each call and returns its default warehouse.
        /// </summary>
        private int getAlmacenActual()
        {
            Configuracion configuracion = configRepository.getConfiguracion();
            return configuracion.ConfiguracionMultialmacen.AlmacenDefault;
        }

        /// <summary>
        /// Never returns false: a missing Inve or stock that does not cover Unit throws, aborting
        /// the caller's loop, so the callers' if checks always pass.
        /// </summary>
        private bool validacionInve(PosVsSae partida)
        {
            bool result = true;
            if(partida.Inve == null)
            {
                throw new Exception(String.Format("El producto '{0}' no existe en el inventario actual.", partida.BarCode));
            }
            if(!partida.Inve.existenciaValida(partida.Unit))
            {
                throw new Exception(String.Format("Las existencia del producto {0} es inválida. No tiene existencias.", partida.BarCode));
            }
            return result;
        }
    }
}
