/*
 * xUnit tests that start the ordering sample with command-line settings. They check that grants
 * round-trip through the shared administration database on each database type, and that startup
 * fails on missing or unknown settings. They also check that the Ordering manifest reaches the
 * outbox even when another registrar throws. StartAsync adds fake logging, a test localizer and a
 * failing registrar. Every start rebuilds the ordering database, so startup leaves exactly one
 * outbox record.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Oblalix.Shared.PermissionManagement.Example;
using Oblalix.Shared.PermissionManifest.Abstractions;
using Volo.Abp;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.PermissionManagement;
using Volo.Abp.PermissionManagement.EntityFrameworkCore;
using Xunit;

namespace Oblalix.Shared.PermissionManagement.Tests;

public class PermissionManagementTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder for SQLite
    /// files.
    /// </summary>
    private readonly string _dataDirectory = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// All three types start even though they are written in different cases, so the test expects
    /// Database:Type to be matched without regard to case.
    /// </summary>
    [Theory]
    [InlineData("sqlite", "Data Source=administration.db")]
    [InlineData("PGSQL", "Host=127.0.0.1;Database=oblalix;Username=oblalix;Password=oblalix")]
    [InlineData("MySql", "Server=127.0.0.1;Database=oblalix;User=oblalix;Password=oblalix")]
    public async Task Grants_RoundTrip_OnEachDatabase(string type, string connectionString)
    {
        using var app = await StartAsync($"--Database:Type={type}", $"--ConnectionStrings:AdministrationService={connectionString}");
        var userId = Guid.NewGuid().ToString();
        using (var scope = app.ServiceProvider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IPermissionManagementDbContext>();
            // Whatever the database type, the interface must resolve to
            // SharedPermissionManagementDbContext.
            Assert.IsType<SharedPermissionManagementDbContext>(db);
            db.PermissionGrants.Add(new PermissionGrant { Name = "A", ProviderName = "U", ProviderKey = userId });
            db.PermissionGrants.Add(new PermissionGrant { Name = "B", ProviderName = "U", ProviderKey = userId });
            await db.SaveChangesAsync();
        }

        // A fresh scope makes the names come from the database and not from the entities tracked
        // above.
        using (var scope = app.ServiceProvider.CreateScope())
        {
            var grants = scope.ServiceProvider.GetRequiredService<IPermissionManagementDbContext>().PermissionGrants;
            Assert.Equal(["A", "B"], await grants.Where(g => g.ProviderKey == userId).Select(g => g.Name).OrderBy(n => n).ToListAsync());
        }

        // The relative Data Source must end up under Database:SqliteDataDirectory, and no file may
        // appear for the server databases.
        Assert.Equal(type == "sqlite", File.Exists(Path.Combine(_dataDirectory, "administration.db")));
    }

    /// <summary>
    /// Each case blanks or misstates one setting. ToString includes inner exceptions, so the
    /// message is found even when startup wraps it.
    /// </summary>
    [Theory]
    [InlineData("--ConnectionStrings:AdministrationService=", "ConnectionStrings:AdministrationService is required")]
    [InlineData("--Database:Type=", "PGSQL / MYSQL / SQLITE")]
    [InlineData("--Database:Type=ORACLE", "PGSQL / MYSQL / SQLITE")]
    public async Task StartUp_Fails_OnMissingOrUnknownSettings(string setting, string message)
    {
        var exception = await Assert.ThrowsAnyAsync<Exception>(() => StartAsync(setting));
        Assert.Contains(message, exception.ToString());
    }

    [Fact]
    public async Task StartUp_StoresTheManifestInTheOutbox_WhenAnotherRegistrarFails()
    {
        using var app = await StartAsync();
        // Exactly one record shows that the failing registrar added nothing and did not stop the
        // Ordering registrar.
        var record = Assert.Single(await app.ServiceProvider.GetRequiredService<OrderingDbContext>().OutgoingEvents.ToListAsync());
        Assert.Equal(typeof(PermissionManifestRegisteredEto).FullName, record.EventName);
        // The failure is logged as a warning whose message ends with the registrar's type name; it
        // is not thrown out of startup.
        Assert.Contains(app.ServiceProvider.GetFakeLogCollector().GetSnapshot(),
            log => log.Level == LogLevel.Warning && log.Message.EndsWith(nameof(FailingRegistrar)));
    }

    [Fact]
    public async Task Manifest_HoldsMatchingGroupsDepthFirst_AndIsNotPublishedWithoutPermissions()
    {
        using var app = await StartAsync();
        var outbox = app.ServiceProvider.GetRequiredService<OrderingDbContext>().OutgoingEvents;
        var manifest = JsonSerializer.Deserialize<PermissionManifestRegisteredEto>((await outbox.SingleAsync()).EventData)!;
        Assert.Equal("Ordering 1.0.0", $"{manifest.ServiceName} {manifest.Version}");
        // Identity does not match the Ordering service and is left out. OrderingReports has no
        // display name, so its name is used.
        Assert.Equal(["Ordering:L Ordering", "OrderingReports:OrderingReports"], manifest.Groups.Select(g => $"{g.GroupName}:{g.DisplayName}"));
        // Permissions come depth first, parents before children, and top-level ones have an empty
        // ParentName. Settings shows its name because the test localizer throws for it.
        Assert.Equal(
            [
                "Ordering/Ordering.Orders<:L Orders True 3",
                "Ordering/Ordering.Orders.Create<Ordering.Orders:L Orders.Create True 3",
                "Ordering/Ordering.Orders.Delete<Ordering.Orders:Ordering.Orders.Delete False 3",
                "Ordering/Ordering.Settings<:Ordering.Settings True 2",
                "OrderingReports/OrderingReports.Export<:L Export True 3"
            ],
            manifest.Permissions.Select(p => $"{p.GroupName}/{p.Name}<{p.ParentName}:{p.DisplayName} {p.IsEnabled} {p.MultiTenancySide}"));

        // Emptying every group and registering again must add no outbox record, because a manifest
        // without permissions is not published.
        app.ServiceProvider.GetRequiredService<PermissionDefinitionManager>().Groups.ForEach(g => g.Permissions.Clear());
        await app.ServiceProvider.GetRequiredService<OrderingPermissionManifestRegistrar>().RegisterAsync();
        Assert.Equal(1, await outbox.CountAsync());
    }

    private async Task<IAbpApplicationWithInternalServiceProvider> StartAsync(params string[] settings)
    {
        var app = await AbpApplicationFactory.CreateAsync<OrderingModule>(options =>
        {
            options.Configuration.BasePath = AppContext.BaseDirectory;
            options.Configuration.CommandLineArgs = [$"--Database:SqliteDataDirectory={_dataDirectory}", .. settings];
            options.Services.AddFakeLogging();
            options.Services.AddSingleton<IStringLocalizerFactory, TestLocalizer>();
            // Registered before the example's registrar, so it fails first.
            options.Services.AddTransient<PermissionManifestRegistrarBase, FailingRegistrar>();
        });
        await app.InitializeAsync();
        return app;
    }

    /// <summary>
    /// Its Version getter throws, which the startup test expects to end in a logged warning.
    /// </summary>
    private class FailingRegistrar(IPermissionDefinitionManager manager, IDistributedEventBus bus, ILoggerFactory loggerFactory)
        : PermissionManifestRegistrarBase(manager, bus, loggerFactory)
    {
        protected override string ServiceName => "Identity";
        protected override string Version => throw new InvalidOperationException();
    }

    /// <summary>
    /// Serves every resource from itself and returns "L " plus the name. "Settings" throws instead,
    /// to exercise the manifest's fallback to the permission name.
    /// </summary>
    private class TestLocalizer : IStringLocalizerFactory, IStringLocalizer
    {
        public IStringLocalizer Create(Type resourceSource) => this;
        public IStringLocalizer Create(string baseName, string location) => this;
        public LocalizedString this[string name] => name == "Settings" ? throw new KeyNotFoundException() : new(name, "L " + name);
        public LocalizedString this[string name, params object[] arguments] => this[name];
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
    }
}
