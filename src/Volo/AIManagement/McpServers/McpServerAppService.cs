/*
 * Keeps MCP servers in the shared in-memory store and serves list, get, create, update, delete and
 * connection tests over them. Each read or change of the store happens inside lock (_store), and
 * records leave the lock only as DTOs built by McpServerStoreMapper. A connection test copies the
 * server under the lock, talks to it with the lock released, then locks again to write the outcome
 * back.
 */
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
        // The filter matches Name or DisplayName case-insensitively. A blank filter, a null
        // IsActive and a null TransportType each let every server through.
        lock (_store)
        {
            var servers = _store.McpServers.Values
                .Where(x => string.IsNullOrWhiteSpace(input.Filter)
                    || x.Name.Contains(input.Filter, StringComparison.OrdinalIgnoreCase)
                    || x.DisplayName?.Contains(input.Filter, StringComparison.OrdinalIgnoreCase) == true)
                .Where(x => input.IsActive == null || x.IsActive == input.IsActive)
                .Where(x => input.TransportType == null || x.TransportType == input.TransportType)
                .Select(McpServerStoreMapper.ToDto)
                .ToList();
            // Sorting and paging run on the filtered DTOs, so TotalCount counts only the matching
            // servers.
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
        // The record is built outside the lock, and Id and CreationTime are set here whatever the
        // input mapping left in them.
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
            // Copies the input onto the stored record in place, so record members that have no
            // counterpart in the input keep their values.
            McpServerStoreMapper.Update(input, record);
            return Task.FromResult(McpServerStoreMapper.ToDetail(record));
        }
    }

    /// <summary>Deletes the server and every workspace's connection to it.</summary>
    public Task DeleteAsync(Guid id)
    {
        // An unknown id removes nothing and raises no error. The connections are removed in the
        // same lock, so no workspace is left pointing at a deleted server.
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

    /// <summary>
    /// Connects to the server and lists its tools. A failure to connect is returned as the result (the
    /// messages of the exception and its inner exceptions), not thrown. The outcome is kept on the server
    /// (ToolCount, ConnectionError, LastConnectedAt).
    /// </summary>
    public async Task<McpServerTestConnectionResultDto> TestConnectionAsync(Guid id)
    {
        McpServerDetailDto server;
        lock (_store)
        {
            // Takes a snapshot under the lock, because the awaited network work below cannot sit
            // inside a lock statement.
            server = McpServerStoreMapper.ToDetail(GetRecord(id));
        }

        var result = new McpServerTestConnectionResultDto();
        // One deadline covers connecting, initializing and listing tools; for example,
        // TimeoutSeconds 0 gives 30 seconds.
        using var timeout = new CancellationTokenSource(McpServerClientFactory.GetTimeout(server));
        try
        {
            // await using disposes the client when the try block ends, and the filtered catch
            // below swallows a failure at that point.
            await using var client = await McpServerClientFactory.CreateAsync(server, timeout.Token);
            var tools = await client.ListToolsAsync(cancellationToken: timeout.Token);
            result.ServerName = client.ServerInfo.Name;
            result.DisplayName = client.ServerInfo.Title ?? client.ServerInfo.Name;
            result.Tools = tools.Select(x => new McpServerToolDto { Name = x.Name, Description = x.Description, ParametersSchema = x.JsonSchema.GetRawText() }).ToList();
            result.Success = true;
        }
        catch (Exception) when (result.Success)
        {
            // Once the tools are listed, a failure while closing the connection is not the server's.
        }
        catch (Exception ex)
        {
            // A fired deadline yields the timeout text. Otherwise the result holds the messages of
            // the exception and its inner exceptions, outermost first, one per line, with repeats
            // dropped.
            result.ErrorMessage = timeout.IsCancellationRequested
                ? $"The MCP server did not answer within {McpServerClientFactory.GetTimeout(server).TotalSeconds} seconds."
                : string.Join(Environment.NewLine, GetMessages(ex).Distinct());
        }

        lock (_store)
        {
            // The server may have been deleted during the test; the outcome is then still returned
            // but stored nowhere.
            if (_store.McpServers.TryGetValue(id, out var record))
            {
                record.ConnectionError = result.ErrorMessage;
                // A failure sets only ConnectionError, so the last successful ToolCount and
                // LastConnectedAt remain.
                if (result.Success)
                {
                    record.ToolCount = result.Tools.Count;
                    record.LastConnectedAt = DateTime.Now;
                }
            }
        }

        return result;
    }

    private static IEnumerable<string> GetMessages(Exception? exception)
    {
        for (; exception != null; exception = exception.InnerException)
        {
            yield return exception.Message;
        }
    }

    /// <summary>
    /// Callers hold the store lock. An unknown id becomes a UserFriendlyException that names the
    /// id.
    /// </summary>
    private McpServerRecord GetRecord(Guid id)
    {
        return _store.McpServers.GetValueOrDefault(id) ?? throw new UserFriendlyException($"There is no MCP server with id {id}.");
    }
}

[Mapper(RequiredMappingStrategy = RequiredMappingStrategy.None, UseDeepCloning = true)]
internal static partial class McpServerStoreMapper
{
    /// <summary>
    /// RequiredMappingStrategy.None lets members without a counterpart stay unmapped.
    /// </summary>
    public static partial McpServerRecord ToRecord(McpServerCreateInput input);

    public static partial void Update(McpServerUpdateInput input, McpServerRecord record);

    public static partial McpServerDetailDto ToDetail(McpServerRecord record);

    public static partial McpServerDto ToDto(McpServerRecord record);
}
