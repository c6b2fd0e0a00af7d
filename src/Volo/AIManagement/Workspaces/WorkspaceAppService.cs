/*
 * Serves workspaces from AIManagementInMemoryStore and locks the store object around every read or
 * write of its dictionaries. Records pass through the Mapperly-generated WorkspaceStoreMapper, so
 * callers receive DTOs rather than stored records, and Copy deep-clones a record for duplication.
 * Every insert goes through Add, which checks the name and assigns a new id and creation time. MCP
 * connections are a list on each record, keyed by server id. Creation and duplication deduplicate
 * the ids and enable each connection, and reading a workspace's connections skips those whose
 * server is no longer in the store.
 */
using Riok.Mapperly.Abstractions;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Workspaces;

/// <summary>The module's workspaces and their MCP server connections, kept in <see cref="AIManagementInMemoryStore"/>.</summary>
public class WorkspaceAppService : IWorkspaceAppService
{
    private readonly AIManagementInMemoryStore _store;

    public WorkspaceAppService(AIManagementInMemoryStore store)
    {
        _store = store;
    }

    public Task<PagedResultDto<WorkspaceDto>> GetListAsync(WorkspaceGetListInput input)
    {
        lock (_store)
        {
            // The filter matches the name as an untrimmed, case-insensitive substring, and paging
            // runs on the mapped list.
            var workspaces = _store.Workspaces.Values
                .Where(x => string.IsNullOrWhiteSpace(input.Filter) || x.Name.Contains(input.Filter, StringComparison.OrdinalIgnoreCase))
                .Select(WorkspaceStoreMapper.ToDto)
                .ToList();
            return Task.FromResult(AIManagementInMemoryStore.GetPage(workspaces, input));
        }
    }

    public Task<WorkspaceDetailDto> GetAsync(Guid id)
    {
        lock (_store)
        {
            // GetRecord throws UserFriendlyException for an unknown id; data-source indexing
            // catches that exception and records it as the file's error.
            return Task.FromResult(WorkspaceStoreMapper.ToDetail(GetRecord(id)));
        }
    }

    public Task<WorkspaceDetailDto> GetByNameAsync(string name)
    {
        lock (_store)
        {
            // Matching is case-insensitive, the same comparison CheckName uses to keep the names
            // written by this service unique.
            var record = _store.Workspaces.Values.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new UserFriendlyException($"There is no workspace named '{name}'.");
            return Task.FromResult(WorkspaceStoreMapper.ToDetail(record));
        }
    }

    public Task<WorkspaceDetailDto> CreateAsync(WorkspaceCreateInput input)
    {
        // Mapping and building the connections touch only the new record, so they run outside the
        // lock; the name check and insert run inside it.
        var record = WorkspaceStoreMapper.ToRecord(input);
        // Server ids [A, A, B] become two enabled connections, A and then B.
        record.McpServerConnections = ToConnections(input.McpServers);
        lock (_store)
        {
            return Task.FromResult(WorkspaceStoreMapper.ToDetail(Add(record)));
        }
    }

