// Stand-in for the framework's object mapping over Mapperly: each MapperBase<TSource, TDestination>
// of a context's assembly is registered, and IObjectMapper<TContext> maps through them.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.Mapperly
{
    /// <summary>
    /// This stub configures nothing, so mappers are registered only through
    /// AddMapperlyObjectMapper, whereas ABP's module sets up its Mapperly object mapper itself.
    /// </summary>
    public class AbpMapperlyModule : AbpModule
    {
    }

    public abstract class MapperBase<TSource, TDestination>
    {
        public abstract TDestination Map(TSource source);

        public abstract void Map(TSource source, TDestination destination);
    }

    public static class MapperlyServiceCollectionExtensions
    {
        public static IServiceCollection AddMapperlyObjectMapper<TContext>(this IServiceCollection services)
        {
            foreach (var type in typeof(TContext).Assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false }))
            {
                for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(MapperBase<,>))
                    {
                        services.AddTransient(baseType, type);
                    }
                }
            }

            services.AddTransient<IObjectMapper<TContext>, MapperlyObjectMapper<TContext>>();
            return services;
        }
    }

    public class MapperlyObjectMapper<TContext> : IObjectMapper<TContext>
    {
        private readonly IServiceProvider _serviceProvider;

        public MapperlyObjectMapper(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public TDestination Map<TSource, TDestination>(TSource source) =>
            _serviceProvider.GetRequiredService<MapperBase<TSource, TDestination>>().Map(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            _serviceProvider.GetRequiredService<MapperBase<TSource, TDestination>>().Map(source, destination);
            return destination;
        }
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }

    public interface IObjectMapper<TContext> : IObjectMapper
    {
    }
}
