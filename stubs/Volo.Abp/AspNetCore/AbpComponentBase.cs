// Stand-in for the framework's component base: localized texts of LocalizationResource and the
// object mapper of ObjectMapperContext.
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.AspNetCore.Components;

public abstract class AbpComponentBase : ComponentBase
{
    private IStringLocalizer? _localizer;

    [Inject] protected IServiceProvider ServiceProvider { get; set; } = default!;

    protected Type? LocalizationResource { get; set; }

    protected Type? ObjectMapperContext { get; set; }

    protected IStringLocalizer L => _localizer ??=
        ServiceProvider.GetRequiredService<IStringLocalizerFactory>().Create(LocalizationResource!);

    protected IObjectMapper ObjectMapper =>
        (IObjectMapper)ServiceProvider.GetRequiredService(typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext!));
}
