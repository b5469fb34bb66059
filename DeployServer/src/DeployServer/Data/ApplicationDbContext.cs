using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace DeployServer.Data {
    public class ApplicationUser : IdentityUser {
    }

    public class ApplicationRole : IdentityRole {
    }

    /// <summary>
    /// Identity store of the deploy server: the AspNet* tables of ModelSnapshots.ApplicationModelSnapshot.
    /// </summary>
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser, ApplicationRole, string> {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
            // The snapshot keeps EF Core 3.1's SQL Server model; the model built on SQLite or by a
            // later EF Core always differs from it without any table to change.
            optionsBuilder.ConfigureWarnings(warnings => warnings.Ignore(RelationalEventId.PendingModelChangesWarning));
        }
    }
}
