// Stand-in for ABP packages that this registry does not serve.
using Microsoft.EntityFrameworkCore;

namespace Volo.Abp.EntityFrameworkCore;

/// <summary>
/// Adds nothing to DbContext; ABP's base adds data filters and auditing.
/// </summary>
public abstract class AbpDbContext<TDbContext>(DbContextOptions<TDbContext> options) : DbContext(options)
    where TDbContext : DbContext;

public class AbpDbContextOptions
{
    public Dictionary<Type, Action<AbpDbContextConfigurationContext>> Configurators { get; } = [];

    public void Configure<TDbContext>(Action<AbpDbContextConfigurationContext> action) =>
        Configurators[typeof(TDbContext)] = Configurators.GetValueOrDefault(typeof(TDbContext)) + action;
}

public record AbpDbContextConfigurationContext(
    IServiceProvider ServiceProvider,
    string? ConnectionString,
    DbContextOptionsBuilder DbContextOptions);
