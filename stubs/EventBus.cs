// Stand-in for ABP packages that this registry does not serve.
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EntityFrameworkCore.DistributedEvents;

namespace Volo.Abp.EventBus.Distributed;

public interface IDistributedEventBus
{
    Task PublishAsync<TEvent>(TEvent eventData);
}

public interface IDistributedEventHandler<in TEvent>
{
    Task HandleEventAsync(TEvent eventData);
}

public class AbpDistributedEventBusOptions
{
    public OutboxConfigs Outboxes { get; } = new();
}

public class OutboxConfigs
{
    public OutboxConfig? Default { get; private set; }

    public void Configure(Action<OutboxConfig> configureAction) => configureAction(Default ??= new());
}

public class OutboxConfig
{
    public Type? DbContextType { get; set; }
}

public class DistributedEventBus(IOptions<AbpDistributedEventBusOptions> options, IServiceScopeFactory scopeFactory)
    : IDistributedEventBus, ISingletonDependency
{
    public async Task PublishAsync<TEvent>(TEvent eventData)
    {
        using var scope = scopeFactory.CreateScope();
        if (options.Value.Outboxes.Default?.DbContextType is { } dbContextType)
        {
            var dbContext = (DbContext)scope.ServiceProvider.GetRequiredService(dbContextType);
            ((IHasEventOutbox)dbContext).OutgoingEvents.Add(new OutgoingEventRecord
            {
                EventName = typeof(TEvent).FullName!,
                EventData = JsonSerializer.Serialize(eventData),
                CreationTime = DateTime.UtcNow
            });
            // Saves at once, and nothing later sends the record on. ABP stores the record with the
            // current unit of work and has a background sender publish it.
            await dbContext.SaveChangesAsync();
            return;
        }

        foreach (var handler in scope.ServiceProvider.GetServices<IDistributedEventHandler<TEvent>>())
        {
            await handler.HandleEventAsync(eventData);
        }
    }
}
