/*
 * Turns QuickBooks deposits, received payments, checks and bill payment checks into RegistroPoliza
 * records, one record per input item. Each public getFrom overload loops over its input and calls
 * the private getFrom for that same type. That private step looks up an account by the item's id
 * and the selected company's Rfc, copies the transaction fields and sets fixed type values. It
 * then builds the expense lines through getExpensesFrom, which calls getExpenseFrom once per
 * applied transaction and may add one exchange-difference line. The company selected in Session is
 * shared state that these steps read.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller
{
    /* Adaptador para poder pasar todos los datos al formato reg */
    public class AdapterRegistroPoliza
    {
        /// <summary>
        /// Converts the deposits in input order, one record each, into a new list. An empty input
        /// gives an empty list.
        /// </summary>
        public static IEnumerable<RegistroPoliza> getFrom(IEnumerable<QBRecordDeposit> qbDeposits)
        {
            List<RegistroPoliza> result = new List<RegistroPoliza>();
            foreach (QBRecordDeposit qbDeposit in qbDeposits)
            {
                RegistroPoliza poliza = getFrom(qbDeposit);
                result.Add(poliza);
            }
            return result;
        }
        private static RegistroPoliza getFrom(QBRecordDeposit qbDeposit)
        {

            RegistroPoliza poliza = new RegistroPoliza();
            // A new repository is created for every record, so each deposit makes its own account
            // lookup.
            var repository = new SqlQBAccountRepository();
            // This is used only as a lookup key: the deposit account id plus the company Rfc. With
            // no selected company, or no Rfc, the Rfc is the empty string.
            CuentaAgrupada cuentaAgrupada = new CuentaAgrupada(){
                ListId = qbDeposit.DepositToAccountRefId,
                Rfc = Session.EmpresaSeleccionada?.Rfc?? ""
            };
            // May return null when nothing matches. The name and number below then fall back to
            // empty strings.
            QBAccount account = repository.getAccountBy(cuentaAgrupada);
            // Tipo is "1" for all four source kinds. TipoDocumento names the source, and
            // TipoPoliza is "Ingreso" for deposits and received payments.
            poliza.Tipo = "1";
            poliza.TipoDocumento = "RECORDSDEPOSIT";
            poliza.TipoPoliza = "Ingreso";
            poliza.TxnId = qbDeposit.TxnID;
            poliza.ListId = qbDeposit.DepositToAccountRefId;
            poliza.NombreCuenta = account?.Nombre ?? "";
            poliza.NumeroCuenta = account?.AccountQB ?? "";
            poliza.TotalAmount = qbDeposit.TotalAmount;
            poliza.ExchangeRate = qbDeposit.ExchangeRate;
            poliza.CurrencyRef = qbDeposit.CurrencyRef;
            poliza.Memo = qbDeposit.Memo;
            poliza.Referencia = qbDeposit.RefNumber.ToString();
            poliza.TxnDate = qbDeposit.TxnDate;
            poliza.CustomerRefId = qbDeposit.CustomerRefId;
            // Cliente is the first colon-separated part of the full name and Proyecto the last.
            // "A:B:C" gives "A" and "C", and a name with no colon sets both to the whole name. A
            // null name leaves both null.
            poliza.Cliente = qbDeposit.CustomerRefFullName?.Split(':').ToList().FirstOrDefault();
            poliza.Proyecto = qbDeposit.CustomerRefFullName?.Split(':').ToList().LastOrDefault();
            // Must come after the account, ListId and Memo are set, because getExpenseFrom copies
            // those four values from this record into every line.
            poliza.Expenses = getExpensesFrom(poliza, qbDeposit.AppliedToTxns);
            return poliza;
        }
        /// <summary>
        /// Same loop as the deposit overload, for received payments.
        /// </summary>
        public static IEnumerable<RegistroPoliza> getFrom(IEnumerable<QBReceivePayment> qbReceivePayments)
        {
            List<RegistroPoliza> result = new List<RegistroPoliza>();
            foreach (QBReceivePayment item in qbReceivePayments)
            {
                RegistroPoliza poliza = getFrom(item);
                result.Add(poliza);
            }
            return result;
        }
        /// <summary>
        /// Builds the record the same way as a deposit, with its own TipoDocumento, and looks the
        /// account up by the payment's deposit account id.
        /// </summary>
        private static RegistroPoliza getFrom(QBReceivePayment qbReceivePayment)
        {
            RegistroPoliza poliza = new RegistroPoliza();
            var repository = new SqlQBAccountRepository();
            CuentaAgrupada cuentaAgrupada = new CuentaAgrupada()
            {
                ListId = qbReceivePayment.DepositToAccountRefId,
                Rfc = Session.EmpresaSeleccionada?.Rfc ?? ""
            };
            QBAccount account = repository.getAccountBy(cuentaAgrupada);
            poliza.Tipo = "1";
            poliza.TipoDocumento = "RECEIVEPAYMENT";
            poliza.TipoPoliza = "Ingreso";
            poliza.TxnId = qbReceivePayment.TxnID;
            poliza.ListId = qbReceivePayment.DepositToAccountRefId;
            poliza.NombreCuenta = account?.Nombre?? "";
            poliza.NumeroCuenta = account?.AccountQB?? "";
            poliza.TotalAmount = qbReceivePayment.TotalAmount;
            poliza.ExchangeRate = qbReceivePayment.ExchangeRate;
            poliza.CurrencyRef = qbReceivePayment.CurrencyRef;
            poliza.Memo = qbReceivePayment.Memo;
            poliza.Referencia = qbReceivePayment.RefNumber;
            poliza.TxnDate = qbReceivePayment.TxnDate;
            poliza.CustomerRefId = qbReceivePayment.CustomerRefId;
            poliza.Cliente = qbReceivePayment.CustomerRefFullName.Split(':').ToList().FirstOrDefault();
            poliza.Proyecto = qbReceivePayment.CustomerRefFullName.Split(':').ToList().LastOrDefault();
            poliza.Expenses = getExpensesFrom(poliza, qbReceivePayment.AppliedToTxns);
            return poliza;
        }
        /// <summary>
        /// Builds one line per applied transaction, in order, and then at most one extra
        /// exchange-difference line.
        /// </summary>
        private static List<Expense> getExpensesFrom(RegistroPoliza poliza, List<QBAppliedToTxn> appliedToTxns)
        {
            List<Expense> expenses = new List<Expense>();
            // appliedToTxns must not be null. An empty list gives no lines and no
            // exchange-difference line.
            foreach (QBAppliedToTxn item in appliedToTxns)
            {
                Expense expense = getExpenseFrom(poliza, item);
                expenses.Add(expense);
            }
            //Si el cambio es distinto de 1 es que estamos hablando de divisa y hay que agregar su diferencias cambiaria
            if(appliedToTxns.Where(a=>a.ExchangeRate>1).Any())
            {
                // Looked up only when some applied line has a rate above 1. This needs a selected
                // company, and its account supplies the ListID, number and name of the difference
                // line.
                var repository = new SqlQBAccountRepository();
                QBAccount account = repository.getEspecialAccount(Session.EmpresaSeleccionada.Rfc);
                //Agregar diferencia cambiaría
                var expense = new Expense();

                expense.ListID = account.ListId;
                expense.AccountRef = account.AccountQB;
                expense.AccountName = account.Nombre;
                expense.Memo = "Perdidas y ganancias de cambio";
                //Valor total en moneda nacional de los pagos
                var totalInMXN = (poliza.TotalAmount * (double?) poliza.ExchangeRate);
                // Adds only lines whose own rate differs from 1, because getExpenseFrom sets
                // IsCuentaNacional false for those. The flag is tested for false, so only lines at
                // a rate other than 1 are summed.
                var SumatoriaNacional = expenses.Where(e => e.IsCuentaNacional == false).Sum(e => e.Amount);

                // The exchange difference is the converted total minus that sum; with 1850 against
                // 1800 it is 50. When both are equal the difference is zero.
                expense.Amount = totalInMXN.Equals(SumatoriaNacional) ? 0.0 : ((totalInMXN??0) - SumatoriaNacional);
                expenses.Add(expense);
            }
            return expenses;
        }

        /// <summary>
        /// Every line takes the account, ListId and Memo of the record. Only the amount and the
        /// national flag come from the applied transaction.
        /// </summary>
        private static Expense getExpenseFrom(RegistroPoliza poliza, QBAppliedToTxn item)
        {
            Expense expense = new Expense();
            expense.AccountRef = poliza.NumeroCuenta;
            expense.AccountName = poliza.NombreCuenta;
            expense.ListID = poliza.ListId;
            expense.Memo = poliza.Memo;
            // Converts the line to national currency: 100 at a rate of 18.5 gives 1850, and at a
            // rate of 1 the amount is unchanged.
            expense.Amount = item.Amount * item.ExchangeRate;
            // True when the line's rate is 1. The total in getExpensesFrom sums only the lines
            // where this is false.
            expense.IsCuentaNacional = item.ExchangeRate == 1;
            return expense;
        }

        private static void setErrores(RegistroPoliza poliza)
        {
            if(string.IsNullOrEmpty(poliza.ListId))
            {

            }
            if(!poliza.TotalAmount.HasValue)
            {

            }
            if(!poliza.ExchangeRate.HasValue)
            {

            }
            if (string.IsNullOrEmpty(poliza.Memo))
            {

            }
            if (string.IsNullOrEmpty(poliza.Referencia))
            {

            }
            if (poliza.TxnDate.Equals(DateTime.MinValue))
            {

            }
            if (poliza.ExchangeRate.Equals(string.Empty))
            {

            }
            if (poliza.Proyecto.Equals(string.Empty))
            {
            }
        }

        /// <summary>
        /// Same loop, for checks.
        /// </summary>
        public static IEnumerable<RegistroPoliza> getFrom(IEnumerable<QBCheck> qbChecks)
        {
            List<RegistroPoliza> result = new List<RegistroPoliza>();
            foreach (QBCheck qbCheck in qbChecks)
            {
                RegistroPoliza poliza = getFrom(qbCheck);
                result.Add(poliza);
            }
            return result;
        }
        private static RegistroPoliza getFrom(QBCheck qbCheck)
        {
            RegistroPoliza poliza = new RegistroPoliza();
            var repository = new SqlQBAccountRepository();
            CuentaAgrupada cuentaAgrupada = new CuentaAgrupada()
            {
                ListId = qbCheck.PayeeRefId,
                Rfc = Session.EmpresaSeleccionada.Rfc
            };
            // Checks look up the payee, not a deposit account, and need a selected company. Name
            // and number are left empty when the payee is not found.
            QBAccount account = repository.getAccountBy(cuentaAgrupada);
            poliza.Tipo = "1";
            // Checks are paid out, so they are expense entries.
            poliza.TipoDocumento = "CHECK";
            poliza.TipoPoliza = "Egreso";
            poliza.TxnId = qbCheck.TxnID;
            poliza.ListId = qbCheck.PayeeRefId;
            poliza.NombreCuenta = account?.Nombre ?? "";
            poliza.NumeroCuenta = account?.AccountQB ?? "";
            poliza.TotalAmount = qbCheck.TotalAmount;
            poliza.ExchangeRate = qbCheck.ExchangeRate;
            poliza.CurrencyRef = qbCheck.CurrencyRef;
            poliza.Memo = qbCheck.Memo;
            poliza.Referencia = qbCheck.RefNumber.ToString();
            poliza.TxnDate = qbCheck.TxnDate;
            poliza.CustomerRefId = qbCheck.CustomerRefId;
            poliza.Cliente = qbCheck.CustomerRefFullName?.Split(':').ToList().FirstOrDefault();
            poliza.Proyecto = qbCheck.CustomerRefFullName?.Split(':').ToList().LastOrDefault();
            poliza.Expenses = getExpensesFrom(poliza, qbCheck.AppliedToTxns);
            return poliza;
        }
        /// <summary>
        /// Same loop, for bill payment checks.
        /// </summary>
        public static IEnumerable<RegistroPoliza> getFrom(IEnumerable<QBBillPaymentCheck> qbBillPaymentChecks)
        {
            List<RegistroPoliza> result = new List<RegistroPoliza>();
            foreach (QBBillPaymentCheck qbBillPaymentCheck in qbBillPaymentChecks)
            {
                RegistroPoliza poliza = getFrom(qbBillPaymentCheck);
                result.Add(poliza);
            }
            return result;
        }
        /// <summary>
        /// Works like the check conversion. It keys the lookup on the payee, needs a selected
        /// company, is marked "Egreso" and has its own TipoDocumento.
        /// </summary>
        private static RegistroPoliza getFrom(QBBillPaymentCheck qbBillPaymentCheck)
        {
            RegistroPoliza poliza = new RegistroPoliza();
            var repository = new SqlQBAccountRepository();
            CuentaAgrupada cuentaAgrupada = new CuentaAgrupada()
            {
                ListId = qbBillPaymentCheck.PayeeRefId,
                Rfc = Session.EmpresaSeleccionada.Rfc
            };
            QBAccount account = repository.getAccountBy(cuentaAgrupada);
            poliza.Tipo = "1";
            poliza.TipoDocumento = "BILLPAYMENTCHECK";
            poliza.TipoPoliza = "Egreso";
            poliza.TxnId = qbBillPaymentCheck.TxnID;
            poliza.ListId = qbBillPaymentCheck.PayeeRefId;
            poliza.NombreCuenta = account?.Nombre ?? "";
            poliza.NumeroCuenta = account?.AccountQB ?? "";
            poliza.TotalAmount = qbBillPaymentCheck.TotalAmount;
            poliza.ExchangeRate = qbBillPaymentCheck.ExchangeRate;
            poliza.CurrencyRef = qbBillPaymentCheck.CurrencyRef;
            poliza.Memo = qbBillPaymentCheck.Memo;
            poliza.Referencia = qbBillPaymentCheck.RefNumber.ToString();
            poliza.TxnDate = qbBillPaymentCheck.TxnDate;
            poliza.CustomerRefId = qbBillPaymentCheck.CustomerRefId;
            poliza.Cliente = qbBillPaymentCheck.CustomerRefFullName?.Split(':').ToList().FirstOrDefault();
            poliza.Proyecto = qbBillPaymentCheck.CustomerRefFullName?.Split(':').ToList().LastOrDefault();
            poliza.Expenses = getExpensesFrom(poliza, qbBillPaymentCheck.AppliedToTxns);
            return poliza;
        }
    }
}
