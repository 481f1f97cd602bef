// Stand-in for ABP packages that this registry does not serve.
using Volo.Abp.DependencyInjection;
using Volo.Abp.Localization;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Authorization.Permissions;

public interface IPermissionDefinitionManager
{
    Task<IReadOnlyList<PermissionGroupDefinition>> GetGroupsAsync();
}

public class PermissionDefinitionManager : IPermissionDefinitionManager, ISingletonDependency
{
    public List<PermissionGroupDefinition> Groups { get; } = [];

    public Task<IReadOnlyList<PermissionGroupDefinition>> GetGroupsAsync() =>
        Task.FromResult<IReadOnlyList<PermissionGroupDefinition>>(Groups);
}

public class PermissionGroupDefinition
{
    public required string Name { get; set; }
    public ILocalizableString DisplayName { get; set; } = null!;
    public List<PermissionDefinition> Permissions { get; } = [];
}

public class PermissionDefinition
{
    public required string Name { get; set; }
    /// <summary>
    /// Unset display names stay null here; ABP's definitions fall back to a fixed string of the
    /// name.
    /// </summary>
    public ILocalizableString DisplayName { get; set; } = null!;
    public bool IsEnabled { get; set; } = true;
    public MultiTenancySides MultiTenancySide { get; set; } = MultiTenancySides.Both;
    public List<PermissionDefinition> Children { get; } = [];
}
