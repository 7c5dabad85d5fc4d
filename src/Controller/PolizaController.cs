/*
 * Builds the list of RegistroPoliza records for a date range, choosing the source repositories by
 * TipoPoliza. Each helper queries one repository and converts the result through
 * AdapterRegistroPoliza.getFrom. It then appends the converted records to one list owned by getBy.
 * INGRESO draws on receive payments and then record deposits, while EGRESO draws on checks and
 * then bill payment checks. getInstance wires in the concrete repositories.
 */
using Model.Abstract;
using Model.DataAccess;
using Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller
{
    public class PolizaController
    {
        /// <summary>
        /// Each repository field is assigned once in the constructor, and getBy reads only the two
        /// that match the requested type.
        /// </summary>
        IQBReceivePaymentRepository qBReceivePaymentRepository;
        IQBRecordDepositRepository recordDepositRepository;
        IQBCheckRepository checkRepository;
        IQBBillPaymentCheckRepository billPaymentCheckRepository;

        public PolizaController(
            IQBReceivePaymentRepository qBReceivePaymentRepository,
            IQBRecordDepositRepository recordDepositRepository,
            IQBCheckRepository checkRepository,
            IQBBillPaymentCheckRepository billPaymentCheckRepository
        )
        {
            this.qBReceivePaymentRepository = qBReceivePaymentRepository;
            this.recordDepositRepository = recordDepositRepository;
            this.checkRepository = checkRepository;
            this.billPaymentCheckRepository = billPaymentCheckRepository;
        }


        /// <summary>
        /// The returned list keeps the order in which the helpers append, so for INGRESO every
        /// receive-payment record comes before any deposit record.
        /// </summary>
        public IEnumerable<RegistroPoliza> getBy(DateTime from, DateTime to, TipoPoliza tipoPoliza)
        {
            List<RegistroPoliza> polizas = new List<RegistroPoliza>();

            // If a repository or the adapter throws, the exception is written to the console and
            // rethrown, so the caller never receives a partial list.
            try
            {
                switch (tipoPoliza)
                {
                    case TipoPoliza.INGRESO:
                        // Each helper receives a callback that appends to the local list, so
                        // helpers add results without holding the list themselves.
                        addReceivePayments(from, to, (p) => polizas.AddRange(p));
                        addRecordsDeposits(from, to, (p) => polizas.AddRange(p));
                        break;
                    case TipoPoliza.EGRESO:
                        addChecks(from, to, (p) => polizas.AddRange(p));
                        addBillPaymentChecks(from, to, (p) => polizas.AddRange(p));
                        break;
                    // Any other TipoPoliza value returns an empty list instead of failing.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return polizas;
        }

        /// <summary>
        /// All four helpers follow this shape: query one repository for from..to, adapt the
        /// records, and pass them to the callback. The repository decides how the range bounds are
        /// treated.
        /// </summary>
        private void addReceivePayments(DateTime from, DateTime to, Action<IEnumerable<RegistroPoliza>> addToCollection)
        {
            var qBReceivePayments = qBReceivePaymentRepository.getBy(from, to);
            var poliza = AdapterRegistroPoliza.getFrom(qBReceivePayments);

            addToCollection(poliza);
        }

        private void addRecordsDeposits(DateTime from, DateTime to, Action<IEnumerable<RegistroPoliza>> addToCollection)
        {
            var qBRecordDeposits = recordDepositRepository.getBy(from, to);
            var poliza = AdapterRegistroPoliza.getFrom(qBRecordDeposits);

            addToCollection(poliza);
        }
        
        private void addChecks(DateTime from, DateTime to, Action<IEnumerable<RegistroPoliza>> addToCollection)
        {
            var qBChecks = checkRepository.getBy(from, to);
            var poliza = AdapterRegistroPoliza.getFrom(qBChecks);

            addToCollection(poliza);
        }

        private void addBillPaymentChecks(DateTime from, DateTime to, Action<IEnumerable<RegistroPoliza>> addToCollection)
        {
            var qBBillPaymentChecks = billPaymentCheckRepository.getBy(from, to);
            var poliza = AdapterRegistroPoliza.getFrom(qBBillPaymentChecks);

            addToCollection(poliza);
        }

        /// <summary>
        /// Every call creates a new controller with new concrete repositories, so nothing is cached
        /// between calls.
        /// </summary>
        public static PolizaController getInstance()
        {
            return new PolizaController(
                new QBReceivePaymentRepository(),
                new QBRecordDepositRepository(),
                new QBCheckRepository(),
                new QBBillPaymentCheckRepository()
            );
        }
    }
}
