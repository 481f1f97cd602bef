// Stand-in for ABP packages that this registry does not serve.
using Microsoft.Extensions.Localization;

namespace Volo.Abp.Localization;

public interface ILocalizableString
{
    string Localize(IStringLocalizerFactory stringLocalizerFactory);
}

public class LocalizableString(Type resourceType, string name) : ILocalizableString
{
    public string Localize(IStringLocalizerFactory stringLocalizerFactory) =>
        stringLocalizerFactory.Create(resourceType)[name];
}
