/*
 * Defines the manifest event that a service publishes about its permissions. Groups and
 * permissions travel as flat lists, and the nesting is kept through ParentName.
 */
namespace Oblalix.Shared.PermissionManifest.Abstractions;

public class PermissionManifestRegisteredEto
{
    public Guid MessageId { get; set; }
    public required string ServiceName { get; set; }
    public required string Version { get; set; }
    public DateTime OccurredAt { get; set; }
    /// <summary>
    /// System.Text.Json refuses to deserialize a payload that lacks any required member.
    /// </summary>
    public required List<PermissionManifestGroupDto> Groups { get; set; }
    public required List<PermissionManifestPermissionDto> Permissions { get; set; }
}

public class PermissionManifestGroupDto
{
    public required string GroupName { get; set; }
    public required string DisplayName { get; set; }
}

public class PermissionManifestPermissionDto
{
    public required string Name { get; set; }
    public required string GroupName { get; set; }
    public required string DisplayName { get; set; }
    public string? ParentName { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>
    /// Holds the number of the MultiTenancySides value as text: "3" for Both and "2" for Host in
    /// the tests.
    /// </summary>
    public required string MultiTenancySide { get; set; }
}
