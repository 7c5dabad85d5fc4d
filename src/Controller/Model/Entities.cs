namespace Model.Entities
{
    /// <summary>The company chosen at sign-in (Session.EmpresaSeleccionada); the ERP data layer that fills it is not in this tree.</summary>
    public class Empresa
    {
    }

    /// <summary>The signed-in user (Session.Usuario).</summary>
    public class Usuario
    {
    }
}
