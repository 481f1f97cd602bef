/*
 * After the application has started, resolves every registered PermissionManifestRegistrarBase and
 * runs each in turn so each service publishes its permission manifest. A failing registrar is
 * logged as a warning and skipped, so it stops neither the other registrars nor startup.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Modularity;

namespace Oblalix.Shared.PermissionManagement;

/// <summary>
/// 权限自动注册模块
/// 应用启动完成后自动执行权限注册器
/// </summary>
[DependsOn(typeof(OblalixSharedPermissionManagementModule))]
public class OblalixPermissionManifestAutoRegistrationModule : AbpModule
{
    public override async Task OnPostApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        var registrars = context.ServiceProvider.GetServices<PermissionManifestRegistrarBase>().ToList();

        foreach (var registrar in registrars)
        {
            try
            {
                await registrar.RegisterAsync();
            }
            catch (Exception ex)
            {
                // RegisterAsync logs and rethrows, so this catch is what keeps the exception from
                // escaping startup.
                context.ServiceProvider.GetRequiredService<ILogger<OblalixPermissionManifestAutoRegistrationModule>>()
                    .LogWarning(ex, "[权限自动注册] 注册器失败: {Type}", registrar.GetType().Name);
            }
        }
    }
}
