/*
 * Loads remissions, filters them by date, and writes one .MOD file per remission from the purchase
 * data fetched by its Clave. getFacturas fills a private cache that getByFilter reads, so
 * getFacturas must run first. Both buildXml overloads use the naming rule in getNameFile and hand
 * the data to the injected builder.
 */
using Model.Abstract;
using Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Controller {
    public class FacturaController {
        private IRemisionRepository repository;
        private IXmlCompraRepository xmlCompraRepository;
        private IBuildXmlCompra builderXmlCompra;

        private List<Remision> cache;

        public FacturaController(IRemisionRepository repository, IXmlCompraRepository xmlCompraRepository, IBuildXmlCompra builderXml) {
            this.repository = repository;
            this.xmlCompraRepository = xmlCompraRepository;
            builderXmlCompra = builderXml;
        }

        public IEnumerable<Remision> getFacturas() {
            cache = repository.getRemisiones().ToList();
            return cache;
        }

        public IEnumerable<Remision> getByFilter(DateTime from,DateTime to) {
            // Both bounds are inclusive. The cache stays null until getFacturas runs.
            return cache.Where(f => f.FechaElaboracion >= from && f.FechaElaboracion <= to);
        }

        public bool buildXml(Remision factura, string folder,out string fullName) {
            // Example: Cliente " 12 " and Clave "A5" give "R12A5", so the file becomes
            // folder\R12A5.MOD.
            var nombreArchivo = string.Format("R{0}{1}", factura.Cliente.Trim(), factura.Clave.Trim());
            fullName = getNameFile(folder,nombreArchivo);

            var compra = xmlCompraRepository.getCompraBy(factura.Clave);
            return builderXmlCompra.Build(compra,fullName);
        }

        /// <summary>
        /// Returns how many files the builder reports as written. A false result is not counted,
        /// and the loop goes on to the next remission.
        /// </summary>
        public int buildXml(List<Remision> currentFacturas,string folder) {
            int filesCreated = 0;
            foreach (var factura in currentFacturas) {
                var nombreArchivo = string.Format("R{0}{1}", factura.Cliente.Trim(), factura.Clave.Trim());
                var fullName = getNameFile(folder, nombreArchivo);

                var compra = xmlCompraRepository.getCompraBy(factura.Clave);
                var result = builderXmlCompra.Build(compra, fullName);
                if (result) {
                    filesCreated++;
                }
            }
            return filesCreated;
        }

        private string getNameFile(string folder, string nombreArchivo) {
            return string.Format("{0}\\{1}.MOD", folder, nombreArchivo);
        }
    }
}
