// Stand-in for ABP packages that this registry does not serve.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Volo.Abp.PermissionManagement.EntityFrameworkCore;

public interface IPermissionManagementDbContext
{
    DbSet<PermissionGrant> PermissionGrants { get; }

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

public static class PermissionManagementDbContextModelBuilderExtensions
{
    /// <summary>
    /// Sets table names only; ABP's version also configures column lengths and indexes.
    /// </summary>
    public static void ConfigurePermissionManagement(this ModelBuilder builder)
    {
        builder.Entity<PermissionGroupDefinitionRecord>().ToTable("AbpPermissionGroups");
        builder.Entity<PermissionDefinitionRecord>().ToTable("AbpPermissions");
        builder.Entity<PermissionGrant>().ToTable("AbpPermissionGrants");
        builder.Entity<ResourcePermissionGrant>().ToTable("AbpResourcePermissionGrants");
    }
}

public class AbpPermissionManagementEntityFrameworkCoreModule : AbpModule;
