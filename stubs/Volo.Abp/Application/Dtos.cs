// Stand-in for the framework's DTO base types.
namespace Volo.Abp.Application.Dtos
{
    public interface IEntityDto<TKey>
    {
        TKey Id { get; set; }
    }

    public abstract class EntityDto<TKey> : IEntityDto<TKey>
    {
        public TKey Id { get; set; } = default!;
    }

    public abstract class ExtensibleEntityDto<TKey> : EntityDto<TKey>
    {
        public Dictionary<string, object?> ExtraProperties { get; set; } = new();
    }
}

namespace Volo.Abp.Domain.Entities
{
    public interface IHasConcurrencyStamp
    {
        string? ConcurrencyStamp { get; set; }
    }
}
