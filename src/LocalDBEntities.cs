/*
 * Entity Framework context over the connection string named LocalDBEntities, exposing connected
 * devices, main devices and user info as sets; OnModelCreating throws, so the model must come from
 * mapping metadata, not code.
 */
namespace HealthMonitor
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public class LocalDBEntities : DbContext
    {
        public LocalDBEntities() : base("name=LocalDBEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder) => throw new UnintentionalCodeFirstException();

        public DbSet<ConnectedDevice> ConnectedDevices { get; set; }

        public DbSet<MainDevice> MainDevices { get; set; }

        public DbSet<UserInfo> UserInfoes { get; set; }
    }
}
