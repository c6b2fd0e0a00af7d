// Stand-in for the framework's localization: resources are marker types with texts read from JSON
// files embedded in the resource's assembly; a missing text falls back to the base resources.
using System.Text.Json;

namespace Volo.Abp.Localization;

public class AbpLocalizationOptions
{
    public LocalizationResourceDictionary Resources { get; } = new();
}

public class LocalizationResourceDictionary : Dictionary<Type, LocalizationResource>
{
    public LocalizationResource Add<TResource>(string defaultCultureName)
    {
        var resource = new LocalizationResource(typeof(TResource), defaultCultureName);
        this[typeof(TResource)] = resource;
        return resource;
    }

    public LocalizationResource Get<TResource>() => this[typeof(TResource)];
}

public class LocalizationResource
{
    public LocalizationResource(Type resourceType, string defaultCultureName)
    {
        ResourceType = resourceType;
        DefaultCultureName = defaultCultureName;
    }

    public Type ResourceType { get; }

    public string DefaultCultureName { get; }

    public List<Type> BaseResourceTypes { get; } = new();

    public Dictionary<string, string> Texts { get; } = new();

    public LocalizationResource AddBaseTypes(params Type[] types)
    {
        BaseResourceTypes.AddRange(types);
        return this;
    }

    /// <summary>Reads the texts of the default culture from the JSON files embedded under the
    /// given folder of the resource's assembly ({ "culture": "en", "texts": { key: text } }).</summary>
    public LocalizationResource AddVirtualJson(string folder)
    {
        var assembly = ResourceType.Assembly;
        var suffix = folder.Trim('/').Replace('/', '.') + ".";
        foreach (var name in assembly.GetManifestResourceNames().Where(n => n.Contains(suffix) && n.EndsWith(".json")))
        {
            using var stream = assembly.GetManifestResourceStream(name)!;
            using var document = JsonDocument.Parse(stream);
            if (document.RootElement.GetProperty("culture").GetString() != DefaultCultureName)
            {
                continue;
            }

            foreach (var text in document.RootElement.GetProperty("texts").EnumerateObject())
            {
                Texts[text.Name] = text.Value.GetString()!;
            }
        }

        return this;
    }
}
