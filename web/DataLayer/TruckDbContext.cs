using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Super_admin;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    // The master database: the companies, their plans, the super admin and the super admin's notifications.
    public class TruckDbContext : DbContext
    {
        public TruckDbContext(DbContextOptions<TruckDbContext> options) : base(options)
        {
        }

        public DbSet<company> company { get; set; }
        public DbSet<company_plans> company_plans { get; set; }
        public DbSet<pricing_plans> pricing_plans { get; set; }
        public DbSet<superadmins> superadmin { get; set; }
        public DbSet<Notification_Creation> Notification_Creations_Master { get; set; }
    }
}
