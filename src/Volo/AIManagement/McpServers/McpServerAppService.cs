using Riok.Mapperly.Abstractions;
using Volo.Abp;
using Volo.Abp.Application.Dtos;

namespace Volo.AIManagement.McpServers;

/// <summary>The module's MCP servers, kept in <see cref="AIManagementInMemoryStore"/>.</summary>
public class McpServerAppService : IMcpServerAppService
{
    private readonly AIManagementInMemoryStore _store;

    public McpServerAppService(AIManagementInMemoryStore store)
    {
        _store = store;
    }

    public Task<PagedResultDto<McpServerDto>> GetListAsync(McpServerGetListInput input)
    {
        lock (_store)
        {
            var servers = _store.McpServers.Values
                .Where(x => string.IsNullOrWhiteSpace(input.Filter)
                    || x.Name.Contains(input.Filter, StringComparison.OrdinalIgnoreCase)
                    || x.DisplayName?.Contains(input.Filter, StringComparison.OrdinalIgnoreCase) == true)
                .Where(x => input.IsActive == null || x.IsActive == input.IsActive)
                .Select(McpServerStoreMapper.ToDto)
                .ToList();
            return Task.FromResult(AIManagementInMemoryStore.GetPage(servers, input));
        }
    }

    public Task<McpServerDetailDto> GetAsync(Guid id)
    {
        lock (_store)
        {
            return Task.FromResult(McpServerStoreMapper.ToDetail(GetRecord(id)));
        }
    }

    public Task<McpServerDetailDto> CreateAsync(McpServerCreateInput input)
    {
        var record = McpServerStoreMapper.ToRecord(input);
        record.Id = Guid.NewGuid();
        record.CreationTime = DateTime.Now;
        lock (_store)
        {
            _store.McpServers.Add(record.Id, record);
            return Task.FromResult(McpServerStoreMapper.ToDetail(record));
        }
    }

    public Task<McpServerDetailDto> UpdateAsync(Guid id, McpServerUpdateInput input)
    {
        lock (_store)
        {
            var record = GetRecord(id);
            McpServerStoreMapper.Update(input, record);
            return Task.FromResult(McpServerStoreMapper.ToDetail(record));
        }
    }

    /// <summary>Deletes the server and every workspace's connection to it.</summary>
    public Task DeleteAsync(Guid id)
    {
        lock (_store)
        {
            _store.McpServers.Remove(id);
            foreach (var workspace in _store.Workspaces.Values)
            {
                workspace.McpServerConnections.RemoveAll(x => x.McpServerId == id);
            }
        }

        return Task.CompletedTask;
    }

    public Task<McpServerTestConnectionResultDto> TestConnectionAsync(Guid id)
    {
        throw new NotImplementedException();
    }

    private McpServerRecord GetRecord(Guid id)
    {
        return _store.McpServers.GetValueOrDefault(id) ?? throw new UserFriendlyException($"There is no MCP server with id {id}.");
    }
}

[Mapper(RequiredMappingStrategy = RequiredMappingStrategy.None, UseDeepCloning = true)]
internal static partial class McpServerStoreMapper
{
    public static partial McpServerRecord ToRecord(McpServerCreateInput input);

    public static partial void Update(McpServerUpdateInput input, McpServerRecord record);

    public static partial McpServerDetailDto ToDetail(McpServerRecord record);

    public static partial McpServerDto ToDto(McpServerRecord record);
}
