// Stand-in for the framework's permission system and sign-in: one local user holds the permissions
// that the host grants (LocalUserOptions.GrantedPermissions); policy names are permission names.
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Volo.Abp.UI.Navigation;
using Volo.Abp.Users;

namespace Volo.Abp.Authorization.Permissions;

public interface IPermissionChecker
{
    Task<bool> IsGrantedAsync(string name);
}

public class LocalUserPermissionChecker : IPermissionChecker
{
    private readonly IOptionsMonitor<LocalUserOptions> _options;

    public LocalUserPermissionChecker(IOptionsMonitor<LocalUserOptions> options)
    {
        _options = options;
    }

    public Task<bool> IsGrantedAsync(string name) => Task.FromResult(_options.CurrentValue.GrantedPermissions.Contains(name));
}

public static class ApplicationMenuItemPermissionExtensions
{
    public static ApplicationMenuItem RequirePermissions(this ApplicationMenuItem item, params string[] permissions)
    {
        item.RequiredPermissionNames.AddRange(permissions);
        return item;
    }
}

public class PermissionRequirement : IAuthorizationRequirement
{
    public PermissionRequirement(string permissionName)
    {
        PermissionName = permissionName;
    }

    public string PermissionName { get; }
}

public class PermissionRequirementHandler : AuthorizationHandler<PermissionRequirement>
{
    private readonly IPermissionChecker _permissionChecker;

    public PermissionRequirementHandler(IPermissionChecker permissionChecker)
    {
        _permissionChecker = permissionChecker;
    }

    protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        if (await _permissionChecker.IsGrantedAsync(requirement.PermissionName))
        {
            context.Succeed(requirement);
        }
    }
}

/// <summary>Each policy name that is not a registered policy is the permission of that name.</summary>
public class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
{
    public PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
    {
    }

    public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName) =>
        await base.GetPolicyAsync(policyName)
        ?? new AuthorizationPolicyBuilder().AddRequirements(new PermissionRequirement(policyName)).Build();
}

/// <summary>The permission names that the modules define; the permission modal lists them.</summary>
public class PermissionDefinitionOptions
{
    public List<string> Permissions { get; } = new();
}
