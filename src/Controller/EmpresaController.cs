/*
 * Passes company listing, saving, updating and deleting straight to a repository and returns its
 * results unchanged. Instances come only from getInstance, which builds a new one backed by SQL on
 * every call.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System.Collections.Generic;

namespace Controller
{
    public class EmpresaController
    {
        private IEmpresaRepository repository;
        private EmpresaController(IEmpresaRepository repository)
        {
            this.repository = repository;
        }
        public IEnumerable<Empresa> getAll()
        {
            return repository.getEmpresas();
        }
        public bool save(Empresa empresa)
        {
            return repository.save(empresa);
        }
        public bool update(Empresa empresa)
        {
            return repository.update(empresa);
        }
        public bool delete(Empresa empresa)
        {
            return repository.delete(empresa);
        }

        public static EmpresaController getInstance()
        {

            return new EmpresaController(new SqlEmpresaRepository());
        }
    }
}
