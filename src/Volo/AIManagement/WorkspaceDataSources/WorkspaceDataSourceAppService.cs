/*
 * Keeps each uploaded file's bytes and metadata in a dictionary keyed by id, locks that dictionary
 * around each access, and hands the bytes to WorkspaceDataSourceIndex for chunking and embedding.
 * Creating a file stores it first and then indexes it, so a failed index still leaves the file
 * stored, with the error recorded on its DTO. The stored DTO instance is the one CreateAsync
 * returns and the one IndexAsync updates in place, so that object reflects later re-indexing.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.WorkspaceDataSources;

/// <summary>Uploaded files of the workspaces, kept in memory for the life of the process and
/// indexed into <see cref="WorkspaceDataSourceIndex"/>.</summary>
public class WorkspaceDataSourceAppService : IWorkspaceDataSourceAppService
{
    private readonly IWorkspaceAppService _workspaceAppService;
    private readonly WorkspaceDataSourceIndex _index;
    /// <summary>
    /// Id mapped to metadata and raw bytes. Only CreateAsync assigns an entry, so the bytes are
    /// never replaced; only the DTO's indexing fields change afterwards.
    /// </summary>
    private readonly Dictionary<Guid, (WorkspaceDataSourceDto DataSource, byte[] Content)> _store = new();

    public WorkspaceDataSourceAppService(IWorkspaceAppService workspaceAppService, WorkspaceDataSourceIndex index)
    {
        _workspaceAppService = workspaceAppService;
        _index = index;
    }

    public Task<PagedResultDto<WorkspaceDataSourceDto>> GetListByWorkspaceIdAsync(Guid workspaceId, WorkspaceDataSourceGetListInput input)
    {
        lock (_store)
        {
            // The filter is trimmed and matched as a case-insensitive substring of the file name,
            // and a blank filter keeps all of the workspace's files; the list is built and paged
            // while the lock is held.
            var query = _store.Values.Select(e => e.DataSource)
                .Where(d => d.WorkspaceId == workspaceId)
                .Where(d => string.IsNullOrWhiteSpace(input.Filter) || d.FileName.Contains(input.Filter.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();
            return Task.FromResult(AIManagementInMemoryStore.GetPage(query, input));
        }
    }

    public async Task<WorkspaceDataSourceDto> CreateAsync(Guid workspaceId, WorkspaceDataSourceCreateInput input)
    {
        using var memory = new MemoryStream();
        // The whole upload is buffered in memory, and FileSize is the buffered byte count rather
        // than any length the client declared.
        await input.File.GetStream().CopyToAsync(memory);
        // A missing file name becomes "file", which has no .pdf extension, so that upload is read
        // as UTF-8 text; CreationTime is local time.
        var dataSource = new WorkspaceDataSourceDto
        {
            Id = Guid.NewGuid(),
            WorkspaceId = workspaceId,
            FileName = input.File.FileName ?? "file",
            Description = input.Description,
            ContentType = input.File.ContentType,
            FileSize = memory.Length,
            CreationTime = DateTime.Now
        };
        lock (_store)
        {
            // Stored before indexing because IndexAsync looks the entry up by id through Get.
            _store[dataSource.Id] = (dataSource, memory.ToArray());
        }

        // Indexing errors are caught inside IndexAsync, so the upload still returns; the outcome
        // shows in IsProcessed and LastError.
        await IndexAsync(dataSource.Id);
        return dataSource;
    }

    public Task<IRemoteStreamContent> DownloadAsync(Guid id)
    {
        var (dataSource, content) = Get(id);
        // Each call wraps a fresh stream over the stored array, so concurrent downloads do not
        // share a stream position.
        return Task.FromResult<IRemoteStreamContent>(
            new RemoteStreamContent(new MemoryStream(content), dataSource.FileName, dataSource.ContentType, content.Length));
    }

    public Task ReIndexAsync(Guid id) => IndexAsync(id);

    public async Task ReIndexAllAsync(Guid workspaceId)
    {
        List<Guid> ids;
        // Ids are copied under the lock and indexed one at a time outside it, because indexing
        // awaits the embedder.
        lock (_store)
        {
            ids = _store.Values.Where(e => e.DataSource.WorkspaceId == workspaceId).Select(e => e.DataSource.Id).ToList();
        }

        foreach (var id in ids)
        {
            // If a file is deleted between the snapshot and its turn, Get throws
            // KeyNotFoundException outside IndexAsync's try, and the loop ends for the remaining
            // files.
            await IndexAsync(id);
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_store)
        {
            // An unknown id is a no-op here and in the index removal that follows.
            _store.Remove(id);
        }

        _index.Remove(id);
        return Task.CompletedTask;
    }

    /// <summary>Indexes the file; the outcome is kept in IsProcessed, LastError and LastErrorTime.</summary>
    private async Task IndexAsync(Guid id)
    {
        var (dataSource, content) = Get(id);
        // Cleared first, so the DTO reads as unprocessed while indexing runs and after a failure.
        dataSource.IsProcessed = false;
        try
        {
            var workspace = await _workspaceAppService.GetAsync(dataSource.WorkspaceId);
            await _index.IndexAsync(workspace, dataSource.Id, dataSource.FileName, content);
            dataSource.IsProcessed = true;
            dataSource.LastError = null;
            dataSource.LastErrorTime = null;
        }
        catch (Exception ex)
        {
            // Drops this file's chunks so that a failed re-index leaves no vectors from an earlier
            // success; only the exception message is kept.
            _index.Remove(dataSource.Id);
            dataSource.LastError = ex.Message;
            dataSource.LastErrorTime = DateTime.Now;
        }
    }

    private (WorkspaceDataSourceDto DataSource, byte[] Content) Get(Guid id)
    {
        lock (_store)
        {
            // Returns the stored tuple itself: its DTO is the shared instance that callers mutate,
            // and its array is the stored array.
            return _store.TryGetValue(id, out var entry)
                ? entry
                : throw new KeyNotFoundException($"There is no data source with the id {id}.");
        }
    }
}
