// Stand-in for ABP packages that this registry does not serve.
namespace Volo.Abp.PermissionManagement;

public class PermissionManagementOptions
{
    public bool SaveStaticPermissionsToDatabase { get; set; } = true;
}

public class PermissionGroupDefinitionRecord
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
}

public class PermissionDefinitionRecord
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
}

public class ResourcePermissionGrant
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
}

/// <summary>
/// Has no TenantId, unlike ABP's PermissionGrant, so grants here are not per tenant.
/// </summary>
public class PermissionGrant
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
    public required string ProviderName { get; set; }
    public required string ProviderKey { get; set; }
}
