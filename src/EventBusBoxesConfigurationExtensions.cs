/*
 * Registers an outbox for the distributed event bus that stores outgoing events through the given
 * EF Core DbContext, so events are persisted in that context's database.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.DistributedEvents;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Oblalix.Shared.PermissionManagement;

/// <summary>
/// 为服务注册同库 EF Core Outbox。
/// </summary>
public static class EventBusBoxesConfigurationExtensions
{
    public static void AddModuleEventBusOutbox<TDbContext>(this ServiceConfigurationContext context)
        where TDbContext : AbpDbContext<TDbContext>, IHasEventOutbox
    {
        context.Services.Configure<AbpDistributedEventBusOptions>(options =>
        {
            options.Outboxes.Configure(config => config.UseDbContext<TDbContext>());
        });
    }
}
