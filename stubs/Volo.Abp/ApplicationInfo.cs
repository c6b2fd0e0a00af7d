// Stand-in for the framework's application info: the name of the running application, taken from
// its entry assembly.
using System.Reflection;

namespace Volo.Abp;

public interface IApplicationInfoAccessor
{
    string? ApplicationName { get; }
}

public class ApplicationInfoAccessor : IApplicationInfoAccessor
{
    public string? ApplicationName { get; } = Assembly.GetEntryAssembly()?.GetName().Name;
}
