// Stand-in for the framework's current user: the one local user of LocalUserOptions, always signed in.
using Microsoft.Extensions.Options;

namespace Volo.Abp.Users;

public interface ICurrentUser
{
    Guid? Id { get; }
}

public class CurrentUser : ICurrentUser
{
    private readonly LocalUserOptions _user;

    public CurrentUser(IOptions<LocalUserOptions> user)
    {
        _user = user.Value;
    }

    public Guid? Id => _user.Id;
}
