// Stand-in for sign-in: the one local user of this process and the permissions granted to it.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Volo.Abp.Users;

public class LocalUserOptions
{
    public Guid Id { get; set; } = new("3a0f0a1e-0000-4000-8000-000000000001");

    public string UserName { get; set; } = "admin";

    /// <summary>Null: the local user is a user of the host, not of a tenant.</summary>
    public Guid? TenantId { get; set; }

    public HashSet<string> GrantedPermissions { get; } = new();
}

/// <summary>Signs every request in as the local user.</summary>
public class LocalUserAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "LocalUser";

    private readonly LocalUserOptions _user;

    public LocalUserAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
        UrlEncoder encoder, IOptions<LocalUserOptions> user) : base(options, logger, encoder)
    {
        _user = user.Value;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var identity = new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, _user.Id.ToString()), new Claim(ClaimTypes.Name, _user.UserName)],
            SchemeName);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}
