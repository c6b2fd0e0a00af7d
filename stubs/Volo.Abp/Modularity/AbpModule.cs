// Stand-in for the framework's module system: a module configures services; [DependsOn] names the
// modules that are configured before it.
using Microsoft.Extensions.DependencyInjection;

namespace Volo.Abp.Modularity;

public abstract class AbpModule
{
    /// <summary>
    /// In this stub this is null outside ConfigureServicesOf, so Configure then fails with a null
    /// reference, whereas ABP throws its own exception.
    /// </summary>
    protected ServiceConfigurationContext ServiceConfigurationContext { get; private set; } = default!;

    internal void ConfigureServicesOf(ServiceConfigurationContext context)
    {
        ServiceConfigurationContext = context;
        ConfigureServices(context);
    }

    public virtual void ConfigureServices(ServiceConfigurationContext context)
    {
    }

    protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
    {
        ServiceConfigurationContext.Services.Configure(configureOptions);
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class DependsOnAttribute : Attribute
{
    public DependsOnAttribute(params Type[] dependedTypes)
    {
        DependedTypes = dependedTypes;
    }

    public Type[] DependedTypes { get; }
}

public class ServiceConfigurationContext
{
    public ServiceConfigurationContext(IServiceCollection services)
    {
        Services = services;
    }

    public IServiceCollection Services { get; }
}
