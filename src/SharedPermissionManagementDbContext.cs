using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.PermissionManagement;
using Volo.Abp.PermissionManagement.EntityFrameworkCore;

namespace Oblalix.Shared.PermissionManagement;

/// <summary>
/// Independent DbContext for the shared permission management tables.
/// Keeping these ABP infrastructure tables outside the business DbContexts
/// prevents false "pending model changes" errors during shared-library and
/// business-module startup checks.
/// </summary>
[ConnectionStringName("AdministrationService")]
public class SharedPermissionManagementDbContext :
    AbpDbContext<SharedPermissionManagementDbContext>,
    IPermissionManagementDbContext
{
    /// <summary>
    /// Required by IPermissionManagementDbContext; null! because EF Core assigns DbSet properties
    /// when the context is constructed.
    /// </summary>
    public DbSet<PermissionGroupDefinitionRecord> PermissionGroups { get; set; } = null!;

    public DbSet<PermissionDefinitionRecord> Permissions { get; set; } = null!;

    public DbSet<PermissionGrant> PermissionGrants { get; set; } = null!;

    public DbSet<ResourcePermissionGrant> ResourcePermissionGrants { get; set; } = null!;

    public SharedPermissionManagementDbContext(DbContextOptions<SharedPermissionManagementDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Base first so ABP's model conventions apply, then the permission management tables are
    /// mapped into this separate model.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);
        builder.ConfigurePermissionManagement();
    }
}
