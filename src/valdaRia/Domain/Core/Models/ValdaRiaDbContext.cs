/*
 * EF Core context for the generator's data, built from options supplied by dependency injection.
 * ConfigureConventions gives every DateTime and DateTime? property a single column type.
 * OnModelCreating sets keys for entities whose key is not a property named Id or <Type>Id, chains
 * the address tables from Post up to Province, and stores JobTaskDetail line items as owned rows.
 * Entities it does not configure get their keys from EF Core's naming convention.
 */
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Domain.Core.Models;

public class ValdaRiaDbContext : DbContext
{
    /// <summary>
    /// The options come from AddDbContext in InfrastructureBootStrapper, which selects Npgsql and
    /// the ValdaRia connection string.
    /// </summary>
    public ValdaRiaDbContext(DbContextOptions<ValdaRiaDbContext> options) : base(options)
    {
    }

    public DbSet<KeyPair> KeyPairs { get; set; }
    public DbSet<PrintNetParameter> PrintNetParameters { get; set; }
    public DbSet<Configuration> Configurations { get; set; }
    public DbSet<RunningNumberSetting> RunningNumberSettings { get; set; }
    public DbSet<TemplateToken> TemplateTokens { get; set; }
    public DbSet<Product> Products { get; set; }
    public DbSet<Company> Companies { get; set; }
    public DbSet<CompanyProfile> CompanyProfiles { get; set; }
    public DbSet<JobTaskDetail> JobTaskDetails { get; set; }
    public DbSet<JobTask> JobTasks { get; set; }
    public DbSet<Customer> Customers { get; set; }
    public DbSet<WebHookActivity> WebHookActivities { get; set; }
    public DbSet<RequestLog> RequestLogs { get; set; }
    public DbSet<valdaRia.Delivery.Domain.Models.TOne.DocOneFile> DocOneFiles { get; set; }
    public DbSet<Province> Provinces { get; set; }
    public DbSet<District> Districts { get; set; }
    public DbSet<SubDistrict> SubDistricts { get; set; }
    public DbSet<Post> Posts { get; set; }
    public DbSet<PdfTemplate> PdfTemplates { get; set; }
    public DbSet<PdfTemplateContent> PdfTemplateContents { get; set; }
    public DbSet<PdfTemplateSetting> PdfTemplateSettings { get; set; }
    public DbSet<D365IntegrationScenario> D365IntegrationScenarios { get; set; }
    public DbSet<FlowAccountIntegrationSetting> FlowAccountIntegrationSettings { get; set; }
    public DbSet<ShopeeIntegrationSetting> ShopeeIntegrationSettings { get; set; }
    public DbSet<LazadaIntegrationSetting> LazadaIntegrationSettings { get; set; }
    public DbSet<valdaRia.Core.Domain.Models.FileImportHistory> FileImportHistories { get; set; }

    // Dates are Thai wall-clock times (ZonedDateTimeHelper.Now), kept without a time zone.
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Without this, Npgsql maps DateTime to timestamp with time zone and rejects values whose
        // Kind is not Utc; this column type stores the value as given.
        configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
        configurationBuilder.Properties<DateTime?>().HaveColumnType("timestamp without time zone");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // PrintNetParameters are looked up by their workflow path.
        modelBuilder.Entity<PrintNetParameter>().HasKey(p => p.WorkflowPath);
        // Keys for the address tables, whose code properties do not match the Id naming
        // convention.
        modelBuilder.Entity<Province>().HasKey(p => p.ProvinceCode);
        modelBuilder.Entity<District>().HasKey(d => d.DistrictCode);
        // WithMany() takes no argument because Province has no collection of its districts;
        // ProvinceCode is the foreign key, so a non-null ProvinceCode must match an existing
        // province.
        modelBuilder.Entity<District>().HasOne(d => d.ProvinceCodeNavigation).WithMany().HasForeignKey(d => d.ProvinceCode);
        modelBuilder.Entity<SubDistrict>().HasKey(s => s.SubDistrictCode);
        // The same pattern one level down: DistrictCode links a sub-district to its District, with
        // no reverse collection.
        modelBuilder.Entity<SubDistrict>().HasOne(s => s.DistrictCodeNavigation).WithMany().HasForeignKey(s => s.DistrictCode);
        // Composite key: one post code can serve several sub-districts, so only the pair is
        // unique. For example, post code 10100 under sub-districts A and B is stored as two rows,
        // which is why GetZipCodeByCodeAsync orders by SubDistrictCode before taking the first.
        modelBuilder.Entity<Post>().HasKey(p => new { p.SubDistrictCode, p.PostCode });
        modelBuilder.Entity<Post>().HasOne(p => p.SubDistrictCodeNavigation).WithMany().HasForeignKey(p => p.SubDistrictCode);
        // A TemplateToken is found by its token string alone.
        modelBuilder.Entity<TemplateToken>().HasKey(t => t.Token);
        // Three-part key: the same ProductCode can exist under several TemplateNo values for one
        // company, and Find on Products needs all three values in this order.
        modelBuilder.Entity<Product>().HasKey(p => new { p.CompanyCode, p.ProductCode, p.TemplateNo });
        modelBuilder.Entity<Company>().HasKey(c => c.CompanyCode);
        // Document numbers are unique only within one EtaxNo.
        modelBuilder.Entity<JobTaskDetail>().HasKey(d => new { d.EtaxNo, d.DocumentNo });
        // The key order is TaxId, then CompanyCode, which is the order Find expects.
        modelBuilder.Entity<Customer>().HasKey(c => new { c.TaxId, c.CompanyCode });
        // Each subscription id identifies one D365IntegrationScenario row.
        modelBuilder.Entity<D365IntegrationScenario>().HasKey(s => s.SubscriptionId);
        // One FlowAccount setting per company profile code.
        modelBuilder.Entity<FlowAccountIntegrationSetting>().HasKey(s => s.CompanyProfileCode);
        modelBuilder.Entity<ShopeeIntegrationSetting>().HasKey(s => s.ShopId);
        // A long key would otherwise be treated as database-generated; ValueGeneratedNever keeps
        // the shop id the caller sets, so every insert must supply it.
        modelBuilder.Entity<ShopeeIntegrationSetting>().Property(s => s.ShopId).ValueGeneratedNever();
        // One Lazada setting per SellerId.
        modelBuilder.Entity<LazadaIntegrationSetting>().HasKey(s => s.SellerId);
        // Each imported file name has at most one history row.
        modelBuilder.Entity<valdaRia.Core.Domain.Models.FileImportHistory>().HasKey(h => h.FileName);
        // Owned items have no DbSet: queries on JobTaskDetail include them automatically, and they
        // are saved only through their owner.
        modelBuilder.Entity<JobTaskDetail>().OwnsMany(d => d.JobTaskDetailItems, i =>
        {
            // Shadow foreign key columns named after the owner's key, so items carry EtaxNo and
            // DocumentNo without C# properties for them.
            i.WithOwner().HasForeignKey("EtaxNo", "DocumentNo");
            // Adding LineId makes each item unique within its document; two items with the same
            // LineId in one detail clash on save.
            i.HasKey("EtaxNo", "DocumentNo", "LineId");
        });
    }
}
