/*
 * Declares a workspace's data-source service and its DTOs. It lists a workspace's files with a
 * filter and paging, uploads one file, downloads its content, re-indexes one file or all of a
 * workspace's files, and deletes. WorkspaceDataSourceDto reports size and type, whether indexing
 * succeeded, and the last error with its time.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Volo.AIManagement.WorkspaceDataSources;

public interface IWorkspaceDataSourceAppService : IApplicationService
{
    Task<PagedResultDto<WorkspaceDataSourceDto>> GetListByWorkspaceIdAsync(Guid workspaceId, WorkspaceDataSourceGetListInput input);

    Task<WorkspaceDataSourceDto> CreateAsync(Guid workspaceId, WorkspaceDataSourceCreateInput input);

    Task<IRemoteStreamContent> DownloadAsync(Guid id);

    Task ReIndexAsync(Guid id);

    Task ReIndexAllAsync(Guid workspaceId);

    Task DeleteAsync(Guid id);
}

public class WorkspaceDataSourceDto : EntityDto<Guid>
{
    public Guid WorkspaceId { get; set; }

    public string FileName { get; set; } = string.Empty;

    public string? Description { get; set; }

    public long FileSize { get; set; }

    public string ContentType { get; set; } = string.Empty;

    public bool IsProcessed { get; set; }

    public string? LastError { get; set; }

    public DateTime? LastErrorTime { get; set; }

    public DateTime CreationTime { get; set; }
}

public class WorkspaceDataSourceCreateInput
{
    /// <summary>
    /// default! only silences the nullable warning; the property is null until a binder or caller
    /// sets it.
    /// </summary>
    public IRemoteStreamContent File { get; set; } = default!;

    public string? Description { get; set; }
}

public class WorkspaceDataSourceGetListInput : PagedAndSortedResultRequestDto
{
    public string? Filter { get; set; }
}
