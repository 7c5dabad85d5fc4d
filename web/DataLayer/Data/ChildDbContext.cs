using DataLayer.Models.Child.User;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    // A company's own database (its company.connection_string): the company's users and their roles.
    public class ChildDbContext : DbContext
    {
        public ChildDbContext(DbContextOptions<ChildDbContext> options) : base(options)
        {
        }

        public DbSet<user_creation> user_creations { get; set; }
        public DbSet<Roles_By_User> Roles_By_Users { get; set; }
        public DbSet<user_Role> user_Roles { get; set; }
    }

    // Opens the ChildDbContext of one company from the company's connection string.
    public class ChildDbContextFactory
    {
        private readonly ServerVersion _serverVersion;

        public ChildDbContextFactory(ServerVersion serverVersion)
        {
            _serverVersion = serverVersion;
        }

        public ChildDbContext CreateDbContext(string connectionString)
        {
            var options = new DbContextOptionsBuilder<ChildDbContext>().UseMySql(connectionString, _serverVersion).Options;
            return new ChildDbContext(options);
        }
    }
}
