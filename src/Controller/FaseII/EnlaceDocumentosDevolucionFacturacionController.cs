/*
 * Supports linking return documents to invoices. It checks that a customer key exists and, only
 * for an existing customer, loads that customer's invoices. It also returns the customer record
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Abstract;
using Model.Entities;

namespace Controller.FaseII
{
    public class EnlaceDocumentosDevolucionFacturacionController
    {

        private IClienteSaeRepository clienteRepository;
        private IAltaFacturacionSaeRepository altaFacturacionRepository;

        public EnlaceDocumentosDevolucionFacturacionController(IClienteSaeRepository clienteRepository, IAltaFacturacionSaeRepository altaFacturacionRepository)
        {
            this.clienteRepository = clienteRepository;
            this.altaFacturacionRepository = altaFacturacionRepository;
        }

        public bool existCliente(string claveCliente)
        {
            return clienteRepository.existClave(claveCliente);
        }

        public List<AltaFacturaSae> getDocumentosPorCliente(string claveCliente)
        {
            // Returns null rather than an empty list when the customer key is unknown. Callers can
            // therefore tell an unknown customer (null) from a customer with no invoices (empty
            // list).
            List<AltaFacturaSae> facturas = null;
            if (existCliente(claveCliente))
            {
                facturas = altaFacturacionRepository.getByClaveCliente(claveCliente).ToList();
            }
            return facturas;
        }

        public ClienteSae getCliente(string claveCliente)
        {
            return clienteRepository.getClienteByClave(claveCliente);
        }
    }
}
