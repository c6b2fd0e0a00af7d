// Stand-in for the framework's IsGrantedAsync: whether the policy (a permission name) is granted.
using System.Security.Claims;

namespace Microsoft.AspNetCore.Authorization;

public static class AbpAuthorizationServiceExtensions
{
    /// <summary>The permissions belong to the one local user, so the check needs no principal of its own.</summary>
    public static async Task<bool> IsGrantedAsync(this IAuthorizationService authorizationService, string policyName) =>
        (await authorizationService.AuthorizeAsync(new ClaimsPrincipal(new ClaimsIdentity()), policyName)).Succeeded;
}
