/*
 * Sets up a sample ordering service. ConfigureServices registers OrderingDbContext on SQLite and
 * gives it an event outbox. At startup the module creates the shared permission database, rebuilds
 * the ordering database and fills the singleton PermissionDefinitionManager with three permission
 * groups. OrderingPermissionManifestRegistrar names the service "Ordering" at version 1.0.0. The
 * tests show its manifest landing in OrderingDbContext's OutgoingEvents and holding only the
 * Ordering and OrderingReports groups.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Oblalix.Net.Core;
using Volo.Abp;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.DependencyInjection;
using Volo.Abp.EntityFrameworkCore.DistributedEvents;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;

namespace Oblalix.Shared.PermissionManagement.Example;

[DependsOn(typeof(OblalixPermissionManifestAutoRegistrationModule))]
public class OrderingModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // The lambda below captures this value, so the directory is fixed at startup; the tests
        // pass a fresh temporary folder on the command line.
        var dataDirectory = context.Services.GetConfiguration()["Database:SqliteDataDirectory"];
        context.Services.AddAbpDbContext<OrderingDbContext>();
        // Every OrderingDbContext is built on SQLite, with its connection string passed through
        // SqliteConnectionStringHelper.Resolve together with the data directory.
        Configure<AbpDbContextOptions>(options => options.Configure<OrderingDbContext>(contextOptions =>
            contextOptions.DbContextOptions.UseSqlite(
                SqliteConnectionStringHelper.Resolve(contextOptions.ConnectionString!, dataDirectory))));
        context.AddModuleEventBusOutbox<OrderingDbContext>();
    }

    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        using var scope = context.ServiceProvider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<SharedPermissionManagementDbContext>().Database.EnsureCreatedAsync();
        // Nothing sends the outbox here, so each start begins with an empty one.
        var orderingDb = scope.ServiceProvider.GetRequiredService<OrderingDbContext>().Database;
        // Deleting first also picks up a changed model, because EnsureCreated does nothing to a
        // database that already exists.
        await orderingDb.EnsureDeletedAsync();
        await orderingDb.EnsureCreatedAsync();

        var create = new PermissionDefinition { Name = "Ordering.Orders.Create", DisplayName = L("Orders.Create") };
        var delete = new PermissionDefinition { Name = "Ordering.Orders.Delete", IsEnabled = false };
        // Create and Delete are children of Orders, and the tests expect this nesting to come out
        // depth first with ParentName set. Delete has no display name, so the manifest shows its
        // own name with IsEnabled false.
        var orders = new PermissionDefinition { Name = "Ordering.Orders", DisplayName = L("Orders"), Children = { create, delete } };
        // Host only, so the manifest carries "2" here, against "3" for the default of Both.
        var settings = new PermissionDefinition
        {
            Name = "Ordering.Settings", DisplayName = L("Settings"), MultiTenancySide = MultiTenancySides.Host
        };
        var export = new PermissionDefinition { Name = "OrderingReports.Export", DisplayName = L("Export") };
        context.ServiceProvider.GetRequiredService<PermissionDefinitionManager>().Groups.AddRange(
        [
            new PermissionGroupDefinition { Name = "Ordering", DisplayName = L("Ordering"), Permissions = { orders, settings } },
            new PermissionGroupDefinition { Name = "OrderingReports", Permissions = { export } },
            new PermissionGroupDefinition { Name = "Identity", Permissions = { new PermissionDefinition { Name = "Identity.Users" } } }
        ]);
    }

    private static LocalizableString L(string name) => new(typeof(OrderingModule), name);
}

public class OrderingDbContext(DbContextOptions<OrderingDbContext> options)
    : AbpDbContext<OrderingDbContext>(options), IHasEventOutbox
{
    public DbSet<OutgoingEventRecord> OutgoingEvents { get; set; } = null!;
}

/// <summary>
/// The localizer factory is optional. The tests supply one that prefixes texts with "L ", which is
/// where display names such as "L Orders" come from.
/// </summary>
public class OrderingPermissionManifestRegistrar(
    IPermissionDefinitionManager permissionDefinitionManager,
    IDistributedEventBus distributedEventBus,
    ILoggerFactory loggerFactory,
    IStringLocalizerFactory? stringLocalizerFactory = null)
    : PermissionManifestRegistrarBase(permissionDefinitionManager, distributedEventBus, loggerFactory, stringLocalizerFactory)
{
    protected override string ServiceName => "Ordering";
    protected override string Version => "1.0.0";
}
