/*
 * Runs the ordering sample once. It starts the application, stores two permission grants for a
 * fresh user id through IPermissionManagementDbContext, reads them back, prints them with whatever
 * the ordering outbox holds, and then shuts down.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblalix.Shared.PermissionManagement.Example;
using Volo.Abp;
using Volo.Abp.PermissionManagement;
using Volo.Abp.PermissionManagement.EntityFrameworkCore;

using var app = await AbpApplicationFactory.CreateAsync<OrderingModule>(options =>
{
    options.Configuration.BasePath = AppContext.BaseDirectory;
    // Only warnings and above reach the console, so the output is mostly the Grant and Outbox
    // lines.
    options.Services.AddLogging(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Warning));
});
await app.InitializeAsync();

var userId = Guid.NewGuid().ToString();
using (var scope = app.ServiceProvider.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<IPermissionManagementDbContext>();
    db.PermissionGrants.AddRange(
        new PermissionGrant { Name = "Ordering.Orders", ProviderName = "U", ProviderKey = userId },
        new PermissionGrant { Name = "Ordering.Orders.Create", ProviderName = "U", ProviderKey = userId });
    await db.SaveChangesAsync();
}

// A second scope gets a new context, so the grants are read from the database and not from the
// first context's tracked entities.
using (var scope = app.ServiceProvider.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<IPermissionManagementDbContext>();
    foreach (var grant in await db.PermissionGrants.Where(g => g.ProviderKey == userId).OrderBy(g => g.Name).ToListAsync())
    {
        Console.WriteLine($"Grant {grant.Name} to {grant.ProviderName}:{grant.ProviderKey}");
    }

    foreach (var record in await scope.ServiceProvider.GetRequiredService<OrderingDbContext>().OutgoingEvents.ToListAsync())
    {
        Console.WriteLine($"Outbox {record.EventName}: {record.EventData}");
    }
}

await app.ShutdownAsync();
