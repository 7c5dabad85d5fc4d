/*
 * Builds and serves the trial balance for the selected company. loadBalanza returns the stored
 * balance when one exists for the search parameters. Otherwise it calls setBalanza, which reads
 * opening and closing balances from a QuickBooks report, matches them to each grouped account by
 * name, saves each row and totals the level "1" accounts. The report methods fill in the company
 * from Session and hand the parameters to the XML or Excel report builders.
 */
using Model.Abstract;
using Model.Concrete;
using Model.DataAccess;
using Model.Entities;
using Model.Mock;
using Model.Services;
using Model.Utils;
using Report;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller
{
    public class BalanzaController
    {
        private IBalanzaRepository balanzaRepository;
        private ICuentaAgrupadaRepository cuentasAgrupadasRepository;
       
        private BalanzaController(IBalanzaRepository balanzaRepository, ICuentaAgrupadaRepository cuentasAgrupadasRepository)
        {

            this.balanzaRepository = balanzaRepository;
            this.cuentasAgrupadasRepository = cuentasAgrupadasRepository;
        }
        
        
        /// <summary>
        /// With update set, the stored balance is deleted first, so the existence check fails and
        /// the balance is rebuilt. A rebuilt balance is returned straight from setBalanza, without
        /// reading it back.
        /// </summary>
        public List<RegistroBalanza> loadBalanza(ParametrosBusqueda parametros, Boolean update = false)
        {
            List<RegistroBalanza> balanza = new List<RegistroBalanza>();
            BalanzaConTotal balanzaConTotal = null;

            if (update)
            {
                balanzaRepository.delete(parametros);
            }

            bool exist = existBalanza(parametros);
            if (!exist)
            {
               balanzaConTotal = setBalanza(parametros);
            }
            balanza = balanzaConTotal == null ? balanzaRepository.getBy(parametros) : balanzaConTotal.Registros;

            return balanza;
        }

        public Boolean printReportXml(ParametrosReporteBalanza parametros)
        {


            Boolean result = false;
            parametros.Empresa = getEmpresa();

            XmlBalanza report = new XmlBalanza(parametros);
            result = report.generar();
            return result;
        }

        /// <summary>
        /// Any exception is written to the console and the method returns false.
        /// </summary>
        public Boolean buildReport(ParametrosReporteBalanza parameters)
        {
            Boolean result = false;
            try
            {


                XlsBalanza report = new XlsBalanza();

                parameters.Empresa = getEmpresa();
                parameters.PathFileName = parameters.PathFileName;


                result = report.build(parameters);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return result;
        }
        
        private Empresa getEmpresa()
        {
            return Session.EmpresaSeleccionada;
        }
        /// <summary>
        /// Overwrites parametros.Rfc with the selected company's Rfc, so a company must be
        /// selected.
        /// </summary>
        private BalanzaConTotal setBalanza(ParametrosBusqueda parametros)
        {
            var repositoryDetailedReport = new QBGeneralDetailReport();


            List<SaldoInicialCuenta> listaInicialCuentas = null;
            List<SaldoFinalCuentas> listaFinalCuentas = null;
            List<RegistroBalanza> balanza = new List<RegistroBalanza>();
            parametros.Rfc = Session.EmpresaSeleccionada.Rfc;
            // The two lists are read after this call returns, so they are filled only if the
            // callback has run by then.
            repositoryDetailedReport.getSaldosFromReport(parametros, (listaInicial, listaFinal) =>
            {
                listaInicialCuentas = listaInicial;
                listaFinalCuentas = listaFinal;
            });
            var cuentasAgrupadas = cuentasAgrupadasRepository.getCuentas(parametros.Rfc);

            TotalBalanza total = new TotalBalanza();
            BalanzaConTotal balanzaConTotal;
            foreach (CuentaAgrupada cuenta in cuentasAgrupadas)
            {
                int periodo = parametros.From.Month;
                SaldoInicialCuenta saldoInicialCuenta = obtenerSaldoInicial(listaInicialCuentas, cuenta);
                SaldoFinalCuentas saldo = obtenerSaldosRestantes(listaInicialCuentas, listaFinalCuentas, cuenta);

                // Only accounts whose Level is "1" are added to the total. Every account still
                // gets a row.
                if (cuenta.Level.Equals("1"))
                {
                    total.add(saldoInicialCuenta, saldo);
                }

                RegistroBalanza registro = new RegistroBalanza();
                registro.ListID = cuenta.ListId;
                registro.Account = cuenta.AccountNumber;
                registro.FullName = cuenta.FullName;
                registro.Debito = saldo.Debito.ToString();
                registro.Credito = saldo.Credito.ToString();
                registro.Inicial = saldoInicialCuenta.SaldoInicial.ToString();
                registro.Final = saldo.SaldoFinal.ToString();
                // Rows are saved one at a time as they are built, before the list is returned.
                balanzaRepository.save(registro, parametros);
                balanza.Add(registro);
            }
            balanzaConTotal = new BalanzaConTotal(balanza, total);
            return balanzaConTotal;
        }
        private SaldoInicialCuenta obtenerSaldoInicial(List<SaldoInicialCuenta> listaSaldosIniciales, CuentaAgrupada cuenta)
        {
            var saldoInicialCuenta = new SaldoInicialCuenta();

            // The match is by exact text. AccountNumber 1100 and FullName Caja give "1100 · Caja".
            // With no match, the opening balance is 0.
            string nombreCompletoCuenta = $"{cuenta.AccountNumber} · {cuenta.FullName}";
            SaldoInicialCuenta saldoInicial = listaSaldosIniciales.Where(f => f.CuentaNombre.Equals(nombreCompletoCuenta)).FirstOrDefault();
            saldoInicialCuenta.SaldoInicial = saldoInicial?.SaldoInicial ?? 0.0M;
  
            return saldoInicialCuenta;

        }
        private SaldoFinalCuentas obtenerSaldosRestantes(List<SaldoInicialCuenta> listaSaldosIniciales, List<SaldoFinalCuentas> listaSaldosFinales, CuentaAgrupada cuenta)
        {
            var saldoRestantesCuenta = new SaldoFinalCuentas();

            // Closing figures sit under a "Total " line, for example "Total 1100 · Caja". Debit,
            // credit and final balance are 0 when no such line exists.
            string nombreCompletoCuenta = $"Total {cuenta.AccountNumber} · {cuenta.FullName}";
            SaldoFinalCuentas saldosRestantes = listaSaldosFinales.Where(f => f.NombreCuenta.Equals(nombreCompletoCuenta)).FirstOrDefault();
            saldoRestantesCuenta.Debito = saldosRestantes?.Debito ?? 0.0M;
            saldoRestantesCuenta.Credito = saldosRestantes?.Credito ?? 0.0M;
            saldoRestantesCuenta.SaldoFinal = saldosRestantes?.SaldoFinal ?? 0.0M;

            SaldoInicialCuenta saldoInicial = listaSaldosIniciales.Where(f => f.CuentaNombre.Equals(nombreCompletoCuenta)).FirstOrDefault();

            // When the opening list also has a "Total …" entry for the account, its amount
            // replaces the final balance read above.
            if (saldoInicial != null)
            {
                saldoRestantesCuenta.SaldoFinal = saldoInicial?.SaldoInicial ?? 0.0M;
            }
            

            return saldoRestantesCuenta;

        }
        public Boolean existBalanza(ParametrosBusqueda parametros)
        {
            return balanzaRepository.exist(parametros);
        }
            
        /// <summary>
        /// Returns a new controller on each call, backed by the SQL balance and grouped-account
        /// repositories.
        /// </summary>
        public static BalanzaController getInstance()
        {
            return new BalanzaController(new SqlBalanzaRepository(), new SqlCuentaAgrupadaRepository());
        }
    }
}