    public Task<WorkspaceDetailDto> UpdateAsync(Guid id, WorkspaceUpdateInput input)
    {
        lock (_store)
        {
            var record = GetRecord(id);
            // The check excludes this workspace's own id, so saving without renaming passes; it
            // runs before mapping, so a clash leaves the record untouched, and the update input
            // carries no connections to change.
            CheckName(input.Name, id);
            WorkspaceStoreMapper.Update(input, record);
            return Task.FromResult(WorkspaceStoreMapper.ToDetail(record));
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_store)
        {
            // An unknown id is a no-op.
            _store.Workspaces.Remove(id);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies the workspace under the input's name. A null member of the input keeps the source's value;
    /// the input's MCP servers, when it names any, replace the source's connections.
    /// </summary>
    public Task DuplicateAsync(Guid id, WorkspaceDuplicateInput input)
    {
        lock (_store)
        {
            var source = GetRecord(id);
            // Copy deep-clones the record, connections included, so later edits to either one do
            // not affect the other; Add then gives the copy its own id and creation time.
            var copy = WorkspaceStoreMapper.Copy(source);
            // The name is validated in Add: a blank name or one already in use (case-insensitive)
            // throws, and nothing is added.
            copy.Name = input.Name;
            copy.Provider = input.Provider ?? source.Provider;
            copy.ModelName = input.ModelName ?? source.ModelName;
            copy.ApiKey = input.ApiKey ?? source.ApiKey;
            copy.ApiBaseUrl = input.ApiBaseUrl ?? source.ApiBaseUrl;
            copy.SystemPrompt = input.SystemPrompt ?? source.SystemPrompt;
            // Only these members can be overridden; all others, such as EmbedderModelName,
            // EmbedderApiKey and Temperature, come from the source unchanged.
            copy.EmbedderProvider = input.EmbedderProvider ?? source.EmbedderProvider;
            copy.VectorStoreProvider = input.VectorStoreProvider ?? source.VectorStoreProvider;
            copy.VectorStoreSettings = input.VectorStoreSettings ?? source.VectorStoreSettings;
            // An empty list keeps the source's connections; a non-empty one replaces them,
            // deduplicated and all enabled.
            if (input.McpServers is { Count: > 0 })
            {
                copy.McpServerConnections = ToConnections(input.McpServers);
            }

            Add(copy);
        }

        return Task.CompletedTask;
    }

    public Task<ListResultDto<WorkspaceProviderDto>> GetProvidersAsync(WorkspaceGetProvidersInput input)
    {
        // The filter matches the provider key or the display name, case-insensitive.
        var providers = GetProviders().Where(x => string.IsNullOrWhiteSpace(input.Filter)
            || x.Provider.Contains(input.Filter, StringComparison.OrdinalIgnoreCase)
            || x.DisplayName.Contains(input.Filter, StringComparison.OrdinalIgnoreCase));
        return Task.FromResult(new ListResultDto<WorkspaceProviderDto>(providers.ToList()));
    }

    public Task<ListResultDto<EmbedderProviderDto>> GetEmbedderProvidersAsync()
    {
        // Embedder providers are the chat providers under the same keys and names.
        var providers = GetProviders().Select(x => new EmbedderProviderDto { Provider = x.Provider, DisplayName = x.DisplayName });
        return Task.FromResult(new ListResultDto<EmbedderProviderDto>(providers.ToList()));
    }

    /// <summary>Only the in-memory store is offered; <see cref="AIManagementVectorStoreProviders.PgVector"/> is not available.</summary>
    public Task<ListResultDto<VectorStoreProviderDto>> GetVectorStoreProvidersAsync()
    {
        return Task.FromResult(new ListResultDto<VectorStoreProviderDto>(
            [new VectorStoreProviderDto { Provider = AIManagementVectorStoreProviders.InMemory, DisplayName = "In-memory" }]));
    }

    /// <summary>The providers, and which connection fields the given provider takes.</summary>
    public Task<ProviderInformationDto> GetProviderTemplateAsync(string? provider = null)
    {
        // Only an exact, case-sensitive match on the OpenAI key turns on both the API key and URL
        // fields; null or any other value turns both off.
        var isOpenAI = provider == AIManagementProviders.OpenAI;
        return Task.FromResult(new ProviderInformationDto { Providers = GetProviders(), HasApiKey = isOpenAI, HasApiUrl = isOpenAI });
    }

    public Task<ListResultDto<McpServerDto>> GetMcpServersAsync(GetWorkspaceMcpServerLookupInput input)
    {
        lock (_store)
        {
            // Servers are sorted by name and the first PageSize are taken, with no skip applied.
            var servers = _store.McpServers.Values.OrderBy(x => x.Name).Take(input.PageSize).Select(McpServerStoreMapper.ToDto);
            return Task.FromResult(new ListResultDto<McpServerDto>(servers.ToList()));
        }
    }

    public Task<List<WorkspaceMcpServerDto>> GetMcpServerConnectionsAsync(Guid workspaceId)
    {
        lock (_store)
        {
            // A connection whose server is gone is skipped rather than failing, and it stays on
            // the record.
            return Task.FromResult(GetRecord(workspaceId).McpServerConnections
                .Where(x => _store.McpServers.ContainsKey(x.McpServerId))
                .Select(x => new WorkspaceMcpServerDto
                {
                    McpServerId = x.McpServerId,
                    IsEnabled = x.IsEnabled,
                    McpServer = McpServerStoreMapper.ToDto(_store.McpServers[x.McpServerId])
                })
                .ToList());
        }
    }

    /// <summary>Connects the workspace to the MCP server; a new connection starts enabled.</summary>
    public Task AddMcpServerConnectionAsync(Guid workspaceId, WorkspaceMcpServerConnectionInput input)
    {
        lock (_store)
        {
            var connections = GetRecord(workspaceId).McpServerConnections;
            // Adding a server that is already connected is a no-op and leaves its IsEnabled as it
            // was.
            if (connections.All(x => x.McpServerId != input.McpServerId))
            {
                connections.Add(new WorkspaceMcpServerConnection { McpServerId = input.McpServerId, IsEnabled = true });
            }
        }

        return Task.CompletedTask;
    }

    public Task UpdateMcpServerConnectionAsync(Guid workspaceId, WorkspaceMcpServerUpdateInput input)
    {
        lock (_store)
        {
            // Unlike adding and removing, updating a server that is not connected throws.
            var connection = GetRecord(workspaceId).McpServerConnections.FirstOrDefault(x => x.McpServerId == input.McpServerId)
                ?? throw new UserFriendlyException("The workspace is not connected to this MCP server.");
            connection.IsEnabled = input.IsEnabled;
        }

        return Task.CompletedTask;
    }

    public Task RemoveMcpServerConnectionAsync(Guid workspaceId, Guid mcpServerId)
    {
        lock (_store)
        {
            // Removing an unconnected server is a no-op, but an unknown workspace still throws.
            GetRecord(workspaceId).McpServerConnections.RemoveAll(x => x.McpServerId == mcpServerId);
        }

        return Task.CompletedTask;
    }

    private static List<WorkspaceProviderDto> GetProviders()
    {
        // The one provider offered; GetProvidersAsync, GetEmbedderProvidersAsync and
        // GetProviderTemplateAsync all build on this list.
        return [new WorkspaceProviderDto { Provider = AIManagementProviders.OpenAI, DisplayName = "OpenAI (compatible endpoint)" }];
    }

    private static List<WorkspaceMcpServerConnection> ToConnections(IEnumerable<WorkspaceMcpServerCreateInput> mcpServers)
    {
        return mcpServers.Select(x => x.McpServerId).Distinct()
            .Select(x => new WorkspaceMcpServerConnection { McpServerId = x, IsEnabled = true })
            .ToList();
    }

    private WorkspaceRecord Add(WorkspaceRecord record)
    {
        // Both callers hold the store lock here, so no other writer can come between the
        // uniqueness check and the insert.
        CheckName(record.Name, null);
        // Any id or creation time carried over from the input or the source is overwritten.
        record.Id = Guid.NewGuid();
        record.CreationTime = DateTime.Now;
        _store.Workspaces.Add(record.Id, record);
        return record;
    }

    /// <summary>A workspace name is required and unique (case-insensitive), as the playground route is keyed by it.</summary>
    private void CheckName(string? name, Guid? id)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new UserFriendlyException("The workspace name is required.");
        }

        // On insert, id is null and unequal to every record id, so all records are checked; on
        // update, the record itself is skipped.
        if (_store.Workspaces.Values.Any(x => x.Id != id && x.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
        {
            throw new UserFriendlyException($"A workspace named '{name}' already exists.");
        }
    }

    private WorkspaceRecord GetRecord(Guid id)
    {
        return _store.Workspaces.GetValueOrDefault(id) ?? throw new UserFriendlyException($"There is no workspace with id {id}.");
    }
}

[Mapper(RequiredMappingStrategy = RequiredMappingStrategy.None, UseDeepCloning = true)]
internal static partial class WorkspaceStoreMapper
{
    /// <summary>
    /// RequiredMappingStrategy.None lets members without a counterpart go unmapped without a
    /// diagnostic; UseDeepCloning makes the generated code copy nested objects instead of sharing
    /// them.
    /// </summary>
    public static partial WorkspaceRecord ToRecord(WorkspaceCreateInput input);

    /// <summary>
    /// Writes into the existing record in place, which is why UpdateAsync maps that same record
    /// afterwards.
    /// </summary>
    public static partial void Update(WorkspaceUpdateInput input, WorkspaceRecord record);

    public static partial WorkspaceDetailDto ToDetail(WorkspaceRecord record);

    public static partial WorkspaceDto ToDto(WorkspaceRecord record);

    public static partial WorkspaceRecord Copy(WorkspaceRecord record);
}
