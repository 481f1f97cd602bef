// Stand-in for ABP packages that this registry does not serve.
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.EntityFrameworkCore.DependencyInjection;

public static class AbpEfCoreServiceCollectionExtensions
{
    public static void AddAbpDbContext<TDbContext>(
        this IServiceCollection services,
        Action<AbpDbContextRegistrationOptionsBuilder>? optionsBuilder = null)
        where TDbContext : DbContext
    {
        var name = typeof(TDbContext).GetCustomAttribute<ConnectionStringNameAttribute>()?.Name ?? "Default";
        // Takes the connection string straight from configuration, not through ABP's tenant-aware
        // resolver.
        services.AddDbContext<TDbContext>((provider, builder) => provider.GetRequiredService<IOptions<AbpDbContextOptions>>()
            .Value.Configurators.GetValueOrDefault(typeof(TDbContext))
            ?.Invoke(new(provider, provider.GetRequiredService<IConfiguration>().GetConnectionString(name), builder)));
        optionsBuilder?.Invoke(new(services, typeof(TDbContext)));
    }
}

public class AbpDbContextRegistrationOptionsBuilder(IServiceCollection services, Type dbContextType)
{
    // ABP's generic repositories are not rebuilt in this stand-in, so there is nothing to register.
    public void AddDefaultRepositories(bool includeAllEntities = false)
    {
    }

    /// <summary>
    /// Ignores the sides and always replaces; ABP replaces only on the given sides.
    /// </summary>
    public void ReplaceDbContext<TOtherDbContext>(MultiTenancySides multiTenancySides) =>
        services.AddTransient(typeof(TOtherDbContext), provider => provider.GetRequiredService(dbContextType));
}
