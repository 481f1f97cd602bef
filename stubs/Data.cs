// Stand-in for ABP packages that this registry does not serve.
namespace Volo.Abp.Data;

public class ConnectionStringNameAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}
