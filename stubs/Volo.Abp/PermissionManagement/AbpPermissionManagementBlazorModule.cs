// Stand-in for the framework's permission management and sign-in: registers the local user's
// sign-in, the permission checker and the policy provider that turns policy names into permissions.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

namespace Volo.Abp.PermissionManagement.Blazor;

public class AbpPermissionManagementBlazorModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddSingleton<IPermissionChecker, LocalUserPermissionChecker>();
        context.Services.AddAuthentication(LocalUserAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, LocalUserAuthenticationHandler>(LocalUserAuthenticationHandler.SchemeName, null);
        context.Services.AddAuthorizationCore();
        context.Services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        context.Services.AddSingleton<IAuthorizationHandler, PermissionRequirementHandler>();
        context.Services.AddCascadingAuthenticationState();
    }
}
