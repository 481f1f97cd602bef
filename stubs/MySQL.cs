// Stand-in for ABP packages that this registry does not serve.
using Microsoft.EntityFrameworkCore;

namespace Volo.Abp.EntityFrameworkCore.MySQL;

public static class AbpDbContextConfigurationContextMySQLExtensions
{
    public static DbContextOptionsBuilder UseMySQL(this AbpDbContextConfigurationContext context) =>
        context.DbContextOptions.UseMySQL(context.ConnectionString!);
}
