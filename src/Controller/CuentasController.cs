/*
 * Manages the grouping of QuickBooks accounts to SAT accounts for the selected company. The list
 * methods read the Rfc from Session on each call. Grouping and ungrouping go through
 * CuentasAgrupadasServices and return the value its callback hands back. The report methods fill
 * in the company data and pass the parameters to the XML or Excel builders.
 */
using Model.Abstract;
using Model.Concrete;
using Model.DataAccess;
using Model.Entities;
using Model.Services;
using Model.Utils;
using Report;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller
{
    public class CuentasController
    {
        private ICuentaAgrupadaRepository repositoryCuentasAgrupadas;
        private ISATAccountRepository repositorySat;
        private IQBAccountRepository repositoryQb;

        private CuentasAgrupadasServices services;

        private CuentasController(ICuentaAgrupadaRepository repositoryCuentasAgrupadas, ISATAccountRepository repositorySat, IQBAccountRepository repositoryQb)
        {
            // The Rfc is read once here. The services object stays bound to the company selected
            // at construction, and to the empty string if none was selected.
            string rfcEmpresaSeleccionada = Session.EmpresaSeleccionada?.Rfc?? "";
         
            this.repositoryCuentasAgrupadas = repositoryCuentasAgrupadas;
            this.repositorySat = repositorySat;
            this.repositoryQb = repositoryQb;

            services = CuentasAgrupadasServices.getInstance(rfcEmpresaSeleccionada);
            

        }
        
        public IEnumerable<CuentaAgrupada> getCuentasAgrupadasBy()
        {
            string rfc = Session.EmpresaSeleccionada?.Rfc ?? "";
            return repositoryCuentasAgrupadas.getCuentas(rfc);
        }
        public IEnumerable<CuentaAgrupada> getCuentasHijasBy(string parentId)
        {
            string rfc = Session.EmpresaSeleccionada?.Rfc ?? "";
            return repositoryCuentasAgrupadas.getCuentasHijas(rfc,parentId);
        }
        public IEnumerable<SATAccount> getCuentasSAT()
        {
            return repositorySat.getAccounts();
        }
        public IEnumerable<QBAccount> getCuentasQB()
        {
            string rfc = Session.EmpresaSeleccionada?.Rfc ?? "";
            return repositoryQb.getAccounts(rfc);
        }
        
        
        /// <summary>
        /// Returns the QuickBooks account that the callback hands back. It stays null unless the
        /// callback runs before desagrupar returns.
        /// </summary>
        public QBAccount removeCuentaAgrupada(CuentaAgrupada cuentaAgrupada)
        {
            
            QBAccount cuenta = null;
            services.desagrupar(cuentaAgrupada, result => {
                cuenta = result;
            });
            return cuenta;
        }
        
        /// <summary>
        /// Passes the QuickBooks account first and the SAT account second. The result is null
        /// unless the callback runs before agrupar returns.
        /// </summary>
        public CuentaAgrupada addCuentaAgrupada(SATAccount cuentaSatSeleccionada, QBAccount cuentaQBSeleccionada)
        {

            CuentaAgrupada cuentaAgrupada = null;
                
                services.agrupar(cuentaQBSeleccionada,cuentaSatSeleccionada , result => {
                cuentaAgrupada = result;
            });
            
            return cuentaAgrupada;
        }


        /// <summary>
        /// Needs a selected company, because its Rfc is read without a null check.
        /// </summary>
        public bool printReportXml(ParametrosReporteCuentas parametros)
         {


             bool result = false;
             parametros.Rfc = Session.EmpresaSeleccionada.Rfc;

             /*Los itemslistId se repeteian con el mismo valor en el attributo numeroCuenta*/
             parametros.Cuentas = getCuentasAgrupadasBy().ToList();

             /*Filtrar las cuentas que va a utilizar el reporte*/
             parametros.Cuentas = parametros.Cuentas.Where(c => !c.AccountSat.Equals("0")).ToList();

             XmlCuentas report = new XmlCuentas(parametros);
             result = report.generar();
             return result;
         }


         /// <summary>
         /// Any exception is written to the console and the method returns false.
         /// </summary>
         public bool buildReport(ParametrosReporteCuentas parameters)
         {
             bool result = false;
             try
             {
                 XlsCuentas report = new XlsCuentas();

                 parameters.Empresa = getEmpresa();
                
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
         /// Returns a new controller on each call, built on the SQL repositories.
         /// </summary>
         public static CuentasController getInstance()
         {
             return new CuentasController(new SqlCuentaAgrupadaRepository(), new SqlSATAccountRepository(), new SqlQBAccountRepository());
         }
     }
 }
