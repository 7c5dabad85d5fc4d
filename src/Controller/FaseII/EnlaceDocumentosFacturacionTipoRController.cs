/*
 * Supports linking delivery notes to billing. It checks that a customer key exists, loads that
 * customer's remisiones only when it does, and returns the customer record.
 */
using Model.Abstract;
using Model.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class EnlaceDocumentosFacturacionTipoRController
    {
        private IClienteSaeRepository clienteRepository;
        private IAltaFacturaRemisionSaeRepository remisionRepository;

        public EnlaceDocumentosFacturacionTipoRController(IClienteSaeRepository clienteRepository,
                                                          IAltaFacturaRemisionSaeRepository remisionRepository)
        {
            this.clienteRepository = clienteRepository;
            this.remisionRepository = remisionRepository;
        }


        public bool existCliente(string claveCliente)
        {
            return clienteRepository.existClave(claveCliente);
        }

        public List<AltaFacturaRemisionSae> getDocumentosPorCliente(string claveCliente)
        {
            // Stays null when the customer key is unknown. An existing customer with no delivery
            // notes gives an empty list instead, so callers must handle both cases.
            List<AltaFacturaRemisionSae> remisiones = null;
            if (existCliente(claveCliente))
            {
                remisiones = remisionRepository.getByClaveCliente(claveCliente).ToList();
            }
            return remisiones;
        }

        public ClienteSae getCliente(string claveCliente)
        {
            return clienteRepository.getClienteByClave(claveCliente);
        }
    }
}
