/*
 * Wires shared permission management storage for a host. The AdministrationService connection
 * string is required, and the Database section is bound and validated. A separate DbContext is
 * registered in place of ABP's permission management context. The EF Core provider is chosen from
 * Database:Type each time that context is configured.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.DependencyInjection;
using Volo.Abp.EntityFrameworkCore.MySQL;
using Volo.Abp.EntityFrameworkCore.PostgreSql;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.PermissionManagement.EntityFrameworkCore;
using Oblalix.Net.Core;
using Oblalix.Shared.Hosting.AspNetCore;

namespace Oblalix.Shared.PermissionManagement;

/// <summary>
/// ABP configures the listed modules before this one, so their services and options already exist
/// here.
/// </summary>
[DependsOn(
    typeof(TelvofenSharedHostingAspNetCoreModule),
    typeof(AbpPermissionManagementEntityFrameworkCoreModule))]
public class OblalixSharedPermissionManagementModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();
        // Read once at startup and captured by the SQLite branch below.
        var connectionString = configuration.GetConnectionString("AdministrationService");

        // A missing or blank value fails startup here, before any DbContext is registered.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException(
                "ConnectionStrings:AdministrationService is required by the shared permission management module.");
        }

        // 权限模块使用独立 DbContext，防迁移不误认为宿主 DbContext 模型/迁移历史损坏。
        context.Services.AddOptions<DatabaseOptions>()
            .Bind(configuration.GetSection("Database"))
            .Validate(o => o.Type != DatabaseProvider.Unknown, "缺少或无法识别的配置项 Database:Type（应为 PGSQL / MYSQL / SQLITE）。");

        context.Services.AddAbpDbContext<SharedPermissionManagementDbContext>(options =>
        {
            options.AddDefaultRepositories(includeAllEntities: true);
            // Code that asks for IPermissionManagementDbContext receives this context on both host
            // and tenant sides.
            options.ReplaceDbContext<IPermissionManagementDbContext>(MultiTenancySides.Both);
        });

        Configure<Volo.Abp.PermissionManagement.PermissionManagementOptions>(options =>
        {
            // Statically defined permissions are not saved to the permission definition tables.
            options.SaveStaticPermissionsToDatabase = false;
        });

        Configure<AbpDbContextOptions>(options =>
        {
            options.Configure<SharedPermissionManagementDbContext>(contextOptions =>
            {
                // Reading Value runs the Validate check registered above, so an Unknown type
                // throws an options validation error here rather than at startup.
                var db = contextOptions.ServiceProvider.GetRequiredService<IOptions<DatabaseOptions>>().Value;

                switch (db.Type)
                {
                    case DatabaseProvider.PostgreSql:
                        // Called without arguments, these provider methods use the connection
                        // string ABP resolves for the context's connection string name.
                        contextOptions.UseNpgsql();
                        break;

                    case DatabaseProvider.MySql:
                        contextOptions.UseMySQL();
                        break;

                    case DatabaseProvider.Sqlite:
                        // 按数据目录解析 SQLite 连接字符串，并使用拆分查询。
                        contextOptions.DbContextOptions.UseSqlite(
                            SqliteConnectionStringHelper.Resolve(connectionString, db.SqliteDataDirectory),
                            sqliteOptions =>
                            {
                                sqliteOptions.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery);
                            });
                        break;

                    default:
                        // Unknown is already rejected by validation, so this is reached only for
                        // enum values that have no branch above.
                        throw new InvalidOperationException($"无法识别的配置项 Database:Type：{db.Type}。");
                }
            });
        });
    }
}
