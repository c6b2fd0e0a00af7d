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

namespace Volo.Abp.Application.Dtos
{
    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }

        /// <summary>
        /// This stub checks no range on SkipCount or MaxResultCount, unlike ABP's request DTO,
        /// which validates both and rejects a MaxResultCount above its configured maximum.
        /// </summary>
        public int MaxResultCount { get; set; } = 10;

        public string? Sorting { get; set; }
    }

    public class ListResultDto<T>
    {
        public ListResultDto()
        {
        }

        public ListResultDto(IReadOnlyList<T> items)
        {
            Items = items;
        }

        /// <summary>
        /// Setting Items to null leaves it null in this stub, whereas ABP's getter replaces a null
        /// list with a new empty one.
        /// </summary>
        public IReadOnlyList<T> Items { get; set; } = [];
    }

    public class PagedResultDto<T> : ListResultDto<T>
    {
        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items)
        {
            TotalCount = totalCount;
        }

        public long TotalCount { get; set; }
    }
}

namespace Volo.Abp.Application.Services
{
    using Volo.Abp.Application.Dtos;

    public interface IApplicationService
    {
    }

    public interface ICrudAppService<TGetOutputDto, TGetListOutputDto, in TKey, in TGetListInput, in TCreateInput, in TUpdateInput>
        : IApplicationService
    {
        Task<TGetOutputDto> GetAsync(TKey id);

        Task<PagedResultDto<TGetListOutputDto>> GetListAsync(TGetListInput input);

        Task<TGetOutputDto> CreateAsync(TCreateInput input);

        Task<TGetOutputDto> UpdateAsync(TKey id, TUpdateInput input);

        Task DeleteAsync(TKey id);
    }
}

namespace Volo.Abp.Content
{
    public interface IRemoteStreamContent : IDisposable
    {
        string? FileName { get; }

        string ContentType { get; }

        long? ContentLength { get; }

        Stream GetStream();
    }

    public class RemoteStreamContent : IRemoteStreamContent
    {
        private readonly Stream _stream;
        private readonly bool _disposeStream;

        public RemoteStreamContent(Stream stream, string? fileName, string? contentType = null, long? readOnlyLength = null, bool disposeStream = true)
        {
            _stream = stream;
            FileName = fileName;
            ContentType = contentType ?? "application/octet-stream";
            ContentLength = readOnlyLength;
            _disposeStream = disposeStream;
        }

        public string? FileName { get; }

        public string ContentType { get; }

        public long? ContentLength { get; }

        public Stream GetStream() => _stream;

        public void Dispose()
        {
            if (_disposeStream)
            {
                _stream.Dispose();
            }
        }
    }
}
