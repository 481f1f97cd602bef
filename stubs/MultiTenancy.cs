// Stand-in for ABP packages that this registry does not serve.
namespace Volo.Abp.MultiTenancy;

[Flags]
public enum MultiTenancySides
{
    Tenant = 1,
    Host = 2,
    Both = Tenant | Host
}
