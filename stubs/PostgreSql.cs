// Stand-in for ABP packages that this registry does not serve.
using Microsoft.EntityFrameworkCore;

namespace Volo.Abp.EntityFrameworkCore.PostgreSql;

public static class AbpDbContextConfigurationContextPostgreSqlExtensions
{
    public static DbContextOptionsBuilder UseNpgsql(this AbpDbContextConfigurationContext context) =>
        context.DbContextOptions.UseNpgsql(context.ConnectionString);
}
