// Stand-in for the framework's component base: localized texts of LocalizationResource, the
// object mapper of ObjectMapperContext, authorization, the current user, the message and notification services, and
// error handling that shows the error in a message dialog.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Users;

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

    protected IAuthorizationService AuthorizationService => ServiceProvider.GetRequiredService<IAuthorizationService>();

    protected IUiMessageService Message => ServiceProvider.GetRequiredService<IUiMessageService>();

    protected ICurrentUser CurrentUser => ServiceProvider.GetRequiredService<ICurrentUser>();

    protected IUiNotificationService Notify => ServiceProvider.GetRequiredService<IUiNotificationService>();

    /// <summary>Shows the exception's message in an error dialog.</summary>
    protected virtual Task HandleErrorAsync(Exception exception) => InvokeAsync(() => Message.Error(exception.Message));
}
