// Stand-in for ABP packages that this registry does not serve.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EventBus.Distributed;

namespace Volo.Abp.EntityFrameworkCore.DistributedEvents;

public interface IHasEventOutbox
{
    DbSet<OutgoingEventRecord> OutgoingEvents { get; set; }
}

public class OutgoingEventRecord
{
    public Guid Id { get; set; }
    public required string EventName { get; set; }
    /// <summary>
    /// Text here; ABP's OutgoingEventRecord keeps EventData as bytes.
    /// </summary>
    public required string EventData { get; set; }
    public DateTime CreationTime { get; set; }
}

public static class OutboxConfigDbContextExtensions
{
    public static void UseDbContext<TDbContext>(this OutboxConfig outboxConfig) where TDbContext : IHasEventOutbox =>
        outboxConfig.DbContextType = typeof(TDbContext);
}
