// Stand-in for the framework's string localizer: texts of a resource, then of its base resources;
// an unknown key is returned as is.
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Volo.Abp.Localization;

public class AbpStringLocalizerFactory : IStringLocalizerFactory
{
    private readonly AbpLocalizationOptions _options;

    public AbpStringLocalizerFactory(IOptions<AbpLocalizationOptions> options)
    {
        _options = options.Value;
    }

    public IStringLocalizer Create(Type resourceSource) => new AbpStringLocalizer(_options, resourceSource);

    public IStringLocalizer Create(string baseName, string location) =>
        throw new NotSupportedException("Localization resources are types.");
}

public class AbpStringLocalizer : IStringLocalizer
{
    private readonly AbpLocalizationOptions _options;
    private readonly Type _resourceType;

    public AbpStringLocalizer(AbpLocalizationOptions options, Type resourceType)
    {
        _options = options;
        _resourceType = resourceType;
    }

    public LocalizedString this[string name]
    {
        get
        {
            var text = Find(_resourceType, name);
            return new LocalizedString(name, text ?? name, text == null);
        }
    }

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            var localized = this[name];
            return new LocalizedString(name, string.Format(localized.Value, arguments), localized.ResourceNotFound);
        }
    }

    /// <summary>
    /// Gives only the resource's own default-culture texts and ignores includeParentCultures and
    /// base resources, whereas ABP's localizer also returns base-resource texts.
    /// </summary>
    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) =>
        _options.Resources.TryGetValue(_resourceType, out var resource)
            ? resource.Texts.Select(t => new LocalizedString(t.Key, t.Value))
            : [];

    private string? Find(Type resourceType, string name)
    {
        if (!_options.Resources.TryGetValue(resourceType, out var resource))
        {
            return null;
        }

        if (resource.Texts.TryGetValue(name, out var text))
        {
            return text;
        }

        return resource.BaseResourceTypes.Select(b => Find(b, name)).FirstOrDefault(t => t != null);
    }
}
