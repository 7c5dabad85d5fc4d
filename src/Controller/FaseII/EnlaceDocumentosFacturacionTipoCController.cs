/*
 * Supports linking quotations to billing. It checks that a customer key exists, loads that
 * customer's quotations only when it does, and returns the customer record.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class EnlaceDocumentosFacturacionTipoCController
    {

        private IClienteSaeRepository clienteRepository;
        private IAltaCotizacionSaeRepository cotizacionRepository;

        public EnlaceDocumentosFacturacionTipoCController(IClienteSaeRepository clienteRepository,
                                                          IAltaCotizacionSaeRepository ordenCompraRepository)
        {
            this.clienteRepository = clienteRepository;
            // The argument named ordenCompraRepository is the quotation repository that
            // getDocumentosPorCliente queries.
            this.cotizacionRepository = ordenCompraRepository;
        }


        public bool existCliente(string claveCliente)
        {
            return clienteRepository.existClave(claveCliente);
        }

        public List<AltaCotizacionSae> getDocumentosPorCliente(string claveCliente)
        {
            // An unknown customer gives null, while a known customer without quotations gives an
            // empty list.
            List<AltaCotizacionSae> facturas = null;
            if (existCliente(claveCliente))
            {
                facturas = cotizacionRepository.getByClaveCliente(claveCliente).ToList();
            }
            return facturas;
        }

        public ClienteSae getCliente(string claveCliente)
        {
            return clienteRepository.getClienteByClave(claveCliente);
        }
    }
}
