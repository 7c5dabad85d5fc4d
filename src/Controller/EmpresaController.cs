using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using System.Collections.Generic;

namespace Controller
{
    public class EmpresaController
    {
        private IEmpresaRepository repository;
        /// <summary>
        /// Private; getInstance wires the SQL repository.
        /// </summary>
        private EmpresaController(IEmpresaRepository repository)
        {
            this.repository = repository;
        }
        public IEnumerable<Empresa> getAll()
        {
            return repository.getEmpresas();
        }
        /// <summary>
        /// Returns the repository's success flag unchanged, as do update and delete.
        /// </summary>
        public bool save(Empresa empresa)
        {
            bool result = repository.save(empresa);
            return result;
        }
        public bool update(Empresa empresa)
        {
            bool result = repository.update(empresa);
            return result;
        }
        public bool delete(Empresa empresa)
        {
            bool result = repository.delete(empresa);
            return result;
        }

        public static EmpresaController getInstance()
        {

            var controller = new EmpresaController(new SqlEmpresaRepository());
            return controller;
        }
    }
}
