// Stand-in for the framework's application start: runs ConfigureServices of the startup module and
// of every module it depends on, dependencies first, each module once.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp;

public static class AbpApplicationServiceCollectionExtensions
{
    public static IServiceCollection AddApplication<TStartupModule>(this IServiceCollection services)
        where TStartupModule : AbpModule
    {
        services.AddSingleton<IApplicationInfoAccessor, ApplicationInfoAccessor>();
        var context = new ServiceConfigurationContext(services);
        // Only ConfigureServices runs here, whereas ABP also calls PreConfigureServices and
        // PostConfigureServices of each module.
        foreach (var moduleType in SortByDependency(typeof(TStartupModule)))
        {
            ((AbpModule)Activator.CreateInstance(moduleType)!).ConfigureServicesOf(context);
        }

        return services;
    }

    private static List<Type> SortByDependency(Type startupModule)
    {
        var sorted = new List<Type>();
        void Visit(Type moduleType)
        {
            if (sorted.Contains(moduleType))
            {
                return;
            }

            foreach (var dependsOn in moduleType.GetCustomAttributes(typeof(DependsOnAttribute), true).Cast<DependsOnAttribute>())
            {
                foreach (var depended in dependsOn.DependedTypes)
                {
                    Visit(depended);
                }
            }

            sorted.Add(moduleType);
        }

        Visit(startupModule);
        return sorted;
    }
}
