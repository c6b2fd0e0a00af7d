// Stand-in for the framework's user-facing exception: its message is meant to be shown to the user
// as it is (a refused request, e.g. a name already taken).
namespace Volo.Abp;

public class UserFriendlyException : Exception
{
    public UserFriendlyException(string message)
        : base(message)
    {
    }
}
