// Stand-in for the framework's validation message localizer: a message template (e.g. "The {0} field
// is required.") and its arguments (member names) are localized in the resource T.
using Microsoft.Extensions.Localization;

namespace Volo.Abp.AspNetCore.Components.Web;

public class AbpBlazorMessageLocalizerHelper<T>
{
    private readonly IStringLocalizer<T> _localizer;

    public AbpBlazorMessageLocalizerHelper(IStringLocalizer<T> localizer)
    {
        _localizer = localizer;
    }

    public string Localize(string message, IEnumerable<string>? arguments)
    {
        var localizedArguments = arguments?.Select(a => (object)_localizer[a].Value).ToArray() ?? [];
        return _localizer[message, localizedArguments];
    }
}

/// <summary>Options of the validation message localizer; none are read yet.</summary>
public class AbpBlazorMessageLocalizerHelperOptions
{
}
