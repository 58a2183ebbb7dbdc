using Microsoft.EntityFrameworkCore;

namespace valdaRia.Domain.Core.Models;

public class ValdaRiaDbContext : DbContext
{
    public ValdaRiaDbContext(DbContextOptions<ValdaRiaDbContext> options) : base(options)
    {
    }

    public DbSet<KeyPair> KeyPairs { get; set; }
    public DbSet<PrintNetParameter> PrintNetParameters { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // PrintNetParameters are looked up by their workflow path.
        modelBuilder.Entity<PrintNetParameter>().HasKey(p => p.WorkflowPath);
    }
}
