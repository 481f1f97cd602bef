/*
 * Collects the permission groups whose names start with a subclass's ServiceName, flattens their
 * permission trees into DTOs and publishes them as one PermissionManifestRegisteredEto on the
 * distributed event bus. Subclasses supply only ServiceName and Version. Every subclass is exposed
 * under the base type, so all of them can be resolved together as one list. Display names fall
 * back to raw names, so missing localization never blocks publishing.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Localization;
using Oblalix.Shared.PermissionManifest.Abstractions;

namespace Oblalix.Shared.PermissionManagement;

/// <summary>
/// 权限清单注册器基类，提供权限收集与发布的通用实现。
/// </summary>
[ExposeServices(typeof(PermissionManifestRegistrarBase), IncludeSelf = true)]
public abstract class PermissionManifestRegistrarBase : ITransientDependency
{
    private readonly IPermissionDefinitionManager _permissionDefinitionManager;
    private readonly IDistributedEventBus _distributedEventBus;
    /// <summary>
    /// Optional; when null, every display name falls back to the group or permission name.
    /// </summary>
    private readonly IStringLocalizerFactory? _stringLocalizerFactory;
    private readonly ILogger _logger;

    protected abstract string ServiceName { get; }
    protected abstract string Version { get; }

    protected PermissionManifestRegistrarBase(
        IPermissionDefinitionManager permissionDefinitionManager,
        IDistributedEventBus distributedEventBus,
        ILoggerFactory loggerFactory,
        IStringLocalizerFactory? stringLocalizerFactory = null)
    {
        _permissionDefinitionManager = permissionDefinitionManager;
        _distributedEventBus = distributedEventBus;
        _stringLocalizerFactory = stringLocalizerFactory;
        // GetType returns the concrete subclass, so log entries carry the derived registrar's
        // category.
        _logger = loggerFactory.CreateLogger(GetType());
    }

    public async Task RegisterAsync()
    {
        try
        {
            var allGroups = await _permissionDefinitionManager.GetGroupsAsync();

            var groups = new List<PermissionManifestGroupDto>();
            var permissions = new List<PermissionManifestPermissionDto>();

            foreach (var group in allGroups)
            {
                // This is a case-insensitive prefix match: with ServiceName "Sales", groups
                // "sales" and "SalesReports" are both taken, while "Admin.Sales" is skipped.
                if (!group.Name.StartsWith(ServiceName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                groups.Add(new PermissionManifestGroupDto
                {
                    GroupName = group.Name,
                    DisplayName = SafeLocalize(group.DisplayName, group.Name)
                });
                CollectPermissions(group.Permissions, permissions, group.Name);
            }

            // Nothing is published when matching groups contain no permissions, even if some
            // groups matched.
            if (permissions.Count == 0)
            {
                return;
            }

            // Each call creates a new MessageId, so repeated runs produce distinct messages.
            var eto = new PermissionManifestRegisteredEto
            {
                MessageId = Guid.NewGuid(),
                ServiceName = ServiceName,
                Version = Version,
                OccurredAt = DateTime.UtcNow,
                Groups = groups,
                Permissions = permissions
            };

            await _distributedEventBus.PublishAsync(eto);

            _logger.LogWarning(
                "[权限注册] {ServiceName} 权限定义发布成功: {GroupCount} 个组, {PermissionCount} 个权限",
                ServiceName, groups.Count, permissions.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[权限注册] {ServiceName} 权限定义注册失败", ServiceName);
            // Rethrown after logging so the caller sees the failure.
            throw;
        }
    }

    /// <summary>
    /// 安全本地化：失败时返回回退值，避免缺少本地化资源导致注册失败。
    /// </summary>
    private string SafeLocalize(ILocalizableString displayName, string fallback)
    {
        if (displayName is null)
        {
            return fallback;
        }
        try
        {
            // Without a factory the fallback is used. Any exception from Localize is swallowed and
            // also yields the fallback.
            return _stringLocalizerFactory != null
                ? displayName.Localize(_stringLocalizerFactory)
                : fallback;
        }
        catch
        {
            return fallback;
        }
    }

    private void CollectPermissions(
        IReadOnlyList<PermissionDefinition> permissionDefinitions,
        List<PermissionManifestPermissionDto> result,
        string groupName,
        string? parentName = null)
    {
        foreach (var definition in permissionDefinitions)
        {
            // Each node is added before its children, so parents precede children in the flat
            // list. ParentName is null for top-level permissions. MultiTenancySide is sent as the
            // enum's number in text, for example value 3 becomes "3".
            result.Add(new PermissionManifestPermissionDto
            {
                Name = definition.Name,
                GroupName = groupName,
                DisplayName = SafeLocalize(definition.DisplayName, definition.Name),
                ParentName = parentName,
                IsEnabled = definition.IsEnabled,
                MultiTenancySide = ((int)definition.MultiTenancySide).ToString()
            });

            if (definition.Children.Count > 0)
            {
                // The current name becomes the children's ParentName, and recursion goes as deep
                // as the permission tree.
                CollectPermissions(definition.Children, result, groupName, definition.Name);
            }
        }
    }
}
